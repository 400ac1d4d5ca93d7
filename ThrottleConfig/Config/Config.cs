/*
 * Reads and writes the launcher's XML settings file. A Config holds the global parameters plus the
 * page tree. loadConfig reads the file at configpath and copies each recognised param into a
 * field. It then builds one Page for every page element and a Footer from the footer element. save
 * builds a new XmlDocument with the same layout (root, then configuration with its params, then
 * the pages, then an optional footer) and returns it without writing it to disk. Floats are parsed
 * and printed through the shared dot-separator format, so a value such as 1.5 round-trips on any
 * device culture.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.IO;
using Config.Elements;
using System.Windows.Forms;

namespace Config
{
    public class Config
    {
        /// <summary>
        /// Number format with "." as the decimal separator, also used by Group for every float it
        /// reads or writes. With it, "0.8" parses the same way on a locale whose default separator
        /// is a comma.
        /// </summary>
        public static System.Globalization.NumberFormatInfo _NumberFormatInfo;
        static Config()
        { 
            _NumberFormatInfo = new System.Globalization.NumberFormatInfo();
            _NumberFormatInfo.NumberDecimalSeparator = ".";
        }
        /// <summary>
        /// Filled by loadConfig in document order. The list is never cleared, so calling loadConfig
        /// twice on one instance appends a second copy of every page.
        /// </summary>
        public List<Page> pages = new List<Page>();
        public float speedinitmultiply = 1f;
        public float speeddecreaserate = 1f;
        public int status = 1;
        public bool appear = true;
        public bool screenshot = true;
        public Footer footer;
        public string skin = "";
        public string configpath = "";

        public Config(string configpath)
        {
            this.configpath = configpath;
        }

        public void loadConfig()
        {
            // Throws if the file cannot be opened. The finally block below closes the stream even
            // when the XML fails to parse.
            FileStream f = new FileStream(configpath,FileMode.Open);
            XmlDocument doc = new XmlDocument();
            // With no resolver, external references such as DTDs are not fetched while parsing.
            doc.XmlResolver = null;
            try
            {
                doc.LoadXml(new StreamReader(f).ReadToEnd());
            }
            finally
            {
                f.Close();
            }
            // Only the first configuration element is read; any later one is ignored.
            XmlNodeList xn = doc.GetElementsByTagName("configuration")[0].ChildNodes;//Esto carga los parametros de configuracion
            foreach (XmlNode n in xn)
            {
                if (n.Name.Equals("param"))
                {
                    // Every param needs both name and value attributes. Unknown names are skipped,
                    // and a malformed number or boolean throws out of loadConfig.
                    if (n.Attributes["name"].InnerText.Equals("speedinitmultiply"))
                    {
                        this.speedinitmultiply = float.Parse(n.Attributes["value"].InnerText,_NumberFormatInfo);
                    }
                    else if (n.Attributes["name"].InnerText.Equals("speeddecreaserate"))
                    {
                        this.speeddecreaserate = float.Parse(n.Attributes["value"].InnerText,_NumberFormatInfo);
                    }
                    else if (n.Attributes["name"].InnerText.Equals("appear"))
                    {
                        this.appear = bool.Parse(n.Attributes["value"].InnerText);
                    }
                    else if (n.Attributes["name"].InnerText.Equals("screenshot"))
                    {
                        this.screenshot = bool.Parse(n.Attributes["value"].InnerText);
                    }
                    else if (n.Attributes["name"].InnerText.Equals("skin"))
                    {
                        this.skin = n.Attributes["value"].InnerText;
                        // Drops everything up to and including the first backslash, so
                        // "skins\\dark" becomes "dark". With no backslash, IndexOf gives -1 and
                        // the whole value is kept. save puts the prefix back.
                        this.skin = this.skin.Substring(this.skin.IndexOf("\\")+1);
                    }
                    else if (n.Attributes["name"].InnerText.Equals("status"))
                    {
                        this.status = int.Parse(n.Attributes["value"].InnerText);
                    }
                }
            }// Aqui termina la carga de datos de configuracion

            // GetElementsByTagName searches the whole document, not just the root's direct
            // children.
            foreach (XmlNode n in doc.GetElementsByTagName("page"))
            {
                pages.Add(new Page());
                pages[pages.Count - 1].load(n);
            }

            // A default empty Footer exists even when the file has none. If there are several
            // footer elements, the last one wins.
            this.footer = new Footer();
            foreach (XmlNode n in doc.GetElementsByTagName("footer"))
            {
                this.footer = new Footer();
                this.footer.load(n);
            }            
        }

        public XmlDocument save()
        {
            XmlDocument doc = new XmlDocument();
            //(1) the xml declaration is recommended, but not mandatory
            XmlNode xmlnode = doc.CreateXmlDeclaration("1.0", "utf-8", null);
            doc.AppendChild(xmlnode);

            doc.AppendChild(doc.CreateElement("root"));
            XmlElement root = doc.DocumentElement;

            XmlElement configuration = doc.CreateElement("configuration");
            root.AppendChild(configuration);

            XmlElement xparam = doc.CreateElement("param");
            xparam.SetAttribute("name", "screenshot");
            xparam.SetAttribute("value", this.screenshot.ToString());
            configuration.AppendChild(xparam);

            xparam = doc.CreateElement("param");
            xparam.SetAttribute("name", "appear");
            xparam.SetAttribute("value", this.appear.ToString());
            configuration.AppendChild(xparam);

            xparam = doc.CreateElement("param");
            xparam.SetAttribute("name", "skin");
            // Restores the prefix removed on load, so a skin of "dark" is written as
            // "skins\\dark".
            xparam.SetAttribute("value", "skins\\"+this.skin);
            configuration.AppendChild(xparam);

            xparam = doc.CreateElement("param");
            xparam.SetAttribute("name", "speeddecreaserate");
            xparam.SetAttribute("value", this.speeddecreaserate.ToString(_NumberFormatInfo));
            configuration.AppendChild(xparam);

            xparam = doc.CreateElement("param");
            xparam.SetAttribute("name", "speedinitmultiply");
            xparam.SetAttribute("value", this.speedinitmultiply.ToString(_NumberFormatInfo));
            configuration.AppendChild(xparam);


            xparam = doc.CreateElement("param");
            xparam.SetAttribute("name", "status");
            xparam.SetAttribute("value", this.status.ToString());
            configuration.AppendChild(xparam);

            foreach (Page p in pages)
            {
                root.AppendChild(p.save(doc));
            }
            // Footer.save returns null when the footer has no elements, so an empty footer is left
            // out of the output.
            if (this.footer != null)
            {
                XmlElement footer = this.footer.save(doc);
                if (footer != null)
                    root.AppendChild(footer);
            }
            return doc;
        }
    }
}
