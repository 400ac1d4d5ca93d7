/*
 * Each test builds a small bitmap, buffer or image, draws through it and reads pixels or sizes
 * back to check the helper's result. Painted is the common bridge: it hands a GDI device context
 * of a fresh transparent bitmap to the code under test and returns the bitmap once the context is
 * released. The memory test reads the process's own VmSize from Linux's /proc, so it needs that
 * file system. Tests sit in the "Library" collection, which runs its tests one at a time.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using ThrottleLibrary.Util;
using ThrottleLibrary.Util.Images;
using Xunit;

namespace ThrottleTests
{
    // The library's drawing helpers (Util, Util/Images): pooled back buffers, off-screen buffers,
    // the PNG renderer's images and buffers, thumbnails.
    [Collection("Library")]
    public class ImagesTests
    {
        // What image paints on a w x h bitmap through its device context.
        static Bitmap Painted(int w, int h, Action<IntPtr> paint)
        {
            Bitmap b = new Bitmap(w, h);
            using (Graphics g = Graphics.FromImage(b))
            {
                IntPtr hdc = g.GetHdc();
                // The context must be released before the bitmap's pixels are read; the finally
                // releases it even when the paint throws.
                try { paint(hdc); } finally { g.ReleaseHdc(hdc); }
            }
            return b;
        }

        [Fact]
        public void FreeAllDisposesOnlyTheBuffersNotInUse()
        {
            // Only the second buffer is marked as in use, so FreeAll has to tell the two apart.
            BackBuffer idle = new BackBuffer(new Bitmap(4, 4)), used = new BackBuffer(new Bitmap(4, 4)) { curentlyUsed = true };
            BackBufferPool.Add(idle);
            BackBufferPool.Add(used);
            BackBufferPool.FreeAll();
            Assert.Null(idle.bm);
            // The buffer in use is still drawn on.
            used.G.Clear(Color.Red);
            Assert.Equal(Color.Red.ToArgb(), used.bm.GetPixel(0, 0).ToArgb());
            // The pool left this buffer alone, so the test disposes it itself.
            used.Dispose();
        }

        [Fact]
        public void AManagedBufferPaintsAtItsOwnSize()
        {
            BM_Buffer buf = new BM_Buffer(8, 8, false, BM_Buffer.Mode.Managed);
            buf.g.Clear(Color.Red);
            Bitmap b = Painted(20, 20, hdc => buf.Paint(hdc, 4, 4));
            buf.Dispose();
            // Drawn at 4,4 the 8x8 buffer covers pixels 4 to 11, so 11,11 is its last red pixel
            // and 12,12 is still the bitmap's untouched transparent black, whose ARGB is 0.
            Assert.Equal(Color.Red.ToArgb(), b.GetPixel(11, 11).ToArgb());
            Assert.Equal(0, b.GetPixel(12, 12).ToArgb());
        }

        [Fact]
        public void ALineRegistersTheRectangleItCovers()
        {
            using (Bitmap b = new Bitmap(200, 200))
            {
                TLGraphics g = new TLGraphics(Graphics.FromImage(b)) { RegisterNormalizations = true };
                g.DrawLine(Pens.Red, 100, 100, 110, 110);
                // The line's ends are 100 and 110, and the expected rectangle adds one pixel on
                // each side: 99 to 111 inclusive, 13 wide and 13 high.
                Assert.Equal(new Rectangle(99, 99, 13, 13), g.PendingNormalizations);
                g.Dispose();
            }
        }

        [Fact]
        public void ACopyOfASizedPngHasItsPixels()
        {
            Png p = new Png(6, 4);
            using (Graphics g = Graphics.FromHdc(p.png.innerpng.hDC)) g.Clear(Color.Red);
            Png c = (Png)p.Clone();
            // The original is disposed before the copy draws, so the red can only come from pixels
            // the copy holds itself.
            p.Dispose();
            Bitmap b = Painted(6, 4, hdc => c.Draw(hdc, 0, 0, (int)c.Width, (int)c.Height));
            c.Dispose();
            // 5,3 is the bottom-right pixel of the 6x4 picture.
            Assert.Equal(Color.Red.ToArgb(), b.GetPixel(5, 3).ToArgb());
        }

        /// <summary>
        /// The VmSize line reads as the label, a number and its unit in kB; after splitting on
        /// blanks, index 1 is the number.
        /// </summary>
        static long VmSizeKB() { return long.Parse(File.ReadAllLines("/proc/self/status").First(l => l.StartsWith("VmSize:")).Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries)[1]); }

        [Fact]
        public void ADisposedInnerBufferGivesBackItsMemory()
        {
            long before = VmSizeKB();
            // 64 MB each: kept, the four would take 256 MB.
            for (int i = 0; i < 4; i++)
                new InnerBuffer(IntPtr.Zero, 4096, 4096, true).Dispose();
            // The growth must stay under 128 MB (128 * 1024 kB), half of what four kept buffers
            // would take; there is no lower bound.
            Assert.InRange(VmSizeKB() - before, long.MinValue, 128 * 1024);
        }

        [Fact]
        public void AThumbnailIsTheWholePictureScaled()
        {
            string file = Path.Combine(Path.GetTempPath(), "thumb_" + Guid.NewGuid().ToString("N") + ".png");
            using (Bitmap b = new Bitmap(8, 8))
            {
                // Columns 0 to 3 stay red and columns 4 to 7 turn blue.
                using (Graphics g = Graphics.FromImage(b)) { g.Clear(Color.Red); g.FillRectangle(Brushes.Blue, 4, 0, 4, 8); }
                b.Save(file);
            }
            try
            {
                // Width 4, height kept in proportion: the left half red, the right half blue.
                ThrottleImage t = ImageFactory.GetInstanceUnwrapped(":Thumb:" + file + ":4:?");
                // An 8x8 source scaled to width 4 keeps its square shape, so it is 4x4.
                Assert.Equal((4u, 4u), (t.Width, t.Height));
                Bitmap shot = Painted(4, 4, hdc => t.Draw(hdc, 0, 0, 4, 4));
                Assert.Equal(Color.Red.ToArgb(), shot.GetPixel(0, 2).ToArgb());
                Assert.Equal(Color.Blue.ToArgb(), shot.GetPixel(3, 2).ToArgb());
            }
            finally { File.Delete(file); }
        }
    }
}
