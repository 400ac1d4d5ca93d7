/*
 * Holds one launcher application record, built from an app XML element, written back by GetAppNode
 * and turned into an icon element by GetXML. Each app keeps an explicit executable and icon plus
 * defaults derived from its name: Name.lnk in AppDB's shortcut folder and Name.png in its icon
 * folder. GetExec and GetIcon return the explicit value when it is non-empty and the default
 * otherwise. The constructor and the Name setter call AppDB.GetInstance for those folders. Apps
 * sort by display text, which is the title, else the name.
 */
using System;
using System.IO;
using System.Xml;
using System.Drawing;
using ThrottleLibrary.Util;
using System.Collections;

namespace ThrottleLibrary.Componentes.AppDB {
	public class App:IComparable {

		#region Attributes
		private bool imported=false;
		private string name;
		private string icon;
		/// <summary>
		/// Fallback icon; GetIcon uses it only when icon is null or empty.
		/// </summary>
		private string iconDef;
		private string exec;
		private string execDef;
		private string title;
		private string param="";
		/// <summary>
		/// Comma-separated category names, without the implicit "all" that GetCategories adds.
		/// </summary>
		private string categories="all";
		private bool used=false;
		#endregion
		
		#region Accessors
		public bool Imported {
			get {return imported;} set {imported=value;}
		}
		public string Name {
			get {return name;}
			set {
				name=value;
				// Sets a default shortcut only when there is none yet, e.g. name "Mail" gives
				// <lnkdir>Mail.lnk; unlike the XML constructor, it does not check that the file
				// exists.
				if (execDef==null || execDef.Length==0) execDef=AppDB.GetInstance().GetLnkDir()+value+".lnk";
			}
		}
		public string Icon {
			get {return icon;}
			// Sets the fallback too, so the default icon found at load is replaced.
			set {icon=value; iconDef=value;}
		}
		public string Exec {
			get {return exec;}
			set {exec=value;
				// A non-empty value also becomes the default, so GetExec still returns it if exec
				// is cleared later.
				if (value!=null && value.Length>0) execDef=value;
			}
		}
		public string Title {
			get {return title;}
			set {title=value;}
		}
		public string Param {
			get {return param;}
			set {param=value;}
		}
		public string Categories {
			get {return categories;}
			set {categories=value;}
		}
		public bool Used {
			get {return used;}
			set {used=value;}
		}
		#endregion
		#region Implementation (IComparable)
		public int CompareTo(object p) {
			// Compares ToString texts with culture-sensitive string ordering; p must not be null.
			return this.ToString().CompareTo(p.ToString());
		}
		#endregion

		public App() {}
		public App(XmlNode xn) {
			// A missing name attribute throws, and bool.Parse throws on values other than true or
			// false; AppDB.load catches these and skips the entry.
			name=xn.Attributes["name"].InnerText;
			if (xn.Attributes["used"]!=null) {
				used=bool.Parse(xn.Attributes["used"].InnerText);
			}
			if (xn.Attributes["exec"]!=null) {
				exec=xn.Attributes["exec"].InnerText;
			}
			// The default shortcut is kept only if that file exists now.
			execDef=AppDB.GetInstance().GetLnkDir() + name + ".lnk";
			if (!new FileInfo(execDef).Exists) {
				execDef=null;
			}
			if (xn.Attributes["params"]!=null) {
				param=xn.Attributes["params"].InnerText;
			}
			if (xn.Attributes["category"]!=null) {
				categories=xn.Attributes["category"].InnerText;
			}
			if (xn.Attributes["imported"]!=null) {
				Imported=bool.Parse(xn.Attributes["imported"].InnerText);
			}
			if (xn.Attributes["icon"]!=null) {
				icon=xn.Attributes["icon"].InnerText;
			}
			iconDef=AppDB.GetInstance().GetPngDir()+name+".png";
			if (!new FileInfo(iconDef).Exists) {
				iconDef=null;
			}
			// The title falls back to the name unless a title attribute overrides it.
			title=name;
			if (xn.Attributes["title"]!=null) {
				title=xn.Attributes["title"].InnerText;
			}
		}

		public static XmlNode CreateNewAppNode(FileSystemInfo fsi, string category) {
			XmlDocument xd=new XmlDocument();
			XmlElement el=xd.CreateElement("app");
			// The name is the file name without its last extension, e.g. "Notes.lnk" gives
			// "Notes".
			el.SetAttribute("name",fsi.Name.Substring(0,fsi.Name.LastIndexOf(".")));
			el.SetAttribute("category",category);
			el.SetAttribute("exec",fsi.FullName);
			el.SetAttribute("imported","false");
			return el;
		}
		public static App CreateNewApp(FileSystemInfo fsi, string category) {
			XmlDocument xd=new XmlDocument();
			XmlElement el=xd.CreateElement("app");
			el.SetAttribute("name",fsi.Name.Substring(0,fsi.Name.LastIndexOf(".")));
			el.SetAttribute("category",category);
			el.SetAttribute("exec",fsi.FullName);
			// Goes through the XML constructor so defaults resolve the same way as for loaded
			// entries.
			return new App(el);
		}

		public string GetName() {return name;}
		public string GetExecNoDef() {return exec;}
		public string GetExec() {return (exec!=null && exec.Length>0)?exec:execDef;}
		public string GetParams() {return param;}
		public string GetIconNoDef() {return icon;}
		public string GetIcon() {return icon!=null && icon.Length>0?icon:iconDef;}
		/// <summary>
		/// E.g. "Games,Games/Cards" gives ["all","Games","Games/Cards"]; an empty string yields an
		/// empty entry, which AppDB.addApp skips.
		/// </summary>
		public string[] GetCategories() {return ("all,"+categories).Split(',');}
		public string GetPlainCategories() {return categories;}

		public XmlNode GetAppNode(XmlDocument xd) {
			XmlElement el=xd.CreateElement("app");
			el.SetAttribute("name",name);
			el.SetAttribute("category",categories);
			// Saves explicit values only; defaults are derived again on load.
			el.SetAttribute("exec",exec);
			el.SetAttribute("icon",icon);
			el.SetAttribute("params",param);
			el.SetAttribute("title",title);
			el.SetAttribute("used",used.ToString());
			el.SetAttribute("imported",Imported.ToString());
			return el;
		}

		public XmlElement GetXML(int Width, int Height) {
			XmlDocument xd=new XmlDocument();
			XmlElement el=xd.CreateElement("icon");
			el.SetAttribute("width",""+Width);
			el.SetAttribute("height",""+Height);
			el.SetAttribute("exec",GetExec());
			el.SetAttribute("name",title);
			el.SetAttribute("params",GetParams());
			// The path attribute is left out when neither an explicit nor a default icon exists.
			if (GetIcon()!=null) el.SetAttribute("path",GetIcon());
			return el;
		}

		public override string ToString() {
			if (title!=null) {
				return title;
			} else {
				return name;
			}
		}
	}
}
