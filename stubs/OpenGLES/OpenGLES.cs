// Stand-in for the OpenGL ES managed wrapper (gl calls, textures, fonts and glyph runs). There is
// no OpenGL ES renderer here, so the gl calls and Draw have nothing to draw to and do nothing;
// texture names and sizes are kept so that the callers' layout arithmetic runs as it would.
using System;
using System.Drawing;
using System.Threading;

namespace OpenGLES {

    public static class gl {
        public static void ClearColor(float red, float green, float blue, float alpha) { }
        public static void Scissor(int x, int y, int width, int height) { }
        public static void Translatef(float x, float y, float z) { }
        public static void Rotatef(float angle, float x, float y, float z) { }
        public static void Scalef(float x, float y, float z) { }
        public static void Enable(uint cap) { }
        public static void Disable(uint cap) { }
        public static void EnableClientState(uint array) { }
        public static void DisableClientState(uint array) { }
        public static void Color4f(float red, float green, float blue, float alpha) { }
        public static void VertexPointer(int size, uint type, int stride, IntPtr pointer) { }
        public static void TexCoordPointer(int size, uint type, int stride, IntPtr pointer) { }
        public static void DrawArrays(uint mode, int first, int count) { }
        public static void MatrixMode(uint mode) { }
        public static void PushMatrix() { }
        public static void PopMatrix() { }
        public static void BindTexture(uint target, uint texture) { }
        public static void Finish() { }
    }

    public class Texture : IDisposable {
        static int lastName;

        int width;
        int height;
        uint name;

        /// <summary>A texture of the bitmap's size, under a new texture name (1, 2, 3, ...).</summary>
        public Texture(Bitmap bitmap) {
            width = bitmap.Width;
            height = bitmap.Height;
            name = (uint)Interlocked.Increment(ref lastName);
        }

        public int Width { get { return width; } }
        public int Height { get { return height; } }
        public uint Name { get { return name; } }

        public void Dispose() {
            name = 0;
        }

        /// <summary>Texture sides are powers of two: the smallest one not under size (e.g. 100 gives 128).</summary>
        public static int GetValidTextureDimensionFromSize(int size) {
            int d = 1;
            while (d < size)
                d <<= 1;
            return d;
        }
    }

    public enum OpenGLTextAlignment {
        Start,
        Center,
        End
    }

    public class OpenGLFont {
        string family;
        float size;
        FontStyle style;

        /// <summary>Keeps what the font is; the caller may dispose its Font afterwards.</summary>
        public OpenGLFont(Font font) {
            family = font.Name;
            size = font.Size;
            style = font.Style;
        }
    }

    public class GlyphRun {
        OpenGLFont font;
        string text;
        Size size;
        OpenGLTextAlignment alignment;

        public GlyphRun(OpenGLFont font, string text, Size size, OpenGLTextAlignment alignment, bool option) {
            this.font = font;
            this.text = text;
            this.size = size;
            this.alignment = alignment;
        }

        public float Scale { get; set; }

        public void Draw() { }
    }
}
