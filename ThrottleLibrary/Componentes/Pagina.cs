using System.Collections.Generic;
using System.Xml;
using ThrottleLibrary.Util;

namespace ThrottleLibrary.Componentes
{
	/// <summary>
	/// One page of the theme (a "page" element): its rows, carousels and plugin rows, from top to
	/// bottom. The rows are built by ThrottleWindow the first time the page is needed.
	/// </summary>
	public class Pagina
	{
		public string name = "";
		public bool loadonstartup = true;
		public bool loaded = false;
		public XmlNode xn = null;
		public List<ICarrusel> rows = new List<ICarrusel>();

		/// <summary>
		/// The empty page shown while the theme loads.
		/// </summary>
		public Pagina()
		{
		}

		public Pagina(XmlNode xn, Config config)
		{
			this.xn = xn;
			if (xn.Attributes["name"] != null)
				name = config.parse(xn.Attributes["name"].InnerText);
			if (xn.Attributes["loadonstartup"] != null)
				loadonstartup = bool.Parse(config.parse(xn.Attributes["loadonstartup"].InnerText));
		}

		public bool Contains(ICarrusel c)
		{
			lock (rows)
			{
				return rows.Contains(c);
			}
		}
	}
}
