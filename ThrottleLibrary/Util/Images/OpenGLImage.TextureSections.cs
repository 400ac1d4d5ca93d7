namespace ThrottleLibrary.Util.Images {
    using System;
    using System.Drawing;
    using OpenGLES;

    public partial class OpenGLImage {

        /// <summary>
        /// One side x side tile of a decoded png, taken from (x, y); the part past the picture's
        /// edge stays transparent. Null when the tile cannot be made.
        /// </summary>
        public static Texture LoadTextureSection(PngPool.PngPoolElement.PNGINFO info, int x, int y, int w, int h)
        {
            return LoadTextureSection(w, h, hdc => Png.PaintPngStretched(hdc, -x, -y, info.Width, info.Height, ref info));
        }

        public static Texture LoadTextureSection(ThrottleImage image, int x, int y, int w, int h)
        {
            return LoadTextureSection(w, h, hdc => image.Draw(hdc, -x, -y, (int)image.Width, (int)image.Height));
        }

        /// <summary>
        /// A w x h texture of what paint draws on a device context.
        /// </summary>
        private static Texture LoadTextureSection(int w, int h, Action<IntPtr> paint)
        {
            try {
                using (Bitmap bmp = new Bitmap(w, h)) {
                    using (Graphics g = Graphics.FromImage(bmp)) {
                        IntPtr hdc = g.GetHdc();
                        paint(hdc);
                        g.ReleaseHdc(hdc);
                    }
                    return new Texture(bmp);
                }
            } catch (Exception e) {
                System.Diagnostics.Debug.WriteLine("Could not load OpenGL Texture section: " + e);
                return null;
            }
        }

        /// <summary>
        /// A texture cannot be put on a device context, so this paints the image the texture is
        /// made from.
        /// </summary>
        public override void Draw(IntPtr hdc, int X, int Y, int Width, int Height)
        {
            if (embeded != null) {
                embeded.Draw(hdc, X, Y, Width, Height);
            } else if (path != null) {
                ThrottleImage ti = ImageFactory.GetInstanceUnwrapped(path);
                if (ti != null) {
                    ti.Draw(hdc, X, Y, Width, Height);
                    ti.Dispose();
                }
            }
        }
    }
}
