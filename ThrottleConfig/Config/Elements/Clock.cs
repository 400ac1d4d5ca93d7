/*
 * A clock entry: an Icon whose shared attributes are handled by the base class. It adds optional
 * colours for the hour, minute and second hands, read from child elements and written back only
 * when they were present.
 */
using System;
using System.Xml;

namespace Config.Elements
{
    public class Clock : Icon
    {
        /// <summary>
        /// Null means the matching child element was absent; save then omits that child.
        /// </summary>
        public string hour = null;
        public string minute = null;
        public string seconds = null;

        public override void load(XmlNode xn)
        {
            // Set before base.load so that a name attribute in the XML still overrides this
            // default.
            this.name = "clock";
            base.load(xn);

            foreach (XmlNode n in xn.ChildNodes)
            {
                if (n.Name.Equals("hours"))
                {
                    this.hour = n.Attributes["color"].InnerText;
                }
                if (n.Name.Equals("minutes"))
                {
                    this.minute = n.Attributes["color"].InnerText;
                }
                if (n.Name.Equals("seconds"))
                {
                    this.seconds = n.Attributes["color"].InnerText;
                }
            }
        }

        public override XmlElement save(XmlDocument doc)
        {
            XmlElement output = doc.CreateElement("clock");
            // Calls Icon.save(XmlElement) to write the common attributes before adding the hand
            // children.
            save(output);
            if (this.hour != null)
            {
                XmlElement h = doc.CreateElement("hours");
                h.SetAttribute("color", this.hour);
                output.AppendChild(h);
            }
            if (this.minute != null)
            {
                XmlElement min = doc.CreateElement("minutes");
                min.SetAttribute("color", this.minute);
                output.AppendChild(min);
            }
            if (this.seconds != null)
            {
                XmlElement sec = doc.CreateElement("seconds");
                sec.SetAttribute("color", this.seconds);
                output.AppendChild(sec);
            }
            return output;
        }

        public override string ToString()
        {
            return this.name;
        }
    }
}
