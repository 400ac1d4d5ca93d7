using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using Microsoft.Win32;
using ThrottleLibrary;
using ThrottleLibrary.Componentes;
using ThrottleLibrary.Util;
using ThrottleLibrary.Util.Images;
using Xunit;

namespace ThrottleTests
{
    // The launcher engine as its hosts drive it: Program.Main run as a process, MainForm as
    // Program.Main joins it, and a plain host for the keys.
    [Collection("Library")]
    public class ThrottleWindowTests
    {
        static readonly string Bin = Path.GetDirectoryName(new Uri(typeof(ThrottleWindowTests).Assembly.CodeBase).LocalPath);
        const string Key = @"HKEY_LOCAL_MACHINE\Software\ThrottleLauncher";

        // Mono reads MONO_REGISTRY_PATH when this process first opens HKLM: a run of its own.
        static ThrottleWindowTests()
        {
            if (Environment.GetEnvironmentVariable("MONO_REGISTRY_PATH") == null)
                Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(Path.GetTempPath(), "throttletests_registry"));
        }

        // A copy of the test theme data/launcher (setup setups\t, skin skins\t: 8x8 red icons on
        // navy); its variable "script" is rec.sh, which writes its arguments to args.txt.
        static string Theme()
        {
            string dir = Path.Combine(Path.GetTempPath(), "tl_" + Guid.NewGuid().ToString("N"));
            string data = Path.Combine(Bin, "..", "tests", "ThrottleTests", "data", "launcher");
            foreach (string f in Directory.GetFiles(data, "*", SearchOption.AllDirectories))
            {
                string t = Path.Combine(dir, f.Substring(data.Length + 1));
                Directory.CreateDirectory(Path.GetDirectoryName(t));
                File.Copy(f, t);
            }
            File.WriteAllText(Path.Combine(dir, "rec.sh"), "#!/bin/sh\necho \"$@\" >> \"" + Path.Combine(dir, "args.txt") + "\"\n");
            Process.Start("chmod", "+x \"" + Path.Combine(dir, "rec.sh") + "\"").WaitForExit();
            File.WriteAllText(Path.Combine(dir, "setups", "t", "vars.xml"), "<root><var name='script' value='" + Path.Combine(dir, "rec.sh") + "'/></root>");
            return dir;
        }

        static string Setup(string dir) { return Path.Combine(dir, "setups", "t").Replace('/', '\\'); }

        static void Until(Func<bool> done, [CallerLineNumber] int line = 0)
        {
            for (int i = 0; i < 200 && !done(); i++)
                Thread.Sleep(50);
            Assert.True(done(), "line " + line);
        }

        // MainForm(setup, "config") opened as LauncherRun opens it, until the theme has loaded. The
        // finger is the form's own mouse handlers, called on its window thread.
        class Launcher : IDisposable
        {
            public readonly string Dir = Theme();
            public MainForm Form;
            public ThrottleWindow Tw;
            readonly Thread ui;

            public Launcher()
            {
                Tw = LauncherRun.Open(() => Application.Run(new MainForm(Setup(Dir), "config")), out ui);
                Form = (MainForm)Tw.listener;
            }

            public void Dispose()
            {
                LauncherRun.Close(Form, ui);
                Directory.Delete(Dir, true);
            }

            public Carrusel Row(string name)
            {
                return (Carrusel)Tw.paginasel.rows.Concat(new[] { Tw.footer }).First(r => ((Carrusel)r).Name == name);
            }

            public AbsComponente Item(string row, string item)
            {
                return Row(row).Componentes.First(i => i.Name == item);
            }

            // An item's bounds on the screen.
            public Rectangle At(string row, string item)
            {
                return Row(row).GetAbsoluteBounds(Item(row, item));
            }

            // Each form event is handled on a thread of its own: the next waits for it.
            public void Mouse(string what, int x, int y)
            {
                MethodInfo m = typeof(Control).GetMethod("OnMouse" + what, BindingFlags.NonPublic | BindingFlags.Instance);
                Form.Invoke(new MethodInvoker(() => m.Invoke(Form, new object[] { new MouseEventArgs(MouseButtons.Left, 1, x, y, 0) })));
                if (what != "Move")
                    Until(() => Tw.MouseDownFlag == (what == "Down"));
            }

            public void Tap(string row, string item)
            {
                Rectangle b = At(row, item);
                Mouse("Down", b.X + b.Width / 2, b.Y + b.Height / 2);
                Mouse("Up", b.X + b.Width / 2, b.Y + b.Height / 2);
            }
        }

        static string Log()
        {
            using (var s = new FileStream(Path.Combine(Bin, "throttlelauncher.txt"), FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete))
                return new StreamReader(s).ReadToEnd();
        }

