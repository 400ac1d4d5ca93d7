/*
 * One launcher page: a name, a startup flag and an ordered list of rows read from its row
 * children. save writes the same structure back, saving each row through Row.save.
 */
using System;
using System.Collections.Generic;
using System.Xml;

namespace Config.Elements
{
    public class Page
    {
        public List<Row> rows = new List<Row>();
        public string name = "";
        public bool loadonstartup = true;
        
        public void load(XmlNode xn)
        {
            foreach (XmlAttribute xa in xn.Attributes)
            {
                if (xa.Name.Equals("name"))
                    this.name = xa.Value;
                if (xa.Name.Equals("loadonstartup"))
                    this.loadonstartup = bool.Parse(xa.Value);
            }
            foreach (XmlNode n in xn.ChildNodes)
            {
                // Child elements other than row are ignored here.
                if (n.Name.Equals("row"))
                {
                    this.rows.Add(new Row());
                    this.rows[this.rows.Count - 1].load(n);
                }
            }
        }

        public XmlElement save(XmlDocument doc)
        {
            XmlElement output = doc.CreateElement("page");
            output.SetAttribute("name", this.name);
            // bool.ToString writes "True" or "False", which bool.Parse reads back on the next
            // load.
            output.SetAttribute("loadonstartup", this.loadonstartup.ToString());
            foreach (Row row in this.rows)
            {
                output.AppendChild(row.save(doc));
            }
            return output;
        }

        public override string ToString()
        {
            return this.name;
        }
    }
}
