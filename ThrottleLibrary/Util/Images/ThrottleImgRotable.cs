/*
 * Abstract base for images that can be rotated, drawn to a graphics object or a device context,
 * disposed, cloned and, where CanBeRecovered allows, recovered; it also stores a Center point.
 */
using System.Drawing;

namespace ThrottleLibrary.Util.Images
{
    public abstract class ThrottleImgRotable : ThrottleImage
    {
        #region Image Methods
        public abstract ThrottleImage Rotate(double angle);
        public abstract void Recover();
        public abstract void Dispose();
        public abstract ThrottleImage Clone();
        #endregion

        #region Image Graph

        public abstract void Draw(ITLGraphics g, int X, int Y, int Width, int Height);
        public abstract void Draw(System.IntPtr hdc, int X, int Y, int Width, int Height);

        public abstract uint Width
        {
            get;
        }

        public abstract uint Height
        {
            get;
        }

        #endregion

        #region Members

        public abstract bool CanBeRecovered
        {
            get;
        }

        /// <summary>
        /// The center starts at (0,0); SetCenter is virtual, so a subclass can react when it
        /// changes.
        /// </summary>
        private Point center = Point.Empty;
        public Point Center
        {
            get
            {
                return center;
            }
            set
            {
                center = value;
            }
        }

        public virtual void SetCenter(int x, int y)
        {
            Center = new Point(x, y);
        }

        #endregion
    }
}