        static string Read(string file)
        {
            try { return File.ReadAllText(file); } catch (IOException) { return ""; }
        }

        static Process Launch(string registry, string theme)
        {
            var psi = new ProcessStartInfo("mono", "\"" + Path.Combine(Bin, "ThrottleLauncher.exe") + "\" " + theme) { UseShellExecute = false, WorkingDirectory = Bin };
            psi.EnvironmentVariables["MONO_REGISTRY_PATH"] = registry;
            psi.EnvironmentVariables["MONO_IOMAP"] = "all";
            return Process.Start(psi);
        }

        [Fact]
        public void ProgramOpensTheRegistrysSetupWithTheNamedThemeAndLogsWhenNoSetupIsNamed()
        {
            string dir = Theme(), reg = Path.Combine(dir, "reg", "LocalMachine", "software", "throttlelauncher");
            try
            {
                // other.xml closes the launcher as soon as its page is shown.
                File.WriteAllText(Path.Combine(dir, "setups", "t", "other.xml"), "<root><configuration><param name='skin' value='skins\\t'/></configuration>"
                    + "<page name='p'><row name='r'><event type='PageShow'><action type='close'/></event></row></page></root>");
                Directory.CreateDirectory(reg);
                File.WriteAllText(Path.Combine(reg, "values.xml"), "<values><value name='MainAppSetup' type='string'>" + Setup(dir) + "</value></values>");
                using (Process p = Launch(Path.Combine(dir, "reg"), "other"))
                {
                    Assert.True(p.WaitForExit(60000));
                    Assert.Equal(0, p.ExitCode);
                }
                Assert.DoesNotContain("Exception", Log());

                // No setup named: the failure is logged beside the exe and shown; the message box
                // waits for the user, so the process is ended here.
                Directory.CreateDirectory(Path.Combine(dir, "noreg"));
                using (Process p = Launch(Path.Combine(dir, "noreg"), ""))
                {
                    Until(() => Log().Contains("Exception: System.IO.FileNotFoundException"));
                    Assert.False(p.HasExited);
                    p.Kill();
                    p.WaitForExit();
                    Assert.NotEqual(0, p.ExitCode);
                }
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }

        static bool Is(Bitmap b, int x, int y, int r, int g, int bl)
        {
            Color c = b.GetPixel(x, y);
            return (c.R, c.G, c.B) == (r, g, bl);
        }

        [Fact]
        public void ThePagePaintsOverTheBackgroundThatTheRegistryMayReplace()
        {
            try
            {
                // A background the registry names but that can't be read leaves the theme's.
                Registry.SetValue(Key, "MainAppBackground", "/nonexistent/bg.png");
                using (Launcher l = new Launcher())
                {
                    Bitmap b = l.Tw.getBackBuffer(true);
                    Rectangle run = l.At("acts", "run"), two = l.At("footer", "two"), title = l.At("title", "title");
                    Assert.True(Is(b, 2, b.Height / 2, 0, 0, 128));
                    // Icons are the 8x8 red picture stretched to 32x32, their names under them.
                    Assert.True(Is(b, run.X + run.Width / 2, run.Y + 16, 255, 0, 0));
                    Assert.Contains(Enumerable.Range(run.X, run.Width), x => Is(b, x, run.Bottom - 4, 255, 255, 255));
                    Assert.Contains(Enumerable.Range(title.X, title.Width), x => Is(b, x, title.Y + title.Height / 2, 255, 255, 255));
                    Assert.True(Is(b, two.X + two.Width / 2, two.Y + 16, 255, 0, 0));
                    Assert.Equal(b.Height, two.Bottom);
                }
                Registry.SetValue(Key, "MainAppBackground", Path.Combine(Bin, "..", "tests", "ThrottleTests", "data", "launcher", "green.png"));
                using (Launcher l = new Launcher())
                {
                    Bitmap b = l.Tw.getBackBuffer(true);
                    Assert.True(Is(b, 2, b.Height / 2, 0, 255, 0));
                }
            }
            finally
            {
                Registry.SetValue(Key, "MainAppBackground", "");
            }
        }

        [Fact]
        public void ClosingTheLauncherGivesBackItsIconsPicture()
        {
            string red;
            using (Launcher l = new Launcher())
            {
                red = ((Icono)l.Item("acts", "run")).path;
                Assert.True(PngPool.Contains(red));
            }
            // Each icon drawn from red.png has let go of it: the pool freed the picture.
            Assert.False(PngPool.Contains(red));
        }

        [Fact]
        public void TappedIconsRunTheirProgramAndTheWindowsActions()
        {
            using (Launcher l = new Launcher())
            {
                l.Tap("acts", "run");
                Until(() => File.Exists(Path.Combine(l.Dir, "args.txt")));
                Thread.Sleep(200);
                Assert.Equal("a b", File.ReadAllText(Path.Combine(l.Dir, "args.txt")).Trim());

                // With showselectedpage the footer icon of the page shown is drawn pressed.
                l.Tap("footer", "two");
                Until(() => l.Tw.paginasel.name == "second");
                Assert.True(l.Item("footer", "two").GetStatus());
                Assert.False(l.Item("footer", "one").GetStatus());
                l.Tap("footer", "one");
                Until(() => l.Tw.paginasel.name == "main");

                l.Tap("acts", "hide");
                Until(() => !((Carrusel)l.Tw.footer).Visible);
                l.Tap("acts", "show");
                Until(() => ((Carrusel)l.Tw.footer).Visible);

                IntPtr h = l.Form.pubhandle;
                Assert.Equal(h, PlatformAPIs.GetForegroundWindow());
                l.Tap("acts", "min");
                // Minimized, the desktop comes to the front.
                Until(() => PlatformAPIs.GetForegroundWindow() == PlatformAPIs.GetDesktopWindow());

                l.Tap("acts", "exit");
                Until(() => l.Form.IsDisposed);
            }
        }

        // The dialogs run on the tap's thread. Mono's ShowDialog lists the form among the open ones
        // before its loop runs and then forgets a close that came meanwhile: the dialog is closed,
        // through its own thread, once it shows, and is gone before the test goes on.
        static T Dialog<T>() where T : Form
        {
            T f = null;
            Until(() => { lock (Application.OpenForms) f = Application.OpenForms.OfType<T>().FirstOrDefault(); return f != null && f.Visible; });
            return f;
        }

        static void Close(Form f)
        {
            f.Invoke(new MethodInvoker(f.Close));
            Until(() => !f.IsHandleCreated);
        }

        [Fact]
        public void TappedIconsOpenTheSettingsDialogsAndThrottleConfig()
        {
            using (Launcher l = new Launcher())
            {
                l.Tap("acts", "setup");
                Form f = Dialog<SetupConfig>();
                Assert.NotEmpty(f.Controls.Find("script", true));
                Close(f);

                l.Tap("acts", "cat");
                f = Dialog<AplicacionesAppACategoria>();
                Assert.Equal("Games", f.Text);
                Close(f);

                l.Tap("acts", "config");
                string me = Process.GetCurrentProcess().Id.ToString(), pid = null;
                Until(() => (pid = Directory.GetDirectories("/proc").Select(Path.GetFileName).FirstOrDefault(d => d.All(char.IsDigit)
                    && Read("/proc/" + d + "/stat").Split(')').Last().Split(' ').ElementAtOrDefault(2) == me && Read("/proc/" + d + "/cmdline").EndsWith("/ThrottleConfig.exe\0x\0"))) != null);
                Process.GetProcessById(int.Parse(pid)).Kill();
            }
        }

        [Fact]
        public void ADraggedPagedRowScrollsTurnsAPageAndGoesBackToItsStart()
        {
            using (Launcher l = new Launcher())
            {
                Carrusel c = l.Row("paged");
                int start = c.GetPosition(), y = c.Y + c.Height / 2, x = c.Width / 2;
                l.Mouse("Down", x, y);
                // A move that comes while the last is being handled is dropped: the finger goes on.
                Until(() => { l.Mouse("Move", x - 60, y); return c.ScrollX == -60; });
                Stopwatch w = Stopwatch.StartNew();
                l.Mouse("Up", x - 60, y);
                // Let go past 30 pixels, the row turns a whole page onwards...
                Until(() => c.ScrollX == 0 && c.GetPosition() == start - c.Width);
                // ...and after gotoinittimeout (500 ms) it goes back.
                Until(() => c.GetPosition() == start);
                Assert.True(w.ElapsedMilliseconds >= 500);
            }
        }

        [Fact]
        public void AMouseEventsThreadLeavesTheOpenThreadsWhenItEnds()
        {
            using (Launcher l = new Launcher())
            {
                // A move with no press ends at once, often before its handler has gone on.
                for (int i = 0; i < 300; i++)
                    l.Mouse("Move", 5, 5);
                Until(() => { lock (l.Tw.openthreads) return l.Tw.openthreads.All(t => t.IsAlive); });
            }
        }

        // A host window that is a 240x320 bitmap.
        class Host : ThrottleWindowListener
        {
            public Bitmap screen = new Bitmap(240, 320);
            Skin skin = new Skin();
            public void Close() { }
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

        const string Theme2 = "<root><configuration/>"
            + "<page name='main'><row name='r1' scrollenabled='False'><text name='t1' text='One' width='100' height='20'/></row>"
            + "<row name='r2' scrollenabled='False'><text name='t2' text='Two' width='100' height='30'/></row></page>"
            + "<page name='second' loadonstartup='False'><row name='r3' scrollenabled='False'><text name='t3' text='Three' width='60' height='20'/></row></page>"
            + "<footer name='f' scrollenabled='False'><text name='go' text='Go' exec=':page' params='second' width='40' height='40'/></footer></root>";

        [Fact]
        public void DownLeavesEachRowForTheNextAndEnterClicksTheSelectedItem()
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(Theme2);
            // Mode 0 (a window inside a host) loads the theme before returning.
            ThrottleWindow tw = new ThrottleWindow(new Host(), doc.DocumentElement, LibraryConfigTests.Load("<configuration/>", null), 0, null);
            tw.KeyDown(Keys.Down);
            Assert.Same(tw.paginasel.rows[1], tw.getCarruselSeleccionado());
            tw.KeyDown(Keys.Down);
            Assert.Same(tw.footer, tw.getCarruselSeleccionado());
            // The footer is the last row: Down stays in it.
            tw.KeyDown(Keys.Down);
            Assert.Same(tw.footer, tw.getCarruselSeleccionado());

            tw.KeyDown(Keys.Enter);
            Assert.Equal("second", tw.paginasel.name);
            tw.Close();
        }

        [Fact]
        public void ARowAndAPanelInColumnsWithoutAColumnCountLoad()
        {
            XmlDocument doc = new XmlDocument();
            // Without cols (-1, the default: no wrapping) the row and the panel are kept.
            doc.LoadXml("<root><configuration/><page name='main'><row name='r1' layout='cols' scrollenabled='False'><text name='t1' text='One' width='100' height='40'/></row>"
                + "<row name='r2' scrollenabled='False'><panel name='p' layout='cols' width='20' height='20'><text name='t2' text='Two' width='60' height='30'/></panel></row></page></root>");
            ThrottleWindow tw = new ThrottleWindow(new Host(), doc.DocumentElement, LibraryConfigTests.Load("<configuration/>", null), 0, null);
            Assert.Equal(new[] { "r1", "r2" }, tw.paginasel.rows.Select(r => ((Carrusel)r).Name));
            Assert.Equal("p", ((Carrusel)tw.paginasel.rows[1]).Componentes.Single().Name);
            tw.Close();
        }

        [Fact]
        public void ANoticeOnALowerRowIsNotPaintedOver()
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(Theme2);
            Host host = new Host();
            ThrottleWindow tw = new ThrottleWindow(host, doc.DocumentElement, LibraryConfigTests.Load("<configuration/>", null), 0, null);
            tw.Paint(tw.GetGraphics());
            Carrusel r2 = (Carrusel)tw.paginasel.rows[1];
            // A notice waiting for the row's next paint: its band (black) at the row's top stays.
            r2.addOSD("Two");
            r2.Paint(tw.GetGraphics(), true, true);
            Assert.Equal(Color.Black.ToArgb(), host.screen.GetPixel(200, r2.Y + 2).ToArgb());
            tw.Close();
        }

