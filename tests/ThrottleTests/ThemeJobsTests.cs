using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;
using ThrottleLibrary;
using ThrottleLibrary.Componentes;
using ThrottleLibrary.Componentes.Model;
using ThrottleLibrary.Util;
using Xunit;

namespace ThrottleTests
{
    // A launcher installed in a temporary folder as a user has it: app\setups\NAME (a test theme of
    // data/themes and its vars.xml), app\skins\plain (the shipped skin), app\Widgets. Start() opens
    // it as ThrottleLauncher.exe does: in this process MainForm(setup, "config") on its own window
    // thread; in a child (Child) the launcher's own Main, with a private registry and home folder
    // (Mono reads MONO_REGISTRY_PATH and HOME once), a device root and the theme's PIM data file.
    // The finger is ThrottleWindow's MouseDown/MouseMove/MouseUp, as MainForm hands them on; what
    // is on screen is the window's back buffer.
    public sealed class LauncherRun : IDisposable
    {
        public static readonly string Bin = Path.GetDirectoryName(new Uri(typeof(LauncherRun).Assembly.CodeBase).LocalPath);
        public readonly string Dir;
        public string App => Path.Combine(Dir, "app");
        public string Setup => Path.Combine(App, "setups", theme);
        public MainForm Form;
        public ThrottleWindow Tw;
        readonly string theme;
        readonly bool child;
        Thread ui;

        public LauncherRun(string theme, string vars)
        {
            Dir = Path.Combine(Path.GetTempPath(), "tj_" + Guid.NewGuid().ToString("N"));
            this.theme = theme;
            string data = Path.Combine(Bin, "..", "tests", "ThrottleTests", "data", "themes", theme);
            Copy(data, Setup);
            // Widgets live beside the exe.
            if (Directory.Exists(Path.Combine(Setup, "Widgets"))) Directory.Move(Path.Combine(Setup, "Widgets"), Path.Combine(App, "Widgets"));
            Copy(Path.Combine(Bin, "skins", "plain"), Path.Combine(App, "skins", "plain"));
            File.WriteAllText(Path.Combine(Setup, "vars.xml"), "<root>" + vars.Replace("{setup}", Win(Setup)) + "</root>");
        }

        LauncherRun(string dir, string theme, bool child) { Dir = dir; this.theme = theme; this.child = child; }

        static void Copy(string from, string to)
        {
            Directory.CreateDirectory(to);
            foreach (string f in Directory.GetFiles(from)) File.Copy(f, Path.Combine(to, Path.GetFileName(f)));
            foreach (string d in Directory.GetDirectories(from)) Copy(d, Path.Combine(to, Path.GetFileName(d)));
        }

        // The launcher's paths are device paths: the setup's must hold "\setups".
        public static string Win(string path) { return path.Replace('/', '\\'); }

        public static void Wait(Func<bool> done, string what)
        {
            for (int i = 0; i < 200 && !done(); i++) Thread.Sleep(50);
            Assert.True(done(), "waited for " + what);
        }

        // Opens the launcher and, once its first page shows, the page asked for.
        public void Start(string page = null)
        {
            Environment.SetEnvironmentVariable("THROTTLE_PIM_FILE", Path.Combine(Setup, "pim.xml"));
            if (child)
                Registry.SetValue(@"HKEY_LOCAL_MACHINE\Software\ThrottleLauncher", "MainAppSetup", Win(Setup));
            Tw = Open(child ? () => Assembly.LoadFrom(Path.Combine(App, "ThrottleLauncher.exe")).EntryPoint.Invoke(null, new object[] { new string[0] })
                : (ThreadStart)(() => Application.Run(new MainForm(Win(Setup), "config"))), out ui);
            Form = (MainForm)Tw.listener;
            if (page != null) Tw.selPage(page);
        }

        public void Dispose()
        {
            if (Form != null) Close(Form, ui);
            Environment.SetEnvironmentVariable("THROTTLE_PIM_FILE", null);
            if (!child) Directory.Delete(Dir, true);
        }

        // Every launcher of this process (here or in the other test classes) runs on its own window
        // thread, as Program.Main runs it, with the Config of its own theme; the next is opened only
        // once the last one's thread has ended. Returns once the first page shows.
        public static ThrottleWindow Open(ThreadStart run, out Thread ui)
        {
            ThrottleWindow old = ThrottleWindow.Instance;
            Config.ResetConfig();
            ui = new Thread(run);
            ui.Start();
            Wait(() => ThrottleWindow.Instance != old && ThrottleWindow.Instance != null && ThrottleWindow.Instance.Current == 0
                && ThrottleWindow.Instance.PaintingAllowed(), "the first page");
            return ThrottleWindow.Instance;
        }

