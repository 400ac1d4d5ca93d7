/*
 * A dynamic group inside a row: contacts with photos, a folder, running apps or recent apps. The
 * XML tag name picks the kind through the static names list, whose positions match the GRUPO
 * constants. load reads whatever attributes are present. save writes only the attributes relevant
 * to that kind, plus the name, so attributes that don't belong to the kind are dropped.
 */
using System;
using System.Collections.Generic;
using System.Xml;

namespace Config.Elements
{
    public class Group : Elemento
    {
        public List<string> exclude = new List<string>();
        /// <summary>
        /// Filled from a comma-separated attribute, so "a,b" becomes two entries.
        /// </summary>
        public List<string> categoryfilter = new List<string>();
        public bool recursive = false;
        public bool showcategories = false;
        public float zoom = 1f;
        public string path = "";
        public int height = 80;
        public int width = 60;
        public string name = "Group unnamed";
        /// <summary>
        /// Zero means no limit: save writes max only when it is positive.
        /// </summary>
        public int max = 0;
        public int tipo = 0;

        /// <summary>
        /// Each constant is the index of its tag in names, so names[tipo] gives the element name.
        /// The order of the Add calls in the static constructor must stay in step with these
        /// values.
        /// </summary>
        public const int GRUPOCONTACTOS = 0;
        public const int GRUPOFICHEROS = 1;
        public const int GRUPOENEJECUCION = 2;
        public const int GRUPOULTIMAS = 3;
        private static List<string> names = new List<string>();

        static Group()
        {
            names.Add("allcontactswithphoto");
            names.Add("folder");
            names.Add("runningapps");
            names.Add("lastapps");
        }

        public override void load(XmlNode xn)
        {
            // IndexOf returns -1 for an unknown tag. Row only creates Groups for the four listed
            // tags, so a group loaded through Row always gets a valid index.
            this.tipo = getType(xn.Name);
            foreach (XmlAttribute xa in xn.Attributes)
            {
                if (xa.Name.Equals("name"))
                    this.name = xa.Value;
                if (xa.Name.Equals("path"))
                    this.path = xa.Value;
                if (xa.Name.Equals("zoom"))
                    this.zoom = float.Parse(xa.Value,Config._NumberFormatInfo);
                if (xa.Name.Equals("width"))
                    this.width = int.Parse(xa.Value);
                if (xa.Name.Equals("height"))
                    this.height = int.Parse(xa.Value);
                if (xa.Name.Equals("recursive"))
                    this.recursive = bool.Parse(xa.Value);
                if (xa.Name.Equals("showcategories"))
                    this.showcategories = bool.Parse(xa.Value);
                // Adds to the list rather than replacing it, so entries pile up if load runs more
                // than once.
                if (xa.Name.Equals("categoryfilter"))
                    this.categoryfilter.AddRange(xa.Value.Split(','));
                if (xa.Name.Equals("max"))
                    this.max = int.Parse(xa.Value);
            }
            foreach (XmlNode n in xn.ChildNodes)
            {
                if (n.Name.Equals("exclude"))
                {
                    // Each exclude child must carry a name attribute.
                    this.exclude.Add(n.Attributes["name"].Value);
                }
            }
        }

        public static int getType(string s)
        {
            return Group.names.IndexOf(s);
        }
        
        public override XmlElement save(XmlDocument doc)
        {
            XmlElement output = doc.CreateElement(names[this.tipo]);
            switch (this.tipo)
            {
                case GRUPOCONTACTOS: 
                    // Joins the filter with commas: ["a","b"] gives "a,b,", and the trailing comma
                    // is then cut to leave "a,b".
                    string categories = "";
                    foreach(string cat in this.categoryfilter)
                    {
                        categories += cat +",";
                    }
                    if (categories.Length > 0)
                        if (categories[categories.Length-1]==',')
                            categories = categories.Substring(0,categories.Length-1);
                    // An empty filter leaves the attribute out entirely.
                    if (categories.Length > 0)
                        output.SetAttribute("categoryfilter", categories);
                    output.SetAttribute("height", this.height.ToString());
                    output.SetAttribute("width", this.width.ToString());
                    if (this.max > 0)
                        output.SetAttribute("max", this.max.ToString());
                    output.SetAttribute("showcategories", this.showcategories.ToString());
                break;
                // Running apps: zoom plus one exclude child per excluded name.
                case GRUPOENEJECUCION:
                    output.SetAttribute("zoom", this.zoom.ToString(Config._NumberFormatInfo));
                    foreach(string ex in this.exclude)
                    {
                        XmlElement excl = doc.CreateElement("exclude");
                        excl.SetAttribute("name",ex);
                        output.AppendChild(excl);
                    }
                break;
                // path and recursive are written only for folders; other kinds lose them on save.
                case GRUPOFICHEROS:
                    output.SetAttribute("zoom",this.zoom.ToString(Config._NumberFormatInfo));
                    output.SetAttribute("path",this.path);
                    output.SetAttribute("recursive",this.recursive.ToString());
                break;
                case GRUPOULTIMAS:
                    output.SetAttribute("zoom", this.zoom.ToString(Config._NumberFormatInfo));
                    break;
                
            }
            // Written after the switch, so every kind gets it.
            output.SetAttribute("name",this.name);
            return output;
        }

        public override string ToString()
        {
            return this.name;
        }
    }
}
