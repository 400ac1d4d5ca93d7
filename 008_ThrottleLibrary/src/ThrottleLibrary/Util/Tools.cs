using System;
using System.Collections.Generic;
using System.Collections;
using System.Windows.Forms;
using System.IO;
using System.Drawing;
using System.Diagnostics;

namespace ThrottleLibrary.Util
{
    public class Tools
    {
        private static Hashtable htSkins = new Hashtable();
        public static System.Globalization.NumberFormatInfo _NumberFormatInfo = new System.Globalization.NumberFormatInfo();
        
        public static string lpath = null; //static First Root path cached.
        private static List<String> SDCardFolder = null;

        public static string escapeXML(string s)
        {
            if (s.IndexOf("&") >= 0)
            {
                return s.Replace("&", "&amp;");
            }
            return s;
        }

        static Tools()
        {
            _NumberFormatInfo.NumberDecimalSeparator = ".";

            lpath = Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().GetName().CodeBase);
        }
        
        public static Skin GetSkin(String name)
        {
            try
            {
                //since it is possible to create the gui in a thread ... 
                lock (htSkins)
                {
                    if (!htSkins.ContainsKey(name))
                    {
                        htSkins.Add(name, new Skin(name));
                    }
                }
            }
            catch (Exception)
            {
                //thread throws exception if we check hastable containment
            }
            return ((Skin)htSkins[name]);
        }

        public static Color getColorFromString(string s)
        {
            try
            {
                string[] vals = s.Split(',');
                int r = int.Parse(vals[0]);
                int g = int.Parse(vals[1]);
                int b = int.Parse(vals[2]);
                if (r == 0 && g == 0 && b == 0)
                {
                    r = 1;
                    g = 1;
                    b = 1;
                }
                return Color.FromArgb(r, g, b);
            }
            catch (Exception)
            {
                Debug.WriteLine("Incorrect color string: '" + s + "'");
                return Color.White;
            }
        }
        public static Font getFontFromString(string s)
        {
            Font result = null;
            string[] vals = s.Split(',');
            FontFamily ff = FontFamily.GenericSansSerif;
            string ffname = ff.Name;
            ff.Dispose();

            int o = 0;
            if (vals.Length >= 3)
            {
                ffname = vals[0];
                o = 1;
            }
            int size = int.Parse(vals[0 + o]);
            FontStyle st = FontStyle.Regular;
            if (vals[1 + o].IndexOf('|') > 0)
            {
                //It is something like "bold|italic"
                try
                {
                    foreach (string stw in vals[1 + o].Split('|'))
                    {
                        st = st | (FontStyle)Enum.Parse(typeof(FontStyle), stw, true);
                    }
                }
                catch (Exception)
                {
                    System.Diagnostics.Debug.WriteLine("Error parsing style for " + s);
                }               
            }
            else
            {
                //Old Style
                try
                {
                    st = (FontStyle)Enum.Parse(typeof(FontStyle), vals[1 + o], true);
                }
                catch (Exception)
                {
                    st = (bool.Parse(vals[1 + o])) ? FontStyle.Bold : FontStyle.Regular;
                }
            }
            result = new Font(ffname, (float)size, st);
            return result;
        }
        public static List<String> GetSDCardForder()
        {
            //NOTE: CACHED: In this way it found the existing SDCard in the very first execution
            if (Tools.SDCardFolder == null)
            {
                //Prepare the SDCard cache.
                Tools.SDCardFolder = new List<string>();

                DirectoryInfo dir = new DirectoryInfo("\\");
                FileSystemInfo[] sysList = dir.GetFileSystemInfos();
                foreach (FileSystemInfo sf in sysList)
                {
                    //Temporary | Directory
                    if ((sf.Attributes & (FileAttributes.Directory | FileAttributes.Temporary)) == (FileAttributes.Directory | FileAttributes.Temporary))
                    {
                        Tools.SDCardFolder.Add(sf.FullName);
                    }
                }
            }
            return Tools.SDCardFolder;
        }

        public static string ParsePath(string pth)
        {
            string result = pth;
            foreach (string code  in pth.Split('#'))
            {
                //See the documentation
                if (code.Length > 0 && code[0] == '$')
                {
                    if (code.Equals("$PROGRAMS"))
                    {
                        result = result.Replace("#$PROGRAMS#", PlatformAPIs.getPath(2));
                    }
                    else if (code.Equals("$WINDOWS"))
                    {
                        result = result.Replace("#$WINDOWS#", PlatformAPIs.getPath(36));
                    }
                    else if (code.Equals("$THROTTLE"))
                    {
                        result = result.Replace("#$THROTTLE#", Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().GetName().CodeBase));
                    }
                    else if (code.Equals("$THEME_BASE"))
                    {
                        result = result.Replace("#$THEME_BASE#", Config.Current.path);
                    }
                    else if (code.Equals("$PROGRAMFILES"))
                    {
                        result = result.Replace("#$PROGRAMFILES#", PlatformAPIs.getPath(38));
                    }
                }
            }
            return result;
        }
    }
}
