using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Xml;
using ThrottleLibrary.Util;
using ThrottleLibrary.Componentes.Model;

namespace ThrottleLibrary.Componentes.Events
{
    /// <summary>
    /// One &lt;action&gt; of an event or a procedure:
    ///   type="object" (the default), value="name:Action(args)": RootObject.ExecuteAction;
    ///   type="procedure", value="name", parameters="a,b": runs that procedure with those values;
    ///   type="page", value = a page name, a page number, "next" or "previous": shows that page;
    ///   type="close": closes the launcher.
    /// value and parameters are worked out when the action runs: #@key# from the event's values
    /// first, then the configuration's variables, then the #$...# placeholders.
    /// </summary>
    public class Action
    {
        private enum TYPES
        {
            Object,
            Procedure,
            Page,
            Close
        }

        private TYPES type = TYPES.Object;
        private string value = "";
        private string parameters = null;
        private Config config;

        /// <summary>
        /// An unknown type throws, as an unknown event type does.
        /// </summary>
        public Action(XmlNode xn, Config config)
        {
            this.config = config;
            if (xn.Attributes["type"] != null)
            {
                type = (TYPES)Enum.Parse(typeof(TYPES), xn.Attributes["type"].InnerText, true);
            }
            if (xn.Attributes["value"] != null)
            {
                value = xn.Attributes["value"].InnerText;
            }
            if (xn.Attributes["parameters"] != null)
            {
                parameters = xn.Attributes["parameters"].InnerText;
            }
        }

        private string Resolve(string s, Dictionary<string, string> Info)
        {
            if (Info != null)
            {
                foreach (string key in Info.Keys)
                {
                    s = s.Replace("#@" + key + "#", Info[key]);
                }
            }
            return StateHelper.ReplaceSpecial(config.parse(s)).ToString();
        }

        /// <summary>
        /// A failure (no such object, procedure or page) is only written to the debug output, as
        /// RootObject.ExecuteAction does.
        /// </summary>
        public void Execute(Dictionary<string, string> Info)
        {
            try
            {
                string v = Resolve(value, Info);
                switch (type)
                {
                    case TYPES.Object:
                        RootObject.ExecuteAction(v);
                        break;
                    case TYPES.Procedure:
                        string[] values = parameters == null ? new string[] { } : Resolve(parameters, Info).Split(',');
                        Procedure.Get(v).Execute(values);
                        break;
                    case TYPES.Page:
                        PageContainer pages = PageContainer.Instance;
                        int n;
                        if (v.ToLower().Equals("next"))
                        {
                            pages.selPage((pages.Current + 1) % pages.Count);
                        }
                        else if (v.ToLower().Equals("previous"))
                        {
                            pages.selPage((pages.Current + pages.Count - 1) % pages.Count);
                        }
                        else if (int.TryParse(v, out n))
                        {
                            pages.selPage(n);
                        }
                        else
                        {
                            pages.selPage(v);
                        }
                        break;
                    case TYPES.Close:
                        PageContainer.Instance.Close();
                        break;
                }
            }
            catch (Exception e)
            {
                Debug.WriteLine("" + e, "Error executing action " + type + " " + value);
            }
        }
    }
}
