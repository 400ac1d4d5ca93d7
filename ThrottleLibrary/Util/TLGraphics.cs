/*
 * Wraps a GDI Graphics object, built from a device context, an InnerBuffer or handed in directly,
 * behind the ITLGraphics drawing calls. The clip region and its bounds are read lazily and cached
 * until Clip is set. A device context is obtained on demand, reused and then released. When
 * RegisterNormalizations is on, the areas touched by text, lines and bitmap draws are clipped and
 * merged into one pending rectangle for the caller to read.
 */
using System;
using System.Drawing;
using ThrottleLibrary.Util.Images;

namespace ThrottleLibrary.Util {
    public class TLGraphics : IDisposable, ITLGraphics {

        #region WindowsComposer
        /// <summary>
        /// When true, DrawString, DrawLine and the Bitmap DrawImage overload grow
        /// PendingNormalizations.
        /// </summary>
        public bool RegisterNormalizations = false;
        /// <summary>
        /// This is the bounding box of all registered areas, each clipped to ClipBounds, and Empty
        /// means nothing is pending. It is never reset here, so the caller clears it.
        /// </summary>
        public Rectangle PendingNormalizations = Rectangle.Empty;
        #endregion
        #region constructors
        public TLGraphics(IntPtr hdc)
            : this(Graphics.FromHdc(hdc)) {
        }
        #endregion

        Graphics g;
        /// <summary>
        /// g.Clip is read only once and then served from ClipCache until Clip is set again.
        /// </summary>
        private Region ClipCache;
        bool ClipInitialize = true;

        bool initClipBounds = true;
        Rectangle clipBounds = Rectangle.Empty;
        RectangleF clipBoundsF = RectangleF.Empty;

        /// <summary>
        /// Set only by the InnerBuffer constructor, it enables the direct Png path in DrawImage.
        /// </summary>
        ThrottleLibrary.Util.Images.InnerBuffer buffer;

        public TLGraphics(Graphics g) {
            this.g = g;
        }

        IntPtr hdc = IntPtr.Zero;

        public TLGraphics(ThrottleLibrary.Util.Images.InnerBuffer buffer) {
            this.buffer = buffer;
            g = Graphics.FromHdc(buffer.buffer.hDC);
        }

        public Region Clip {
            get {
                if (ClipInitialize) {
                    this.ClipInitialize = false;
                    ClipCache = g.Clip;
                }
                return ClipCache;
            }
            set {
                g.Clip = value;
                ClipCache = value;
                ClipInitialize = false;
                // Forces ClipBounds and ClipBoundsF to be recomputed from the new region on the
                // next read.
                initClipBounds = true;
            }
        }

        public Rectangle ClipBounds
        {
            get
            {
                if (initClipBounds)
                    InitBounds();
                return clipBounds;
            }
        }
        public RectangleF ClipBoundsF
        {
            get
            {
                if (initClipBounds)
                    InitBounds();
                return clipBoundsF;
            }
        }

        /// <summary>
        /// The integer rectangle truncates the origin and adds 1 to the size, so it covers the
        /// float one: (0.5,0.5,99.5,49.5) gives (0,0,100,50).
        /// </summary>
        private void InitBounds() {
            initClipBounds = false;
            clipBoundsF = Clip.GetBounds(g);
            clipBounds = new Rectangle(
                (int)clipBoundsF.X,
                (int)clipBoundsF.Y,
                (int)clipBoundsF.Width + 1,
                (int)clipBoundsF.Height + 1);
        }

        /// <summary>
        /// Tests overlap rather than containment, and rectangles that only touch at an edge count
        /// as overlapping.
        /// </summary>
        public bool ClipContains(Region r) {
            return RFIntersects(r.GetBounds(g), ClipBoundsF);
        }

        public bool ClipContains(Rectangle r)
        {
            return RIntersects(ClipBounds, r);
        }

        private bool RFIntersects(RectangleF r1, RectangleF r2) {
            return !(r2.Left > r1.Right ||
                r2.Right < r1.Left ||
                r2.Top > r1.Bottom ||
                r2.Bottom < r1.Top);
        }

        private bool RIntersects(Rectangle r1, Rectangle r2)
        {
            return !(r2.Left > r1.Right ||
                r2.Right < r1.Left ||
                r2.Top > r1.Bottom ||
                r2.Bottom < r1.Top);
        }

