using System;
using System.Drawing;
using System.Xml;
using ThrottleLibrary.Util;
using ThrottleLibrary.Componentes.Model;

namespace ThrottleLibrary.Componentes
{
    /// <summary>
    /// Caption and line between groups of components. In a row it is a column of its own with the
    /// line running down (ROW); across the columns of a widget grid the line runs along it
    /// (WIDGET). The layouts stretch it; it is never selected nor clicked.
    /// </summary>
    public class Separator : Componente
    {
        public LinearLayoutDirection Direction = LinearLayoutDirection.ROW;
        private string texto;

        /// <summary>
        /// The caption is text, or the node's name attribute when text is null. It starts as big as
        /// its caption in the skin's text font.
        /// </summary>
        public Separator(XmlNode xn, Container tw, string text) : base(tw)
        {
            texto = text;
            if (texto == null)
            {
                texto = (xn != null && xn.Attributes["name"] != null) ? xn.Attributes["name"].InnerText : "";
            }
            Name = texto;
            using (Bitmap b = new Bitmap(1, 1))
            using (Graphics g = Graphics.FromImage(b))
            {
                Width = (int)Math.Ceiling(g.MeasureString(texto, Parent.Skin.textfont).Width);
            }
            Height = Parent.Skin.textfont.Height;
        }

        public override void Paint(int xoffset, int yoffset, GraphicsWrapper g, bool fillback)
        {
            if (!Visible) return;
            lock (g.g)
            {
                if (fillback) paintBackGround(xoffset, yoffset, g);
                g.ReleaseHdc();
                int x = X + xoffset;
                int y = Y + yoffset;
                SizeF s = g.g.MeasureString(texto, Parent.Skin.textfont);
                g.g.DrawString(texto, Parent.Skin.textfont, new SolidBrush(Parent.Skin.textColor), x, y);
                Pen p = new Pen(Parent.Skin.lineColor);
                if (Direction == LinearLayoutDirection.WIDGET)
                {
                    g.g.DrawLine(p, x + (int)s.Width, y + Height / 2, x + Width, y + Height / 2);
                }
                else
                {
                    g.g.DrawLine(p, x + Width / 2, y + (int)s.Height, x + Width / 2, y + Height);
                }
                p.Dispose();
            }
        }

        public override bool ContainsPoint(ref Point p)
        {
            return false;
        }

        public override bool isPos(int row, int col)
        {
            return false;
        }

        public override void Click(Point point, ThrottleWindow mf)
        {
        }
    }
}
