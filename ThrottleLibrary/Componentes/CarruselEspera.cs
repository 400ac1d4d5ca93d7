/*
 * Stands in for a carousel while the throttle window is starting: it paints an "Initializing...."
 * banner on a horizontal strip and otherwise does nothing. The strip starts at the inherited Y and
 * Height and spans the full width of the primary screen's working area. Drawing uses the skin's
 * OSD colours and font from the owning ThrottleWindow. Most ICarrusel members are no-ops or fixed
 * answers, so input and scrolling have no effect on it.
 */
using System.Drawing;
using System.Windows.Forms;

using ThrottleLibrary.Componentes.Model;
using ThrottleLibrary.Util;

namespace ThrottleLibrary.Componentes
{
    public class CarruselEspera : Container, ICarrusel
    {

        public ThrottleWindow tw = null;

        public override void fillBackground(GraphicsWrapper g, bool force)
        {

        }

        
        public override void PaintComponent(AbsComponente ic)
        {
            return;
        }

        public override Point GetAbsolutePosition(AbsComponente ic)
        {
            return new Point(0, 0);
        }


        public void addParent(ThrottleWindow tw)
        {
            this.tw = tw;
        }
        /// <summary>
        /// Passes null to the base constructor and stores the window; tw must be set before any
        /// paint, since PaintClear reads its skin and listener.
        /// </summary>
        public CarruselEspera(ThrottleWindow tw)
            : base(null)
        {
            addParent(tw);
        }

        public override void Click(Point p, ThrottleWindow mf)
        {

        }

        /// <summary>
        /// Always false, so this component never reports a hit for any point.
        /// </summary>
        public bool ContainsPoint(Point p)
        {
            return false;
        }

        public void FixScrolling()
        {
            return;
        }

        public int GetPosition()
        {
            return 0;
        }

        public void Move(GraphicsWrapper g, Point p)
        {
            return;
        }

        public override void Paint(int xoffset, int yoffset, GraphicsWrapper g, bool fillback)
        {

        }


        /// <summary>
        /// Locks on the shared Graphics so the fill and text are not interleaved with other
        /// drawing. With clear false it fills the strip and draws the text at its left edge. With
        /// clear true it asks the window's listener to repaint the background over the same
        /// rectangle.
        /// </summary>
        public void PaintClear(ThrottleLibrary.Util.GraphicsWrapper g, bool clear)
        {
            lock (g.g)
            {

                if (!clear)
                {
                    g.g.FillRectangle(new SolidBrush(tw.GetSkin().OSDBackColor), 0, Y, Screen.PrimaryScreen.WorkingArea.Width, Height);
                    g.g.DrawString("Initializing....", tw.GetSkin().OSDTextFont, new SolidBrush(tw.GetSkin().OSDTextColor), 0, Y);
                }
                else
                {
                    tw.listener.FillBackground(g, new Rectangle(0, Y, Screen.PrimaryScreen.WorkingArea.Width, Height));
                }

            }

        }
        /// <summary>
        /// Ignores both flags and always draws the banner.
        /// </summary>
        public override void Paint(GraphicsWrapper g, bool trasparent, bool backbuffer)
        {
            PaintClear(g, false);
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

        public override void Reload()
        {

        }

        public bool Scrollable()
        {
            return false;
        }

        public void SetPosition(int PositionX, int PositionY)
        {

        }

        public void SetScroll(int diffX, int diffY)
        {

        }


    }
}
