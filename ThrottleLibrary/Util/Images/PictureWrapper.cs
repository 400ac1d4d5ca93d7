/*
 * Wraps a System.Drawing image so it can be drawn onto a native device context. Draw picks an
 * opaque stretched copy or an alpha blend depending on Alpha, and when NeedsBlank is set the copy
 * first paints a shared one-pixel blank bitmap under the image. A Graphics for the image is
 * created lazily and reused for every draw. Dispose releases it along with the image; after that,
 * drawing does nothing and both sizes read as zero.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;


namespace ThrottleLibrary.Util.Images
{
    public class PictureWrapper : IDisposable, ThrottleImage
    {
        /// <summary>
        /// Owned by the wrapper: Dispose disposes it, including an image handed to the constructor.
        /// </summary>
        internal Image img;
        private bool Disposed = false;
        private bool needsBlank = true;

        private byte alpha = 255;
        /// <summary>
        /// Shared by every instance and created once by HdcBlank; its HDC stays acquired in
        /// hDCBlank for reuse.
        /// </summary>
        private static Bitmap blank = null;
        private static IntPtr hDCBlank = System.IntPtr.Zero;
        private static Graphics gBlank = null;


        private Graphics graphics;


        public bool NeedsBlank
        {
            get { return needsBlank; }
            set { needsBlank = value; }
        }

        public void Recover()
        {

            return;

        }

        private static IntPtr HdcBlank
        {
            get
            {
                // On first use builds a 1x1 32bpp bitmap, writes its four bytes directly through
                // LockBits, then keeps a Graphics and its HDC open so later calls only return the
                // handle.
                if (blank == null)
                {

                    blank = new Bitmap(1, 1, System.Drawing.Imaging.PixelFormat.Format32bppRgb);

                    System.Drawing.Imaging.BitmapData data = blank.LockBits(new Rectangle(0, 0, 1, 1), System.Drawing.Imaging.ImageLockMode.WriteOnly, System.Drawing.Imaging.PixelFormat.Format32bppRgb);
					byte[] bytes = new byte[]{ 0, 0, 0, 255 };
                   

                    System.Runtime.InteropServices.Marshal.Copy(bytes, 0, data.Scan0, 4);
                    blank.UnlockBits(data);

                    gBlank = Graphics.FromImage(blank);
                    hDCBlank = gBlank.GetHdc();

                }

                return hDCBlank;



            }

        }


        public Graphics Graphics
        {
            get
            {
                // Cached so each GetHdc/ReleaseHdc pair in the blit methods uses the same object;
                // Dispose releases it.
                if (graphics == null) graphics = Graphics.FromImage(img);

                return graphics;
            }
        }

        public byte Alpha
        {
            get { return alpha; }
            set { alpha = value; }
        }

        /// <summary>
        /// Loads the file, draws it into a new bitmap of the same size and disposes the loaded one,
        /// so the wrapper keeps only its own copy.
        /// </summary>
        public PictureWrapper(string path)
        {
            img = new Bitmap(path);

            Bitmap i = new Bitmap(img.Width, img.Height);
            Graphics g = Graphics.FromImage(i);
            g.DrawImage(img, 0, 0);
            g.Dispose();
            img.Dispose();
            img = i;


        }


        public PictureWrapper(Image img)
        {

            // Null is rejected here so the other members can use img without checks.
            if (img == null)
            {
                throw new System.Exception("Unable to wrap null image");
            }
            this.img = img;
        }

        /// <summary>
        /// The copy is a new wrapper with default Alpha and NeedsBlank, not this one's settings.
        /// </summary>
        public ThrottleImage Clone()
        {
            if (!Disposed)
            {
                return new PictureWrapper((Image)this.img.Clone());
            }
            else
            {
                return null;
            }
        }


        public void Dispose()
        {
            // The lock and the flag mean that only the first call, from any thread, releases the
            // cached Graphics and the image.
            lock (this)
            {
                if (!Disposed)
                {
                    {
                     

                        if (graphics != null)
                        {
                            graphics.Dispose();
                        

                        }

                       
                        img.Dispose();



                    }

                }

                Disposed = true;
            }
        }

        /// <summary>
        /// Scales the whole image into the destination rectangle, passing Alpha into the blend
        /// function; does nothing after Dispose.
        /// </summary>
        private void AlphaBlend(IntPtr dhDC, int X, int Y, int Width, int Height)
        {



            if (!Disposed)
            {
                

                IntPtr srcHDC = this.Graphics.GetHdc();

                PlatformAPIs.BLENDFUNCTION blendFunc = new PlatformAPIs.BLENDFUNCTION(1, 0, Alpha, 0);
                PlatformAPIs.AlphaBlend(dhDC, X, Y, Width, Height, srcHDC, 0, 0, (int)this.Width, (int)this.Height, blendFunc);
                this.Graphics.ReleaseHdc(srcHDC);

            }
        }

        private void BitBlt(IntPtr dhDC, int DX, int DY, int DW, int DH, int SX, int SY, int SW, int SH)
        {


            if (!Disposed)
            {
                

                IntPtr srcHDC = this.Graphics.GetHdc();

                // First stretches the blank pixel over the whole destination with one raster
                // operation, then draws the image over it with a second one; without NeedsBlank a
                // single stretched copy is done.
                if (NeedsBlank)
                {
                    PlatformAPIs.StretchBlt(dhDC, DX, DY, DW, DH, HdcBlank, SX, SY, 1, 1, 0xCC0020);
                    PlatformAPIs.StretchBlt(dhDC, DX, DY, DW, DH, srcHDC, SX, SY, SW, SH, 0xEE0086);

                }
                else
                {
                    PlatformAPIs.StretchBlt(dhDC, DX, DY, DW, DH, srcHDC, SX, SY, SW, SH, 0xCC0020);

                }
                // The HDC is released before the Graphics is used again.
                this.Graphics.ReleaseHdc(srcHDC);
            }
        }


        public void Draw(IntPtr hdc, int X, int Y, int Width, int Height)
        {


            // Only an Alpha of exactly 255 takes the copy path; Alpha 254 already goes through
            // AlphaBlend.
            if (Alpha == 255)
            {

                // The source is the whole image, so it is scaled to Width x Height.
                BitBlt(hdc, X, Y, Width, Height, 0, 0, img.Width, img.Height);

            }
            else
            {

                AlphaBlend(hdc, X, Y, Width, Height);

            }
        }

        public void Draw(ITLGraphics g, int X, int Y, int Width, int Height)
        {
            // Forwards to the HDC overload with the handle that g returns.
            Draw(g.GetHdc(), X, Y, Width, Height);

        }

        public uint Width
        {
            get
            {
                // Reads 0 after Dispose instead of touching the disposed image; Height does the
                // same.
                if (!Disposed)
                {

                    return (uint)this.img.Width;
                }
                return 0;
            }
        }

        public uint Height
        {

            get
            {
                if (!Disposed)
                {

                    return (uint)this.img.Height;
                }
                return 0;
            }
        }

        public bool CanBeRecovered
        {

            get { return this.canBeRecovered; }


        }
        private bool canBeRecovered;
    }

}
