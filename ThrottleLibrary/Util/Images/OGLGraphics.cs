/*
 * Draws through OpenGL ES calls in place of GDI: lines, text and OpenGLImage images go out as GL
 * commands, while the Graphics object g serves only for region bounds, text measuring and
 * disposal. The clip is tracked three ways: as a float rectangle clipBoundsF, as an inward-rounded
 * integer rectangle clipBounds and as a Region. Every change to the integer bounds is pushed to
 * the GL scissor. Rotation is applied to the model-view matrix before a draw and undone after it,
 * so Rotation and both centres must stay unchanged in between. GL fonts are built once per name
 * and style at one fixed size and kept in a static cache that all instances share.
 */
using System;
using System.Drawing;
using System.Collections.Generic;
using System.Drawing.Imaging;
using ThrottleLibrary.Util;
using System.Text;
using System.Diagnostics;

namespace ThrottleLibrary.Util.Images {
    public class OGLGraphics : ITLGraphicsExt, ITLGraphics {
        /// <summary>
        /// Every GL font is built at this size, and GetGlyph scales each run from it to the
        /// requested font size.
        /// </summary>
        private const int FONT_SIZE = 14;

        private const uint GL_VERTEX_ARRAY = 0x8074;
        private const uint GL_FLOAT = 0x1406;
        private const uint GL_LINES = 0x0001;
        private const uint GL_MODELVIEW = 0x1700;

        public Graphics g;

        IntPtr Handle;
        Size renderSize;

        public Size RenderSize
        {
            get { return renderSize; }
            set { renderSize = value; }
        }
        /// <summary>
        /// Does nothing here: presenting the frame is left to the caller.
        /// </summary>
        public void Flip() { }

        /// <summary>
        /// Stays true until an InitBounds overload runs, so ClipBounds and ClipBoundsF compute
        /// their values lazily on first read.
        /// </summary>
        bool initClipBounds = true;
        Rectangle clipBounds = new Rectangle();
        RectangleF clipBoundsF = RectangleF.Empty;
        private byte transparency = 255;
        float rotation;
        Region clip;

        /// <summary>
        /// These are static, so the cache is shared by every instance. lfonts holds the same
        /// entries in the order they were created.
        /// </summary>
        private static Dictionary<string, FontEntry> fonts = new Dictionary<string, FontEntry>();
        private static List<FontEntry> lfonts = new List<FontEntry>();

        /// <summary>
        /// ApplyRotation turns about rotationCenterOrig and moves that point to rotationCenter.
        /// With both centres equal, content turns in place.
        /// </summary>
        public Point rotationCenter = Point.Empty;
        
        private Point rotationCenterOrig = Point.Empty;

        public OGLGraphics(Graphics g, Size size) {
            this.g = g;
            this.RenderSize = size;
        }

        /// <summary>
        /// Only sets the GL clear colour, with alpha 0. No clear call is made here.
        /// </summary>
        public void Clear(Color color) {
            OpenGLES.gl.ClearColor(
                (float)color.R / 255.0f,
                (float)color.G / 255.0f,
                (float)color.B / 255.0f,
                0.0f);
        }

        public Region Clip {
            get {
                // With no clip set yet, the clip is an infinite region, and its bounds then come
                // from g.
                if (clip == null) {
                    clip = new Region();
                    clip.MakeInfinite();
                }
                return clip;
            }
            set {
                // The stored region is rebuilt from the integer ClipBounds, so any non-rectangular
                // shape of the given region is replaced by its inward-rounded bounding box.
                InitBounds(value);
                clip = new Region(ClipBounds);
            }
        }

        public Rectangle ClipBounds {
            get {
                if (initClipBounds)
                    InitBounds();
                return clipBounds;
            }
        }
        public RectangleF ClipBoundsF {
            get {
                if (initClipBounds)
                    InitBounds();
                return clipBoundsF;
            }
        }

        private void InitBounds() {
            InitBounds(this.Clip);
        }

        /// <summary>
        /// GL scissor coordinates start at the bottom-left, so Y is flipped. With a height of 320
        /// and a clip of Y 20 and height 100, Bottom is 120 and the scissor y is 200.
        /// </summary>
        private void ResetBounds() {
            OpenGLES.gl.Scissor(clipBounds.X, this.RenderSize.Height - clipBounds.Bottom, clipBounds.Width, clipBounds.Height);
        }

