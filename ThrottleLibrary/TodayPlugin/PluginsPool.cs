using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Xml;
using ThrottleLibrary.Componentes;
using ThrottleLibrary.Util;

namespace ThrottleLibrary.TodayPlugin
{
	/// <summary>
	/// Hands out the plugins of the theme's plugin rows, one per name: a row on several pages
	/// shares the plugin, which moves to the row shown.
	/// </summary>
	public class PluginsPool
	{
		private IntPtr handle;
		private Config config;
		private Dictionary<string, TodayItemWrapper> todayitems = new Dictionary<string, TodayItemWrapper>();
		private Dictionary<string, RowPluginWrapper> rowplugins = new Dictionary<string, RowPluginWrapper>();

		/// <param name="doc">the theme; its plugin nodes come one by one from the rows, so the pool keeps none of it</param>
		/// <param name="handle">the launcher window the plugins go in; zero takes the window of the ThrottleWindow asking</param>
		/// <param name="config">resolves the theme's variables in the plugin nodes</param>
		public PluginsPool(XmlDocument doc, IntPtr handle, Config config)
		{
			this.handle = handle;
			this.config = config;
		}

		public PluginsPool(XmlDocument doc, IntPtr handle)
			: this(doc, handle, Config.Current)
		{
		}

		private IntPtr GetParent(ThrottleWindow tw)
		{
			return handle != IntPtr.Zero ? handle : tw.GetHandle();
		}

		/// <summary>
		/// The native Today item of that name (a subkey of HKLM\Software\Microsoft\Today\Items).
		/// </summary>
		public IPlugin GetPlugin(string name, ThrottleWindow tw)
		{
			lock (todayitems)
			{
				if (!todayitems.ContainsKey(name))
					todayitems[name] = new TodayItemWrapper(name, GetParent(tw));
				return todayitems[name];
			}
		}

		/// <summary>
		/// The managed row plugin a theme node names: the RowPlugin subclass "class" of the
		/// assembly "assembly" (a bare file name is looked for beside ThrottleLibrary.dll), its
		/// Init taking the node's param children (name, value). Plugins are pooled by the node's
		/// "name", or by assembly and class when it has none.
		/// </summary>
		public IPlugin GetPlugin(XmlNode xn, ThrottleWindow tw)
		{
			string assembly = Tools.ParsePath(Attribute(xn, "assembly"));
			string clase = Attribute(xn, "class");
			string name = xn.Attributes["name"] != null ? Attribute(xn, "name") : assembly + "," + clase;
			if (assembly.IndexOfAny(new char[] { '\\', '/' }) < 0)
				assembly = Path.Combine(Path.GetDirectoryName(new Uri(Assembly.GetExecutingAssembly().GetName().CodeBase).LocalPath), assembly);
			Dictionary<string, string> arguments = new Dictionary<string, string>();
			foreach (XmlNode param in xn.ChildNodes)
			{
				if (param.Name.Equals("param"))
					arguments[Attribute(param, "name")] = Attribute(param, "value");
			}
			lock (rowplugins)
			{
				if (!rowplugins.ContainsKey(name))
					rowplugins[name] = new RowPluginWrapper(assembly, clase, arguments, GetParent(tw));
				return rowplugins[name];
			}
		}

		/// <summary>
		/// The Today item whose window is hWnd, or null: WindowProcWrapper routes the items'
		/// messages to the launcher window through it.
		/// </summary>
		public IPlugin GetPlugin(IntPtr hWnd)
		{
			lock (todayitems)
			{
				foreach (TodayItemWrapper item in todayitems.Values)
				{
					if (item.Handle != IntPtr.Zero && item.Handle == hWnd)
						return item;
				}
			}
			return null;
		}

		private string Attribute(XmlNode xn, string name)
		{
			string value = xn.Attributes[name].InnerText;
			return config != null ? config.parse(value) : value;
		}
	}
}
