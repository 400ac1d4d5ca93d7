/*
 * A row of elements on a page. load reads the layout attributes, then turns each known child tag
 * into the matching Elemento subclass, keeping document order. save(XmlElement, XmlDocument)
 * writes the attributes and each element's own output onto an element supplied by the caller.
 * save(XmlDocument) is virtual, which lets Footer change the tag and drop empty rows.
 */
using System;
using System.Collections.Generic;
using System.Xml;

namespace Config.Elements
{
    public class Row
    {
        public string name = "unnamed";
        public bool scrollable = true;
        /// <summary>
        /// Read from and written to the rows attribute.
        /// </summary>
        public int rows = 1;
        public string skin = "";
        public int marginX = 0;
        public int marginY = 0;
        public List<Elemento> elementos = new List<Elemento>();


        public void load(XmlNode xn)
        {
            foreach (XmlAttribute xa in xn.Attributes)
            {
                if (xa.Name.Equals("name"))
                    this.name = xa.Value;
                if (xa.Name.Equals("marginX"))
                    this.marginX = int.Parse(xa.Value);
                if (xa.Name.Equals("marginY"))
                    this.marginY = int.Parse(xa.Value);
                if (xa.Name.Equals("rows"))
                    this.rows = int.Parse(xa.Value);
                // The attribute in the XML is named scrollenabled, not scrollable.
                if (xa.Name.Equals("scrollenabled"))
                    this.scrollable = bool.Parse(xa.Value);
                if (xa.Name.Equals("skin"))
                {
                    this.skin = xa.Value;
                    // Cuts at the first backslash and then at the first slash, so both
                    // "skins\\dark" and "skins/dark" become "dark". A value with neither separator
                    // stays whole.
                    this.skin = this.skin.Substring(this.skin.IndexOf("\\") + 1);
                    this.skin = this.skin.Substring(this.skin.IndexOf("/") + 1);
                }
            }
            foreach (XmlNode n in xn.ChildNodes)
            {
                // icon and clock are tested with separate ifs, and the other tags form one else-if
                // chain. Each tag still matches only one branch, so a child yields at most one
                // element, and unknown tags are skipped.
                if (n.Name.Equals("icon"))
                {
                    this.elementos.Add(new Icon());
                    this.elementos[this.elementos.Count-1].load(n);
                }
                if (n.Name.Equals("clock"))
                {
                    this.elementos.Add(new Clock());
                    this.elementos[this.elementos.Count-1].load(n);
                }
                if (n.Name.Equals("text"))
                {
                    this.elementos.Add(new Text());
                    this.elementos[this.elementos.Count - 1].load(n);
                }
                else if (n.Name.Equals("separator"))
                {
                    this.elementos.Add(new Separator());
                    this.elementos[this.elementos.Count - 1].load(n);
                }
                else if (n.Name.Equals("folder"))
                {
                    // All four group tags create a Group; Group.load reads the tag name to pick
                    // its kind.
                    this.elementos.Add(new Group());
                    this.elementos[this.elementos.Count-1].load(n);
                }
                else if (n.Name.Equals("allcontactswithphoto"))
                {
                    this.elementos.Add(new Group());
                    this.elementos[this.elementos.Count - 1].load(n);
                }
                else if (n.Name.Equals("runningapps"))
                {
                    this.elementos.Add(new Group());
                    this.elementos[this.elementos.Count - 1].load(n);
                }
                else if (n.Name.Equals("lastapps"))
                {
                    this.elementos.Add(new Group());
                    this.elementos[this.elementos.Count - 1].load(n);
                }
            }
        }

        public XmlElement save(XmlElement output,XmlDocument doc)
        {
            output.SetAttribute("name", this.name);
            output.SetAttribute("marginX", this.marginX.ToString());
            output.SetAttribute("marginY", this.marginY.ToString());
            output.SetAttribute("rows", this.rows.ToString());
            // Only non-empty skins are written, with the prefix restored, so a skin read from
            // "skins/dark" is written back as "skins\\dark".
            if(this.skin != null && this.skin.Length >0)
                output.SetAttribute("skin", "skins\\" + this.skin);
            output.SetAttribute("scrollenabled", this.scrollable.ToString());
            foreach (Elemento elem in this.elementos)
            {
                output.AppendChild(elem.save(doc));
            }
            return output;
        }

        public virtual XmlElement save(XmlDocument doc)
        {
            XmlElement output = doc.CreateElement("row");
            return this.save(output,doc);
        }

        public override string ToString()
        {
            return this.name;
        }
    }
}