        /// <summary>
        /// Uses the clip field directly, so Clip must have been read or set before this call.
        /// Example: bounds (0,0,100,100) and r (50,-10,100,40) give right 100 and bottom 30, hence
        /// (50,0,50,30). Disjoint rectangles clamp to zero size.
        /// </summary>
        public void IntersectClipBounds(Rectangle r) {
            clip.Intersect(r);
            // The old clip's right and bottom are taken before its X and Y move.
            float right = Math.Min(r.Right, clipBoundsF.Right);
            float bottom = Math.Min(r.Bottom, clipBoundsF.Bottom);
            clipBoundsF.X = Math.Max(r.X, clipBoundsF.X);
            clipBoundsF.Y = Math.Max(r.Y, clipBoundsF.Y);
            clipBoundsF.Width = right - clipBoundsF.X;
            if (clipBoundsF.Width < 0)
                clipBoundsF.Width = 0;

            clipBoundsF.Height = bottom - clipBoundsF.Y;
            if (clipBoundsF.Height < 0)
                clipBoundsF.Height = 0;
            this.SetInnerBounds();
        }

        /// <summary>
        /// Takes the float bounds as given, then rebuilds the region from the rounded integer
        /// bounds.
        /// </summary>
        public void SetClipBounds(RectangleF rf) {
            clipBoundsF.X = rf.X;
            clipBoundsF.Y = rf.Y;
            clipBoundsF.Width = rf.Width;
            clipBoundsF.Height = rf.Height;
            SetInnerBounds();
            clip.MakeEmpty();
            clip.Union(this.ClipBounds);
        }

        /// <summary>
        /// Rounds the origin up and the size down, so the integer rectangle never reaches outside
        /// the float one: X 10.3 with width 20.9 gives X 11 and width 20. The scissor is then
        /// reapplied.
        /// </summary>
        private void SetInnerBounds() {
            clipBounds.X = (int)Math.Ceiling(clipBoundsF.X);
            clipBounds.Y = (int)Math.Ceiling(clipBoundsF.Y);
            clipBounds.Width = (int)Math.Floor(clipBoundsF.Width);
            clipBounds.Height = (int)Math.Floor(clipBoundsF.Height);
            this.ResetBounds();
        }

        private void InitBounds(Region r) {
            // The flag is cleared first, so a later read of ClipBounds does not recompute the
            // bounds.
            initClipBounds = false;
            clipBoundsF = r.GetBounds(g);
            SetInnerBounds();
        }
        /// <summary>
        /// Tests overlap rather than containment. It reads the clipBoundsF field directly, without
        /// the lazy initialisation that the Rectangle overload gets through ClipBounds.
        /// </summary>
        public bool ClipContains(Region r) {
            return RFIntersects(r.GetBounds(g), clipBoundsF);
        }
        public bool ClipContains(Rectangle r) {
            return RIntersects(ClipBounds, r);
        }
        /// <summary>
        /// The comparisons are strict, so rectangles that only share an edge still count: r1 with
        /// right edge 10 and r2 with left edge 10 give true.
        /// </summary>
        private bool RFIntersects(RectangleF r1, RectangleF r2) {
            return !(r2.Left > r1.Right ||
                r2.Right < r1.Left ||
                r2.Top > r1.Bottom ||
                r2.Bottom < r1.Top);
        }
        private bool RIntersects(Rectangle r1, Rectangle r2) {
            return !(r2.Left > r1.Right ||
                r2.Right < r1.Left ||
                r2.Top > r1.Bottom ||
                r2.Bottom < r1.Top);
        }
        /// <summary>
        /// Disposes only g. GL state and the cached fonts are left untouched.
        /// </summary>
        public void Dispose() {
            g.Dispose();
        }
        /// <summary>
        /// Returns whether the matrix was changed. UndoRotation applies the inverse steps in
        /// reverse order and reads Rotation again, so a change to Rotation between the two calls
        /// leaves the matrix altered.
        /// </summary>
        private bool ApplyRotation() {
            if (this.Rotation != 0) {
                OpenGLES.gl.Translatef(this.rotationCenter.X, this.rotationCenter.Y, 0);
                OpenGLES.gl.Rotatef((float)this.Rotation, 0, 0, 1);
                OpenGLES.gl.Translatef(-this.rotationCenterOrig.X, -this.rotationCenterOrig.Y, 0);
                return true;
            }
            return false;
        }
        private void UndoRotation() {
            if (this.Rotation != 0) {
                OpenGLES.gl.Translatef(this.rotationCenterOrig.X, this.rotationCenterOrig.Y, 0);
                OpenGLES.gl.Rotatef((float)-this.Rotation, 0, 0, 1);
                OpenGLES.gl.Translatef(-this.rotationCenter.X, -this.rotationCenter.Y, 0);
            }
        }

