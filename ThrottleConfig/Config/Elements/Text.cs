/*
 * A text entry: an Icon with extra attributes for the text, its font and its margins. load lets
 * Icon read the shared attributes, then reads its own from the same attribute list. save writes
 * the Icon attributes first, then the text-specific ones, skipping those still at their defaults.
 */
using System;
using System.Xml;

namespace Config.Elements
{
    public class Text:Icon
    {
        public int leftmargin = 0;
        public int topmargin = 0;
        public int spacing = 0;
        /// <summary>
        /// Null means the attribute was absent; fontcolor and fonttype are written back only when
        /// non-null.
        /// </summary>
        public string text = null;
        public string fonttype = null;
        public string fontcolor = null;

        public override void load(XmlNode xn)
        {
            // A default name set before base.load, so an explicit name attribute replaces it.
            this.name = "text";
            base.load(xn);
            foreach(XmlAttribute xa in xn.Attributes)
            {
                if (xa.Name.Equals("leftmargin"))
                {
                    this.leftmargin  = int.Parse(xa.Value);
                }
                if (xa.Name.Equals("topmargin"))
                {
                    this.topmargin = int.Parse(xa.Value);
                }
                if (xa.Name.Equals("spacing"))
                {
                    this.spacing = int.Parse(xa.Value);
                }
                if (xa.Name.Equals("text"))
                {
                    this.text = xa.Value;
                }
                if (xa.Name.Equals("fonttype"))
                {
                    this.fonttype = xa.Value;
                }
                if (xa.Name.Equals("fontcolor"))
                {
                    this.fontcolor = xa.Value;
                }
            }
        }

        public override XmlElement save(XmlDocument doc)
        {
            XmlElement output = doc.CreateElement("text");
            save(output);
            // text is written unconditionally, unlike the font attributes below.
            output.SetAttribute("text", this.text);
            if(this.fontcolor != null)
                output.SetAttribute("fontcolor", this.fontcolor);
            if(this.fonttype  != null)
                output.SetAttribute("fonttype", this.fonttype);
            // Zero margins and spacing count as unset and are omitted, so an explicit 0 in the
            // file is not written back.
            if (this.leftmargin != 0)
                output.SetAttribute("leftmargin", this.leftmargin.ToString());
            if (this.topmargin != 0)
                output.SetAttribute("topmargin", this.topmargin.ToString());
            if (this.spacing != 0)
                output.SetAttribute("spacing", this.spacing.ToString());
            return output;
        }

        public override string ToString()
        {
            return this.name;
        }
    }
}