        // Closes the launcher, unless a tap already did, and waits for its window thread to end:
        // under Mono its Application.Exit would close any window still open, on the wrong thread.
        public static void Close(MainForm form, Thread ui)
        {
            if (!form.IsDisposed) form.Invoke(new MethodInvoker(form.Close));
            Assert.True(ui.Join(10000), "the launcher's window thread ended");
        }

        public static T Get<T>(string name) where T : RootObject { return (T)RootObject.FindObject(name); }

        public static Rectangle Bounds(AbsComponente c) { return c.Parent.GetAbsoluteBounds(c); }

        static Point Mid(Rectangle r) { return new Point(r.X + r.Width / 2, r.Y + r.Height / 2); }

        public void Tap(AbsComponente c, int hold = 0)
        {
            Point p = Mid(Bounds(c));
            Tw.MouseDown(p);
            Thread.Sleep(hold);
            Tw.MouseUp(p);
        }

        public void Drag(AbsComponente c, int dx, int dy)
        {
            Point p = Mid(Bounds(c));
            Tw.MouseDown(p);
            for (int i = 1; i <= 4; i++) Tw.MouseMove(new Point(p.X + dx * i / 4, p.Y + dy * i / 4));
            Tw.MouseUp(new Point(p.X + dx, p.Y + dy));
        }

        // The window's back buffer as it stands: what the launcher last painted.
        public Bitmap Shot() { return Shot(Tw); }

        public static Bitmap Shot(ThrottleWindow tw)
        {
            Bitmap b = tw.getBackBuffer(false);
            lock (b) return (Bitmap)b.Clone();
        }

        public static string Text(Texto t) { return (string)typeof(Texto).GetField("texto", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(t); }

        // Runs ThemeJobsTests.<job>(LauncherRun) in a new process on a copy of the program; fails
        // with the child's output when the job does.
        public void Child(string job)
        {
            foreach (string f in Directory.GetFiles(Bin))
            {
                string n = Path.GetFileName(f);
                if (n.StartsWith("ThrottleL") || n.StartsWith("ThrottleTests.dll") || n.StartsWith("xunit.") || n.StartsWith("Microsoft.WindowsMobile")
                    || n == "OpenGLES.dll" || (n.StartsWith("System.") && n.EndsWith(".dll")) || n.EndsWith(".so"))
                    File.Copy(f, Path.Combine(App, n), true);
            }
            string exe = Path.Combine(App, "jobs.exe");
            File.WriteAllText(Path.Combine(Dir, "jobs.cs"), "static class J { static void Main(string[] a) { ThrottleTests.LauncherRun.ChildMain(a); } }");
            Run("mcs", "-out:\"" + exe + "\" -r:\"" + Path.Combine(App, "ThrottleTests.dll") + "\" \"" + Path.Combine(Dir, "jobs.cs") + "\"", null);
            Run("mono", "\"" + exe + "\" " + job + " \"" + Dir + "\" " + theme, App);
        }

        void Run(string file, string args, string cwd)
        {
            var psi = new ProcessStartInfo(file, args) { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true, WorkingDirectory = cwd ?? Dir };
            psi.EnvironmentVariables["MONO_REGISTRY_PATH"] = Path.Combine(Dir, "reg");
            psi.EnvironmentVariables["HOME"] = Path.Combine(Dir, "home");
            psi.EnvironmentVariables["MONO_IOMAP"] = "all";
            psi.EnvironmentVariables["THROTTLE_DEVICE_ROOT"] = Path.Combine(Dir, "dev");
            using (Process p = Process.Start(psi))
            {
                var err = p.StandardError.ReadToEndAsync();
                string o = p.StandardOutput.ReadToEnd();
                Assert.True(p.WaitForExit(60000), file + " timed out");
                Assert.True(p.ExitCode == 0, o + err.Result);
            }
        }

        // Another program writes a registry value: this child program again, in a process of its own
        // (Mono's Registry.SetValue leaves the key open, and an open key's values stay cached).
        public void SetElsewhere(string key, string name, string value)
        {
            Run("mono", "\"" + Path.Combine(App, "jobs.exe") + "\" set \"" + key + "\" " + name + " \"" + value + "\"", App);
        }

        public static void ChildMain(string[] a)
        {
            if (a[0] == "set") { Registry.SetValue(a[1], a[2], a[3]); return; }
            int rc = 0;
            LauncherRun l = new LauncherRun(a[1], a[2], true);
            try { typeof(ThemeJobsTests).GetMethod(a[0]).Invoke(null, new object[] { l }); }
            catch (Exception e) { Console.WriteLine("FAIL " + (e.InnerException ?? e)); rc = 1; }
            try { l.Dispose(); } catch (Exception) { }
            Environment.Exit(rc);
        }
    }