        /// <summary>
        /// This overload draws nothing on the GL path.
        /// </summary>
        public void DrawImage(Bitmap bm, Rectangle r, int srcX, int srcY, int Width, int Height, GraphicsUnit graphicsUnit, ImageAttributes ia) {
        }

        public void DrawImage(ThrottleImage imagen, int X, int Y) {
            DrawImage(imagen, X, Y, (int)imagen.Width, (int)imagen.Height);
        }

        public void DrawImage(ThrottleImage imagen, int X, int Y, int Width, int Height) {
            // Only OpenGLImage instances are drawn. Any other image type is silently skipped, and
            // the image draws itself with this object as its target.
            if (imagen is OpenGLImage) {
                ApplyRotation();
                imagen.Draw(this, X, Y, Width, Height);
                UndoRotation();
            }
        }

        public void DrawImage(ThrottleImage imagen, Rectangle rectangle)
        {
            DrawImage(imagen, rectangle.X, rectangle.Y, rectangle.Width, rectangle.Height);
        }

        public unsafe void DrawLine(Pen pen, int rx, int ry, int rx1, int ry1) {

            ApplyRotation();

            OpenGLES.gl.EnableClientState(GL_VERTEX_ARRAY);

            Color c = pen.Color;

            OpenGLES.gl.Color4f(
                (float)c.R / 255f,
                (float)c.G / 255f,
                (float)c.B / 255f,
                FTransparency);

            // Adding 0.5 places each vertex at a pixel centre rather than on its corner.
            float[] vertices = { 
				0.5f + rx,  0.5f + ry,
				0.5f  + rx1 ,0.5f + ry1
            };

            // The array is pinned only inside this block, so the vertex pointer and the draw call
            // must both stay inside it.
            fixed (float* vertexPtr = vertices) {
                OpenGLES.gl.VertexPointer(2, GL_FLOAT, 0, new IntPtr(vertexPtr));
                OpenGLES.gl.DrawArrays(GL_LINES, 0, 2);
            }

            // Restores white at the current transparency, so that later image draws are not tinted
            // with the pen colour.
            this.SetColor();

            OpenGLES.gl.DisableClientState(GL_VERTEX_ARRAY);

            UndoRotation();
        }

        /// <summary>
        /// Font mapped to a key of name plus style. Size is not part of the key, so fonts that
        /// differ only in size share one GL font.
        /// </summary>
        private static Dictionary<Font, string> fontKeys = new Dictionary<Font, string>(300);

        /// <summary>
        /// Builds each Font's key once through the shared builder sb and afterwards answers from
        /// fontKeys. The style enum appends its name, so a font named "Sans" in bold gives
        /// "SansBold".
        /// </summary>
        private static string KeyForFont(Font TextFont) {
            if (!fontKeys.ContainsKey(TextFont)) {
                sb.Remove(0, sb.Length);
                sb.Append(TextFont.Name).Append(TextFont.Style);
                fontKeys.Add(TextFont, sb.ToString());
            }
            return fontKeys[TextFont];
        }

