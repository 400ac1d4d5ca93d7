using System;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using ThrottleLauncher.PluginFrameWork;
using ThrottleLibrary;
using ThrottleLibrary.Componentes;
using Xunit;

namespace ThrottleTests
{
    // The calendar row of the test theme data/calendar, as the launcher starts it: MainForm(setup,
    // "config") opened by LauncherRun.Open, the plugin loaded through the plugins pool. Appointments
    // come from the PocketOutlook stand-in's data file (THROTTLE_PIM_FILE); the theme's "app" (the
    // variable calapp) is a script that writes its arguments to a file. The finger is the control's
    // own mouse handlers, run on the window thread as WinForms runs them.
    [Collection("Library")]
    public class CalendarPluginTests : IDisposable
    {
        static readonly string Bin = Path.GetDirectoryName(new Uri(typeof(CalendarPluginTests).Assembly.CodeBase).LocalPath);
        readonly string dir = Path.Combine(Path.GetTempPath(), "cal_" + Guid.NewGuid().ToString("N"));
        readonly DateTime today = DateTime.Today;
        MainForm form;
        Thread ui;
        RowPlugin cal;

        public CalendarPluginTests()
        {
            string setup = Path.Combine(dir, "setups", "calendar");
            Directory.CreateDirectory(setup);
            File.Copy(Path.Combine(Bin, "..", "tests", "ThrottleTests", "data", "calendar", "config.xml"), Path.Combine(setup, "config.xml"));
            File.WriteAllText(Path.Combine(dir, "app.sh"), "#!/bin/sh\necho \"$@\" >> \"" + Path.Combine(dir, "args.txt") + "\"\n");
            Process.Start("chmod", "+x \"" + Path.Combine(dir, "app.sh") + "\"").WaitForExit();
            File.WriteAllText(Path.Combine(setup, "vars.xml"), "<root><var name=\"calapp\" value=\"" + Path.Combine(dir, "app.sh") + "\" /></root>");
        }

        // Starts the launcher with these appointments (an hour each) and waits for the calendar row.
        void Start(params DateTime[] appointments)
        {
            string pim = Path.Combine(dir, "pim.xml");
            File.WriteAllText(pim, "<pim>" + string.Concat(appointments.Select(a => "<appointment start=\"" + a.ToString("s")
                + "\" end=\"" + a.AddHours(1).ToString("s") + "\" />")) + "</pim>");
            Environment.SetEnvironmentVariable("THROTTLE_PIM_FILE", pim);
            form = (MainForm)LauncherRun.Open(() => Application.Run(new MainForm(Path.Combine(dir, "setups", "calendar"), "config")), out ui).listener;
            LauncherRun.Wait(() => (cal = Ui(() => form.Controls.OfType<RowPlugin>().FirstOrDefault(c => c.Visible))) != null, "the calendar row");
            // Its first paint takes the screen's width.
            form.Invoke(new MethodInvoker(cal.Refresh));
        }

        public void Dispose()
        {
            if (form != null)
                LauncherRun.Close(form, ui);
            Environment.SetEnvironmentVariable("THROTTLE_PIM_FILE", null);
            Directory.Delete(dir, true);
        }

        T Ui<T>(Func<T> f) { return (T)form.Invoke(f); }

        Bitmap Shot()
        {
            return Ui(() =>
            {
                Bitmap b = new Bitmap(cal.Width, cal.Height);
                cal.DrawToBitmap(b, new Rectangle(0, 0, b.Width, b.Height));
                return b;
            });
        }

        // The grid cell of a day in the month shown: the plugin's layout (margins doubled on
        // screens wider than 320), weeks starting on the culture's first day, row 0 the weekdays.
        Rectangle Cell(DateTime month, DateTime day)
        {
            DateTime first = new DateTime(month.Year, month.Month, 1);
            while (first.DayOfWeek != DateTimeFormatInfo.CurrentInfo.FirstDayOfWeek)
                first = first.AddDays(-1);
            return Cell((day.Date - first).Days);
        }

        // The cell of the n-th date drawn.
        Rectangle Cell(int n)
        {
            int f = Screen.PrimaryScreen.WorkingArea.Width > 320 ? 2 : 1, mx = 10 * f, my = 10 * f, top = 12 * f;
            int wi = (cal.Width - 2 * mx) / 7, hi = (cal.Height - 2 * my - top) / 6;
            return new Rectangle(mx + wi * (n % 7), my + hi * (n / 7 + 1) + top, wi, hi);
        }

        static bool Red(Bitmap b, Rectangle r)
        {
            for (int x = r.Left + 1; x < r.Right - 1; x++)
                for (int y = r.Top + 1; y < r.Bottom - 1; y++)
                {
                    Color c = b.GetPixel(x, y);
                    if (c.R > 180 && c.G < 80 && c.B < 80)
                        return true;
                }
            return false;
        }

        void Mouse(string what, Point p, MouseButtons button = MouseButtons.Left)
        {
            MethodInfo m = typeof(Control).GetMethod("OnMouse" + what, BindingFlags.NonPublic | BindingFlags.Instance);
            form.Invoke(new MethodInvoker(() => m.Invoke(cal, new object[] { new MouseEventArgs(button, 1, p.X, p.Y, 0) })));
        }

