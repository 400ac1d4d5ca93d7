using System;
using System.Xml;
using System.IO;
using ThrottleLibrary;
using ThrottleLibrary.Componentes;

namespace ThrottleLibrary.Componentes.AppDB
{
	/// <summary>
	/// An application entry. The explicit exec and icon can fall back to derived defaults.
	/// </summary>
	public class App : IComparable
	{
		 public App()
		 {
			 
		 }
            public string Name
            {
                get
                {
                    return name;
                }
                // The .lnk default is derived only when none exists yet. For the name "Notes" it
                // is the lnk directory plus "Notes.lnk".
                set
                {
                    this.name = value;
                    if (execDef == null || execDef.Length == 0)
                    {
                        execDef = AppDB.GetInstance().GetLnkDir() + value + ".lnk";
                    }
                }
            }
            public string Icon
            {
                get
                {
                    return icon;
                }
                set
                {
                    this.icon = value;
                    // An explicit icon also replaces the default.
                    this.iconDef = value;
                }
            }
            public string Exec
            {
                get
                {
                    return exec;
                }
                // An empty or null value clears exec but keeps the previous default.
                set
                {
                    this.exec = value;
                    if (value == null || value.Length == 0)
                    {
                        return;
                    }
                    this.execDef = value;
                }
            }
            public string Title
            {
                get
                {
                    return title;
                }
                set
                {
                    this.title = value;
                }
            }

            public string Param
            {
                get
                {
                    return param;
                }
                set
                {
                    param = value;
                }
            }
            public string Categories
            {
                get
                {
                    return categories;
                }
                set
                {
                    categories = value;
                }
            }
            public bool Used
            {
                get
                {
                    return used;
                }
                set
                {
                    used = value;
                }
            }
            
		     
		    /// <summary>
		    /// Entries are ordered by their display text, the title if set and otherwise the name.
		    /// </summary>
		    public int CompareTo(object p)
            {
                return ToString().CompareTo(p.ToString());
            }
		    public static XmlNode CreateNewAppNode(FileSystemInfo fsi,string category)
		 	{
		 		XmlDocument doc = new XmlDocument();
		 		XmlElement nuevo = doc.CreateElement("app");
		 		// "calc.exe" gives the name "calc". A file name with no dot makes Substring throw.
		 		nuevo.SetAttribute("name",fsi.Name.Substring(0,fsi.Name.LastIndexOf(".")));
		 		nuevo.SetAttribute("category",category);
		 		nuevo.SetAttribute("exec",fsi.FullName);
		 		
		 		return nuevo;
		 	}
		 	public static App CreateNewApp(FileSystemInfo fsi, string category)
		    {
		        XmlDocument doc = new XmlDocument();
		         XmlElement nuevo = doc.CreateElement("app");
		 		nuevo.SetAttribute("name",fsi.Name.Substring(0,fsi.Name.LastIndexOf(".")));
		 		nuevo.SetAttribute("category",category);
		 		nuevo.SetAttribute("exec",fsi.FullName);
		 		return new App(nuevo);
		    }
		    /// <summary>
		    /// Writes the explicit values only, never the derived defaults.
		    /// </summary>
		    public XmlNode GetAppNode(XmlDocument xd)
		    {
		        XmlElement nuevo = xd.CreateElement("app");
		        nuevo.SetAttribute("name", name);
                nuevo.SetAttribute("category", categories);
                nuevo.SetAttribute("exec", exec);
                nuevo.SetAttribute("icon", icon);
                nuevo.SetAttribute("params", param);
                nuevo.SetAttribute("title", title);
                nuevo.SetAttribute("used", used.ToString());
                
		 		
		 		return nuevo;
		    }
		    private string name;
		    private string icon;
            private string iconDef;
		    private string exec;
            private string execDef;
            private string param = "";
		    private string title;
            private string categories = "all";
            private bool used;

            /// <summary>
            /// The "name" attribute is required. Every other attribute is optional.
            /// </summary>
            public App(XmlNode xn)
            {
                this.name = xn.Attributes["name"].InnerText;
                if (xn.Attributes["used"] != null)
                {
                    used = Boolean.Parse(xn.Attributes["used"].InnerText);
                }
                if (xn.Attributes["exec"] != null)
                {
                    this.exec = xn.Attributes["exec"].InnerText;
                }
                // The .lnk default is kept only if that file exists, and the .png default
                // likewise.
                this.execDef = AppDB.GetInstance().GetLnkDir() + name + ".lnk";
                if (!new FileInfo(this.execDef).Exists)
                {
                    this.execDef = null;
                }
                if (xn.Attributes["params"] != null)
                {
                    this.param = xn.Attributes["params"].InnerText;
                }
                if (xn.Attributes["category"] != null)
                {

                    this.categories = xn.Attributes["category"].InnerText;
                }

                if (xn.Attributes["icon"] != null)
                {
                    this.icon = xn.Attributes["icon"].InnerText;
                }
                this.iconDef = AppDB.GetInstance().GetPngDir() + name + ".png";
                if (!new FileInfo(this.iconDef).Exists)
                {
                    this.iconDef = null;
                }

                // The title falls back to the name when the attribute is missing.
                this.title = name;
                if (xn.Attributes["title"] != null)
                {
                    this.title = xn.Attributes["title"].InnerText;
                }
            }
            public string GetName()
            {
                return this.name;
            }
            public string GetExecNoDef()
            {
                return exec;
            }
            /// <summary>
            /// An explicit exec wins even when it is empty, because only null falls back.
            /// </summary>
            public string GetExec()
            {
                if (exec != null)
                {
                    return exec;
                }
                return execDef;
            }
            public string GetParams()
            {
                return param;
            }
            public string GetIconNoDef()
            {
                return icon;
            }
            /// <summary>
            /// Unlike exec, an empty icon also falls back to the default.
            /// </summary>
            public string GetIcon()
            {
                if (icon != null && icon.Length > 0)
                    return icon;
                else
                    return iconDef;
            }
            public string[] GetCategories()
            {
                // "games,tools" gives {"all", "games", "tools"}. Empty categories give {"all",
                // ""}.
                string s = "all," + this.categories;
                return s.Split(',');
            }
            public string GetPlainCategories()
            {
                return categories;
            }
            public XmlElement GetXML(int Width, int Height)
            {
                XmlDocument doc = new XmlDocument();
                XmlElement nuevo = doc.CreateElement("icon");
                nuevo.SetAttribute("width", "" + Width);
                nuevo.SetAttribute("height", "" + Height);
                nuevo.SetAttribute("exec", GetExec());
                nuevo.SetAttribute("name", this.title);
                nuevo.SetAttribute("params", this.GetParams());
                if (GetIcon() != null)
                {
                    nuevo.SetAttribute("path", GetIcon());
                }
                return nuevo;
            }
            public override String ToString()
            {
                if (title != null)
                    return title;
                return name;
            }
	}
}
