/*
 * Each test gets its own temporary folder, filled by the constructor with the today data and the
 * launcher's skins and deleted by Dispose. Run writes the Mono file-registry values for that
 * folder, starts the host with redirected input and output, sends one command per line, then
 * closes input so the host can finish. The host's printed lines come back for the tests to match.
 * The tests check the saved item picture, a tap's effect on disk, a repeated start, the close
 * sequence and a start with no height.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Xunit;

namespace ThrottleTests
{
    // bin/ThrottleTodayPlugin.exe run as the Today screen runs it, in its stand-in bin/TodayHost.exe
    // (stubs/TodayHost), with a private registry naming the setup (data/today over the launcher's
    // shipped skin) and the item's height. The host reports on standard output what it is told.
    public class TodayPluginTests : IDisposable
    {
        static readonly string Bin = Path.GetDirectoryName(new Uri(typeof(TodayPluginTests).Assembly.CodeBase).LocalPath);
        static readonly string Root = Path.GetFullPath(Path.Combine(Bin, ".."));
        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets a fresh folder name.
        /// </summary>
        readonly string dir = Path.Combine(Path.GetTempPath(), "today_" + Guid.NewGuid().ToString("N"));

        public TodayPluginTests()
        {
            Copy(Path.Combine(Root, "tests", "ThrottleTests", "data", "today"), dir);
            Copy(Path.Combine(Root, "ThrottleLauncher", "skins"), Path.Combine(dir, "skins"));
        }

        public void Dispose()
        {
            Directory.Delete(dir, true);
        }

        static void Copy(string from, string to)
        {
            foreach (string f in Directory.GetFiles(from, "*", SearchOption.AllDirectories))
            {
                // The source root and its separator are cut off, so from/a/b.xml is copied to
                // to/a/b.xml.
                string t = Path.Combine(to, f.Substring(from.Length + 1));
                Directory.CreateDirectory(Path.GetDirectoryName(t));
                File.Copy(f, t);
            }
        }

        // The host's report, after it has run the commands and closed.
        string Run(string height, params string[] commands)
        {
            // Mono's file registry keeps HKLM\Software\ThrottleLauncher as this lowercased folder
            // with a values.xml, and Run rewrites it on every call.
            string reg = Path.Combine(dir, "reg", "LocalMachine", "software", "throttlelauncher");
            Directory.CreateDirectory(reg);
            // A null height leaves TodayHeight out altogether, which is the case the last test
            // checks.
            File.WriteAllText(Path.Combine(reg, "values.xml"), "<values><value name=\"TodayPluginSetup\" type=\"string\">"
                + Path.Combine(dir, "setups", "today").Replace('/', '\\') + "</value>"
                + (height != null ? "<value name=\"TodayHeight\" type=\"int\">" + height + "</value>" : "") + "</values>");
            var psi = new ProcessStartInfo("mono", "\"" + Path.Combine(Bin, "TodayHost.exe") + "\"")
                { UseShellExecute = false, RedirectStandardInput = true, RedirectStandardOutput = true, WorkingDirectory = dir };
            psi.EnvironmentVariables["MONO_REGISTRY_PATH"] = Path.Combine(dir, "reg");
            psi.EnvironmentVariables["MONO_IOMAP"] = "all";
            using (Process p = Process.Start(psi))
            {
                // Output is read asynchronously before any command is written, so a host that
                // fills its output pipe can't stall while the test is still writing or waiting.
                Task<string> output = p.StandardOutput.ReadToEndAsync();
                foreach (string c in commands)
                    p.StandardInput.WriteLine(c);
                // Closing standard input marks the end of the commands.
                p.StandardInput.Close();
                bool exited = p.WaitForExit(60000);
                // A host still running after 60 s is killed before the assertion fails, so it
                // doesn't outlive the test.
                if (!exited)
                    p.Kill();
                Assert.True(exited);
                Assert.Equal(0, p.ExitCode);
                // Carriage returns are stripped so the expected strings, written with \n only,
                // match.
                return output.Result.Replace("\r", "");
            }
        }

        [Fact]
        public void TheItemTakesTodayHeightAndShowsTheTheme()
        {
            string png = Path.Combine(dir, "item.png");
            string output = Run("120", "save " + png);
            Assert.Contains("2024: plugin attached\n", output);
            Assert.Contains("1267: height 120\n", output);
            using (Bitmap item = new Bitmap(png))
            {
                Assert.Equal(120, item.Height);
                // The skin's page colour below the rows; the white dot of the icon in the middle.
                Assert.Equal(Color.FromArgb(32, 40, 56).ToArgb(), item.GetPixel(2, 118).ToArgb());
                Assert.Equal(Color.White.ToArgb(), item.GetPixel(item.Width / 2, 58).ToArgb());
            }
        }

        [Fact]
        public void ATapOnTheIconRunsItsProgram()
        {
            // The tap aims at half the screen's width and row 58, the height where the first test
            // finds the icon's white dot.
            Run("120", "tap " + Screen.PrimaryScreen.Bounds.Width / 2 + " 58");
            string tapped = Path.Combine(dir, "tapped.txt");
            // The program the tap runs can still be writing after the host exits, so this waits up
            // to 100 × 100 ms = 10 s for the file.
            for (int i = 0; i < 100 && !File.Exists(tapped); i++)
                Thread.Sleep(100);
            Assert.Equal("tapped\n", File.ReadAllText(tapped));
        }

        [Fact]
        public void ASecondStartEndsAtOnce()
        {
            string output = Run("120", "start");
            // The whole sequence is matched as one string, so its order counts: the first start
            // hooks the item, and the extra start returns without hooking it.
            Assert.Contains("plugin returned, item hooked\n1267: height 120\nplugin returned, item not hooked\n", output);
        }

        [Fact]
        public void Message2025ShrinksTheItemAndHandsTheCloseBack()
        {
            string output = Run("120", "close");
            // EndsWith fixes the last three lines in order: the item's height goes to 0 before the
            // final report.
            Assert.EndsWith("1267: height 120\n1267: height 0\n2025: plugin done\n", output);
        }

        [Fact]
        public void WithoutTodayHeightThePluginStopsBeforeTakingTheItem()
        {
            string output = Run(null);
            Assert.StartsWith("plugin failed: FormatException: ", output);
            Assert.EndsWith(", item not hooked\n", output);
        }
    }
}
