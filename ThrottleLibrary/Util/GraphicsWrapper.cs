using System;
using System.Drawing;

namespace ThrottleLibrary.Util
{
    /// <summary>
    /// A Graphics shared by the painters, which lock on g. The device context is taken once and
    /// handed out again until ReleaseHdc; while it is out GDI+ allows no calls on g.
    /// </summary>
    public class GraphicsWrapper
    {
        public Graphics g;
        private IntPtr hdc = IntPtr.Zero;

        public GraphicsWrapper(Graphics g)
        {
            this.g = g;
        }

        public IntPtr GetHdc()
        {
            lock (this)
            {
                if (hdc == IntPtr.Zero)
                {
                    hdc = g.GetHdc();
                }
                return hdc;
            }
        }

        public void ReleaseHdc()
        {
            lock (this)
            {
                if (hdc != IntPtr.Zero)
                {
                    g.ReleaseHdc(hdc);
                    hdc = IntPtr.Zero;
                }
            }
        }
    }
}
