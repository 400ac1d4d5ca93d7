using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using ThrottleLibrary.Componentes.Events;
using ThrottleLibrary.Componentes.Info;
using ThrottleLibrary.TodayPlugin;
using ThrottleLibrary.Util;

namespace ThrottleLibrary.Componentes
{
	/// <summary>
	/// The launcher engine. It builds from the theme document the pages ("page": rows "row",
	/// plugin rows "plugin" and "rowplugin") and the footer ("footer", anchored to the bottom and
	/// shown on every page), paints them into the shared back buffer, hands presses, drags, taps
	/// and keys to the carousel under them and polls the listener pools of its rows. The host
	/// window (ThrottleWindowListener) gives the surface and forwards its input here.
	/// Mode 1 is the launcher's own window: the theme loads in the background behind the
	/// "Initializing" banner. Mode 0 is a window embedded in a host: it loads at once.
	/// </summary>
	public class ThrottleWindow : PageContainer, Model.IBufferedContainer, ListenerPool.LPParent
	{
		public static new ThrottleWindow Instance
		{
			get { return PageContainer.Instance as ThrottleWindow; }
		}

		public XmlDocument dummydoc = new XmlDocument();
		public Config config;
		public List<Thread> openthreads = new List<Thread>();
		public Pagina paginasel = new Pagina();
		public ICarrusel footer = null;
		public ThrottleWindowListener listener;
		public bool MouseDownFlag = false;

		private XmlNode root;
		private PluginsPool pp;
		private int mode;
		private List<Pagina> paginas = new List<Pagina>();
		private CarruselEspera espera = null;
		private Thread uithread;
		private GraphicsWrapper graphics = null;
		private Bitmap backbuffer = null;
		private ICarrusel seleccionado = null;

		private bool loading = true;
		private bool focused = true;
		private bool changingpage = false;
		private bool closing = false;
		private bool closed = false;

		// The press being handled: where and when it started, the last move and the finger's
		// horizontal speed in pixels per millisecond.
		private object movelock = new object();
		private bool dragging = false;
		private Point downpoint;
		private Point lastpoint;
		private long downtime;
		private long lasttime;
		private double speed = 0;

		public ThrottleWindow(ThrottleWindowListener listener, XmlNode themeRoot, Config config, int mode, PluginsPool pp)
		{
			PageContainer.Instance = this;
			this.listener = listener;
			this.root = themeRoot;
			this.config = config;
			this.mode = mode;
			this.pp = pp;
			uithread = Thread.CurrentThread;
			foreach (XmlNode xn in FlowStatements.Filter(root.ChildNodes, config))
			{
				if (xn.Name.Equals("page"))
				{
					paginas.Add(new Pagina(xn, config));
				}
			}
			if (mode == 0)
			{
				LoadTheme();
			}
			else
			{
				espera = new CarruselEspera(this);
				espera.Height = 2 * GetSkin().OSDTextFont.Height;
				Thread th = new Thread(new ThreadStart(LoadTheme));
				th.IsBackground = true;
				th.Start();
			}
		}

		/// <summary>
		/// Builds the footer and the pages to load on startup (the first page always), shows the
		/// first page and starts polling.
		/// </summary>
		private void LoadTheme()
		{
			try
			{
				foreach (XmlNode xn in FlowStatements.Filter(root.ChildNodes, config))
				{
					if (xn.Name.Equals("footer"))
					{
						footer = new Carrusel(-1, xn, this, null, this);
						((Carrusel)footer).loadResources();
					}
				}
				for (int i = 0; i < paginas.Count; i++)
				{
					if (i == 0 || paginas[i].loadonstartup)
					{
						LoadPage(paginas[i]);
					}
				}
			}
			catch (Exception e)
			{
				Debug.WriteLine("" + e, "Exception");
			}
			loading = false;
			if (paginas.Count > 0)
			{
				ShowPage(paginas[0], mode != 0);
			}
			// The first page's events may have closed the launcher already.
			if (closed)
				return;
			Thread poller = new Thread(new ThreadStart(Poll));
			poller.IsBackground = true;
			poller.Start();
		}