        /// <summary>
        /// On a cache miss, builds a FONT_SIZE font with the same name and style, makes the GL font
        /// from it and then disposes that temporary font. The entry is added to both fonts and
        /// lfonts. Any exception is logged and the method returns null. Reassigning the parameter
        /// does not affect the caller's Font.
        /// </summary>
        public static OpenGLES.OpenGLFont GetFont(Font TextFont) {
            string key = KeyForFont(TextFont);
            try {
                if (!fonts.ContainsKey(KeyForFont(TextFont))) {
                    Debug.WriteLine("Creating font: " + key);
                    // Modify letter size (size is ignored)
                    TextFont = new Font(TextFont.Name, FONT_SIZE, TextFont.Style);
                    OpenGLES.OpenGLFont opengl = new OpenGLES.OpenGLFont(TextFont);
                    TextFont.Dispose();

                    FontEntry fe = new FontEntry(opengl, key);
                    fonts[key] = fe;
                    lfonts.Add(fe);
                }
                FontEntry fel = fonts[key];
                fel.usedTime = PlatformAPIs.GetTickCount();
                fel.oportunity = 0;
                return fel.font;
            } catch (Exception ex) {
                Debug.WriteLine("Cannot create font for " + key + " : " + ex.Message);
                return null;
            }
        }

        /// <summary>
        /// A cache entry holding the GL font, its key, a tick count stamped at construction and the
        /// oportunity counter.
        /// </summary>
        struct FontEntry {
            public long usedTime;
            public OpenGLES.OpenGLFont font;
            public string key;
            public int oportunity;
            public FontEntry(OpenGLES.OpenGLFont font, string key) {
                this.font = font;
                this.key = key;
                this.usedTime = PlatformAPIs.GetTickCount();
                this.oportunity = 0;
            }
        }

        /// <summary>
        /// Rotates about RotationCenterOrig only, by Rotation degrees as GL does. The result is
        /// truncated to int.
        /// </summary>
        public Point Rotate(Point p) {
            // Example: with Rotation 90, centre (0,0) and p (10,0), the cosine is almost zero and
            // the sine is 1, so the result is (0,10). Tiny rounding residues truncate to 0.
            double rad = rotation * Math.PI / 180;
            int NX = (int)((p.X - this.rotationCenterOrig.X) * Math.Cos(rad) - (p.Y - this.rotationCenterOrig.Y) * Math.Sin(rad) + this.rotationCenterOrig.X);
            int NY = (int)((p.Y - this.rotationCenterOrig.Y) * Math.Cos(rad) + (p.X - this.rotationCenterOrig.X) * Math.Sin(rad) + this.rotationCenterOrig.Y);
            return new Point(NX, NY);
        }

        /// <summary>
        /// Draws only where rect overlaps clipBoundsF. The scissor is narrowed to that overlap only
        /// when no rotation is in effect, and rotated text keeps the clip-bounds scissor. With
        /// height 320 and an overlap from (10,20) to (110,60), the call is Scissor(10,260,100,40).
        /// </summary>
        public void DrawString(OpenGLES.GlyphRun run, Brush TextColor, RectangleF rect) {

            RectangleF rf = this.clipBoundsF;
            float x1 = Math.Max(rf.X, rect.X);
            float y1 = Math.Max(rf.Y, rect.Y);
            float x2 = Math.Min(rf.Right, rect.Right);
            float y2 = Math.Min(rf.Bottom, rect.Bottom);

            bool rotated = ApplyRotation();
            if (x1 < x2 && y1 < y2) {
                try {
                    OpenGLES.gl.MatrixMode(GL_MODELVIEW);
                    // The glyph run is drawn relative to the rect origin, so the matrix is moved
                    // there and moved back in the finally block.
                    OpenGLES.gl.Translatef(rect.X, rect.Y, 0);
                    // A brush that is not a SolidBrush throws here. The empty catch then swallows
                    // the exception, and nothing is drawn.
                    SolidBrush brush = (SolidBrush)TextColor;
                    Color c = brush.Color;
                    OpenGLES.gl.Color4f((float)(c.R) / 255, (float)(brush.Color.G) / 255, (float)(brush.Color.B) / 255, FTransparency);
                    if (!rotated)
                        OpenGLES.gl.Scissor((int)x1, (int)(this.RenderSize.Height - y2), (int)(x2 - x1), (int)(y2 - y1));
                    run.Draw();
                } catch (Exception) {
                } finally {
                    // Restores the scissor to the clip bounds and undoes the translation, also
                    // when the brush or the draw failed.
                    ResetBounds();
                    OpenGLES.gl.Translatef(-rect.X, -rect.Y, 0);
                }
                // Resets the vertex colour to white at the current transparency, as DrawLine does.
                this.SetColor();
            }
            UndoRotation();
        }

