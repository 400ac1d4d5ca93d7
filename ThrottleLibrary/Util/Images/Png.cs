/*
 * Wraps a pooled image element and paints it, by native calls, onto a device context or an inner
 * buffer, either stretched or centred at its zoomed size. A Png built from a path starts unbound
 * and takes its shared element from PngPool only when AssertState first runs, through png, Width,
 * Height, Draw, Draw2Buffer or Recover. Sized and rotated Pngs own a private element with an empty
 * path. Each paint and size read calls the element's Use first, which reloads pixels that the pool
 * has freed. Dispose hands the element to PngPool.Release and marks the Png unbound, so a later
 * access asks the pool for its path again.
 */
using System;
using System.Runtime.InteropServices;
using ThrottleLibrary.Util.Images;
namespace ThrottleLibrary.Util.Images
{
    public class Png:ThrottleImgRotable,IDisposable
    {
        [DllImport("graphics_throttlelauncher.dll",
         EntryPoint = "PaintPng", SetLastError = true)]
        private static extern bool PaintPng(IntPtr hdc, int X, int Y,ref PngPool.PngPoolElement.PNGINFO info);

        [DllImport("graphics_throttlelauncher.dll",
         EntryPoint = "PaintPngStretched", SetLastError = true)]
        internal static extern bool PaintPngStretched(IntPtr hdc, int X, int Y, int cxWinSize, int cyWinSize, ref PngPool.PngPoolElement.PNGINFO info);

        [DllImport("graphics_throttlelauncher.dll",
            EntryPoint = "InterpolatedRotate", SetLastError = true)]
        private static extern bool InterpolatedRotate(ref PngPool.PngPoolElement.PNGINFO png,ref PngPool.PngPoolElement.PNGINFO output, double rad, ref POINT center);

        [DllImport("graphics_throttlelauncher.dll",
          EntryPoint = "DestroyPngArray", SetLastError = true)]
        public static extern bool DestroyPngArray(PngPool.PngPoolElement.PNGINFO info);

        [DllImport("graphics_throttlelauncher.dll",
         EntryPoint = "LoadPngArray", SetLastError = true)]
        public static extern bool LoadPngArray(string path, out PngPool.PngPoolElement.PNGINFO info);

       /// <summary>
       /// Reading png binds the pooled element on first access; the innerpng field skips that step
       /// and is still null for a path-built Png that has not been bound.
       /// </summary>
       public PngPool.PngPoolElement png { get { AssertState(); 
            return innerpng; } }
       public PngPool.PngPoolElement innerpng = null;

       private float zoom = 1F;

        string path;

        private bool disposed = false;

        public Png(string path)
        {
            // Here disposed means not yet bound, so no pool entry is taken until the image is
            // first needed.
            disposed = true;
            this.path = path;
        }

        public Png(int Width, int Height)
        {
            // The element is created outside the pool with an empty path, so the pool never hands
            // it out by key.
            innerpng = new PngPool.PngPoolElement(Width,Height);   
        }

        internal Png(PngPool.PngPoolElement.PNGINFO info)
        {
            innerpng = new PngPool.PngPoolElement(info);   
        }

        private static double DegToRad(double Angle)
        {
            // Example: 90 degrees gives 90 / 180 * pi, about 1.5708 radians.
            return (Angle / 180.0) * Math.PI;
        }

        public override ThrottleImage Rotate(double angle){
            return Rotate(angle, true);
            
        }
        /// <summary>
        /// The native rotate fills a new PNGINFO and may move p, which then becomes the centre of
        /// the result; the result has no path, so it cannot be recovered from disk.
        /// </summary>
        public ThrottleImage Rotate(double angle,bool Interpolate) {
            POINT p = new POINT(Center.X, Center.Y);
            PngPool.PngPoolElement.PNGINFO rotated = new PngPool.PngPoolElement.PNGINFO();
            // Use reloads the source pixels if the pool freed them, before the native call reads
            // them.
            png.Use();
            InterpolatedRotate(ref png.innerpng, ref rotated, DegToRad(angle), ref p);
            Png ret = new Png(rotated);
            ret.SetCenter(p.x, p.y);
            
            return ret;

        
        }
        public override void Dispose()
        {
            disposed = true;
            // Release lowers the shared use count and frees the native pixels only when it reaches
            // zero.
            PngPool.Release(innerpng);
        }

