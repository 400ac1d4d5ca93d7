using System;
using System.Drawing;
using System.Xml;
using ThrottleLibrary.Componentes;
using ThrottleLibrary.Util;
using Xunit;

namespace ThrottleTests
{
    // The launcher engine as a host drives it: built from a theme, then fed taps and keys.
    [Collection("Library")]
    public class ThrottleWindowTests
    {
        // A host window that is a 240x320 bitmap.
        class Host : ThrottleWindowListener
        {
            public Bitmap screen = new Bitmap(240, 320);
            public bool closed;
            Skin skin = new Skin();
            public void Close() { closed = true; }
            public void Hide() { }
            public Skin GetSkin() { return skin; }
            public void minimize() { }
            public IntPtr GetHandle() { return IntPtr.Zero; }
            public GraphicsWrapper GetGraphics() { return new GraphicsWrapper(Graphics.FromImage(screen)); }
            public Point GetSize() { return new Point(240, 320); }
            public void FillBackground(GraphicsWrapper g, Rectangle rect) { g.g.FillRectangle(skin.background, rect); }
            public bool isFocused() { return true; }
            public object Invoke(Delegate method) { return method.DynamicInvoke(); }
        }

        const string Theme = "<root><configuration/>"
            + "<page name='main'><row name='r1' scrollenabled='False'><text name='t1' text='One' width='100' height='20'/></row>"
            + "<row name='r2' scrollenabled='False'><text name='t2' text='Two' width='100' height='30'/></row></page>"
            + "<page name='second' loadonstartup='False'><row name='r3' scrollenabled='False'><text name='t3' text='Three' width='60' height='20'/></row></page>"
            + "<footer name='f' scrollenabled='False'><text name='go' text='Go' exec=':page' params='second' width='40' height='40'/></footer></root>";

        static ThrottleWindow Open(Host host)
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(Theme);
            Config config = LibraryConfigTests.Load("<configuration/>", null);
            // Mode 0 (a window inside a host) loads the theme before returning.
            return new ThrottleWindow(host, doc.DocumentElement, config, 0, null);
        }

        [Fact]
        public void ATapOnAFooterIconOpensThePageItNames()
        {
            Host host = new Host();
            ThrottleWindow tw = Open(host);
            Carrusel r1 = (Carrusel)tw.paginasel.rows[0], r2 = (Carrusel)tw.paginasel.rows[1], footer = (Carrusel)tw.footer;
            Assert.Equal((2, 0, "main"), (tw.Count, tw.Current, tw.paginasel.name));
            // Rows stack from the top; the footer sits on the bottom edge.
            Assert.Equal((0, r1.Bottom), (r1.Y, r2.Y));
            Assert.Equal(320, footer.Bottom);

            Rectangle go = footer.GetAbsoluteBounds(footer.Componentes[0]);
            Point p = new Point(go.X + go.Width / 2, go.Y + go.Height / 2);
            tw.MouseDown(p);
            tw.MouseUp(p);

            Assert.Equal((1, "second"), (tw.Current, tw.paginasel.name));
            Assert.Equal("r3", ((Carrusel)tw.paginasel.rows[0]).Name);
            tw.Close();
            Assert.True(host.closed);
        }

        [Fact]
        public void DownLeavesEachRowForTheNextAndEnterClicksTheSelectedItem()
        {
            ThrottleWindow tw = Open(new Host());
            tw.KeyDown(System.Windows.Forms.Keys.Down);
            Assert.Same(tw.paginasel.rows[1], tw.getCarruselSeleccionado());
            tw.KeyDown(System.Windows.Forms.Keys.Down);
            Assert.Same(tw.footer, tw.getCarruselSeleccionado());
            // The footer is the last row: Down stays in it.
            tw.KeyDown(System.Windows.Forms.Keys.Down);
            Assert.Same(tw.footer, tw.getCarruselSeleccionado());

            tw.KeyDown(System.Windows.Forms.Keys.Enter);
            Assert.Equal("second", tw.paginasel.name);
            tw.Close();
        }
    }
}