		/// <summary>
		/// Rows are stacked from the top in document order; each takes the height its layout
		/// gave it. Plugin rows need the plugins pool, which the embedded window has not.
		/// </summary>
		private void LoadPage(Pagina p)
		{
			lock (p)
			{
				if (p.loaded)
					return;
				int y = 0;
				foreach (XmlNode xn in FlowStatements.Filter(p.xn.ChildNodes, config))
				{
					try
					{
						ICarrusel c = null;
						if (xn.Name.Equals("row"))
						{
							c = new Carrusel(y, xn, this, null, this);
						}
						else if ((xn.Name.Equals("plugin") || xn.Name.Equals("rowplugin")) && pp != null)
						{
							string name = xn.Attributes["name"] != null ? config.parse(xn.Attributes["name"].InnerText) : "";
							c = new PluginRow(this, xn, name, pp, y);
						}
						if (c == null)
							continue;
						lock (p.rows)
						{
							p.rows.Add(c);
						}
						y = c.Bottom;
						if (c is Carrusel)
						{
							((Carrusel)c).loadResources();
						}
						else if (p != paginasel)
						{
							// A plugin stays hidden until its page is shown; hiding it also keeps
							// its place for show.
							((PluginRow)c).hide();
						}
						RaiseEvent(c, Event.EventNames.PageLoad);
					}
					catch (Exception e)
					{
						Debug.WriteLine("" + e, "Exception");
					}
				}
				p.loaded = true;
			}
		}

		private void ShowPage(Pagina p, bool paint)
		{
			lock (paginas)
			{
				if (p == paginasel)
					return;
				LoadPage(p);
				Pagina old = paginasel;
				changingpage = true;
				foreach (ICarrusel c in old.rows)
				{
					if (c is PluginRow)
						((PluginRow)c).hide();
					RaiseEvent(c, Event.EventNames.PageHide);
					if (!config.keeppagebackbuffer)
						((AbsComponente)c).freeResources();
				}
				if (seleccionado != null && seleccionado != footer)
				{
					if (seleccionado is Carrusel)
						((Carrusel)seleccionado).keyready = true;
					seleccionado = null;
				}
				paginasel = p;
				foreach (ICarrusel c in p.rows)
				{
					((AbsComponente)c).loadResources();
					RaiseEvent(c, Event.EventNames.PageShow);
				}
				changingpage = false;
				// Plugin rows are shown first: a hidden one would paint its last shot at the top it
				// had on another page.
				foreach (ICarrusel c in p.rows)
				{
					if (c is PluginRow)
						((PluginRow)c).show();
				}
				if (paint && PaintingAllowed())
					Paint(GetGraphics());
			}
		}

		private static bool RaiseEvent(ICarrusel c, Event.EventNames evt)
		{
			AbsComponente a = c as AbsComponente;
			return a != null && a.Events != null && a.Events.RaiseEvent(evt, a);
		}

		/// <summary>
		/// Polls the listener pools of the built rows once a second: the values nothing notifies
		/// about (a clock showing seconds, for one) are only seen changing here.
		/// </summary>
		private void Poll()
		{
			while (!closed)
			{
				Thread.Sleep(1000);
				List<ICarrusel> filas = new List<ICarrusel>();
				foreach (Pagina p in paginas)
				{
					lock (p.rows)
					{
						filas.AddRange(p.rows);
					}
				}
				if (footer != null)
					filas.Add(footer);
				foreach (ICarrusel c in filas)
				{
					Carrusel car = c as Carrusel;
					if (car != null && car.ListenerPool != null && !closed)
						car.ListenerPool.Update();
				}
			}
		}

