/*
 * Shared static helpers for theme loading. They provide a per-name Skin cache, parsers for colour
 * and font strings, expansion of #$CODE# placeholders in paths, a cached list of storage-card
 * folders, and the conversion of theme XML nodes into components and groups. The static
 * constructor sets a '.' decimal separator and records the assembly directory in lpath before any
 * helper runs. Skin's constructor relies on ParsePath, getColorFromString and getFontFromString,
 * while GetSkin builds each Skin at most once per name.
 */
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
        /// <summary>
        /// Maps a skin name to its loaded Skin. The lock is taken only around the check-and-add.
        /// </summary>
        private static Hashtable htSkins = new Hashtable();
        public static System.Globalization.NumberFormatInfo _NumberFormatInfo = new System.Globalization.NumberFormatInfo();
        
        public static string lpath = null; //static First Root path cached.
        private static List<String> SDCardFolder = null;

        /// <summary>
        /// Replaces ampersands only; every other character is returned unchanged.
        /// </summary>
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
            // Fixes '.' as the decimal separator in _NumberFormatInfo, whatever the device
            // culture.
            _NumberFormatInfo.NumberDecimalSeparator = ".";

            // The CodeBase URI is converted to a local path first, so lpath holds a plain
            // directory name.
            lpath = Path.GetDirectoryName(new Uri(System.Reflection.Assembly.GetExecutingAssembly().GetName().CodeBase).LocalPath);
        }
        
        /// <summary>
        /// The lock makes the check and the add one step, so concurrent callers asking for the same
        /// name build at most one Skin. The lookup after the lock runs unlocked and returns null
        /// when building the Skin threw.
        /// </summary>
        public static Skin GetSkin(String name)
        {
            try
            {
                //since it is possible to create the gui in a thread ... 
                lock (htSkins)
                {
                    if (!htSkins.ContainsKey(name))
                    {
                        // A Skin reports its own load errors and is still cached, so a broken skin
                        // is not rebuilt on the next request.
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
                // Parses r,g,b, for example 255,128,0, and ignores any extra parts. Pure black
                // 0,0,0 becomes 1,1,1. A missing part, non-number or value outside 0 to 255 makes
                // the method return White.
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
            // Accepts size,style or family,size,style, and with three or more parts the first is
            // the family. For example, Tahoma,9,bold|italic gives a 9 pt bold italic Tahoma, and
            // 10,true gives a 10 pt bold default sans-serif font.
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
            // A non-numeric size or a missing style part throws to the caller.
            int size = int.Parse(vals[0 + o]);
            FontStyle st = FontStyle.Regular;
            // Style names are matched case-insensitively. In a list, an unknown name stops the
            // loop, and the flags combined so far are kept.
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
                    // A style that is not a FontStyle name is read as a boolean bold flag. Text
                    // that is neither throws to the caller.
                    st = (bool.Parse(vals[1 + o])) ? FontStyle.Bold : FontStyle.Regular;
                }
            }
            return new Font(ffname, size, st);
        }
        /// <summary>
        /// The list is built on the first call and never refreshed, so cards inserted later are not
        /// seen. A root entry counts only when it has both the Directory and Temporary attributes.
        /// </summary>
        public static List<String> GetSDCardForder()
        {
            //NOTE: CACHED: In this way it found the existing SDCard in the very first execution
            if (Tools.SDCardFolder == null)
            {
                //Prepare the SDCard cache.
                Tools.SDCardFolder = new List<string>();

                // Only the entries directly under the device root \ are scanned.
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

        /// <summary>
        /// Splits on '#' to find $ codes, then replaces each whole #$CODE# token in the full
        /// string. For example, #$PROGRAMS#\App becomes the getPath(2) folder followed by \App.
        /// Unknown codes and text without # come back unchanged.
        /// </summary>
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
                        // $THROTTLE expands to the assembly directory, the same value that lpath
                        // holds.
                        result = result.Replace("#$THROTTLE#", Path.GetDirectoryName(new Uri(System.Reflection.Assembly.GetExecutingAssembly().GetName().CodeBase).LocalPath));
                    }
                    else if (code.Equals("$THEME_BASE"))
                    {
                        // $THEME_BASE expands to Config.Current.path.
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

        /// <summary>
        /// Turns theme nodes into the components of container, in document order. Element names:
        /// icon, text, image, panel, separator, pagebreak, dummy, widget (name = its folder),
        /// widgets (name = comma list of widgets), allcontactswithphoto, and the groups folder,
        /// runningapps and lastapps, which go into groups and put their components and their dummy
        /// in the list. A node's x and y attributes place it (Free layout; a widget keeps its
        /// saved place). Other nodes (event, procedure, whitespace, comments) are skipped; a node
        /// that fails is left out.
        /// </summary>
        public static List<Componentes.AbsComponente> GetComponents(List<System.Xml.XmlNode> nodes, Componentes.Model.Container container, out List<Componentes.Grupos.IGrupo> groups)
        {
            List<Componentes.AbsComponente> ret = new List<Componentes.AbsComponente>();
            groups = new List<Componentes.Grupos.IGrupo>();
            // Each node is handled in its own try, so a failing node is logged and the following
            // nodes still load.
            foreach (System.Xml.XmlNode n in nodes)
            {
                try
                {
                    Componentes.AbsComponente c = null;
                    Componentes.Grupos.IGrupo g = null;
                    switch (n.Name)
                    {
                        case "icon": c = new Componentes.Icono(n, container); break;
                        case "text": c = new Componentes.Texto(n, container); break;
                        case "image": c = new Componentes.Imagen(n, container); break;
                        case "panel": c = new Componentes.Panel(n, container); break;
                        case "separator": c = new Componentes.Separator(n, container, null); break;
                        case "pagebreak": c = new Componentes.PageBreaker(); break;
                        case "dummy": c = new Componentes.Dummy(); break;
                        // A widget is built from its name attribute alone, and the node's other
                        // attributes are not passed.
                        case "widget": c = new Componentes.Widget(n.Attributes["name"].InnerText, container); break;
                        case "widgets":
                            // The group is loaded first, its widgets are added to the list, and
                            // the group object itself is added after them as a component.
                            Componentes.WidgetGroupDummy w = new Componentes.WidgetGroupDummy(n, container);
                            w.Load();
                            ret.AddRange(w.componentes);
                            c = w;
                            break;
                        // Contacts are added directly and c stays null, so this node gets no x/y
                        // placement of its own.
                        case "allcontactswithphoto": ret.AddRange(GetContacts(n, container)); break;
                        case "folder": g = new Componentes.Grupos.GrupoImagenes(n, container); break;
                        case "runningapps": g = new Componentes.Grupos.GrupoAppsExec(n, container); break;
                        case "lastapps": g = new Componentes.Grupos.GrupoRecientes(n, container); break;
                    }
                    // A group's components go into the list before its dummy. If placement below
                    // then throws, the group and its components stay recorded, and only the dummy
                    // is left out.
                    if (g != null)
                    {
                        groups.Add(g);
                        ret.AddRange(g.getComponentes());
                        c = g.getDummy();
                    }
                    if (c != null)
                    {
                        // A widget keeps the position it saved last.
                        if (n.Attributes["x"] != null && !(c is Componentes.Widget)) c.X = Config.Current.VGACompat * int.Parse(Config.Current.parse(n.Attributes["x"].InnerText));
                        if (n.Attributes["y"] != null && !(c is Componentes.Widget)) c.Y = Config.Current.VGACompat * int.Parse(Config.Current.parse(n.Attributes["y"].InnerText));
                        ret.Add(c);
                    }
                }
                catch (Exception e)
                {
                    Debug.WriteLine("" + e, "Exception loading " + n.Name);
                }
            }
            return ret;
        }

        /// <summary>
        /// One Contacto per contact that has a photo, width x height (60x80 unless given) each, at
        /// most max of them (0: all); the node's events (a click gets contactId) go to each.
        /// </summary>
        private static List<Componentes.AbsComponente> GetContacts(System.Xml.XmlNode n, Componentes.Model.Container container)
        {
            List<Componentes.AbsComponente> ret = new List<Componentes.AbsComponente>();
            // Uses the window's config for parsing and scaling, rather than Config.Current as
            // GetComponents does.
            Config config = container.Window.config;
            int width = 60;
            int height = 80;
            int max = 0;
            if (n.Attributes["width"] != null) width = int.Parse(config.parse(n.Attributes["width"].InnerText));
            if (n.Attributes["height"] != null) height = int.Parse(config.parse(n.Attributes["height"].InnerText));
            if (n.Attributes["max"] != null) max = int.Parse(config.parse(n.Attributes["max"].InnerText));
            Microsoft.WindowsMobile.PocketOutlook.OutlookSession os = new Microsoft.WindowsMobile.PocketOutlook.OutlookSession();
            foreach (Microsoft.WindowsMobile.PocketOutlook.Contact ct in os.Contacts.Items)
            {
                // max counts added contacts only, so contacts skipped for lacking a photo do not
                // use up the limit.
                if (max > 0 && ret.Count >= max) break;
                // The picture is fetched only to test whether a photo exists, and it is disposed
                // at once; Contacto receives the Contact itself.
                Image picture = ct.Picture;
                if (picture == null) continue;
                picture.Dispose();
                // Sizes scale by VGACompat, so the default 60x80 becomes 120x160 when VGACompat is
                // 2.
                Componentes.Contacto c = new Componentes.Contacto(ct, config.VGACompat * width, config.VGACompat * height, container);
                // Events are read from the node again for every contact.
                c.Events = Componentes.Events.Event.GetEvents(n, container.ListenerPool);
                ret.Add(c);
            }
            // The session is disposed only when the loop completes. An exception inside the loop
            // skips this line and reaches the catch in GetComponents.
            os.Dispose();
            return ret;
        }
    }
}
