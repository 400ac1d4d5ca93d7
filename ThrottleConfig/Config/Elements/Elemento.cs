/*
 * Common base for row contents: each subclass reads itself from an XML node and writes itself back
 * as an element.
 */
using System.Xml;

namespace Config.Elements
{
    public abstract class Elemento
    {
        public abstract void load(XmlNode xn);
        public abstract XmlElement save(XmlDocument doc);
    }
}
