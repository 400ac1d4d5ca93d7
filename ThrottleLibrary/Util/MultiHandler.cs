using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Xml;

namespace ThrottleLibrary.Util
{
    /// <summary>
    /// Texts of a setup in the user's language, for "#L:key#". A setup keeps them in
    /// lang\&lt;language&gt;.xml (two letters, e.g. "es") as &lt;param name="key" value="text"/&gt;,
    /// with lang\default.xml for the languages it lacks. A key found nowhere gives itself.
    /// </summary>
    public class MultiHandler
    {
        private static Dictionary<string, Dictionary<string, string>> texts = new Dictionary<string, Dictionary<string, string>>();

        public static string Get(string key, string configPath)
        {
            Dictionary<string, string> t;
            lock (texts)
            {
                if (!texts.TryGetValue(configPath, out t))
                {
                    t = Load(configPath + "\\lang\\" + CultureInfo.CurrentUICulture.TwoLetterISOLanguageName + ".xml");
                    if (t == null) t = Load(configPath + "\\lang\\default.xml");
                    if (t == null) t = new Dictionary<string, string>();
                    texts[configPath] = t;
                }
            }
            string s;
            return t.TryGetValue(key, out s) ? s : key;
        }

        private static Dictionary<string, string> Load(string file)
        {
            if (!System.IO.File.Exists(file)) return null;
            Dictionary<string, string> t = new Dictionary<string, string>();
            try
            {
                XmlDocument doc = new XmlDocument();
                doc.Load(file);
                foreach (XmlNode n in doc.GetElementsByTagName("param"))
                {
                    t[n.Attributes["name"].InnerText] = n.Attributes["value"].InnerText;
                }
            }
            catch (Exception ex)
            {
                Debug.WriteLine("" + ex, "Exception");
            }
            return t;
        }
    }
}
