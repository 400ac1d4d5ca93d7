/*
 * Keeps application settings as text in one static dictionary, which is filled first with defaults
 * and then with entries from global.ini, and is written back by Save. Each typed property parses
 * or formats its entry on access, and a few cache the parsed value after the first read. The
 * static constructor also probes for the OpenGL ES driver library once, and the result feeds both
 * the direct-draw default and its getter.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using ThrottleLibrary.Util;
using ThrottleLibrary;
using ThrottleLibrary.Properties;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace ThrottleLibrary.Util
{
    /// <summary>
    /// Configuration manager from hard disk
    /// </summary>
    public class GlobalSettings
    {
        /// <summary>
        /// OpenGL SDL HW/SW Check Api Call
        /// </summary>
        [DllImport("coredll", SetLastError = true)]
        private static extern IntPtr LoadLibrary(string lpFileName);
        /// <summary>
        /// OpenGL SDL HW/SW Check Api Call
        /// </summary>
        [DllImport("coredll", SetLastError = true)]
        private static extern IntPtr GetProcAddress(IntPtr hModule, string procName);

        /// <summary>
        /// Stores current state
        /// </summary>
        static public bool ForceDesktopPos
        {
            // bool.Parse accepts True or False in any letter case and throws FormatException for
            // anything else, so a bad entry in global.ini fails when the property is read, not
            // when the file is loaded.
            get { return bool.Parse(values[FORCEDESKTOPPOS]); }
            set { values[FORCEDESKTOPPOS] = value.ToString(); }
        }

        /// <summary>
        /// Stores current state
        /// </summary>
        static public bool HapticFeedback
        {
            get { return bool.Parse(values[HAPTIC]); }
            set { values[HAPTIC] = value.ToString(); }
        }

        static public bool TrueType
        {
            get { return bool.Parse(values[TRUETYPE]); }
            set { values[TRUETYPE] = value.ToString(); }
        }

        /// <summary>
        /// This pair holds the value parsed by the first ShowFPS read, and later reads return it;
        /// the setter writes only the dictionary entry, which Save persists, and leaves the pair
        /// unchanged.
        /// </summary>
        private static bool cacheShowFPS = false;
        private static bool initCacheShowFPS = true;

        /// <summary>
        /// Stores current state
        /// </summary>
        static public bool ShowFPS
        {
            get 
            {
                if (initCacheShowFPS)
                {
                    initCacheShowFPS = false;
                    cacheShowFPS = bool.Parse(values[SHOWFPS]);
                }
                return cacheShowFPS; 
            }
            set 
            { 
                values[SHOWFPS] = value.ToString();
            }
        }

        // Stores current state
        private static bool cacheDirectDraw = true;
        private static bool initDirectDraw = true;

        static public bool UseDirectDraw
        {
            get
            {
                if (initDirectDraw)
                {
                    initDirectDraw = false;
                    // The stored flag is combined with the hardware probe, so when no driver was
                    // found the getter returns false even if the entry reads True.
                    cacheDirectDraw = bool.Parse(values[USEDIRECTDRAW] ) && IsHWAvailable;
                }
                return cacheDirectDraw;
            }
            set { values[USEDIRECTDRAW] = value.ToString(); }
        }

        static public bool GSensor
        {
            get { return bool.Parse(values[GSENSOR]); }
            set { values[GSENSOR] = value.ToString(); }
        }

        /// <summary>
        /// Zero marks the value as not yet parsed, so a stored friction of 0 is parsed again on
        /// every read.
        /// </summary>
        private static float friction = 0;

        static public float Friction
        {
            get 
            {
                if (friction == 0)
                    friction = System.Convert.ToSingle(values[FRICTION], Tools._NumberFormatInfo);
                return friction; 
            }
            set 
            { 
                values[FRICTION] = value.ToString(Tools._NumberFormatInfo); 
            }
        }

        private static float acceleration;

        static public float Acceleration
        {
            get
            {
                // The parsed value is kept in acceleration, but the getter returns a fresh parse
                // of the dictionary entry each time, so a value just set is returned at once.
                if (acceleration == 0)
                    acceleration = System.Convert.ToSingle(values[ACCELERATION], Tools._NumberFormatInfo);
                return System.Convert.ToSingle(values[ACCELERATION], Tools._NumberFormatInfo); 
            }
            set 
            { 
                values[ACCELERATION] = value.ToString(Tools._NumberFormatInfo); 
            }
        }

        static public int VibrateLed
        {
            // Integer entries are parsed with Convert.ToInt32 and no format provider, whereas the
            // float entries use Tools._NumberFormatInfo for both parsing and formatting.
            get { return System.Convert.ToInt32(values[VIBRATELED]); }
            set { values[VIBRATELED] = value.ToString(); }
        }

        static public int GSensorSensibility
        {
            get { return System.Convert.ToInt32(values[GSENSORSENS]); }
            set { values[GSENSORSENS] = value.ToString(); }
        }

        static public int MemoryPolicy
        {
            get { return System.Convert.ToInt32(values[MEMPOLICY]); }
            set { values[MEMPOLICY] = value.ToString(); }
        }

        static public bool DebugEnabled
        {
            get { return bool.Parse(values[DEBUGENABLED]); }
            set { values[DEBUGENABLED] = value.ToString(); }
        }

        /// <summary>
        /// Holds every setting in text form under the key names below; it also keeps any unknown
        /// keys read from global.ini, and Save writes those back as well.
        /// </summary>
        static private Dictionary<string,string> values;
        private static string TRUETYPE = "TrueType";
        private static string SHOWFPS = "ShowFPS";
        private static string USEDIRECTDRAW = "UseDirectDraw";
        private static string GSENSOR = "GSensor";
        private static string HAPTIC = "Haptic";
        private static string FRICTION = "Friction";
        private static string ACCELERATION = "Acceleration";
        private static string GSENSORSENS = "GSensorSensibility";
        private static string MEMPOLICY = "MemoryPolicy";
        private static string FORCEDESKTOPPOS = "ForceDesktopPos";
        private static string VIBRATELED = "VibrateLed";
        private static string DEBUGENABLED = "DebugEnabled";

        // Checks for HW OpenGL Availability
        private static bool isHWAvailable = false;
        public static bool IsHWAvailable 
        {
            get { return isHWAvailable; }
        }

        // Checks for HW OpenGL PreservedBuffers Availability
        private static bool isPreservedSwapAvailable = false;
        public static bool IsPreservedSwapAvailable
        {
            get { return isPreservedSwapAvailable; }
        }

        /// <summary>
        /// Static field initializers, including the key names, run before this body, so once values
        /// is created the setters below can write their entries.
        /// </summary>
        static GlobalSettings()
        {
            values = new Dictionary<string,string>();
            // The library is loaded only to test for an OpenGL ES driver; a zero handle leaves
            // both hardware flags false.
            IntPtr dllHandle = LoadLibrary("libgles_cm.dll");
            if (dllHandle != IntPtr.Zero)
            {
                // OpenGL SDL HW Check. Not always eglIsSurfaceAttribSupportedKHR available, so check for eglSurfaceAttrib
                isHWAvailable = true;
                IntPtr procedureHandle = GetProcAddress(dllHandle, "eglSurfaceAttrib");
                isPreservedSwapAvailable = (procedureHandle != IntPtr.Zero);
            }
            else
            {
                System.Diagnostics.Debug.WriteLine("OpenGL driver not found... Hardware acceleration will not be available.");
            }

            // Default Values
            TrueType = true;
            // Defaults go through the setters so that every key exists before the file is read;
            // for example, Friction stores 1.18f as text and VibrateLed stores "-1". Entries in
            // the file then replace them.
            ShowFPS = false;
            ForceDesktopPos = false;
            MemoryPolicy = 10;
            VibrateLed = -1;
            GSensor = false;
            HapticFeedback = false;
            Friction = 1.18f;
            Acceleration = 5.0f;
            GSensorSensibility = 5;
            DebugEnabled = false;
            
            UseDirectDraw = IsHWAvailable;
            
            string path = Tools.lpath + @"\global.ini";
            // When the file is missing the defaults stay in effect, and nothing is written until
            // Save is called.
            if (System.IO.File.Exists(path))
            {
                // The file is read as UTF-16 (Encoding.Unicode), the same encoding Save writes.
                StreamReader sr = new StreamReader(path, Encoding.Unicode);
                while (!sr.EndOfStream)
                {
                    string line = sr.ReadLine();
                    // A line must split into exactly two tokens: GSensor=True sets
                    // values["GSensor"] to "True", while a=b=c or a blank line is skipped. Keys
                    // and values are not trimmed, and a repeated key keeps its last value.
                    string[] tokens = line.Split('=');
                    if (tokens.Length == 2)
                    {
                        values[tokens[0]] = tokens[1];
                    }
                }
                sr.Close();
            }
        }

        /// <summary>
        /// Overwrites global.ini with one key=value line per dictionary entry, including defaults
        /// and unknown keys loaded earlier, in the dictionary's enumeration order.
        /// </summary>
        public static void Save()
        {
            string path = Tools.lpath + @"\global.ini";
            StreamWriter sw = new StreamWriter(path,false, Encoding.Unicode);
            
            foreach (string key in values.Keys)
            {
                sw.WriteLine( key + "="+values[key] );
            }
            
            sw.Close();
        }
    }
}
