/*
 * A marker component with no size, position, drawing, status or click behaviour. Col's layout
 * treats it as a page break for the current column and as the end of a row. It keeps only the row
 * and column given to setPos, which GetRow and GetCol return, while isPos answers false for every
 * cell.
 */
using System.Drawing;
using ThrottleLibrary.Util;

namespace ThrottleLibrary.Componentes
{
    public class PageBreaker : AbsComponente
    {
        private int row, col;
        public override void Dispose()
        {
            
        }

        public override void freeResources()
        {
           
        }

        public override void loadResources()
        {
           
        }

        public PageBreaker() : base(null) { }

        /// <summary>
        /// X, Y, Width and Height always read 0 and ignore writes, so layout code that sets them
        /// leaves the marker unchanged.
        /// </summary>
        public override int X
        {
            get
            {
                return 0;
            }
            set
            {
                
            }
        }

        public override int Y
        {
            get
            {
                return 0;
            }
            set
            {
                
            }
        }

        public override int Height
        {
            get
            {
                return 0;
            }
            set
            { }
        }

        public override int Width
        {
            get
            {
                return 0;
            }
            set
            {
                 
            }
        }

        public override void PaintDirect(int X, int Y, int Width, int Height, GraphicsWrapper g)
        {
           
        }

        public override void Paint(int xoffset, int yoffset, Util.GraphicsWrapper g, bool fillback)
        {
            return;

        }

        /// <summary>
        /// ContainsPoint is false for every point, so the marker is never the target of a hit test.
        /// </summary>
        public override bool ContainsPoint(ref Point p)
        {
            return false;
        }

        public override void Click(Point point, ThrottleWindow mf)
        {
           
        }

        /// <summary>
        /// The marker reports a row span of 0.
        /// </summary>
        public override int GetRowSpan()
        {
            return 0;
        }

        public override void setPos(int row, int col)
        {
            this.row = row;
            this.col = col;
        }

        public override bool isPos(int row, int col)
        {
            return false;
        }
        public override int GetRow()
        {
            return row;
        }

        public override int GetCol()
        {
            return col;
        }

        public override bool GetStatus()
        {
            return false;
        }
        public override void SetStatus(bool st)
        {
        }

        public override bool Changed()
        {
            return false;
        }

        public override void RegisterImageCopy(Bitmap img, Point p)
        {
            return;
        }
    }
}