        [Fact]
        public void AClosingTapRepaintsItsPanelWhereThePanelIs()
        {
            string green = Path.GetFullPath(Path.Combine(Bin, "..", "tests", "ThrottleTests", "data", "launcher", "green.png")).Replace('/', '\\');
            XmlDocument doc = new XmlDocument();
            doc.LoadXml("<root><configuration/><page name='main'><row name='r1' scrollenabled='False'><text name='t1' text='One' width='100' height='40'/></row>"
                + "<row name='r2' scrollenabled='False'><text name='t2' text='Two' width='60' height='30'/><panel name='p' width='20' height='20'>"
                + "<runningapps name='ra' separator='false'><icon name='closeall' exec=':close' path='" + green + "' width='16' height='16'/></runningapps></panel></row></page></root>");
            // Rows are as wide as the screen, so the host's is too.
            Host host = new Host { screen = new Bitmap(1280, 100) };
            ThrottleWindow tw = new ThrottleWindow(host, doc.DocumentElement, LibraryConfigTests.Load("<configuration/>", null), 0, null);
            Carrusel r2 = (Carrusel)tw.paginasel.rows[1];
            Rectangle p = r2.GetAbsoluteBounds(r2.Componentes.First(c => c.Name == "p"));
            tw.MouseDown(new Point(p.X + 8, p.Y + 8));
            using (Graphics g = Graphics.FromImage(host.screen)) g.Clear(Color.Black);
            tw.MouseUp(new Point(p.X + 8, p.Y + 8));
            // The tap repaints the panel with its icon (closeall) where the panel is.
            Assert.Equal(Color.Lime.ToArgb(), host.screen.GetPixel(p.X + 8, p.Y + 8).ToArgb());
            tw.Close();
        }
    }
}
