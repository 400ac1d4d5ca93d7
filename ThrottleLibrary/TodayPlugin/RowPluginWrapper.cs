using System;
using System.Collections.Generic;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using ThrottleLibrary.Componentes;
using ThrottleLauncher.PluginFrameWork;

namespace ThrottleLibrary.TodayPlugin
{
	/// <summary>
	/// A managed row plugin (a RowPlugin subclass) named by a theme node, hosted as a child
	/// control of the launcher window. Control work runs on the window's thread.
	/// </summary>
	public class RowPluginWrapper : IPlugin
	{
		private string assembly;
		private string clase;
		private Dictionary<string, string> arguments;
		private Control host;
		private RowPlugin control;
		private Bitmap shot;
		private bool visible = false;
		private int top;

		/// <param name="assembly">path of the assembly holding the plugin</param>
		/// <param name="clase">full name of the RowPlugin subclass</param>
		/// <param name="arguments">handed to the plugin's Init</param>
		/// <param name="parent">the launcher window the control goes in</param>
		public RowPluginWrapper(string assembly, string clase, Dictionary<string, string> arguments, IntPtr parent)
		{
			this.assembly = assembly;
			this.clase = clase;
			this.arguments = arguments;
			host = Control.FromHandle(parent);
		}

		/// <summary>
		/// Runs m on the window's thread; from another thread it is queued, so a caller holding
		/// the launcher's locks never waits on the window.
		/// </summary>
		private void Run(MethodInvoker m)
		{
			if (host != null && host.InvokeRequired)
				host.BeginInvoke(m);
			else
				m();
		}

		public override int Top
		{
			get { return top; }
			set
			{
				top = value;
				Run(delegate { if (control != null) control.Top = top; });
			}
		}

		public override int Height
		{
			get { return control != null ? control.Height : 0; }
		}

		public override IntPtr Handle
		{
			get { return control != null ? control.Handle : IntPtr.Zero; }
		}

		public override bool Visible
		{
			get { return visible; }
		}

		/// <summary>
		/// Moves the control into the window of the given handle.
		/// </summary>
		public override void Reload(IntPtr handle)
		{
			host = Control.FromHandle(handle);
			Run(delegate { if (host != null) host.Controls.Add(control); });
		}

		public override void TakeShot()
		{
			Bitmap bmp = new Bitmap(control.Width, control.Height);
			control.DrawToBitmap(bmp, new Rectangle(0, 0, bmp.Width, bmp.Height));
			Bitmap old = shot;
			shot = bmp;
			if (old != null)
				old.Dispose();
		}

		public override Bitmap Shot
		{
			get { return shot; }
		}

		public override void Show()
		{
			Run(delegate
			{
				visible = true;
				control.SetVisible(true);
				control.Refresh();
			});
		}

		/// <summary>
		/// The shot is taken first, so the row can draw it while the control is hidden. Shots
		/// are only replaced while visible, when the row does not draw them.
		/// </summary>
		public override void Hide()
		{
			Run(delegate
			{
				if (visible)
					TakeShot();
				visible = false;
				control.SetVisible(false);
			});
		}

		public override void RePaint()
		{
			Run(delegate
			{
				if (!visible)
					return;
				TakeShot();
				control.Refresh();
			});
		}

		/// <summary>
		/// Loads the plugin class and places it, hidden, at top; the row shows it. A second row
		/// taking the same plugin from the pool finds it loaded and only moves it.
		/// </summary>
		public override void Init(int top, PluginRow pr, ThrottleWindow tw)
		{
			this.top = top;
			MethodInvoker load = delegate
			{
				if (control == null)
				{
					control = (RowPlugin)Activator.CreateInstance(Assembly.LoadFrom(assembly).GetType(clase, true));
					control.Visible = false;
					control.Init(arguments);
					if (host != null)
						host.Controls.Add(control);
				}
				control.Left = 0;
				control.Top = top;
			};
			// The row reads the height right after Init, so the load is waited for.
			if (host != null && host.InvokeRequired)
				host.Invoke(load);
			else
				load();
		}

		/// <summary>
		/// Hands the arguments to the plugin's Init, as the theme node's arguments are.
		/// </summary>
		public override void SendMessage(Dictionary<string, string> arguments)
		{
			Run(delegate { control.Init(arguments); });
		}
	}
}