		/// <summary>
		/// What is on screen, bottom to top: the current page's rows, the footer, and the banner
		/// while loading.
		/// </summary>
		private List<ICarrusel> GetRows()
		{
			List<ICarrusel> l = new List<ICarrusel>();
			Pagina p = paginasel;
			lock (p.rows)
			{
				l.AddRange(p.rows);
			}
			if (footer != null)
				l.Add(footer);
			if (loading && espera != null)
				l.Add(espera);
			return l;
		}

		private ICarrusel GetCarruselAt(Point p)
		{
			List<ICarrusel> l = GetRows();
			for (int i = l.Count - 1; i >= 0; i--)
			{
				Model.Container c = l[i] as Model.Container;
				ICarrusel r = c != null ? c.GetSelectedCarrusel(p) : null;
				if (r != null)
					return r;
			}
			return null;
		}

		#region Host

		public GraphicsWrapper GetGraphics()
		{
			lock (this)
			{
				if (graphics == null)
					graphics = listener.GetGraphics();
				return graphics;
			}
		}

		public Skin GetSkin()
		{
			return listener.GetSkin();
		}

		public Point GetSize()
		{
			return listener.GetSize();
		}

		public IntPtr GetHandle()
		{
			return listener.GetHandle();
		}

		public void Invoke(Delegate method)
		{
			listener.Invoke(method);
		}

		public bool InvokeRequired
		{
			get { return Thread.CurrentThread != uithread; }
		}

		/// <summary>
		/// Painting to the screen is allowed once loaded, while the window has the focus and not
		/// while a page is being changed.
		/// </summary>
		public bool PaintingAllowed()
		{
			return !loading && focused && !changingpage && !closed;
		}

		public ICarrusel getCarruselSeleccionado()
		{
			return seleccionado;
		}

		/// <summary>
		/// The window's back buffer, as big as the window. With paint set the whole screen is
		/// composed into it first: the background and every row shown.
		/// </summary>
		public Bitmap getBackBuffer(bool paint)
		{
			Bitmap bmp;
			lock (this)
			{
				Point size = GetSize();
				if (backbuffer == null || backbuffer.Width != size.X || backbuffer.Height != size.Y)
				{
					backbuffer = new Bitmap(Math.Max(1, size.X), Math.Max(1, size.Y));
					paint = true;
				}
				bmp = backbuffer;
			}
			if (paint)
			{
				lock (bmp)
				{
					// Once closed the rows are disposed (under this lock): the buffer stays as it is.
					if (closed)
						return bmp;
					Graphics gr = Graphics.FromImage(bmp);
					GraphicsWrapper bg = new GraphicsWrapper(gr);
					try
					{
						listener.FillBackground(bg, new Rectangle(0, 0, bmp.Width, bmp.Height));
						foreach (ICarrusel c in GetRows())
						{
							c.Paint(bg, true, false);
						}
					}
					catch (Exception e)
					{
						Debug.WriteLine("" + e, "Exception");
					}
					bg.ReleaseHdc();
					gr.Dispose();
				}
			}
			return bmp;
		}

		/// <summary>
		/// Paints the whole window. The host's graphics becomes the one every painter shares, as
		/// the host makes a new one when the window is shown again.
		/// </summary>
		public void Paint(GraphicsWrapper g)
		{
			if (closed)
				return;
			GraphicsWrapper old;
			lock (this)
			{
				old = graphics;
				graphics = g;
			}
			lock (old != null ? old.g : g.g)
			{
				lock (g.g)
				{
					Bitmap bmp = getBackBuffer(true);
					lock (bmp)
					{
						Rectangle r = new Rectangle(0, 0, bmp.Width, bmp.Height);
						g.g.DrawImage(bmp, r, r, GraphicsUnit.Pixel);
					}
				}
			}
		}