        /// <summary>
        /// Sequential pair of ints passed by reference to the native rotate, which can write the
        /// new centre back.
        /// </summary>
        public struct POINT{
            public int x;
            public int y;
            public POINT(int x, int y) {
                this.x = x;
                this.y = y;
            }
        }

        /// <summary>
        /// Binds a path-built Png to its pool entry on demand and clears the flag so later calls
        /// skip the lookup.
        /// </summary>
        private void AssertState()
        {
            if (disposed)
            {
                innerpng = PngPool.Use(path);
                disposed = false;
            }
        }

        

        public override void Draw(IntPtr hdc, int X, int Y, int Width, int Height)
        {
            AssertState();
            
                // Locking the element keeps two painters of the same pooled image from using its
                // native data at once.
                lock (innerpng)
                {

                    innerpng.Use();
                    // Stretch when the element is scaled or the box is narrower than the image,
                    // otherwise centre it; example: a 32x32 icon in a 48x40 box gives xoff 8 and
                    // yoff 4 and is painted at 32*Zoom by 32*Zoom.
                    if (innerpng.scale || Width < this.Width)
                    {
                        PaintPngStretched(hdc, X, Y, Width, Height, ref innerpng.innerpng);
                    }
                    else
                    {
                        int xoff,yoff;
                        xoff = (int)(Width - this.Width) / 2;
                        yoff = (int)(Height - this.Height) / 2;
                        PaintPngStretched(hdc, X+xoff, Y+yoff, (int)(this.Width*Zoom), (int)(this.Height*Zoom), ref innerpng.innerpng);
                    }
                }
        }

        public override void Draw(ITLGraphics g, int X, int Y, int Width, int Height)
        {
            Draw(g.GetHdc(), X, Y, Width, Height);
        }

        public override uint Width
        {
            get {
                AssertState();
                 
                innerpng.Use();
                return (uint)innerpng.innerpng.Width; 
                              }
        }
        public override void Recover()
        {
            AssertState();   
        }
        public override uint Height
        {
            get
            {
                AssertState();
                 
                innerpng.Use();
                return (uint)innerpng.innerpng.Height;
            }
        }

        public float Zoom
        {
            get
            {
                return zoom;
            }
            set
            {
                zoom = value;
            }
        }

        public override ThrottleImage Clone()
        {
            // A sized or rotated png has no path: the clone is a copy of its pixels.
            if (path == null)
            {
                Png ret = new Png((int)Width, (int)Height);
                // The copy is made by painting this image into the new image's own device context
                // at this image's width and height.
                Draw(ret.innerpng.innerpng.hDC, 0, 0, (int)Width, (int)Height);
                return ret;
            }
            // A path-built clone is a new unbound Png that will share the same pool entry once
            // used.
            return new Png(path);
        }

        public override bool CanBeRecovered
        {
            // Only path-built images can be reloaded after their pool entry is freed.
            get { return path != null; }
        }

        /// <summary>
        /// Uses the same stretch-or-centre rule as Draw but writes into the inner buffer, and takes
        /// no lock on the element.
        /// </summary>
        public void Draw2Buffer(InnerBuffer buffer,int X, int Y, int Width, int Height) {
            AssertState();

            innerpng.Use();
            if (innerpng.scale || Width < this.Width)
            {
                ThrottleLibrary.Util.Images.InnerBuffer.DrawPng2Buffer(buffer.buffer, X, Y, Width, Height, innerpng.innerpng);
            }
            else
            {
                int xoff, yoff;
                xoff = (int)(Width - this.Width) / 2;
                yoff = (int)(Height - this.Height) / 2;
                ThrottleLibrary.Util.Images.InnerBuffer.DrawPng2Buffer(buffer.buffer, X + xoff, Y + yoff, (int)(this.Width * Zoom), (int)(this.Height * Zoom), innerpng.innerpng);
            }
        }
   }
}