    // The theme jobs of the launcher, each run from the launcher's start on the test theme
    // data/themes/jobs (one page per job; the vars.xml written here is the user's).
    [Collection("Library")]
    public class ThemeJobsTests : IDisposable
    {
        readonly LauncherRun l = new LauncherRun("jobs", "<var name='greeting' value='Welcome'/><var name='photos' value='{setup}\\photos'/>");

        public void Dispose() { l.Dispose(); }

        [Fact]
        public void TextsShowVariablesTranslationsAndLiveValues()
        {
            l.Start();
            // vars.xml's greeting, who's declared default, bye from lang\default.xml.
            Assert.Equal("Welcome, World! Bye", LauncherRun.Text(LauncherRun.Get<Texto>("greet")));
            Assert.Equal("46", LauncherRun.Text(LauncherRun.Get<Texto>("sum")));

            Texto ticker = LauncherRun.Get<Texto>("ticker");
            string first = LauncherRun.Text(ticker);
            Assert.True(Math.Abs((DateTime.Parse(first) - DateTime.Now).TotalSeconds) < 3, first);
            Rectangle r = LauncherRun.Bounds(ticker);
            Bitmap before = l.Shot();
            LauncherRun.Wait(() => LauncherRun.Text(ticker) != first, "the clock to tick");
            Thread.Sleep(300);
            Assert.True(Differs(before, l.Shot(), r), "the clock is repainted");
        }

        internal static bool Differs(Bitmap a, Bitmap b, Rectangle r)
        {
            for (int x = r.Left; x < r.Right; x++)
                for (int y = r.Top; y < r.Bottom; y++)
                    if (a.GetPixel(x, y) != b.GetPixel(x, y)) return true;
            return false;
        }

        [Fact]
        public void ARegistryValueShowsAndIsRepaintedWhenItChanges() { l.Child(nameof(RegistryJob)); }

        public static void RegistryJob(LauncherRun l)
        {
            const string key = @"HKEY_LOCAL_MACHINE\Software\ThemeJobs";
            l.SetElsewhere(key, "Value", "one");
            l.Start();
            Texto t = LauncherRun.Get<Texto>("regval");
            Assert.Equal("one", LauncherRun.Text(t));
            Bitmap before = l.Shot();
            // Another program writes the value (the Status stand-in polls it).
            l.SetElsewhere(key, "Value", "two");
            LauncherRun.Wait(() => LauncherRun.Text(t) == "two", "the new value");
            Thread.Sleep(300);
            Assert.True(Differs(before, l.Shot(), LauncherRun.Bounds(t)));

            // Once let go (UnregisterUpdate, as a text's Dispose does), a value is no longer watched.
            List<Changeable> d;
            ListenerPool lp = new ListenerPool(l.Tw);
            StateHelper.ReplaceSpecial(@"#$Registry," + key + @"\Value#", out d, lp);
            int raised = 0;
            d[0].Changed += delegate { raised++; };
            d[0].UnregisterUpdate(lp);
            l.SetElsewhere(key, "Value", "three");
            LauncherRun.Wait(() => LauncherRun.Text(t) == "three", "the text's next value");
            Thread.Sleep(600);
            Assert.Equal(0, raised);
        }

        static Carrusel Row(string name) { return LauncherRun.Get<Carrusel>(name); }

        [Fact]
        public void AFolderShowsItsPicturesAndRunningAppsItsActions()
        {
            l.Start("groups");
            // photos holds three .png and a .txt: max 2 of the pattern, each drawn from its file.
            var pics = Row("photos").Componentes.OfType<Imagen>().ToList();
            Assert.Equal(2, pics.Count);
            Assert.All(pics, p => Assert.Matches(@"photos.[123]\.png$", p.path));
            LauncherRun.Wait(() => pics.All(p => p.bm != null), "the pictures");
            Thread.Sleep(300);
            Bitmap shot = l.Shot();
            var colors = pics.Select(p => { Rectangle r = LauncherRun.Bounds(p); return shot.GetPixel(r.X + r.Width / 2, r.Y + r.Height / 2).ToArgb(); }).ToList();
            Assert.All(colors, c => Assert.Contains(c, new[] { Color.Red.ToArgb(), Color.Lime.ToArgb(), Color.Blue.ToArgb() }));
            Assert.NotEqual(colors[0], colors[1]);

            // No application runs beside the launcher (coredll stand-in): the groups hold their
            // actions, after an "Actions" separator unless separator="false".
            Assert.Equal(new[] { "Separator", "GroupAction", "Dummy", "GroupAction", "Dummy" }, Row("running").Componentes.Select(c => c.GetType().Name));
            Assert.Equal(new[] { "closeall", "bareclose" }, Row("running").Componentes.OfType<GroupAction>().Select(c => c.Name));
        }