		/// <summary>
		/// Shows the name of what was pressed in the pressed carousel, when the theme turns the
		/// notice on; the carousel clears it after osdtimeout.
		/// </summary>
		public void paintOSD(string osd, GraphicsWrapper g)
		{
			Carrusel c = seleccionado as Carrusel;
			if (!config.OSDEnabled || c == null)
				return;
			c.addOSD(osd);
			if (g != null && PaintingAllowed())
			{
				lock (g.g)
				{
					Region r = g.g.Clip;
					c.PaintOSD(g);
					g.g.Clip = r;
				}
			}
		}

		public void showFooter(bool show)
		{
			if (footer == null)
				return;
			((AbsComponente)footer).Visible = show;
			if (PaintingAllowed())
				Paint(GetGraphics());
		}

		public void minimize()
		{
			listener.minimize();
		}

		public void GotFocus()
		{
			focused = true;
			if (loading || closed)
				return;
			foreach (ICarrusel c in GetRows())
			{
				c.Update();
			}
		}

		public void LostFocus()
		{
			focused = false;
		}

		public void Closing()
		{
			closing = true;
			foreach (Pagina p in paginas)
			{
				foreach (ICarrusel c in p.rows)
				{
					RaiseEvent(c, Event.EventNames.PageUnload);
				}
			}
		}

		/// <summary>
		/// Stops the launcher: its threads, its rows and, unless the host is already closing, the
		/// host window.
		/// </summary>
		public override void Close()
		{
			lock (this)
			{
				if (closed)
					return;
				closed = true;
			}
			Thread[] threads;
			lock (openthreads) threads = openthreads.ToArray();
			foreach (Thread th in threads)
			{
				try
				{
					if (th != null && th != Thread.CurrentThread)
						th.Abort();
				}
				catch (Exception e)
				{
					Debug.WriteLine("" + e, "Exception");
				}
			}
			List<ICarrusel> filas = new List<ICarrusel>();
			foreach (Pagina p in paginas)
				filas.AddRange(p.rows);
			if (footer != null)
				filas.Add(footer);
			// The window's thread may be painting the rows into the back buffer meanwhile.
			lock (getBackBuffer(false))
			{
				foreach (ICarrusel c in filas)
				{
					try
					{
						((AbsComponente)c).Dispose();
					}
					catch (Exception e)
					{
						Debug.WriteLine("" + e, "Exception");
					}
				}
			}
			if (!closing)
			{
				closing = true;
				listener.Invoke(new PlatformAPIs.VoidDelegate(listener.Close));
			}
		}

		#endregion

		#region PageContainer

		public override void selPage(string PageName)
		{
			foreach (Pagina p in paginas)
			{
				if (p.name.Equals(PageName))
				{
					ShowPage(p, true);
					return;
				}
			}
		}

		public override void selPage(int PageNumber)
		{
			if (PageNumber >= 0 && PageNumber < paginas.Count)
				ShowPage(paginas[PageNumber], true);
		}

		public override int Count
		{
			get { return paginas.Count; }
		}

		public override int Current
		{
			get { return paginas.IndexOf(paginasel); }
		}

		#endregion

		#region Input

		/// <summary>
		/// A press selects the carousel under it, which shows the pressed item.
		/// </summary>
		public void MouseDown(Point p)
		{
			lock (movelock)
			{
				if (loading || closed)
					return;
				MouseDownFlag = true;
				dragging = false;
				downpoint = lastpoint = p;
				downtime = lasttime = PlatformAPIs.GetTickCount();
				speed = 0;
				ICarrusel c = GetCarruselAt(p);
				if (seleccionado != null && seleccionado != c)
				{
					seleccionado.ReleaseAll(GetGraphics());
					if (seleccionado is Carrusel)
						((Carrusel)seleccionado).keyready = true;
				}
				seleccionado = c;
				if (c == null)
					return;
				Point pp = p;
				c.Press(ref pp);
				if (c.AdvancedEvents)
					((AbsComponente)c).MouseDown(p);
			}
		}

