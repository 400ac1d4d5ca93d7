/*
 * Draws a theme text element as an icon whose face is multi-line text, laid over its picture when
 * it has one. The constructor reads font, colour, margins and spacing from the node, resolves the
 * placeholders into texto and subscribes to every Changeable they yield. TextChanged resolves the
 * kept original again and repaints through the parent. Measure and Paint split and advance lines
 * the same way, so auto-sized bounds fit what is drawn. Dispose detaches the handlers and
 * unregisters them from the listener pool.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Xml;
using ThrottleLibrary.Util;
using ThrottleLibrary.Componentes.Events;
using ThrottleLibrary.Componentes.Model;

namespace ThrottleLibrary.Componentes
{
    /// <summary>
    /// Text element: an icon whose face is its text. The text may hold #$...# placeholders; it is
    /// worked out again and repainted when one of them changes. Lines (split on new lines) are
    /// drawn leftmargin/topmargin inside the bounds, spacing pixels apart, in fonttype and
    /// fontcolor or the skin's text font and colour. A picture (path), when given, is drawn
    /// under the text as the icon draws it.
    /// </summary>
    public class Texto : Icono
    {
        /// <summary>
        /// Raw text with its placeholders kept, so each change can be resolved again from scratch.
        /// </summary>
        private string original = "";
        private string texto = "";
        private Font font;
        private Color color;
        private int leftmargin = 0;
        private int topmargin = 0;
        private int spacing = 0;
        /// <summary>
        /// Values the placeholders depend on; set to null by Dispose.
        /// </summary>
        private List<Changeable> textchangeable;

        public Texto(XmlNode xn, Container tw) : base(xn, tw)
        {
            Config config = Parent.Window.config;
            font = Parent.Skin.textfont;
            color = Parent.Skin.textColor;
            if (xn.Attributes["fonttype"] != null)
            {
                font = Tools.getFontFromString(config.parse(xn.Attributes["fonttype"].InnerText));
            }
            if (xn.Attributes["fontcolor"] != null)
            {
                color = Tools.getColorFromString(config.parse(xn.Attributes["fontcolor"].InnerText));
            }
            if (xn.Attributes["leftmargin"] != null)
            {
                // Margins and spacing are given in theme units and multiplied by VGACompat:
                // leftmargin "4" with VGACompat 2 gives 8 pixels.
                leftmargin = config.VGACompat * int.Parse(config.parse(xn.Attributes["leftmargin"].InnerText));
            }
            if (xn.Attributes["topmargin"] != null)
            {
                topmargin = config.VGACompat * int.Parse(config.parse(xn.Attributes["topmargin"].InnerText));
            }
            if (xn.Attributes["spacing"] != null)
            {
                spacing = config.VGACompat * int.Parse(config.parse(xn.Attributes["spacing"].InnerText));
            }
            if (xn.Attributes["text"] != null)
            {
                original = xn.Attributes["text"].InnerText;
            }
            // Only this call collects the changeables; TextChanged uses the overload without them,
            // so the subscriptions made here stay the ones handled.
            texto = StateHelper.ReplaceSpecial(original, out textchangeable, ListenerPool).ToString();
            foreach (Changeable c in textchangeable)
            {
                c.Changed += new ThrottleChangedEventHandler(TextChanged);
            }
            // Without a picture the bounds that were not given fit the text.
            if (imagen == null)
            {
                Size s;
                using (Bitmap b = new Bitmap(1, 1))
                using (Graphics g = Graphics.FromImage(b))
                {
                    s = Measure(g);
                }
                // Only a side the node leaves out is sized; the width adds leftmargin but no
                // margin on the right.
                if (xn.Attributes["width"] == null) Width = leftmargin + s.Width;
                if (xn.Attributes["height"] == null) Height = topmargin + s.Height;
            }
        }

        private Size Measure(Graphics g)
        {
            int w = 0;
            int h = 0;
            string[] lines = texto.Split('\n');
            foreach (string line in lines)
            {
                SizeF s = g.MeasureString(line, font);
                w = Math.Max(w, (int)Math.Ceiling(s.Width));
                h += (int)Math.Ceiling(s.Height);
            }
            // Width is the widest line and height the sum of rounded-up line heights plus spacing
            // between lines: two 15-pixel lines with spacing 4 give 15 + 15 + 4 = 34.
            return new Size(w, h + spacing * (lines.Length - 1));
        }

        private void TextChanged(Changeable sender, ThrottleChangedEventsArgs args)
        {
            texto = StateHelper.ReplaceSpecial(original).ToString();
            Parent.PaintComponent(this);
            Events.RaiseEvent(Event.EventNames.ElementUpdate, this);
        }

        public override void Paint(int xoffset, int yoffset, GraphicsWrapper g, bool fillback)
        {
            if (!Visible) return;
            lock (g.g)
            {
                // With a picture the icon paints itself and its background; otherwise the
                // background is filled only when fillback asks for it.
                if (imagen != null)
                {
                    base.Paint(xoffset, yoffset, g, fillback);
                }
                else if (fillback)
                {
                    paintBackGround(xoffset, yoffset, g);
                }
                g.ReleaseHdc();
                int x = X + xoffset + leftmargin;
                float y = Y + yoffset + topmargin;
                SolidBrush b = new SolidBrush(color);
                foreach (string line in texto.Split('\n'))
                {
                    g.g.DrawString(line, font, b, x, y);
                    // Advances by the same rounded-up height plus spacing that Measure counts, so
                    // the lines stay within the measured height.
                    y += (int)Math.Ceiling(g.g.MeasureString(line, font).Height) + spacing;
                }
                b.Dispose();
            }
        }

        public override void Dispose()
        {
            if (textchangeable != null)
            {
                foreach (Changeable c in textchangeable)
                {
                    // A new delegate over the same target and method compares equal, so this
                    // removes the handler added in the constructor.
                    c.Changed -= new ThrottleChangedEventHandler(TextChanged);
                    c.UnregisterUpdate(ListenerPool);
                }
            }
            // A second Dispose finds null here and skips the loop.
            textchangeable = null;
            base.Dispose();
        }
    }
}