        /// <summary>
        /// Null or empty text returns at once. The same overlap test is made before the glyph run
        /// is built, and any exception from building or drawing the run is swallowed.
        /// </summary>
        public void DrawString(string Text, Font TextFont, Brush TextColor, RectangleF rect, StringFormat sf) {
            if (Text == null || Text.Length == 0)
                return;
            RectangleF rf = this.clipBoundsF;
            float x1 = Math.Max(rf.X, rect.X);
            float y1 = Math.Max(rf.Y, rect.Y);
            float x2 = Math.Min(rf.Right, rect.Right);
            float y2 = Math.Min(rf.Bottom, rect.Bottom);
            if (x1 < x2 && y1 < y2) {
                try {
                    DrawString(
                        GetGlyph(Text, sf, TextFont, new Size((int)rect.Width, (int)rect.Height)),
                        TextColor, rect);

                } catch (Exception) {
                }
            }
        }

        public OpenGLES.GlyphRun GetGlyph(string Text, StringFormat sf, Font TextFont, Size size) {
            // Near alignment, like any value other than Center or Far, maps to Start.
            OpenGLES.OpenGLTextAlignment align = OpenGLES.OpenGLTextAlignment.Start;
            if (sf.Alignment == StringAlignment.Center)
                align = OpenGLES.OpenGLTextAlignment.Center;
            if (sf.Alignment == StringAlignment.Far)
                align = OpenGLES.OpenGLTextAlignment.End;

            OpenGLES.OpenGLFont opengl = GetFont(TextFont);

            // The scale is the font size over FONT_SIZE, reduced by 2.5% of its distance from 1,
            // with the reduction capped at 0.1. Size 28 gives 2 - 0.025 = 1.975, and size 7 gives
            // 0.5 - 0.0125 = 0.4875.
            float scale = (float)TextFont.Size / FONT_SIZE;
            scale -= (float)Math.Min(Math.Abs((scale - 1) * 0.025f), 0.1);

            // The layout box is divided by the scale so the run lays out in FONT_SIZE units: a
            // width of 200 at 1.975 becomes floor(101.26) = 101.
            size.Height = (int)Math.Floor(size.Height / scale);
            size.Width = (int)Math.Floor(size.Width / scale);

            var run = null == opengl ? null : new OpenGLES.GlyphRun(opengl, Text, size, align, false);
            run.Scale = scale;

            return run;
        }

        /// <summary>
        /// No device context exists on the GL path, so this returns IntPtr.Zero and ReleaseHdc does
        /// nothing.
        /// </summary>
        public IntPtr GetHdc() {
            return IntPtr.Zero;
        }

        public SizeF MeasureString(string Text, Font TextFont) {
            // Measures with GDI at the Font's real size, not at the scaled GL size.
            return g.MeasureString(Text, TextFont);
        }

        public void ReleaseHdc() {}

        #region Properties
        /// <summary>
        /// Sets white with the current transparency as the default vertex colour for later draws.
        /// </summary>
        private void SetColor() {
            OpenGLES.gl.Color4f(1f, 1f, 1f, FTransparency);
        }

        public float FTransparency {
            // Maps 0 to 255 onto 0 to 1: 255 gives 1.0 and 128 gives about 0.502.
            get { return ((float)transparency) / 255; }
        }

        public byte Transparency {
            get { return this.transparency; }
            // The GL colour is pushed only when the value actually changes.
            set {
                if (this.transparency != value) {
                    this.transparency = value;
                    this.SetColor();
                }
            }
        }


        /// <summary>
        /// Rotation is in degrees, and ApplyRotation, UndoRotation and Rotate all read it.
        /// </summary>
        public float Rotation {
            get { return this.rotation; }
            set { this.rotation = value; }
        }


        public Point RotationCenter {
            get { return this.rotationCenter; }
            set { this.rotationCenter = value; }
        }


        public Point RotationCenterOrig {
            get { return rotationCenterOrig; }
            set { rotationCenterOrig = value; }
        } 
        #endregion
       
        /// <summary>
        /// A single builder shared by all calls to KeyForFont and cleared before each key is built.
        /// </summary>
        static StringBuilder sb = new StringBuilder(200);
    }
}