		/// <summary>
		/// Once the finger has moved further than a few pixels the press becomes a drag: the item
		/// is released and a scrollable carousel follows the finger. Moves that come while the
		/// last one is still painting are dropped.
		/// </summary>
		public void MouseMove(Point p)
		{
			if (!MouseDownFlag || seleccionado == null)
				return;
			if (!Monitor.TryEnter(movelock))
				return;
			try
			{
				ICarrusel c = seleccionado;
				if (!MouseDownFlag || c == null)
					return;
				if (c.AdvancedEvents)
				{
					((AbsComponente)c).MouseOver(p);
					return;
				}
				int dx = p.X - downpoint.X;
				int dy = p.Y - downpoint.Y;
				if (!dragging)
				{
					int threshold = 8 * config.VGACompat;
					if (Math.Abs(dx) < threshold && Math.Abs(dy) < threshold)
						return;
					dragging = true;
					c.ReleaseAll(GetGraphics());
					if (c is Carrusel)
						((Carrusel)c).setScrolling(true);
				}
				long now = PlatformAPIs.GetTickCount();
				if (now > lasttime)
					speed = (double)(p.X - lastpoint.X) / (now - lasttime);
				lastpoint = p;
				lasttime = now;
				if (c.Scrollable())
				{
					c.SetScroll(dx, dy);
					c.Paint(GetGraphics(), false, true);
				}
			}
			finally
			{
				Monitor.Exit(movelock);
			}
		}

		/// <summary>
		/// A release without a drag is a tap: it clicks what is under it, or, held for a second,
		/// raises TapAndHold when something takes it. A drag ends the carousel's scrolling as its
		/// scrolling mode says; on a carousel that does not scroll it is a gesture.
		/// </summary>
		public void MouseUp(Point p)
		{
			ICarrusel c;
			bool drag;
			long held;
			lock (movelock)
			{
				if (!MouseDownFlag)
					return;
				MouseDownFlag = false;
				c = seleccionado;
				drag = dragging;
				dragging = false;
				long now = PlatformAPIs.GetTickCount();
				held = now - downtime;
				if (now - lasttime > 100)
					speed = 0;
			}
			if (c == null)
				return;
			if (c.AdvancedEvents)
				((AbsComponente)c).MouseUp(p);
			if (!drag)
			{
				c.ReleaseAll(GetGraphics());
				if (held < 1000 || !TapAndHold(c, p))
					c.Click(p, this);
				return;
			}
			Carrusel car = c as Carrusel;
			if (car == null || !car.Scrollable())
			{
				Gesture(c, p);
				if (car != null)
					car.setScrolling(false);
				return;
			}
			EndScroll(car, p);
		}

		private bool TapAndHold(ICarrusel c, Point p)
		{
			Carrusel car = c as Carrusel;
			Point pp = p;
			AbsComponente ic = car != null ? car.GetComponentAt(ref pp) : null;
			if (ic != null && ic.Events != null && ic.Events.RaiseEvent(Event.EventNames.TapAndHold, ic))
				return true;
			return RaiseEvent(c, Event.EventNames.TapAndHold);
		}

		private void Gesture(ICarrusel c, Point p)
		{
			int dx = p.X - downpoint.X;
			int dy = p.Y - downpoint.Y;
			if (Math.Abs(dx) > Math.Abs(dy))
				RaiseEvent(c, dx > 0 ? Event.EventNames.LeftRightGesture : Event.EventNames.RightLeftGesture);
			else
				RaiseEvent(c, dy > 0 ? Event.EventNames.UpDownGesture : Event.EventNames.DownUpGesture);
		}

