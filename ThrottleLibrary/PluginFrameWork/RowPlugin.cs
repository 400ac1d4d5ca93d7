using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using ThrottleLibrary.Componentes;
using ThrottleLibrary.Util;

namespace ThrottleLauncher.PluginFrameWork
{
	public delegate void VisibilityChangeEvent();

	/// <summary>
	/// Base of the managed row plugins: a control that the launcher places as a row of its window.
	/// PluginsPool loads the subclass a theme node names and hands it the node's arguments
	/// through Init.
	/// </summary>
	public class RowPlugin : UserControl
	{
		/// <summary>
		/// Raised when the launcher shows the row.
		/// </summary>
		public event VisibilityChangeEvent ShowEvent;
		/// <summary>
		/// Raised when the launcher hides the row, e.g. when its page is left.
		/// </summary>
		public event VisibilityChangeEvent HideEvent;

		/// <summary>
		/// Takes the arguments of the theme node. The base reads "height", the row's height in
		/// pixels; without it the control keeps its designed height.
		/// </summary>
		public virtual void Init(Dictionary<string, string> arguments)
		{
			if (arguments.ContainsKey("height"))
				Height = int.Parse(arguments["height"]);
		}

		/// <summary>
		/// Paints on g the launcher background lying under the control, so the plugin draws over
		/// the theme as the other rows do. Outside the launcher window it fills with BackColor.
		/// </summary>
		public void PaintBackground(Graphics g)
		{
			ThrottleWindowListener window = Parent as ThrottleWindowListener;
			if (window == null)
			{
				using (Brush b = new SolidBrush(BackColor))
					g.FillRectangle(b, ClientRectangle);
				return;
			}
			// The window fills in its own coordinates, so its texture lines up with the rows around.
			g.TranslateTransform(-Left, -Top);
			window.FillBackground(new GraphicsWrapper(g), Bounds);
			g.TranslateTransform(Left, Top);
		}

		/// <summary>
		/// Shows or hides the control and raises ShowEvent or HideEvent; called by the pool's host
		/// on the window's thread.
		/// </summary>
		internal void SetVisible(bool visible)
		{
			Visible = visible;
			VisibilityChangeEvent e = visible ? ShowEvent : HideEvent;
			if (e != null)
				e();
		}
	}
}
