/*
 * A named separator between row elements. Only the name attribute is kept, and save always writes
 * it, even when empty.
 */
using System;
using System.Xml;

namespace Config.Elements
{
    public class Separator : Elemento
    {
        public string name = "";

        public override void load(XmlNode xn)
        {
            foreach (XmlAttribute xa in xn.Attributes)
            {
                if (xa.Name.Equals("name"))
                    this.name = xa.Value;
            }
        }

        public override XmlElement save(XmlDocument doc)
        {
            XmlElement output = doc.CreateElement("separator");
            output.SetAttribute("name", this.name);
            return output;
        }

        public override string ToString()
        {
            return this.name;
        }
    }
}