        [Fact]
        public void RecentAppsFollowTheTaskSwitchList() { l.Child(nameof(RecentJob)); }

        public static void RecentJob(LauncherRun l)
        {
            const string key = @"HKEY_CURRENT_USER\Software\Microsoft\Shell\TaskSwitch";
            l.SetElsewhere(key, "0", @"\Windows\notes.exe");
            l.SetElsewhere(key, "1", @"\Windows\calc.exe");
            l.Start("groups");
            Func<string> shown = () => string.Join(" ", Row("recent").Componentes.OfType<Texto>().Select(LauncherRun.Text));
            Assert.Equal("0:notes 1:calc", shown());
            // Another app was run and the shell wrote the list; the next paint of the window looks for changes.
            l.SetElsewhere(key, "0", @"\Windows\word.exe");
            l.SetElsewhere(key, "1", @"\Windows\notes.exe");
            l.SetElsewhere(key, "2", @"\Windows\calc.exe");
            l.Form.Invoke(new MethodInvoker(l.Form.Refresh));
            LauncherRun.Wait(() => shown() == "0:word 1:notes 2:calc", "the new list");
        }

        [Fact]
        public void ADraggedWidgetKeepsItsPlaceOnTheNextStart()
        {
            l.Child(nameof(WidgetDragJob));
            l.Child(nameof(WidgetRestartJob));
        }

        public static void WidgetDragJob(LauncherRun l)
        {
            l.Start("widgets");
            Widget w = LauncherRun.Get<Widget>("Note");
            // Widgets\Note\Widget.xml with its vars.xml beside the exe; the first start saves 0,0.
            Assert.Equal("Milk", LauncherRun.Text(LauncherRun.Get<Texto>("notelabel")));
            Assert.Equal(new Point(0, 0), w.Point);
            // Held, the widget's TapAndHold event unlocks it; then it follows the finger.
            l.Tap(w, 1100);
            Assert.True(w.MoveLocked);
            l.Drag(w, 50, 30);
            Assert.Equal(new Point(50, 30), w.Point);
            Assert.False(w.MoveLocked);
            Assert.Contains("X=\"50\" Y=\"30\"", File.ReadAllText(Path.Combine(l.Setup, "SavedInfo", "Note.xml")));
        }

        public static void WidgetRestartJob(LauncherRun l)
        {
            l.Start("widgets");
            Assert.Equal(new Point(50, 30), LauncherRun.Get<Widget>("Note").Point);
        }

        [Fact]
        public void ContactsWithPhotosShowAndATapOpensTheContactOrItsEvent()
        {
            l.Start("contacts");
            // pim.xml: Ana (photo 1.png), Bea (none), Carla (photo 3.png).
            var people = Row("people").Componentes.OfType<Contacto>().ToList();
            Assert.Equal(new[] { "1", "3" }, people.Select(c => c.itemid.ToString()));
            LauncherRun.Wait(() => people.All(c => c.bm != null), "the photos");
            Thread.Sleep(300);
            Rectangle r = LauncherRun.Bounds(people[1]);
            Assert.Equal(Color.Blue.ToArgb(), l.Shot().GetPixel(r.X + r.Width / 2, r.Y + r.Height / 2).ToArgb());

            TextWriter console = Console.Out;
            StringWriter card = new StringWriter();
            Console.SetOut(TextWriter.Synchronized(card));
            try
            {
                l.Tap(people[1]);
                LauncherRun.Wait(() => card.ToString().Contains("Contact 3: Carla Gil (Carli) mobile 600100200"), "the contact card");
                // In the row whose node has a click event, the event takes the tap: picked moves to the contact's id.
                l.Tap(Row("called").Componentes.OfType<Contacto>().First());
                Thread.Sleep(300);
                Assert.DoesNotContain("Contact 1", card.ToString());
            }
            finally { Console.SetOut(console); }
            Assert.Equal(1, LauncherRun.Get<Texto>("picked").X);
        }

