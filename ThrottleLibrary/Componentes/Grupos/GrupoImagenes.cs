/*
 * Lists a directory, named by the "path" attribute and optionally filtered by a comma-separated
 * "pattern", and turns up to "max" of its entries into Imagen components. Sizes come from "width"
 * and "height" multiplied by the config's VGACompat factor. Each entry becomes a small "icon" XML
 * element built by GetXML, and Imagen is constructed from that element. The list is built once in
 * the constructor; DeteccionDeCambios and Update do nothing.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System;

using System.Xml;
using Microsoft.WindowsMobile.PocketOutlook;
using System.IO;
using ThrottleLibrary.Componentes.Model;
using ThrottleLibrary.Util;
using System.Drawing;
using ThrottleLibrary.Componentes;

namespace ThrottleLibrary.Componentes.Grupos
{
	/// <summary>
	/// Description of GrupoImagenes.
	/// </summary>
	public class GrupoImagenes : IGrupo
	{
		private Dummy myDummy = new Dummy();
		public Container tw;
		public int type;
		public bool changed;
		public List<AbsComponente> componentes;
		protected XmlNode xn;
		public bool paintback;
		private Color backcolor;
		private string name;
        /// <summary>
        /// Upper bound on how many directory entries become images, taken from the "max" attribute;
        /// the default is 100.
        /// </summary>
        public int maximg = 100;

		public void addParent(Container tw) {
			this.tw=tw;
		}

        public void Dispose()
        {
            // Pending image loads for these components are removed before the list is dropped.
            ImageLoading.RemoveAllLoading(componentes);
            componentes = null;
            myDummy.Dispose();
        }

        public GrupoImagenes(XmlNode xn, Container tw) {
			// tw is set first because loadChildren reads tw.Window.config for path, pattern and
			// sizes.
			addParent(tw);
			this.xn = ThrottleWindow.Instance.dummydoc.ImportNode(xn,true);
			if (xn != null) {
				loadChildren(xn, backcolor);
			}
		}

        public void Update()
        {
        }

        protected void loadChildren(XmlNode xn, Color backcolor) {
			
			int height=32;
			int width=32;
			bool wshowtext=false;

            String path = "";
            string pattern = null;            
            
			if (xn.Attributes["path"] != null){
				path = tw.Window.config.parse(xn.Attributes["path"].InnerText);
			}
            if (xn.Attributes["pattern"] != null)
            {
                pattern = tw.Window.config.parse(xn.Attributes["pattern"].InnerText);
            }            

            if (xn.Attributes["name"] != null){
				name = xn.Attributes["name"].InnerText;     
			}			
			if (xn.Attributes["height"] != null){
				// The value passes through config.parse before int.Parse; for example, height 40
				// with VGACompat 2 gives 80.
				height = tw.Window.config.VGACompat*int.Parse(tw.Window.config.parse(xn.Attributes["height"].InnerText));     
			}		

            if (xn.Attributes["max"] != null)
            {
                maximg = int.Parse(tw.Window.config.parse(xn.Attributes["max"].InnerText)); 
            }		

			if (xn.Attributes["width"] != null){
				width = tw.Window.config.VGACompat*int.Parse(xn.Attributes["width"].InnerText);     
			}
			if (xn.Attributes["showtext"] != null){
				wshowtext = bool.Parse(xn.Attributes["showtext"].InnerText);     
			}		
				
			componentes = new List<AbsComponente>();
            FileSystemInfo[] paths = loadDirectory(path, pattern);
            if (paths != null)
            {
                // Only the last maximg entries are kept, in reverse order: 250 entries with max
                // 100 give indices 249 down to 150. With 30 entries the start is negative, is
                // clamped to 0, and all 30 appear.
                int startIndex = paths.Length - maximg;
                if (startIndex < 0)
                {
                    startIndex = 0;
                }

                for (int i = paths.Length-1; i >= startIndex; i--)
                {                    
                    XmlElement nx = GetXML(paths[i], width, height);
                    nx.SetAttribute("showtext", wshowtext.ToString());
                    Imagen c = new Imagen(nx, tw);
					componentes.Add(c);
                }
            }
		}
		
		public List<AbsComponente> getComponentes() {
			return componentes;
		}
        protected Carrusel c;
        public void addGroupListener(Carrusel c) {
			this.c = c;
		}

		public void DeteccionDeCambios() {                                
        }
	
		public Dummy getDummy() {
			return myDummy;
		}

        public FileSystemInfo[] loadDirectory(string pth, string pattern) {
			DirectoryInfo d;
            List<FileSystemInfo> files;
            FileSystemInfo[] info;
			try {
                d = new DirectoryInfo(pth);
                if (d != null && d.Exists){
                    if (pattern != null)
                    {
                        files = new List<FileSystemInfo>();
                        // Each pattern is matched separately, so a file matching two patterns is
                        // listed twice; subdirectories are always added after the matches.
                        foreach (string s in pattern.Split(','))
                        {
                            files.AddRange(d.GetFileSystemInfos(s));
                        }
                        files.AddRange(d.GetDirectories());
                        info = files.ToArray();
                    }
                    else
                    {
                        info = d.GetFileSystemInfos();
                    }
				}else{
					// The result is null for a missing directory or any exception, and
					// loadChildren then adds no components.
					info = null;
				}				
			}catch(Exception e){
				Debug.WriteLine(""+e,"Exception");
				info = null;
			}
            return info;
		}

        /// <summary>
        /// The element belongs to its own new document; exec and path both hold the full name, and
        /// name holds the entry name.
        /// </summary>
        public XmlElement GetXML(FileSystemInfo path, int Width, int Height)
        {
            XmlDocument doc = new XmlDocument();
            XmlElement xelement = doc.CreateElement("icon");
            xelement.SetAttribute("width", "" + Width);
            xelement.SetAttribute("height", "" + Height);
            xelement.SetAttribute("exec", path.FullName);
            xelement.SetAttribute("name", path.Name);
            xelement.SetAttribute("path", path.FullName);
            return xelement;
        }
    }
}