        static Point Centre(Rectangle r) { return new Point(r.X + r.Width / 2, r.Y + r.Height / 2); }

        [Fact]
        public void TheRowShowsTheMonthWithAppointmentDaysInRedAndTodayFramed()
        {
            DateTime a = new DateTime(today.Year, today.Month, 5, 10, 0, 0), b = new DateTime(today.Year, today.Month, 20, 18, 30, 0);
            Start(a, b);
            using (Bitmap shot = Shot())
            {
                Assert.True(Red(shot, Cell(today, a)) && Red(shot, Cell(today, b)));
                Assert.False(Red(shot, Cell(today, a.AddDays(7))));
                Rectangle t = Cell(today, today);
                Assert.Equal(Color.Green.ToArgb(), shot.GetPixel(t.X + t.Width / 2, t.Y).ToArgb());
                Assert.Equal(Color.Green.ToArgb(), shot.GetPixel(t.X, t.Y + t.Height / 2).ToArgb());
            }
        }

        [Fact]
        public void ASwipeAcrossMovesAMonthAndOneUpAYear()
        {
            DateTime next = today.AddDays(1 - today.Day).AddMonths(1), later = next.AddYears(1);
            Start(next.AddDays(19), later.AddDays(19));
            int w = Ui(() => cal.Width), h = Ui(() => cal.Height);
            // A mouse passing over the row with no button down is no swipe.
            Mouse("Move", new Point(w - 5, h - 5), MouseButtons.None);
            Mouse("Move", new Point(5, 5), MouseButtons.None);
            // Leftwards over 60% of the width: the next month.
            Mouse("Down", new Point(w - 5, h / 2));
            Mouse("Move", new Point(w - 5 - (int)(w * 0.65), h / 2));
            Mouse("Up", new Point(w - 5 - (int)(w * 0.65), h / 2));
            using (Bitmap shot = Shot())
                Assert.True(Red(shot, Cell(next, next.AddDays(19))));
            // Upwards over 60% of the height: the same month a year on.
            Mouse("Down", new Point(w / 2, h - 5));
            Mouse("Move", new Point(w / 2, h - 5 - (int)(h * 0.65)));
            Mouse("Up", new Point(w / 2, h - 5 - (int)(h * 0.65)));
            using (Bitmap shot = Shot())
                Assert.True(Red(shot, Cell(later, later.AddDays(19))));
            Assert.False(File.Exists(Path.Combine(dir, "args.txt")));
        }

        [Fact]
        public void TappingADayStartsTheAppWithThatDate()
        {
            Start();
            DateTime first = new DateTime(today.Year, today.Month, 1);
            // Just below the grid's five weeks there is no day to open.
            Point below = new Point(Centre(Cell(35)).X, Cell(35).Y + 2);
            Mouse("Down", below);
            Mouse("Up", below);
            Point p = Centre(Cell(today, first));
            Mouse("Down", p);
            Mouse("Up", p);
            string args = Path.Combine(dir, "args.txt");
            for (int i = 0; i < 100 && !File.Exists(args); i++)
                Thread.Sleep(100);
            Thread.Sleep(200);
            Assert.Equal("calendar -d" + first.ToString("yyyyMMdd") + " -vd", File.ReadAllText(args).Trim());
        }

        [Fact]
        public void HidingTheRowFreesSessionAndBufferAndShowingDrawsAgain()
        {
            DateTime a = new DateTime(today.Year, today.Month, 5, 10, 0, 0);
            Start(a);
            FieldInfo ol = cal.GetType().GetField("ol", BindingFlags.NonPublic | BindingFlags.Instance);
            FieldInfo buffer = cal.GetType().GetField("backbuffer", BindingFlags.NonPublic | BindingFlags.Instance);
            using (Bitmap shot = Shot())
                Assert.True(Red(shot, Cell(today, a)));
            Assert.True(Ui(() => ol.GetValue(cal) != null && buffer.GetValue(cal) != null));
            ThrottleWindow tw = ThrottleWindow.Instance;
            Bitmap before = LauncherRun.Shot(tw);
            int top = Ui(() => cal.Top);
            Rectangle below = new Rectangle(0, top + cal.Height, before.Width, before.Height - top - cal.Height);
            // The same plugin lower on the third page, then a page without it. Leaving a page hides
            // the row (queued to the window thread, as from an input thread).
            tw.selPage("third");
            Assert.True(Ui(() => cal.Visible && cal.Top > top));
            tw.selPage("second");
            Assert.True(Ui(() => !cal.Visible && ol.GetValue(cal) == null && buffer.GetValue(cal) == null));
            // Back on the first page, as it is painted, no picture of the calendar is left where
            // the third had it.
            tw.selPage("main");
            Assert.False(ThemeJobsTests.Differs(before, LauncherRun.Shot(tw), below));
            Assert.True(Ui(() => cal.Visible && ol.GetValue(cal) != null && buffer.GetValue(cal) != null));
            using (Bitmap shot = Shot())
                Assert.True(Red(shot, Cell(today, a)));
        }
    }
}
