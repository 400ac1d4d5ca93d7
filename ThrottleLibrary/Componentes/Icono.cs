/*
 * Builds a clickable icon component from an XML node and draws and runs it. The constructor
 * resolves an image path: paths starting with "widgets\" go under the executing assembly's folder,
 * other relative paths go under the skin folder. With no path, it asks the shell for an icon for
 * the exec action. It then sizes the component from attributes, image proportions or a caption.
 * Paint draws the skin button background, the image or its "_noclicked" variant, the shell icon
 * and a caption, and Click maps the action text to a page, dialog or window command, or starts a
 * process. Changeable sources gathered during the first load call PathChanged to reload the
 * images, and Dispose unregisters them.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Diagnostics;
using System.Reflection;
using Microsoft.Win32;
using System.IO;
using System.Xml;
using System.Threading;
using ThrottleLibrary.Util;
using ThrottleLibrary.Util.Images;
using System.Windows.Forms;
using ThrottleLibrary.Componentes.Events;
using ThrottleLibrary.Componentes.Model;

namespace ThrottleLibrary.Componentes
{
	/// <summary>
	/// icono
	/// </summary>
	public class Icono : Componente
	{
		protected ThrottleImage imagen,bigicon;
		/// <summary>
		/// Optional alternate image shown while GetStatus is false; when it exists, Paint skips the
		/// clickedreduction shrink.
		/// </summary>
		private ThrottleImage imagenNoClicked;
		/// <summary>
		/// Shell icon taken from the action, used only when there is no image path.
		/// </summary>
		protected Icon icono;
		/// <summary>
		/// Drawing area inside the button margins, set at the end of the constructor as Width or
		/// Height minus twice buttonbackmargin.
		/// </summary>
		public int iconwidth,iconheight;
		public String path;
		protected string action;
		/// <summary>
		/// Matched case-insensitively against the action text after its leading colon, so ":page"
		/// selects Page.
		/// </summary>
		private enum Actions { Execute, Page, Exit, Apps2Cat, Reload, OthersPage, Minimize,ShowFooter,HideFooter, Config, ConfigSetup};
		private bool ShowText;
		/// <summary>
		/// Filled only by loadResources(true); each entry's Changed event calls PathChanged.
		/// </summary>
		List<Changeable> changeable;

		/// <summary>
		/// Releases the images and icon, then unregisters every changeable from ListenerPool so
		/// none can call PathChanged afterwards.
		/// </summary>
		public override void Dispose(){
			if (imagen!=null) imagen.Dispose();
			if ( imagenNoClicked!=null) imagenNoClicked.Dispose();
			if (bigicon != null) bigicon.Dispose();
			bigicon = null;
			imagen = null;imagenNoClicked = null;
			if (icono!=null) icono.Dispose();
			icono = null;
			base.Dispose();
            if (changeable != null)
            {
                foreach (Changeable c in changeable)
                {
                    c.UnregisterUpdate(ListenerPool);
                }
            }
            changeable = null;
		}

		/// <summary>
		/// A load failure is only logged and leaves imagen as it was.
		/// </summary>
		void LoadIcono(String path){
			try{
				imagen = ImageFactory.GetInstance(path);
			}catch(Exception e){
				System.Diagnostics.Debug.WriteLine("Exception loading icon:"+path+","+e);
			}
		}

		/// <summary>
		/// Disposes only the inner png of Png images and keeps the wrappers; PathChanged nulls them
		/// afterwards.
		/// </summary>
		public override void freeResources() {
			try{
				if (imagen!=null && imagen is Png) ((Png)imagen).png.Dispose();
				if (imagenNoClicked!=null && imagenNoClicked is Png) ((Png)imagenNoClicked).png.Dispose();
				if (bigicon is Png && bigicon!=null) ((Png)bigicon).png.Dispose();
			}catch(Exception e){
				Debug.WriteLine(""+e);
			}
		}

		public ThrottleImage GetBigIcon() {
			// The big variant sits beside the normal file, e.g. "\skin\mail.png" becomes
			// "\skin\mail_big.png"; it is cached once loaded, and imagen is returned when no such
			// file exists.
			String tpath = StateHelper.ReplaceSpecial(path).ToString();
			String bigiconpath = tpath.Replace(".","_big.");
			FileInfo fi = new FileInfo(bigiconpath);
			if (fi.Exists){
				if (bigicon==null) bigicon = ImageFactory.GetInstance(bigiconpath);
				return bigicon;
			}else if(imagen!=null)return imagen;
			return null;
		}

		float zoom = 1.0F;
		protected String parametros = "";

		public Icono(XmlNode xn,ThrottleLibrary.Componentes.Model.Container tw) : base(tw)
		{
			// Events are read before the try block, so a failure here reaches the caller, while
			// later attribute errors are only logged.
			Events = Event.GetEvents(xn,ListenerPool);
			try{
				System.Drawing.Size s = new System.Drawing.Size();
				if (xn.Attributes["path"]!=null && xn.Attributes["path"].InnerText.Length>0){
					path = Parent.Window.config.parse(Tools.ParsePath(xn.Attributes["path"].InnerText));
					if (!path.StartsWith("\\") && !path.StartsWith("#"))
					{
						if (path.ToLower().StartsWith("widgets\\"))
						{
							string widgetPath = System.IO.Path.GetDirectoryName(new Uri(Assembly.GetExecutingAssembly().GetName().CodeBase).LocalPath);
							path = widgetPath +"\\" + path;
						}
						else
						{
							// The skin folder is the current config path cut before its last
							// "\setups", e.g. "\T\setups\a.xml" gives "\T".
							string skinPath = Config.Current.path.Substring(0, Config.Current.path.LastIndexOf("\\setups"));
							path = skinPath +"\\"+path;
						}
					}
				}
				if (xn.Attributes["exec"]!=null){ 
					action = Parent.Window.config.parse(Tools.ParsePath(Parent.Window.config.parse(xn.Attributes["exec"].InnerText)));
				}
				if (xn.Attributes["rowspan"]!=null){
					rowspan = int.Parse(xn.Attributes["rowspan"].InnerText);
				}
				if (xn.Attributes["showtext"]!=null){
					ShowText = Boolean.Parse(xn.Attributes["showtext"].InnerText);
				}
				if (xn.Attributes["params"]!=null){ 
					parametros = Parent.Window.config.parse(xn.Attributes["params"].InnerText);
				}
				// Runs only after path and action are set; true makes ReplaceSpecial collect the
				// changeable list that is wired to PathChanged below.
				loadResources(true);
				if (path != null && path.Length > 0)
				{
					// s keeps the image's own size for the proportional sizing further down.
					if (imagen != null)
					{
						s.Height = (int)imagen.Height;
						s.Width = (int)imagen.Width;
					}
				}
				else if (action != null && action.Length > 0 && !(this is Texto) && icono != null)
				{
					// Scales the shell icon from a 240x320 base, e.g. a 32-pixel icon on a 480x640
					// screen becomes 64x64.
					Height = (icono.Height) * Screen.PrimaryScreen.Bounds.Height / 320;
					Width = (icono.Width) * Screen.PrimaryScreen.Bounds.Width / 240;
				}
                if (changeable != null)
                {
                    foreach (Changeable c in changeable)
                    {
                        c.Changed += new ThrottleChangedEventHandler(PathChanged);
                    }
                }
				// Explicit height and width replace any size set above and are multiplied by
				// VGACompat.
				if (xn.Attributes["height"]!=null){
					Height = Parent.Window.config.VGACompat*
                         int.Parse(Parent.Window.config.parse(xn.Attributes["height"].InnerText));
				}
				if (xn.Attributes["width"]!=null){
					Width = Parent.Window.config.VGACompat * 
                        int.Parse(Parent.Window.config.parse(xn.Attributes["width"].InnerText));
				}
				if (icono==null){
					// If neither size is given, Height is VGACompat times the image height plus
					// buttonbackmargin, and Width follows the aspect ratio, e.g. a 48x32 image,
					// VGACompat 2 and margin 4 give Height 68 and Width 102. If only one is given,
					// the other is derived from the image proportions.
					if (Height==0 || Width == 0) //nueva gestion
					{
						if (Width==0)
						{  
							if (Height==0) 
							{
								Height = Math.Max(Height,((int)(imagen!= null? Parent.Window.config.VGACompat * s.Height + Parent.Skin.buttonbackmargin : 0)));
							}
							if (Height != 0 && s.Height != 0)
							{
                                float proportion = (float)s.Width / (float)s.Height;
                                Width = (int)(Height * proportion);
							}
							else
							{
								Width = Math.Max(Width,((int)(imagen!=null? Parent.Window.config.VGACompat * s.Width + Parent.Skin.buttonbackmargin :  0)));
							}
						}    
						if (Height==0 && s.Width != 0)
						{
                            float proportion = (float)s.Height / (float)s.Width;
                            Height = (int)(Width * proportion);
						}
					}
				}
				if (icono != null)
				{
					// A large shell icon that does not fit the component is swapped for the small
					// one.
					if (icono.Width  > Width  || icono.Height > Height)
					{
						icono.Dispose();
						icono = ShellIcon.GetSmallIcon(action);
					}
				}
				if (xn.Attributes["name"]!=null){
					Name = xn.Attributes["name"].InnerText;
				}
				// With Width 102 and margin 4, iconwidth is 94.
				iconwidth = Width-2*Parent.Skin.buttonbackmargin;
				iconheight = Height-2*Parent.Skin.buttonbackmargin;
				if (ShowText){
					String texto = Name;
					// An iconmaxtext of zero means no limit; with a limit of 5, "Settings" becomes
					// "Setti...".
					if (Parent.Skin.iconmaxtext!=0){
						texto = Name.Substring(0,Math.Min(Parent.Skin.iconmaxtext,Name.Length));
						if (texto.Length!=Name.Length) texto+="...";
					}
					// Text is measured on a screen-compatible memory DC. Width grows to the text
					// width, and Height gains the text height plus icontextSpacing.
					IntPtr hdc = PlatformAPIs.CreateCompatibleDC(IntPtr.Zero);
					Graphics g = Graphics.FromHdc(hdc);
                    SizeF s2;
                    lock (g) s2 = g.MeasureString(texto, Parent.Skin.icontextfont);
					g.Dispose();
					PlatformAPIs.DeleteDC(hdc);

					Width = (int) Math.Max(Width,s2.Width);
					Height = (int)(Height+s2.Height +Parent.Skin.icontextSpacing);
				}
			}catch(Exception e){
				System.Diagnostics.Debug.WriteLine(""+e,"Exception");
			}
		}

		/// <summary>
		/// All images are nulled so that loadResources does not return early. The reload passes
		/// false so the existing changeable list is kept and PathChanged is not subscribed twice.
		/// </summary>
		public void PathChanged(Changeable sender, ThrottleChangedEventsArgs args)
		{
            this.freeResources();
			imagen = null;
			imagenNoClicked = null;
			bigicon = null;
			icono = null;
			loadResources(false);
			Parent.PaintComponent(this);
			Events.RaiseEvent(Event.EventNames.ElementUpdate,this);
		}

		public override bool GetStatus() {
			// For ":page" with showselectedpage on, the icon reads as active when the selected
			// page's name equals its params.
			if (action!=null && action.Equals(":page") && Parent.Window.config.showselectedpage && Parent.Window.paginasel!=null)
				return Parent.Window.paginasel.name.Equals(parametros);
			return base.GetStatus();
		}

		/// <summary>
		/// The image is stretched to the given rectangle, while the shell icon is centered at its
		/// own size.
		/// </summary>
		public override void PaintDirect(int X, int Y, int Width, int Height, GraphicsWrapper g) {
			base.PaintDirect(X, Y, Width, Height, g);
			lock(g.g){
				if(imagen!=null){
					lock(imagen) imagen.Draw(g.GetHdc(), X, Y, Width, Height);
				}else if (icono!=null){
					lock( icono){
						int xicon = (Width - icono.Width) /2;
						int yicon = (Height - icono.Height) /2;
						g.g.DrawIcon (icono, X+ xicon,Y+ yicon);
					}
				}
			}
		}

		public override void Paint(int xoffset, int yoffset, GraphicsWrapper g, bool fillback) {
			if (!Visible) return;
			lock(g.g){
				if (fillback) paintBackGround(xoffset,yoffset,g);
				base.Paint(xoffset,yoffset,g,fillback);
				// A pressed icon is shown by shrinking it clickedreduction pixels on each side,
				// but only when no noclicked image exists.
				int clickedreduction = GetStatus()  && imagenNoClicked == null ? Parent.Skin.clickedreduction:0;
				int myX = X + xoffset;
				int myY = Y + yoffset;
				int extraoffset = 0;
				// With a caption or button background the component can be wider than the icon, so
				// this offset centers the icon horizontally.
				if (ShowText || Parent.Skin.buttonback != null) extraoffset = (Width-iconwidth)/2;
				PngGroup png;
				// PngGroup collects the draws for this rectangle; the finally block commits them
				// to the HDC even if a draw threw.
				png = new PngGroup(g.GetHdc(),myX+clickedreduction,myY+clickedreduction,Width-2*clickedreduction,Height-2*clickedreduction);
				try{
                    if (Parent.Skin.buttonback != null) { lock(Parent.Skin.buttonback) png.Draw(Parent.Skin.buttonback,myX+clickedreduction+extraoffset-Parent.Skin.buttonbackmargin,myY+clickedreduction,-2*clickedreduction+iconwidth+2*Parent.Skin.buttonbackmargin ,-2*clickedreduction+2*Parent.Skin.buttonbackmargin+iconheight );  }
					try{
                    if (imagen!= null) {
						// The noclicked image is drawn while the status is false, and the normal
						// image while it is true.
						if (!GetStatus() && imagenNoClicked !=null){ 
							lock(imagenNoClicked)    png.Draw(imagenNoClicked,myX+clickedreduction+extraoffset,myY+clickedreduction+Parent.Skin.buttonbackmargin,
								iconwidth-2*clickedreduction, iconheight-2*clickedreduction);
						}else lock (imagen) png.Draw(imagen,myX+clickedreduction+extraoffset,myY+clickedreduction+Parent.Skin.buttonbackmargin,
							iconwidth-2*clickedreduction, iconheight-2*clickedreduction);
					}

					}catch(Exception e){
						Debug.WriteLine(""+e);
					}
				}catch(Exception e){Debug.WriteLine(""+e);
				}finally{ png.Commit(g.GetHdc()); }
				if (icono!= null){
					int xoffsetdraw = (Width - icono.Width ) / 2;
					// Centered horizontally across the full Width, but vertically only within the
					// icon area above any caption.
					int yoffsetdraw = (iconheight +2 * Parent.Skin.buttonbackmargin - icono.Height ) / 2;
					lock(icono)g.g.DrawIcon (icono, myX+xoffsetdraw,myY+yoffsetdraw);
				}
				g.ReleaseHdc();
				if (ShowText){
					String texto = Name;
					if (Parent.Skin.iconmaxtext!=0){
						texto = Name.Substring(0,Math.Min(Parent.Skin.iconmaxtext,Name.Length));
						if (texto.Length!=Name.Length) texto+="...";
					}
					SizeF sf = g.g.MeasureString(texto,Parent.Skin.icontextfont);
					//left, top, width and height.
                    RectangleF rf = new RectangleF(myX, myY + Height - sf.Height, Width, Height);
					StringFormat sflag = new StringFormat(StringFormatFlags.NoClip);
					sflag.Alignment = StringAlignment.Center;
					sflag.FormatFlags |= StringFormatFlags.NoWrap;
				    g.g.DrawString(texto,Parent.Skin.icontextfont,new SolidBrush(Parent.Skin.icontextColor),rf,sflag);
					g.ReleaseHdc();
				}
			}
		}

        /// <summary>
        /// The Click event is raised first. An action without a colon stays Execute, and a colon
        /// name not in Actions makes Enum.Parse throw out of Click. A null action does nothing
        /// beyond the event.
        /// </summary>
        public override void Click(System.Drawing.Point point, ThrottleWindow mf)
        {
            Events.RaiseEvent(Event.EventNames.Click, this);
            String iparams = StateHelper.ReplaceSpecial(parametros).ToString();
            Actions actionenum = Actions.Execute;
            if (action != null)
            {
                if (action.StartsWith(":")) actionenum = (Actions)System.Enum.Parse(typeof(Actions), action.Substring(1), true);
                switch (actionenum)
                {
                    case Actions.Page: mf.selPage(iparams); break;
                    case Actions.Apps2Cat: AplicacionesAppACategoria dialogo = new AplicacionesAppACategoria(iparams); dialogo.ShowDialog(); break;
                    case Actions.Config: System.Diagnostics.Process.Start(Path.Combine(Tools.lpath, "ThrottleConfig.exe"), iparams); break;
                    case Actions.ConfigSetup:
                        try
                        {
                            SetupConfig setupConfigDialog;
                            setupConfigDialog = new SetupConfig(Parent.Window.config.path);
                            setupConfigDialog.ShowDialog();
                        }
                        catch(Exception e)
                        {
                            Debug.WriteLine("" + e, "Exception");
                        }
                        break;
                    case Actions.Exit:
                        mf.Close();
                        break;
                    case Actions.Minimize: mf.minimize(); break;
                    case Actions.ShowFooter: mf.showFooter(true); break;
                    case Actions.HideFooter: mf.showFooter(false); break;
                    case Actions.OthersPage: break;
                    case Actions.Execute:
                    default:
                        // run is called directly on the clicking thread; the sleep and DoEvents
                        // let pending window messages be handled after the launch.
                        run();
                        Thread.Sleep(100);
                        Application.DoEvents();
                        break;
                }
            }
        }

		/// <summary>
		/// Starts the action with its expanded params and only logs failures, then removes the
		/// calling thread from the window's openthreads under that list's lock.
		/// </summary>
		void run(){
			try {
				System.Diagnostics.Process.Start(action,StateHelper.ReplaceSpecial(parametros).ToString());
			}catch(Exception e){
				Debug.WriteLine(""+e,"Exception");
			}
			lock (Parent.Window.openthreads) Parent.Window.openthreads.Remove(Thread.CurrentThread);
		}

		public override void loadResources() {
			loadResources(false);
		}

		public void loadResources(bool usechangeable) {
			// Nothing is reloaded while an image or icon is held, so callers must clear them
			// first, as PathChanged does.
			if (imagen!=null || icono !=null) return;
			if (path != null && path.Length > 0) 
            {
				string iconpath;
                if (usechangeable)
                {
                    iconpath = StateHelper.ReplaceSpecial(path, out changeable, ListenerPool).ToString();
                }
                else
                {
                    iconpath = StateHelper.ReplaceSpecial(path).ToString();
                }
				try{
                    LoadIcono(iconpath);
					// The unclicked variant is found by name, e.g. "play.png" becomes
					// "play_noclicked.png", and is loaded only if that file exists.
					String imageNCPath = iconpath.Replace(".png","_noclicked.png");
					FileInfo fi = new FileInfo(imageNCPath);
					if (fi.Exists) imagenNoClicked = ImageFactory.GetInstance(imageNCPath); 
				}catch(Exception e){
					Debug.WriteLine("Icon not loaded: "+e,"Error");
				}
			}else if (action!= null && action.Length>0 && !(this is Texto)){
				// Texto components never take a shell icon.
				icono = ShellIcon.GetLargeIcon(action);
			}
		}
	}
}
