/*
 * Loads a widget's layout from its own folder under WidgetsPath, and lets the user drag it around
 * its parent while keeping its position between runs. The constructor builds the panel from
 * Widget.xml and then sets X and Y from a saved-info file, which is created from the current
 * position if it does not exist yet. Once MoveLocked is set, a MouseDown saves a snapshot of the
 * parent without the widget. Each MouseOver then redraws the widget over that snapshot at the new
 * position. MouseUp ends the drag, saves the new position and frees the snapshot.
 */
using System;
using System.Drawing;
using System.Xml;
using System.IO;
using System.Reflection;
using ThrottleLibrary.Util;
using ThrottleLibrary.Componentes.Model;
using ThrottleLibrary.Componentes.Info;
using ThrottleLibrary.Componentes.Events;


namespace ThrottleLibrary.Componentes
{
	/// <summary>
	/// Extiende la funcionalidad de un [Panel] ofreciendo la posibilidad de cargar configuraciones, recordar su posición e incluso moverse.
	/// </summary>
	public class Widget : Panel
	{
		/// <summary>
		/// Carpeta de recursos de widgets
		/// </summary>
		public static string WidgetsPath
		{
			get
			{
				// CodeBase is a URI, so it goes through Uri.LocalPath to get a file path before
				// the directory name is taken.
				string p = System.IO.Path.GetDirectoryName(new Uri(Assembly.GetExecutingAssembly().GetName().CodeBase).LocalPath);
				p += "\\Widgets\\";
				return p;
			}
		}
		private string Path = "";
		/// <summary>
		/// Constructor de widget
		/// </summary>
		/// <param name="name">Nombre del Widget, su configuración debe estar en Config/Widgets/[nombre]/. Se pide sólo el nombre para mantenbilidad de la configuración</param>
		/// <param name="parent">Componente padre, hereda factor de scrolling, Skin y Parámetros alpha y color transparente de este.</param>
		public Widget(string name, Model.Container parent)
			: base(parent)
		{
			Locked = false;
			Parent = parent;

			XmlNode pn = null;
			Path = name;
			string filename = WidgetsPath + Path + "\\Widget.xml";
			try
			{
				XmlDocument doc = new XmlDocument();
				doc.Load(filename);
				// LastChild is taken as the root, so any XML declaration or leading comments in
				// the file are skipped.
				pn = doc.LastChild;
				try
				{
					XmlDocument varDoc = new XmlDocument();
					varDoc.Load(WidgetsPath + Path + "\\vars.xml");
					// vars.xml is optional. If it is missing or broken, the config is simply not
					// merged and loading goes on.
					Config.Current.AddConfig(doc.GetElementsByTagName("configuration")[0], varDoc, name);
				}
				catch (Exception)
				{

				}
				Load(pn);
			}
			catch (Exception e)
			{
				System.Diagnostics.Debug.WriteLine("Error loading widget " + name + ": " + e);
			}
			// Runs even when Widget.xml failed to load, so a broken widget still gets a position
			// and a saved-info file.
			LoadInfo();
		}

		//Carga un xml que guarda la posición por última vez.
		private void LoadInfo()
		{
			XmlDocument xd = GetInfoFile();
			XmlNode root = xd.LastChild;
			// Throws if the saved file has no X or Y attribute, or if either is not an integer.
			X = int.Parse(root.Attributes["X"].InnerText);
			Y = int.Parse(root.Attributes["Y"].InnerText);
		}

		//crea y guarda un xml con la posición del widget
		private XmlDocument SaveInfoDoc()
		{
			XmlDocument xd = new XmlDocument();
			CreateInfoDoc(xd);
			xd.Save(GetInfoFilePath());
			return xd;
		}
		private string GetInfoFilePath()
		{
			// Files go in <config path>\SavedInfo\<widget name>.xml. If the directory cannot be
			// created, the error is swallowed here and the failure shows up later at Save or Load.
			string infodir = Config.Current.path + "\\" + "SavedInfo";
			try
			{
				if (!Directory.Exists(infodir))
					Directory.CreateDirectory(infodir);
			}
			catch (Exception) { }
			infodir = infodir + "\\" + Path + ".xml";
			return infodir;
		}
		private XmlDocument GetInfoFile()
		{
			string infofile = GetInfoFilePath();
			XmlDocument xmldoc = new XmlDocument();
			//create xml save info
			if (File.Exists(infofile))
				xmldoc.Load(infofile);
			else
				xmldoc = SaveInfoDoc();
			return xmldoc;
		}

