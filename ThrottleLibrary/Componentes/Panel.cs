using System;
using System.Collections.Generic;
using System.Drawing;
using System.Xml;
using ThrottleLibrary.Componentes.Events;
using ThrottleLibrary.Util;
using ThrottleLibrary.Componentes.Model;
namespace ThrottleLibrary.Componentes
{
	/// <summary>
	/// Contenedor [Model.Component]. Contiene un conjunto de componentes [Model.Componente] y layouts.
	/// Suele ser la base padre de una ventana [ControllerForm] o un widget [Widget] 
	/// </summary>
	public class Panel : Container
	{
		protected Info.CarruselInfo ci;
		public override bool AdvancedEvents { get { return ci.AdvancedEvents; } }
		/// <summary>
		/// Constructor de Panel.
		/// </summary>
		/// <param name="parent">Componente padre, hereda factor de scrolling, Skin y Parámetros alpha y color transparente de este.</param>
		protected Panel(Model.Container parent)
			: base(parent)
		{
			Parent = parent;
		}
		public override void Refresh(Rectangle rect)
		{
			if (rect == Rectangle.Empty)
			{
				Refresh();
				return;
			}
			// The incoming rectangle is relative to this panel; shifting it by the panel's own X
			// and Y turns it into the parent's coordinates before passing it up. An empty
			// rectangle means a full refresh instead.
			rect = new Rectangle(rect.X + X, rect.Y + Y, rect.Width, rect.Height);
			Parent.Refresh(rect);
		}
		protected void Load(XmlNode xn)
		{
			// Child nodes are filtered against the window configuration first, so only the
			// elements that pass are turned into components and groups.
			List<XmlNode> nodes = Util.FlowStatements.Filter(xn.ChildNodes, Parent.Window.config);
			List<Grupos.IGrupo> groups;
			this.Componentes = Tools.GetComponents(nodes, this, out groups);
			Groups = groups;
			// Settings are read only after the components exist, because the layout step below
			// places those components using them.
			ci = new Info.CarruselInfo(xn, this);
			Name = ci.name;
			Width = ci.Width;
			Height = ci.Height;
			Visible = ci.Visible;
			rowspan = ci.rowspan;
			//Layout
			switch (ci.Layout)
			{
				case Info.LAYOUT.Rows:
					Layouts.Row.LocateRowLayoutComponents(this, ci); break;
				case Info.LAYOUT.Cols:
					Layouts.Col.LocateRowLayoutComponents(this, ci); break;
			}
			// A height of zero in the settings means "fit the content": the panel grows to the
			// lowest child bottom edge, for example a child at Y 40 with height 30 gives 70.
			if (ci.Height == 0)
			{
				foreach (AbsComponente c in Componentes)
				{
					this.Height = Math.Max(Height, c.Y + c.Height);
				}
			}
			// Same rule for width: zero means the widest child right edge.
			if (ci.Width == 0)
			{
				foreach (AbsComponente c in Componentes)
				{
					this.Width = Math.Max(Width, c.X + c.Width);
				}
			}
			//Eventos
			Events = Event.GetEvents(xn,ListenerPool);
			// The Load event is raised last, once size, layout and events are all in place.
			Events.RaiseEvent(Event.EventNames.Load , this);
		}
		/// <summary>
		/// Constructor de Panel.
		/// </summary>
		/// <param name="xn">configuracion del panel como se en [Resources.Components.Panel.xsd]</param>
		/// <param name="parent">Componente padre, hereda factor de scrolling, Skin y Parámetros alpha y color transparente de este.</param>
		public Panel(XmlNode xn, Model.Container parent)
			: base(parent)
		{
			Parent = parent;
			Load(xn);
		}
		/// <summary>
		/// Controla el evento de click
		/// </summary>
		/// <param name="p">punto donde se ha pulsado</param>
		/// <param name="mf">ventana padre</param>
		public override void Click(Point p, ThrottleWindow mf)
		{
			if (!Visible)
				return;
			// Children work in panel-relative coordinates, so the point is shifted by this panel's
			// position before being passed down.
			Point newpoint = new Point(p.X - X, p.Y - Y);
			AbsComponente ic = GetComponentAt(p);
			if (ic != null)
				ic.Click(newpoint, mf);
			base.Click(p, mf);
		}
		/// <summary>
		/// Obtiene el componente que haya en ese punto
		/// </summary>
		/// <param name="p">punto</param>
		/// <returns>Componente en el punto indicado</returns>
		public AbsComponente GetComponentAt(Point p)
		{
			Point newpoint = new Point(p.X - X, p.Y - Y);
			if (ContainsPoint(ref p))
				for (int i = Componentes.Count - 1; i >= 0; i--)
				{
					AbsComponente c = Componentes[i];
					if (c.Visible)
						if (c.ContainsPoint(ref newpoint))
							return c;
				}
			return null;
		}
		public override void MouseOver(Point p)
		{
			if (!Visible)
				return;
			Point newpoint = new Point(p.X - X, p.Y - Y);
			AbsComponente c;
			// While a child holds focus it keeps receiving moves even when the finger leaves its
			// bounds, so drags are not lost.
			if (Focused != null)
				c = Focused;
			else
				c = GetComponentAt(p);
			if (c!=null)
				c.MouseOver(newpoint);
			else
				base.MouseOver(p);
		}
		public override void MouseUp(Point p)
		{
			// Focus on the parent is released before the visibility check so a hidden panel never
			// stays focused.
			if (Parent.Focused == this)
				Parent.Focused = null;
			if (!Visible)
				return;
			Point newpoint = new Point(p.X - X, p.Y - Y);
			AbsComponente c;
			if (Focused != null)
				c = Focused;
			else
				c = GetComponentAt(p);

			if (c!=null)
				c.MouseUp(newpoint);

			base.MouseUp(p);
		}
		public override void MouseDown(Point p)
		{
			// The panel takes focus on the parent even when hidden, and MouseUp is what clears it.
			Parent.Focused = this;
			if (!Visible)
				return;
			Point newpoint = new Point(p.X - X, p.Y - Y);
			AbsComponente c;
			if (Focused != null)
				c = Focused;
			else
				c = GetComponentAt(p);
			if (c!=null)
				c.MouseDown(newpoint);
			else
				base.MouseDown(p);
		}
		public override void Reload()
		{
			//Para Paneles e imagenes no hace falta recargar propiedades
		}
		/// <summary>
		/// Rellena el rectangulo de imagen de fondo y pinta todos sus componentes.
		/// </summary>
		/// <param name="g"></param>
		/// <param name="trasparent"></param>
		public override void Paint(GraphicsWrapper g, bool trasparent, bool backbuffer)
		{
			Point p = Parent.GetAbsolutePosition(this);
			Paint(p.X - X, p.Y - Y, g, true);
		}
		public override void PaintDirect(int X, int Y, int Width, int Height, GraphicsWrapper g)
		{
		}
		public override void Paint(int X, int Y, GraphicsWrapper g, bool FillBackground)
		{
			if (!Visible)
				return;
			// Painting locks the shared Graphics object so other threads cannot draw at the same
			// time; the clip region saved below is restored before the lock is released.
			System.Threading.Monitor.Enter(g.g);
			try
			{
				X += this.X;
				Y += this.Y;
				Region r = g.g.Clip.Clone();
				if (FillBackground)
					fillBackground(g,true);

				try
				{
					if (this.GetStatus() && Skin.selImage != null)
					{
						IntPtr mcHDC = g.GetHdc();
						Rectangle Rectangle = new Rectangle(X, Y, X + Width, Y + Height);
						Parent.Skin.selImage.Draw(mcHDC, X, Y, Width, Height);
						g.ReleaseHdc();
			
					}
					foreach (AbsComponente ic in Componentes)
					{
						// Children get the already offset origin and draw without their own
						// background, since this panel has already filled it.
						ic.Paint(X, Y, g, false);
					}
				}
				catch (Exception e)
				{
					// A failing child is logged without stopping the restore of the clip region.
					System.Diagnostics.Debug.WriteLine("" + e);
				}
				g.g.Clip = r;
			}
			finally
			{
				System.Threading.Monitor.Exit(g.g);
			}
		}
		public override Point GetAbsolutePosition(AbsComponente ic)
		{
			Point p;
			p = Parent.GetAbsolutePosition(this);
			return new Point(p.X + ic.X, p.Y + ic.Y);
		}
		public override void PaintComponent(AbsComponente ic)
		{
			Parent.PaintComponent(this);
			return;
		}
		public override void fillBackground(GraphicsWrapper g, bool force)
		{
			Region old = g.g.Clip;
			// The background is filled only inside this panel's absolute bounds, by narrowing the
			// clip before handing off to the parent and restoring it afterwards.
			Region intersect = old.Clone();
			
			intersect.Intersect(Parent.GetAbsoluteBounds(this));
			
			g.g.Clip = intersect;
			Parent.fillBackground(g,force);

			g.g.Clip = old;
		}
		public override void Dispose()
		{
			foreach (Grupos.IGrupo i in Groups)
				i.Dispose();
			foreach (AbsComponente ic in Componentes)
				ic.Dispose();
			base.Dispose();
		}
	}
}
