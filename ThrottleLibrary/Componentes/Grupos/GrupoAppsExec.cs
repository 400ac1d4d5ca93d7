/*
 * Builds a group's components from the application windows running at load time, skipping names
 * given by an "exclude" attribute or by "exclude" child elements. Each window either expands the
 * group's "items" template with its own values or becomes a plain file icon. Each "icon" child
 * then adds a group action, after one optional "Actions" separator. DeteccionDeCambios compares a
 * fresh window list with the load-time snapshot by handle and asks the parent container to reload
 * when they differ.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Xml;
using ThrottleLibrary.Componentes.Model;

using ThrottleLibrary.Util;
using System.IO;
using System.Drawing;
using ThrottleLibrary.Componentes.Grupos;
using ThrottleLibrary.Componentes;

namespace ThrottleLibrary.Componentes.Grupos {
	/// <summary>
	/// Description of GrupoApps.
	/// </summary>
	public class GrupoAppsExec: ThrottleLibrary.Componentes.Grupos.IGrupo{
		protected XmlNode xn;
		public List<AbsComponente> componentes;
		public Container tw;
        public Window[] prevwindows;
        private string name;
        private bool separator = true;
        private Dummy myDummy = new Dummy();

        private Hashtable skip = new Hashtable();

		public void addParent(Container tw) {
			this.tw = tw;
		}

        public void Dispose()
        {
            componentes = null;
            myDummy.Dispose();
        }

        public GrupoAppsExec (XmlNode xn, Container tw) {
			addParent(tw);
			// Set before loadChildren runs, because LoadComponentes reads the "items" child from
			// this field, not from the argument.
			this.xn = ThrottleWindow.Instance.dummydoc.ImportNode(xn,true);
			if (xn != null) {
				loadChildren(xn);
			}
		}

        public void Update()
        {
        }

        public void stop() {
		}

		protected void loadChildren(XmlNode xn) {
			if (xn.Attributes["name"] != null){
                this.name = xn.Attributes["name"].InnerText;     
			}
            if (xn.Attributes["separator"] != null)
            {
                this.separator = bool.Parse(xn.Attributes["separator"].InnerText);     
			}		
			if (xn.Attributes["exclude"] != null){
				string s = xn.Attributes["exclude"].InnerText;
				// Hashtable.Add throws on a repeated name, so duplicates in this list stop
				// loading; the child elements below use the indexer, which accepts repeats.
				foreach (string skipapp in s.Split(',')) {
					skip.Add(skipapp,skipapp);
				}
			}
			
			foreach (XmlNode child in xn.ChildNodes){
                // An "exclude" child without a name attribute throws here and is ignored.
                try
                {
                    if (child.Name == "exclude") {
                        skip[child.Attributes["name"].InnerText]=child.Attributes["name"].InnerText;
                    }
                }
                catch (Exception)
                {
                }
			}
			LoadComponentes();
			
			
			LoadActions(xn);
			
		}
		
		private void LoadComponentes(){
			componentes = new List<AbsComponente>();
			XmlNode item = null;
			foreach (XmlNode child in xn.ChildNodes){
				// With several "items" children the last one is used as the template.
				if(child.Name=="items"){
					item=child;
				}
			}
			
			int index = 0;
			prevwindows = WindowHelper.GetRunningAppsWindows(skip, ThrottleWindow.Instance.GetHandle());
			foreach (Window p in prevwindows){
				if (item!=null){
					// index advances only in this branch, so templated windows get Index 0, 1, 2
					// in order.
					componentes.AddRange(GetComponentsForApp(p,item, index++));
				}else{
                    System.Drawing.Icon ico = p.icono;
                    if (ico == null)
                    {
                        ico = ShellIcon.GetLargeIcon(p.Path);
                    }
					componentes.Add(new IconoFichero(ico, p.Path, p.Caption, new FileInfo(p.Path), tw));
				}
			}
		}
		
		public void LoadActions(XmlNode xn){
			bool added=false;
			for (int i=0;i<xn.ChildNodes.Count;i++) {
				if (xn.ChildNodes[i].Name.Equals("icon")){
					// Added once, before the first "icon" child, unless the separator attribute
					// was false.
					if (!added && this.separator) {
						componentes.Add(new Separator(null, tw,"Actions"));
						added = true;
					}
					Componente c = new GroupAction(xn.ChildNodes[i], tw, this);
					componentes.Add(c);
				}
			}
		}
		
		public List<AbsComponente> GetComponentsForApp(Window app, XmlNode xn, int index) {
			Dictionary<string,string> attribs = new Dictionary<string, string>();
			attribs["Parameters"]="";
			attribs["Execute"]=app.Path;
			attribs["Name"]=app.Caption;
			attribs["Tittle"]=app.Caption;
			attribs["Icon"]="";
			attribs["Index"]=""+index;
			XmlNodeList r = xn.ChildNodes;
			XmlNode f = xn.CloneNode(false);
			try {
				foreach (XmlNode n in r) {
					string innerxml = n.InnerXml;
					XmlNode c = n.CloneNode(false);
					foreach (string att in attribs.Keys) {
						foreach (XmlAttribute xa in c.Attributes) {
							xa.InnerText = xa.InnerText.Replace("#@"+att+"#", attribs[att]);
						}
						// Inner XML is reparsed on assignment, so values are escaped here: a
						// caption "A&B" becomes "A&amp;B". Attribute text needs no escaping.
						innerxml = innerxml.Replace("#@"+att+"#", System.Security.SecurityElement.Escape(attribs[att]));
					}					
					c.InnerXml = innerxml;
					f.AppendChild(c);
				}
			}catch(Exception e){
				Debug.WriteLine(""+e);
			}
			List<XmlNode> nodes = FlowStatements.Filter(f.ChildNodes, Config.Current);
			List<IGrupo> groups;
			return Tools.GetComponents(nodes, tw, out groups);			
		}

        public List<AbsComponente> getComponentes() {
			return componentes;
		}

        public void DeteccionDeCambios() {
            bool unchanged = true;
            Window[] runningwindows = WindowHelper.GetRunningAppsWindows(skip, ThrottleWindow.Instance.GetHandle());
            // Counts are compared first; then each previous handle found in the current list is
            // removed. Example: with previous {A, B} and current {A, C}, the counts match but B
            // remains, so the group reloads.
            if (runningwindows.Length == prevwindows.Length)
            {
                Dictionary<IntPtr, Window> windowhandles = new Dictionary<IntPtr, Window>();
                
                foreach (Window w in prevwindows) {
                    windowhandles[w.Handle] = w;
                }
                
                foreach (Window p in runningwindows)
                {
                    if (windowhandles.ContainsKey(p.Handle))
                    {
                        windowhandles.Remove(p.Handle);
                    }
                }
                
                if (windowhandles.Count != 0)
                {
                    unchanged = false;
                }
            }
            else
            {
                unchanged = false;
            }
            if (!unchanged)
            {
                Debug.WriteLine("Running Aplications changed!");
				if(tw!=null)
					tw.Reload();
            }
		}

	
		public Dummy getDummy() {
			return myDummy;
		}
	}
}