		/// <summary>
		/// Paged carousels turn to the page the drag points at, PerItem ones centre the nearest
		/// item, Kinetic and WheelOfFortune ones go on at the finger's speed and slow down. Then
		/// the carousel may go back to its initial position after gotoinittimeout.
		/// </summary>
		private void EndScroll(Carrusel c, Point p)
		{
			GraphicsWrapper g = GetGraphics();
			c.SetScroll(p.X - downpoint.X, p.Y - downpoint.Y);
			switch (c.ScrollingMode)
			{
				case SCROLLINGMODE.Paged:
					c.goPage(0);
					break;
				case SCROLLINGMODE.PerItem:
					c.FixScrolling();
					c.moveNextItem(0);
					break;
				case SCROLLINGMODE.Kinetic:
				case SCROLLINGMODE.WheelOfFortune:
					c.FixScrolling();
					Inercia(c, g);
					c.Paint(g, true, true);
					break;
				default:
					c.FixScrolling();
					c.Paint(g, true, true);
					break;
			}
			c.setScrolling(false);
			Thread th = new Thread(new ThreadStart(c.goToInit));
			th.IsBackground = true;
			th.Start();
		}

		/// <summary>
		/// Each frame (1000/fps ms) the strip moves on by the speed, in pixels per frame, which
		/// starts at the finger's speed times speedmult and is divided by speeddec each frame
		/// (by 1 + wheeloffortunefriction/100 for a wheel of fortune). A new press stops it.
		/// </summary>
		private void Inercia(Carrusel c, GraphicsWrapper g)
		{
			int frame = (int)(1000 / config.fps);
			double v = speed * frame * config.speedmult;
			double dec = c.ScrollingMode == SCROLLINGMODE.WheelOfFortune ? 1 + config.wheeloffortunefriction / 100 : config.speeddec;
			while (Math.Abs(v) >= 1 && !MouseDownFlag && !closed && PaintingAllowed())
			{
				c.SetScroll((int)v, 0);
				c.FixScrolling();
				c.Paint(g, false, true);
				Thread.Sleep(frame);
				v /= dec;
			}
		}

		/// <summary>
		/// The D-pad moves the selection within the selected carousel (the page's first one to
		/// start with); leaving it up or down goes on to the carousel above or below, the footer
		/// being the last. Enter clicks the selected item.
		/// </summary>
		public void KeyDown(Keys k)
		{
			if (loading || closed)
				return;
			List<Carrusel> filas = new List<Carrusel>();
			foreach (ICarrusel r in GetRows())
			{
				if (r is Carrusel && ((Carrusel)r).Visible)
					filas.Add((Carrusel)r);
			}
			Carrusel c = seleccionado as Carrusel;
			if (c == null || !filas.Contains(c))
			{
				if (filas.Count == 0)
					return;
				c = filas[0];
				seleccionado = c;
			}
			if (c.Events != null)
			{
				Dictionary<string, string> info = new Dictionary<string, string>();
				info["key"] = k.ToString();
				c.Events.RaiseEvent(Event.EventNames.KeyPressed, c, info);
			}
			switch (k)
			{
				case Keys.Left:
					DPad(filas, c, -1, 0);
					break;
				case Keys.Right:
					DPad(filas, c, 1, 0);
					break;
				case Keys.Up:
					DPad(filas, c, 0, -1);
					break;
				case Keys.Down:
					DPad(filas, c, 0, 1);
					break;
				case Keys.Enter:
					c.Click(this);
					break;
			}
		}

		private void DPad(List<Carrusel> filas, Carrusel c, int x, int y)
		{
			c.keyready = false;
			if (!c.DPadMove(x, y, false) || y == 0)
				return;
			int i = filas.IndexOf(c) + y;
			if (i < 0 || i >= filas.Count)
				return;
			c.keyready = true;
			c.ReleaseAll(GetGraphics());
			c.selComponente = null;
			Carrusel n = filas[i];
			seleccionado = n;
			n.keyready = false;
			n.DPadMove(0, 0, y < 0);
		}

		/// <summary>
		/// A held key keeps the carousel from animating; letting it go lets it move to the item.
		/// </summary>
		public void KeyUp()
		{
			Carrusel c = seleccionado as Carrusel;
			if (c != null)
				c.keyready = true;
		}

		#endregion
	}
}
