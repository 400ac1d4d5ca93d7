using System;
using System.Xml;
using System.Drawing;
using System.Windows.Forms;
using ThrottleLibrary.TodayPlugin;
using ThrottleLibrary.Util;
using ThrottleLibrary.Componentes.Model;

namespace ThrottleLibrary.Componentes
{
	/// <summary>
	/// Pseudo-componente para manejar plugins de HTC.
	/// </summary>
	public class PluginRow : Container, ICarrusel
	{
		public bool AutoUnload = false;
		public ThrottleWindow tw;
		public IPlugin tp;

		public override int Y
		{
			get
			{
				return base.Y;
			}
			// Moving the row moves the native plugin too, which is then repainted at its new top.
			set
			{
				base.Y = value;
				if (tp != null)
				{
					tp.Top = value;
					tp.RePaint();
				}
			}
		}

		/// <summary>
		/// Pasamos al fillbackground Background a nulo para que no redibuje sobre el control nativo
		/// </summary>
		/// <param name="g"></param>
		/// <param name="force"></param>
		public override void fillBackground(GraphicsWrapper g, bool force)
		{
		}
		/// <summary>
		/// No pintamos componentes, ya se pintan ellos solos
		/// </summary>
		/// <param name="ic"></param>
		public override void PaintComponent(AbsComponente ic)
		{
			//no repintar
		}
		/// <summary>
		/// Método sobrecargado, el componente sólo puede estar a 0. es lo que tiene tomar tory plugins como componentes.
		/// </summary>
		/// <param name="ic"></param>
		/// <returns></returns>
		public override Point GetAbsolutePosition(AbsComponente ic)
		{
			// Plugin children always report the origin as their absolute position.
			return new Point(0, 0);
		}
		public void addParent(ThrottleWindow tw)
		{
			this.tw = tw;
		}

		public string Name = "";
		/// <summary>
		/// A value of -1 means the row has never been hidden, so show leaves the plugin's top as it
		/// is.
		/// </summary>
		int lastheight = -1;
		public PluginRow(ThrottleWindow tw, XmlNode xn, string name, PluginsPool pp, int y)
			: base(null)
		{
			Name = name;
			addParent(tw);
			if (xn.Attributes["autounload"] != null)
				AutoUnload = bool.Parse(xn.Attributes["autounload"].InnerText);
			if (xn.Name.Equals("plugin"))
				tp = pp.GetPlugin(name, tw);
			else
				tp = pp.GetPlugin(xn, tw);
			System.Diagnostics.Debug.WriteLine("Plugin loaded " + name);
			// The plugin is started before Y is set, so the Y setter already finds a plugin to
			// move.
			tp.Init(y, this, tw);
			System.Diagnostics.Debug.WriteLine("Post init " + name);
			Y = y;
		}
		public void hide()
		{
			lastheight = Y;
			tp.Hide();
		}
		public void show()
		{
			// Show does nothing while the window does not allow painting.
			if (!tw.PaintingAllowed())
				return;
			
			if (lastheight != -1)
				tp.Top = lastheight;
			tp.Show();
		}
		public override void Paint(int xoffset, int yoffset, GraphicsWrapper g, bool fillback) //desactivado para plugins nativos
		{
		}
		/// <summary>
		/// Ignora el evento de click
		/// </summary>
		/// <param name="p"></param>
		/// <param name="mf"></param>
		public override void Click(Point p, ThrottleWindow mf) //no se procesan los clicks
		{
		}
		/// <summary>
		/// Comprueba si un punto está dentro del componente, en este caso siempre devuelve falso, ya que los plugins los dibuja aparte
		/// </summary>
		/// <param name="p"></param>
		/// <returns></returns>
		public bool ContainsPoint(Point p)
		{
			return false;
		}
		/// <summary>
		/// Antiguo método para fixear el scroll, ahora lo hacen los plugins, no se pretende usar.
		/// </summary>
		public void FixScrolling()
		{

		}
		/// <summary>
		/// Devuelve la posición del componente dentro del grupo, obsoleto, no se pretende usar
		/// </summary>
		/// <returns></returns>
		public int GetPosition()
		{
			return 0;
		}
		/// <summary>
		/// Para mover el componente dentro de su grupo, no se pretende usar.
		/// </summary>
		/// <param name="g"></param>
		/// <param name="p"></param>
		public void Move(GraphicsWrapper g,Point p)
		{
		}
		public override void Paint(GraphicsWrapper g, bool trasparent,bool backbuffer)
		{
			//override solo pinta si y solo si esta deplazado
			if (tp.Shot != null && !tp.Visible)
			{
				g.g.DrawImage(tp.Shot, 0, tp.Top);
			}
			if (tp.Visible)
				tp.RePaint();
		}

		public void Press(ref Point p)
		{
		}

		public void ReleaseAll(GraphicsWrapper g)
		{
		}
		public void ReleaseAll()
		{
		}

		/// <summary>
		/// No se hace reset, x que ahora las xmls se interpretan sin flow ni fixed y va peor
		/// </summary>
		public override void Reload()
		{
			//No se hace reset de plugins
		}
		//Devuelve si se scrollean los objetos del plugin en Size
		public bool Scrollable()
		{
			return false;
		}
		public void SetPosition(int PositionX, int PositionY)
		{
		}
		/// <summary>
		/// En teoria tampoco hace falta, pero por herencia se declara
		/// </summary>
		/// <param name="diffX"></param>
		/// <param name="diffY"></param>
		public void SetScroll(int diffX, int diffY)
		{
		}
		/// <summary>
		/// The height always comes from the plugin and assignments are ignored.
		/// </summary>
		public override int Height
		{
			set
			{
			}
			get
			{
				return tp.Height;
			}
		}
	}
}