        [Fact]
        public void AnIconFollowsTheStateItsPathNamesAndKeepsNoWidthWithoutItsPicture()
        {
            string photos = Path.Combine(l.Setup, "photos");
            new Bitmap(5, 5).Save(Path.Combine(photos, "1_big.png"), System.Drawing.Imaging.ImageFormat.Png);
            new Bitmap(7, 7).Save(Path.Combine(photos, "3_big.png"), System.Drawing.Imaging.ImageFormat.Png);
            // Two icons in the events page's row: one whose path names a variable, one whose picture is missing.
            string config = Path.Combine(l.Setup, "config.xml");
            File.WriteAllText(config, File.ReadAllText(config).Replace("<event type=\"Load\">", "<icon name=\"pic\" path=\"setups\\jobs\\photos\\#$Variable,ThemeJobs.pic#.png\" x=\"0\" y=\"40\" />"
                + "<icon name=\"lost\" path=\"setups\\jobs\\photos\\none.png\" height=\"16\" x=\"60\" y=\"40\" /><event type=\"Load\">"));
            Variables.Set("ThemeJobs.pic", "1");
            l.Start("events");
            Icono pic = LauncherRun.Get<Icono>("pic");
            Assert.Equal(5u, pic.GetBigIcon().Width);
            // The state changes: the big picture is the new path's.
            Variables.Set("ThemeJobs.pic", "3");
            Assert.Equal(7u, pic.GetBigIcon().Width);
            // Only a height given and the picture unreadable: the width stays 0.
            Assert.Equal(0, LauncherRun.Get<Icono>("lost").Width);
        }

        [Fact]
        public void AnAddActionMovesByOneScaledStepOnAScaledScreen()
        {
            // VGACompatibility multiplies script units by the screen's width / 240.
            string config = Path.Combine(l.Setup, "config.xml");
            File.WriteAllText(config, File.ReadAllText(config).Replace("<param name=\"skin\"", "<param name=\"VGACompatibility\" value=\"true\" /><param name=\"skin\""));
            l.Start("events");
            int vga = l.Tw.config.VGACompat;
            Assert.True(vga > 1, "a screen at least 480 wide");
            // go's Click adds 40 to evA's X, each time.
            l.Tap(LauncherRun.Get<Texto>("go"));
            l.Tap(LauncherRun.Get<Texto>("go"));
            Assert.Equal(80 * vga, LauncherRun.Get<Icono>("evA").X);
        }

        [Fact]
        public void APressedContactOrPanelShowsTheSkinsSelectionImageUnderThePhotos()
        {
            l.Start("selection");
            // The row's skin (sel): a selection image, photos\2.png (lime), on a row image, 1.png (red); Carla's photo is blue.
            var panel = LauncherRun.Get<ThrottleLibrary.Componentes.Panel>("selpanel");
            var people = Row("pressed").Componentes.OfType<Contacto>().Concat(panel.Componentes.OfType<Contacto>()).ToList();
            LauncherRun.Wait(() => people.All(c => c.bm != null), "the photos");
            Thread.Sleep(300);
            foreach (AbsComponente c in new AbsComponente[] { people[1], panel })
            {
                Rectangle r = LauncherRun.Bounds(c);
                Point p = new Point(r.X + r.Width / 2, r.Y + r.Height / 2);
                l.Tw.MouseDown(p);
                Bitmap shot = l.Shot();
                l.Tw.MouseUp(p);
                Assert.Equal(Color.Blue.ToArgb(), shot.GetPixel(p.X, p.Y).ToArgb());
                // A pressed contact is drawn 3 pixels in, over the selection image.
                if (c is Contacto) Assert.Equal(Color.Lime.ToArgb(), shot.GetPixel(r.X + 1, r.Y + 1).ToArgb());
            }
        }

        [Fact]
        public void EventsRunTheirActionsAndProcedures()
        {
            l.Start("events");
            Carrusel stage = Row("stage");
            AbsComponente a = LauncherRun.Get<Icono>("evA"), b = LauncherRun.Get<Icono>("evB");
            // The row's Load event.
            Assert.Equal(10, a.Width);
            Bitmap before = l.Shot();
            // go's Click: procedure move inline (Add, BringToFront), procedure later threaded (Set), Refresh.
            l.Tap(LauncherRun.Get<Texto>("go"));
            Assert.Equal(40, a.X);
            Assert.Same(a, stage.Componentes.Last());
            LauncherRun.Wait(() => b.Y == 30, "the threaded procedure");
            Thread.Sleep(300);
            Assert.True(Differs(before, l.Shot(), LauncherRun.Bounds(a)), "the row is repainted");
        }
    }
}
