/*
 * Keeps one shared XmlDocument that owns the nodes made here; ImportNode deep-copies a node from
 * any other document and returns null or already owned nodes unchanged.
 */
using System.Xml;
namespace ThrottleLibrary.util
{
   public class DummyXML
      {
         private static XmlDocument doc = new XmlDocument();
         public static XmlNode ImportNode(XmlNode Node)
         {
            if (Node == null)
               return Node;
             if (Node.OwnerDocument != doc)
                return doc.ImportNode(Node, true);
             return Node;
         }

         public static XmlElement CreateElement(string name)
         {
            return doc.CreateElement(name);
         }
      }
}