        public IntPtr GetHdc() {
            lock (this) {
                // Hdc selection is not multithread safe, nesting GetHdc() calls should be done with locks!
                if (hdc == IntPtr.Zero) {
                    this.hdc = g.GetHdc();
                }
                return this.hdc;
            }
        }

        public void ReleaseHdc() {
            lock (this) {
                if (this.hdc != IntPtr.Zero) {
                    g.ReleaseHdc(this.hdc);
                    this.hdc = IntPtr.Zero;
                }
            }
        }

        /// <summary>
        /// Releases the hdc, then disposes g (made here or handed over by the creator).
        /// </summary>
        public void Dispose() {
            lock (this) {
                this.ReleaseHdc();
                g.Dispose();
            }
        }

        public void DrawString(string Text, Font TextFont, Brush TextColor, RectangleF rect, StringFormat sf) {
            g.DrawString(Text, TextFont, TextColor, rect, sf);
            // The area is padded by one pixel on each side before it is registered.
            if (RegisterNormalizations) {
                Normalize(
                    new Rectangle(
                        (int)rect.X - 1,
                        (int)rect.Y - 1,
                        (int)rect.Width + 2,
                        (int)rect.Height + 2));
            }
        }

        public SizeF MeasureString(string Text, Font TextFont) {
            return g.MeasureString(Text, TextFont);
        }

        public void Clear(Color color) {
            g.Clear(color);
        }

        public void DrawImage(ThrottleImage imagen, Rectangle rect) {
            DrawImage(imagen, rect.X, rect.Y, rect.Width, rect.Height);
        }

        public void DrawImage(ThrottleImage imagen, int X, int Y)
        {
            DrawImage(imagen, X, Y, (int)imagen.Width, (int)imagen.Height);
        }
        public void DrawImage(ThrottleImage imagen, int X, int Y, int Width, int Height)
        {
            // A Png is copied straight into the buffer when one exists. Every other image draws
            // through this object while a device context is held.
            if (imagen is Png && buffer != null) {
                (imagen as Png).Draw2Buffer(buffer, X, Y, Width, Height);
            }
            else
            {
                GetHdc();

                imagen.Draw(this, X, Y, Width, Height);
                // Handle can't be nested into GetHdc(), just remember for release in the next step and always in sync 
                this.ReleaseHdc();
            }
        }


        public void DrawLine(Pen pen, int rx, int ry, int rx1, int ry1) {
            g.DrawLine(pen, rx, ry, rx1, ry1);
            // Releases any device context left over from an earlier GetHdc call.
            this.ReleaseHdc();
            if (RegisterNormalizations) {
                // Padded by 1 pixel on each side: (100,100) to (110,110) gives 99,99,13,13.
                Normalize(Rectangle.FromLTRB(Math.Min(rx, rx1) - 1, Math.Min(ry, ry1) - 1, Math.Max(rx, rx1) + 2, Math.Max(ry, ry1) + 2));
            }
        }


        public void DrawImage(Bitmap bm, Rectangle r, int srcX, int srcY, int Width, int Height, GraphicsUnit graphicsUnit, System.Drawing.Imaging.ImageAttributes ia) {
            g.DrawImage(bm, r, srcX, srcY, Width, Height, graphicsUnit, ia);
            // Normalize is called without testing the flag here because it checks
            // RegisterNormalizations itself.
            Normalize(r);
        }

        /// <summary>
        /// Skips the area when registration is off or the area misses ClipBounds. Otherwise it
        /// clips the area and merges it into the bounding box: pending (0,0,10,10) and r
        /// (20,5,10,10) give (0,0,30,15).
        /// </summary>
        private void Normalize(Rectangle r) {
            if (RegisterNormalizations 
                && r.IntersectsWith(this.ClipBounds)) {
                r = new Rectangle(r.X, r.Y, r.Width, r.Height);
                r.Intersect(this.ClipBounds);
                if (this.PendingNormalizations == Rectangle.Empty) {
                    this.PendingNormalizations = r;
                } else {
                    int xi = Math.Min(PendingNormalizations.X, r.X);
                    int yi = Math.Min(PendingNormalizations.Y, r.Y);
                    int xf = Math.Max(PendingNormalizations.Right, r.Right);
                    int yf = Math.Max(PendingNormalizations.Bottom, r.Bottom);
                    PendingNormalizations.X = xi;
                    PendingNormalizations.Y = yi;
                    PendingNormalizations.Width = xf - xi;
                    PendingNormalizations.Height = yf - yi;
                }
            }
        }
    }
}
