/*
 * A launchable icon, and the base class for Clock and Text. load copies each recognised attribute
 * into a field and leaves defaults for missing ones. save(XmlElement) writes these shared
 * attributes onto an element the caller created, so subclasses reuse it under their own tag name.
 */
using System;
using System.Xml;

namespace Config.Elements
{
    public class Icon : Elemento
    {
        public string name = "Icon unnamed";
        public string exec = "";
        public string _params = "";
        public string path = "";
        /// <summary>
        /// Zero means unset: save writes width and height only when they are positive.
        /// </summary>
        public int width =0 ;
        public int height = 0;
        /// <summary>
        /// Defaults to 1, and save writes it whenever positive. An icon loaded without rowspan
        /// therefore gains rowspan="1" on save.
        /// </summary>
        public int rowspan = 1;

        public override void load(XmlNode xn)
        {
            foreach (XmlAttribute xa in xn.Attributes)
            {
                if (xa.Name.Equals("width"))
                    this.width = int.Parse(xa.Value);
                if (xa.Name.Equals("height"))
                    this.height = int.Parse(xa.Value);
                if (xa.Name.Equals("rowspan"))
                    this.rowspan = int.Parse(xa.Value);
                if (xa.Name.Equals("name"))
                    this.name = xa.Value;
                if (xa.Name.Equals("exec"))
                    this.exec = xa.Value;
                if (xa.Name.Equals("params"))
                    this._params = xa.Value;
                if (xa.Name.Equals("path"))
                    this.path = xa.Value;
            }
        }

        public XmlElement save(XmlElement output)
        {
            // name, exec and path are always written, even when empty; params is written only when
            // non-empty.
            output.SetAttribute("name", this.name);
            output.SetAttribute("exec", this.exec);
            if (this.height > 0)
                output.SetAttribute("height", this.height.ToString());
            if (this.width > 0)
                output.SetAttribute("width", this.width.ToString());
            if (this.rowspan > 0)
                output.SetAttribute("rowspan", this.rowspan.ToString());
            if (this._params.Length > 0)
                output.SetAttribute("params", this._params);
            output.SetAttribute("path", this.path);
            return output;
        }

        public override XmlElement save(XmlDocument doc)
        {
            XmlElement output = doc.CreateElement("icon");
            save(output);
            return output;
        }

        public override string ToString()
        {
            return this.name;
        }
    }
}