		//Crea un xml con la posición del widget
		private void CreateInfoDoc(XmlDocument doc)
		{
			XmlNode decNode = doc.CreateXmlDeclaration("1.0", "utf-8", null);

			doc.AppendChild(decNode);

			XmlElement Root = doc.CreateElement("Widgetinfo");
			doc.AppendChild(Root);
			Root.SetAttribute("X", X.ToString());
			Root.SetAttribute("Y", Y.ToString());
		}
		private bool moveLocked;
		/// <summary>
		/// ¿Está el componente bloqueado?
		/// </summary>
		public bool MoveLocked
		{
			get { return moveLocked; }
			set
			{
				// Locked overrides any request, so a locked widget can never enter move mode.
				if (Locked) //si esta bloqueado no se puede mover
					moveLocked = false;
				else
					moveLocked = value;
				// Taking the parent's focus sends the parent's later mouse events to this widget
				// even when the pointer leaves its bounds.
				if (moveLocked)
				{
					this.BringToFront();
					Parent.Focused = this;
				}
				else
				{
					if (Parent.Focused == this)
						Parent.Focused = null;
				}
			}
		}
		public bool Moving = false;
		Point LastDownDiff;
		public override void MouseUp(Point p)
		{
			// A press and release without a drag counts as a click on the panel's contents.
			if (!Moving)
				base.Click(p, ThrottleWindow.Instance);
			Moving = false;
			if (this.MoveLocked)
			{
				this.MoveLocked = false;
				this.SaveInfoDoc();
			}
			// The snapshot is disposed under its own lock so that a MouseOver frame using it
			// cannot overlap the disposal.
			if (draggingBackGround != null)
			{
				Bitmap background = draggingBackGround;
				System.Threading.Monitor.Enter(background);
				try
				{
					draggingBackGround.Dispose();
					draggingBackGround = null;
				}
				finally
				{
					System.Threading.Monitor.Exit(background);
				}
				Parent.Refresh();
			}
			base.MouseUp(p);
		}
		public override void MouseOver(Point p)
		{
			Rectangle r = Parent.AbsolutePosition;
			if (MoveLocked)
			{
				if (!Moving)
				{
					// Measures how far the pointer has moved since MouseDown, because LastDownDiff
					// was X minus the press point. For example, 15 right and 20 down gives a
					// distance of 25, which is more than 23, so dragging starts. Smaller jitters
					// keep it a click.
					Moving = Math.Sqrt(((Math.Pow(X - p.X - LastDownDiff.X, 2)) + Math.Pow(Y - p.Y - LastDownDiff.Y, 2))) > 23;
				}
				if (Moving)
				{
					try
					{
						X = p.X + LastDownDiff.X;
						Y = p.Y + LastDownDiff.Y;
						// Clamps the widget to the parent's bounds. If the widget is wider than
						// the parent, X ends up negative.
						if (X < 0)
							X = 0;
						if (Y < 0)
							Y = 0;
						if (X + Width > Parent.Width)
							X = Parent.Width - Width;
						if (Y + Height > Parent.Height)
							Y = Parent.Height - Height;
						Bitmap bmp = Parent.getBackBuffer(false);
			//Image update
						GraphicsWrapper wrap = new GraphicsWrapper(Graphics.FromImage(bmp));
						GraphicsWrapper wrapfinal = Window.GetGraphics();
						// If the snapshot is busy, this frame is dropped instead of blocking.
						if (!System.Threading.Monitor.TryEnter(draggingBackGround))
						{
							wrap.g.Dispose();
							return;
						}
						try
						{
							System.Threading.Monitor.Enter(wrapfinal.g);
							try
							{
								System.Threading.Monitor.Enter(bmp);
								try
								{

									// The region r of the back buffer is first restored from the
									// clean snapshot, so the widget's previous position is erased.
									wrap.g.DrawImage(draggingBackGround, r, r, GraphicsUnit.Pixel);
									Region oldclip =wrap.g.Clip;
									wrap.g.ResetClip();
									// The clip is reset so that Paint is not limited by an earlier
									// clip on the buffer.
									Paint(r.X, r.Y, wrap, false);
									wrap.ReleaseHdc();
									wrap.g.Clip = oldclip ;
								
									oldclip = wrapfinal.g.Clip;
									wrapfinal.g.ResetClip();
									// Copies only region r of the finished buffer to the window's
									// graphics.
									wrapfinal.g.DrawImage(bmp, r, r, GraphicsUnit.Pixel);
									wrapfinal.ReleaseHdc();
									wrapfinal.g.Clip = oldclip ;
								}
								finally
								{
									System.Threading.Monitor.Exit(bmp);
								}
							}
							finally
							{
								System.Threading.Monitor.Exit(wrapfinal.g);
							}
						}
						catch (Exception e)
						{
							System.Diagnostics.Debug.WriteLine("" + e);
						}
						finally
						{
							System.Threading.Monitor.Exit(draggingBackGround);
							wrap.ReleaseHdc();
							wrap.g.Dispose();
						}
					}
					catch (Exception)
					{
					}
				}
			}
			else
			{
				base.MouseOver(p);
			}
		}
		private Bitmap draggingBackGround = null;
		public override void MouseDown(Point p)
		{
			if (draggingBackGround != null)
				try
				{
					draggingBackGround.Dispose();
				}catch(Exception){}
			// The widget is hidden while the parent paints, so the snapshot holds only what lies
			// beneath it.
			Visible = false;
			Bitmap bmp = Parent.getBackBuffer(false);
			draggingBackGround = new Bitmap(bmp.Width,bmp.Height);
			using (Graphics graphics = Graphics.FromImage(draggingBackGround))
			{
				GraphicsWrapper wrap = new GraphicsWrapper(graphics);
				Parent.Paint(0, 0, wrap, true);
				wrap.ReleaseHdc();
			}
			Visible = true;
			LastDownDiff = new Point(X - p.X, Y - p.Y);
			base.MouseDown(p);
		}
		public override void Click(Point p, ThrottleWindow mf)
		{
			// Clicks reach the contents only when the widget is locked. When unlocked, MouseUp
			// handles clicks instead.
			if (Locked)
				base.Click(p, mf);
		}
		public override void SetProperty(ThrottleLibrary.Componentes.Model.PROPERTIES property, string value)
		{
			base.SetProperty(property, value);
			switch (property)
			{
				case PROPERTIES.MoveLock:
					// bool.Parse throws for any value other than "true" or "false", ignoring case.
					MoveLocked = bool.Parse(value);
					break;
				default: break;
			}
		}
		public override object GetProperty(ThrottleLibrary.Componentes.Model.PROPERTIES property)
		{
			switch (property)
			{
				case PROPERTIES.MoveLock:
					return MoveLocked;
			}
			return base.GetProperty(property);
		}
	}
}
