/*
 * A placeholder that stands in its parent container's component list for a set of widgets named in
 * its XML node. Load takes the comma-separated names from the name attribute after
 * Config.Current.parse, reuses the widgets already built for those names and disposes the ones no
 * longer named. Reload swaps the widgets inserted earlier for the new ones, puts them just before
 * the placeholder and refreshes the parent.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using ThrottleLibrary.Util;

namespace ThrottleLibrary.Componentes
{
    internal class WidgetGroupDummy : Dummy
    {
        private XmlNode xn;
        public List<AbsComponente> componentes = new List<AbsComponente>();
        private Dictionary<string, AbsComponente> pool = new Dictionary<string, AbsComponente>();

        public WidgetGroupDummy(XmlNode xn, Model.Container parent)
        {
            Parent = parent;
            this.xn = xn;
        }

        public void Reload()
        {
            foreach (AbsComponente comp in componentes)
            {
                Parent.Componentes.Remove(comp);
            }
            // Load appends to componentes, so the list is cleared first.
            componentes.RemoveRange(0, componentes.Count);
            Load();

            // For example, a parent list X, D, Y with widgets a and b becomes X, a, b, D, Y.
            int index = Parent.Componentes.IndexOf(this);
            foreach (AbsComponente comp in componentes)
            {
                Parent.Componentes.Insert(index++, comp);
            }
            Parent.Refresh();
        }

        public void Load()
        {
            if (xn.Attributes["name"] != null)
            {
                string names = xn.Attributes["name"].InnerText;
                // Name keeps the raw attribute text, with # replaced by ¬, before it is parsed.
                Name = names.Replace('#', '¬');
                names = Config.Current.parse(names);
                // If the parsed text is empty, no widgets are added and the pool is left as it
                // was.
                if (names.Length > 0)
                {
                    Dictionary<string, AbsComponente> newpool = new Dictionary<string, AbsComponente>();
                    foreach (string widgetname in names.Split(new char[] { ',' }))
                    {
                        AbsComponente widget;
                        if (pool.ContainsKey(widgetname))
                        {
                            widget = pool[widgetname];
                        }
                        else
                        {
                            widget = new Widget(widgetname, Parent);
                        }
                        // A name listed twice adds the same widget twice.
                        newpool[widgetname] = widget;
                        componentes.Add(widget);
                    }
                    foreach (string key in pool.Keys)
                    {
                        if (!newpool.ContainsKey(key))
                        {
                            // Widgets whose names dropped out of the list are disposed here; the
                            // rest carry over into the new pool.
                            pool[key].Dispose();
                        }
                    }
                    pool = newpool;
                }
            }
        }
    }
}
