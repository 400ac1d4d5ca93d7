using System.Collections.Generic;
using System.Xml;

namespace ThrottleLibrary.Util
{
    /// <summary>
    /// Theme children may sit in &lt;if condition="..."&gt; blocks, which let a setup show or leave
    /// out parts by its variables. The condition, after the configuration's #@variable#
    /// replacement, holds when it is "true" (any case), "a==b" with equal sides or "a!=b" with
    /// different sides (sides trimmed).
    /// </summary>
    public class FlowStatements
    {
        /// <summary>
        /// The nodes in document order, each &lt;if&gt; replaced by its own (filtered) children when
        /// its condition holds and left out otherwise.
        /// </summary>
        public static List<XmlNode> Filter(XmlNodeList nodes, Config config)
        {
            List<XmlNode> ret = new List<XmlNode>();
            foreach (XmlNode n in nodes)
            {
                if (n.Name == "if")
                {
                    if (Holds(n, config))
                    {
                        ret.AddRange(Filter(n.ChildNodes, config));
                    }
                }
                else
                {
                    ret.Add(n);
                }
            }
            return ret;
        }

        private static bool Holds(XmlNode n, Config config)
        {
            string c = n.Attributes["condition"] != null ? config.parse(n.Attributes["condition"].InnerText) : "";
            int i = c.IndexOf("!=");
            if (i >= 0)
            {
                return c.Substring(0, i).Trim() != c.Substring(i + 2).Trim();
            }
            i = c.IndexOf("==");
            if (i >= 0)
            {
                return c.Substring(0, i).Trim() == c.Substring(i + 2).Trim();
            }
            return c.Trim().ToLower() == "true";
        }
    }
}
