using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Xml;
using ThrottleLibrary.Util;

namespace ThrottleLibrary.Componentes.AppDB
{
    /// <summary>
    /// The applications the launcher knows, kept in apps.xml beside the library as
    /// &lt;apps&gt;&lt;app .../&gt;&lt;/apps&gt;. apps is keyed by executable path, categories by
    /// full category name; every app is in "all".
    /// </summary>
    public class AppDB
    {
        public delegate void AppDBChangedEventHandler();

        private static AppDB instance = null;

        public Hashtable categories = new Hashtable();
        public Dictionary<string, App> apps = new Dictionary<string, App>();

        private AppDB()
        {
            categories["all"] = new Category("all");
        }

        public static AppDB GetInstance()
        {
            lock (typeof(AppDB))
            {
                if (instance == null)
                {
                    // The apps read from the file ask GetInstance for the default folders, so the
                    // instance is set before loading.
                    instance = new AppDB();
                    instance.load();
                }
                return instance;
            }
        }

        private static string GetFile()
        {
            return Tools.lpath + "\\apps.xml";
        }

        /// <summary>
        /// A missing or unreadable file leaves the database empty; a bad app entry is skipped.
        /// </summary>
        private void load()
        {
            XmlDocument xd = new XmlDocument();
            try
            {
                xd.Load(GetFile());
            }
            catch (Exception ex)
            {
                Debug.WriteLine("" + ex, "Exception");
                return;
            }
            foreach (XmlNode xn in xd.GetElementsByTagName("app"))
            {
                try
                {
                    addApp(new App(xn));
                }
                catch (Exception ex)
                {
                    Debug.WriteLine("" + ex, "Exception");
                }
            }
        }

        /// <summary>
        /// Writes every app of "all".
        /// </summary>
        public void save()
        {
            XmlDocument xd = new XmlDocument();
            xd.AppendChild(xd.CreateXmlDeclaration("1.0", "utf-8", null));
            XmlElement root = xd.CreateElement("apps");
            xd.AppendChild(root);
            foreach (App app in ((Category)categories["all"]).apps.Values)
            {
                root.AppendChild(app.GetAppNode(xd));
            }
            xd.Save(GetFile());
        }

        /// <summary>
        /// Puts the app in each of its categories, making the ones not seen yet. An app without an
        /// executable path is kept in its categories only.
        /// </summary>
        public void addApp(App app)
        {
            if (app.GetExec() != null)
            {
                apps[app.GetExec()] = app;
            }
            foreach (string cat in app.GetCategories())
            {
                if (cat.Length == 0) continue;
                Category c = (Category)categories[cat];
                if (c == null)
                {
                    c = new Category(cat);
                    categories[cat] = c;
                }
                c.addApp(app);
            }
        }

        /// <summary>
        /// Removes this very app wherever it is, even when its name, path or categories changed
        /// since it was added.
        /// </summary>
        public void removeApp(App app)
        {
            foreach (string key in new List<string>(apps.Keys))
            {
                if (apps[key] == app) apps.Remove(key);
            }
            foreach (Category c in categories.Values)
            {
                foreach (object key in new ArrayList(c.apps.Keys))
                {
                    if (c.apps[key] == app)
                    {
                        c.apps.Remove(key);
                        c.RaiseChange();
                    }
                }
            }
        }

        /// <summary>
        /// Adds the start menu's shortcuts not known yet; a shortcut in a subfolder goes to the
        /// category of that folder ("Games", "Games/Cards").
        /// </summary>
        public void ImportFromSM()
        {
            ImportDir(new DirectoryInfo(PlatformAPIs.getPath(2)), "all");
        }

        private void ImportDir(DirectoryInfo di, string category)
        {
            if (!di.Exists) return;
            foreach (FileInfo fi in di.GetFiles("*.lnk"))
            {
                if (!apps.ContainsKey(fi.FullName))
                {
                    App app = App.CreateNewApp(fi, category);
                    app.Imported = true;
                    addApp(app);
                }
            }
            foreach (DirectoryInfo sub in di.GetDirectories())
            {
                ImportDir(sub, category == "all" ? sub.Name : category + "/" + sub.Name);
            }
        }

        /// <summary>
        /// The start menu's programs folder: an app named X defaults to the shortcut X.lnk there.
        /// </summary>
        public string GetLnkDir()
        {
            return PlatformAPIs.getPath(2) + "\\";
        }

        /// <summary>
        /// The launcher's icon folder: an app named X defaults to the icon X.png there.
        /// </summary>
        public string GetPngDir()
        {
            return Tools.lpath + "\\png\\";
        }
    }
}
