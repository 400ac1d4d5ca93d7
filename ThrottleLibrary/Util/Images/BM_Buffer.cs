/*
 * Wraps an off-screen drawing surface that callers draw into through g or hDC and then copy onto
 * another device context. The surface is backed by a native Png or by a managed 32-bit Bitmap.
 * Paint alpha-blends the surface when it is marked transparent or faded, and does a plain copy
 * otherwise. The managed paths of Normalize and ClearRect make colored pixels with a zero alpha
 * byte opaque, so the per-pixel blend does not drop them. Rotate swaps in a rotated Png whose size
 * may differ, and Paint centers it; Dispose releases the surfaces and leaves the pool.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;

namespace ThrottleLibrary.Util.Images
{
    public class BM_Buffer : PooledBuffer
    {
        /// <summary>
        /// Set only in Native mode; it stays null in Managed mode, which Paint and Dispose test
        /// for.
        /// </summary>
        public Png png;
        Bitmap bm;
        /// <summary>
        /// The size asked for at construction; Rotate leaves them unchanged, so after a rotation
        /// they can differ from png's size.
        /// </summary>
        public int Width, Height;
        public enum Mode { Native, Managed };
        Mode mode;
        public ITLGraphics g;
        /// <summary>
        /// Source device context for Paint; in Native mode it belongs to png, in Managed mode it is
        /// taken from g.
        /// </summary>
        public IntPtr hDC;

        public struct BLENDFUNCTION
        {
            public byte BlendOp;
            public byte BlendFlags;
            public byte SourceConstantAlpha;
            public byte AlphaFormat;
        }

        /// <summary>
        /// Source-over blend using per-pixel alpha; Paint overwrites SourceConstantAlpha on each
        /// blended call, and the value persists.
        /// </summary>
        BLENDFUNCTION bf;

        [DllImport("coredll.dll")]
        static extern int AlphaBlend(
          IntPtr hdcDest,
          int xDest,
          int yDest,
          int cxDest,
          int cyDest,
          IntPtr hdcSrc,
          int xSrc,
          int ySrc,
          int cxSrc,
          int cySrc,
          BLENDFUNCTION blendFunction
        );

        [DllImport("coredll")]
        public static extern int BitBlt(IntPtr hdcDest, int xDest, int yDest, int cxDest, int cyDest, IntPtr hdcSrc,
            int xSrc, int ySrc, int ROP2);

        [DllImport("graphics_throttlelauncher.dll")]
        static extern bool NormalizePng(ref PngPool.PngPoolElement.PNGINFO png);

        [DllImport("graphics_throttlelauncher.dll")]
        static extern bool NormalizePngRect(ref PngPool.PngPoolElement.PNGINFO png, ref PlatformAPIs.RECT rectangle);
        
        [DllImport("graphics_throttlelauncher.dll")]
        static extern bool ClearRect(ref PngPool.PngPoolElement.PNGINFO png, int X, int Y, int Width, int Height);


        public BM_Buffer(int Width, int Height, bool transparency) :
            this(Width, Height, transparency, Mode.Native){

            bf.SourceConstantAlpha = 0xff;
            bf.AlphaFormat = AC_SRC_ALPHA;
            bf.BlendFlags = 0;
            bf.BlendOp = AC_SRC_OVER;
        }

        /// <summary>
        /// When true, Paint alpha-blends; ClearRect in Managed mode recomputes it from the pixels
        /// it scans.
        /// </summary>
        public bool transparent = true;
        public BM_Buffer(int Width, int Height, bool transparency, Mode mode)
        {
            bf.SourceConstantAlpha = 0xff;
            bf.AlphaFormat = AC_SRC_ALPHA;
            bf.BlendFlags = 0;
            bf.BlendOp = AC_SRC_OVER;

            this.mode = mode;
            this.transparent = transparency;
            this.Width = Width;
            this.Height = Height;

            switch (mode)
            {
                case Mode.Native:
                    this.png = new Png(Width, Height);
                    this.hDC = png.png.innerpng.hDC;
                    g = new TLGraphics(Graphics.FromHdc(hDC));
                    break;

                case Mode.Managed:
                    this.bm = new Bitmap(Width, Height, PixelFormat.Format32bppRgb);
                    g = new TLGraphics(Graphics.FromImage(bm));
                    // This device context stays held by g until Dispose.
                    this.hDC = g.GetHdc();
                    break;
            }

        }

        private const int AC_SRC_OVER = 0;
        private const int AC_SRC_ALPHA = 0x01;
        private const int BI_RGB = 0;
        private const int DIB_RGB_COLORS = 0;
        private const int SRCCOPY = 0xCC0020;

        public void Paint(IntPtr dhDC, int X, int Y)
        {
            Paint(dhDC, X, Y, 255);
        }

        /// <summary>
        /// Only Native buffers rotate; a Managed buffer is left as it is. The old g is disposed
        /// before the source Png because it draws on that Png's device context, and the new hDC and
        /// g come from the rotated Png.
        /// </summary>
        public void Rotate(float angle, Point center)
        {
            if (this.mode == Mode.Native)
            {
                Png sourcePng = this.png;
                sourcePng.SetCenter(center.X, center.Y);
                g.Dispose();
                this.png = (Png)sourcePng.Rotate(angle, false);
                hDC = png.png.innerpng.hDC;
                g = new TLGraphics(hDC);
                sourcePng.Dispose();
            }
        }

        public void Paint(IntPtr dhDC, int X, int Y, byte alpha)
        {
            // A Managed buffer has no png and does not rotate, so it is painted at its own size.
            int pWidth = png != null ? (int)png.Width : Width;
            int pHeight = png != null ? (int)png.Height : Height;
            // Example: with Width 100 and a rotated png 142 wide, X moves left by 21, so the
            // larger image stays centered on the same spot.
            if (pWidth != Width ||
                    pHeight != Height)
            {
                X -= (pWidth - Width)/2;
                Y -= (pHeight - Height)/2;
            }

            // A constant alpha under 255 needs blending even for an opaque buffer, because BitBlt
            // with SRCCOPY ignores alpha.
            if (transparent ||
                alpha < 255)
            {
                bf.SourceConstantAlpha = alpha;
                AlphaBlend(dhDC, X, Y, pWidth, pHeight, hDC, 0, 0, pWidth, pHeight, bf);
            }
            else
            {
                BitBlt(dhDC, X, Y, pWidth, pHeight, hDC, 0, 0, SRCCOPY);
            }
        }

        public override void Dispose()
        {
            // Locking g keeps disposal from overlapping other code that locks the same graphics
            // object.
            lock (g)
            {
                // g holds the Managed device context and draws on the bitmap or the png, so it
                // goes before them.
                g.Dispose();
                if (bm != null)
                    bm.Dispose();

                if (png != null)
                    png.Dispose();
            }

            // base.Dispose removes the buffer from the pool and sets Disposed.
            base.Dispose();
        }

        /// <summary>
        /// Clips rect to the buffer and then, only for transparent buffers, repairs alpha in that
        /// area. Example: (-10, 5, 50, 200) on a 100x100 buffer: Bottom 205 trims the height to 95,
        /// and the negative X trims the width to 40 and moves X to 0, giving (0, 5, 40, 95).
        /// </summary>
        public unsafe void Normalize(Rectangle rect)
        {
            if (rect.Width <= 0 ||
                rect.Height <= 0)
                return;

            int pX = rect.X;
            int pY = rect.Y;
            int pWidth = rect.Width;
            int pHeight = rect.Height;

            if (rect.Right > Width)
            {
                pWidth = pWidth - (rect.Right - Width);
            }

            if (rect.Bottom > Height)
            {
                pHeight = pHeight - (rect.Bottom - Height);
            }

            // A rect starting left of (or above) the buffer loses the part before 0 from its
            // width (or height) too.
            if (pX < 0)
            {
                pWidth += pX;
                pX = 0;
            }
            if (pY < 0)
            {
                pHeight += pY;
                pY = 0;
            }

            // A rect lying wholly outside the buffer ends up with a non-positive size and is
            // skipped.
            if (pHeight <= 0 ||
                pWidth <= 0)
                return;

            rect = new Rectangle(pX, pY, pWidth, pHeight);

            if (transparent)
            {
                switch (mode)
                {
                    case (Mode.Native):
                        PlatformAPIs.RECT nativeRect = PlatformAPIs.RECT.FromRectangle(rect);
                        // Native mode hands the clipped rectangle to the native helper.
                        NormalizePngRect(ref png.png.innerpng, ref nativeRect);
                        return;
                    case (Mode.Managed):
                        // The whole bitmap is locked, so pixels are addressed with the absolute x
                        // and y of the clipped rect.
                        System.Drawing.Imaging.BitmapData data = bm.LockBits(
                            new Rectangle(0, 0, Width, Height),
                            ImageLockMode.ReadWrite, PixelFormat.Format32bppRgb);

                        for (int y = rect.Y;
                            y < rect.Bottom; y++)
                        {
                            for (int x = rect.X;
                                x < rect.Right; x++)
                            {

                                // Each pixel is four bytes in blue, green, red, alpha order, and
                                // rows are Stride bytes apart.
                                byte* imgPtr = (byte*)data.Scan0.ToPointer() + (data.Stride * y) + (4 * x);

                                byte b = imgPtr[0];
                                byte g = imgPtr[1];
                                byte r = imgPtr[2];
                                byte alpha = imgPtr[3];

                                // Colored pixels with zero alpha become fully opaque; black pixels
                                // with zero alpha stay transparent.
                                if (r != 0 || g != 0 || b != 0)
                                    if (alpha == 0)
                                        imgPtr[3] = 0xff;
                            }
                        }

                        bm.UnlockBits(data);
                        break;
                }
            }
        }

        /// <summary>
        /// Width and Height here are the parameters and hide the fields. Native mode passes the
        /// area to the native helper. Managed mode locks only the given area, so row 0 of the copy
        /// is the area's top row.
        /// </summary>
        public void ClearRect(int X, int Y, int Width, int Height)
        {
            switch (mode)
            {
                case (Mode.Native):
                    ClearRect(ref png.png.innerpng, X, Y, Width, Height);
                    break;
                case (Mode.Managed):
                    System.Drawing.Imaging.BitmapData data = bm.LockBits(
                        new Rectangle(X, Y, Width, Height),
                        ImageLockMode.ReadWrite, PixelFormat.Format32bppRgb);

                    IntPtr ptr = data.Scan0;
                    // Stride times the area's height covers every locked row.
                    int bytes = data.Stride * Height;
                    byte[] rgbValues = new byte[bytes];

                    // Copy the RGB values into the array
                    Marshal.Copy(ptr, rgbValues, 0, bytes);
                    int stride = data.Stride;
                    // The flag is reset and then set again if any scanned pixel still has alpha
                    // below 0xff, so an area that is fully opaque after the repair makes Paint use
                    // BitBlt.
                    transparent = false;
                    for (int y = 0; y < Height; y++)
                    {
                        int pos = y * stride;
                        for (int x = 0; x < Width; x++)
                        {
                            byte b = rgbValues[pos++];
                            byte g = rgbValues[pos++];
                            byte r = rgbValues[pos++];
                            // pos now sits on the alpha byte and is moved past it below.
                            byte alpha = rgbValues[pos];



                            if (b != 0 || g != 0 || r != 0)
                                if (alpha == 0)
                                    rgbValues[pos] = 0xff;

                            if (rgbValues[pos] != 0xff)
                                transparent = true;

                            pos++;
                        }
                    }
                    // The bytes are written back before UnlockBits so the changes reach the
                    // bitmap.
                    Marshal.Copy(rgbValues, 0, ptr, bytes);
                    bm.UnlockBits(data);
                    break;
            }
        }

    }
}
