/*
 * A Row written under a footer tag instead of row, and only when it holds at least one element.
 * Otherwise save returns null and Config skips it.
 */
using System.Xml;

namespace Config.Elements
{
    public class Footer : Row
    {
        public override XmlElement save(XmlDocument doc)
        {
            XmlElement output = null;
            if (this.elementos.Count > 0)
            {
                output = doc.CreateElement("footer");
                return this.save(output, doc);
            }
            
            return output;
        }
    }
}
