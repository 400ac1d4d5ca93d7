using System;
using System.Drawing;
using System.Xml;
using ThrottleLibrary.Util;

namespace ThrottleLibrary.Componentes.Info
{
    /// <summary>
    /// Settings of a row (Carrusel) or a panel, read from the attributes of its theme node. Each
    /// value goes through the configuration's #@variable# replacement first; sizes and margins are
    /// multiplied by VGACompat, as components do with their own sizes.
    /// </summary>
    public class CarruselInfo
    {
        public string name = "";
        public int Width = 0;
        public int Height = 0;
        public int Minheight = 0;
        public bool Visible = true;
        public int rowspan = 1;
        public LAYOUT Layout = LAYOUT.Rows;
        public SCROLLINGMODE scrollingmode = SCROLLINGMODE.Kinetic;
        public TRANSPARENCYMODE transparency = TRANSPARENCYMODE.Auto;
        public bool AdvancedEvents = false;
        public Color backcolor = Color.Transparent;
        public Skin skin = null;
        public int rows = 1;
        /// <summary>
        /// Number of columns of the Cols layout; -1 turns wrapping off.
        /// </summary>
        public int cols = -1;
        public int marginX = 0;
        public int marginY = 0;
        public int topmargin = 0;
        public int mincolwidth = 0;
        public COLALIGNMENT colalignment = COLALIGNMENT.Left;
        public bool goInit = false;
        /// <summary>
        /// Position the row goes back to after gotoinittimeout; Carrusel resets it to 0 when it is
        /// past the content.
        /// </summary>
        public int initOffset = 0;

        /// <summary>
        /// A row lays its children out in rows unless told otherwise; a panel (and so a widget)
        /// places them where they say.
        /// </summary>
        public CarruselInfo(XmlNode xn, Model.Container c)
        {
            if (!(c is Carrusel))
            {
                Layout = LAYOUT.Free;
            }
            int vga = Config.Current.VGACompat;
            if (Get(xn, "name") != null) name = Get(xn, "name");
            if (Get(xn, "width") != null) Width = vga * int.Parse(Get(xn, "width"));
            if (Get(xn, "height") != null) Height = vga * int.Parse(Get(xn, "height"));
            if (Get(xn, "minheight") != null) Minheight = vga * int.Parse(Get(xn, "minheight"));
            if (Get(xn, "visible") != null) Visible = bool.Parse(Get(xn, "visible"));
            if (Get(xn, "rowspan") != null) rowspan = int.Parse(Get(xn, "rowspan"));
            if (Get(xn, "layout") != null) Layout = (LAYOUT)Enum.Parse(typeof(LAYOUT), Get(xn, "layout"), true);
            // The editor writes scrollenabled; scrollingmode names the mode itself and wins.
            if (Get(xn, "scrollenabled") != null) scrollingmode = bool.Parse(Get(xn, "scrollenabled")) ? SCROLLINGMODE.Kinetic : SCROLLINGMODE.None;
            if (Get(xn, "scrollingmode") != null) scrollingmode = (SCROLLINGMODE)Enum.Parse(typeof(SCROLLINGMODE), Get(xn, "scrollingmode"), true);
            if (Get(xn, "transparency") != null) transparency = (TRANSPARENCYMODE)Enum.Parse(typeof(TRANSPARENCYMODE), Get(xn, "transparency"), true);
            if (Get(xn, "advancedevents") != null) AdvancedEvents = bool.Parse(Get(xn, "advancedevents"));
            if (Get(xn, "backcolor") != null) backcolor = Tools.getColorFromString(Get(xn, "backcolor"));
            if (Get(xn, "skin") != null && Get(xn, "skin").Length > 0) skin = Tools.GetSkin(Get(xn, "skin"));
            if (Get(xn, "rows") != null) rows = int.Parse(Get(xn, "rows"));
            if (Get(xn, "cols") != null) cols = int.Parse(Get(xn, "cols"));
            if (Get(xn, "marginX") != null) marginX = vga * int.Parse(Get(xn, "marginX"));
            if (Get(xn, "marginY") != null) marginY = vga * int.Parse(Get(xn, "marginY"));
            if (Get(xn, "topmargin") != null) topmargin = vga * int.Parse(Get(xn, "topmargin"));
            if (Get(xn, "mincolwidth") != null) mincolwidth = vga * int.Parse(Get(xn, "mincolwidth"));
            if (Get(xn, "colalignment") != null) colalignment = (COLALIGNMENT)Enum.Parse(typeof(COLALIGNMENT), Get(xn, "colalignment"), true);
            if (Get(xn, "goinit") != null) goInit = bool.Parse(Get(xn, "goinit"));
            if (Get(xn, "initoffset") != null) initOffset = vga * int.Parse(Get(xn, "initoffset"));
        }

        private static string Get(XmlNode xn, string attribute)
        {
            XmlAttribute a = xn.Attributes[attribute];
            return a == null ? null : Config.Current.parse(a.InnerText);
        }
    }
}
