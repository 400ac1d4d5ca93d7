/*
 * Each test copies the tool into its own folder, beside a config that points WeatherUrl at the
 * feed server the constructor starts. Mono's registry for the run also lives under that folder.
 * Run launches the tool with quoted arguments and requires exit code 0. Values reads back what the
 * tool stored by parsing the registry files. The tests compare readings in both units and check
 * that a failed lookup leaves the earlier forecast in place.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Xml;
using Xunit;

namespace ThrottleTests
{
    // Runs bin/Weather2Reg.exe as a user does, against the weather feed stand-in (stubs/weather/server.py)
    // on a free loopback port, with a private Mono registry whose values are read back from its files.
    public class Weather2RegTests : IDisposable
    {
        static readonly string Bin = Path.GetDirectoryName(new Uri(typeof(Weather2RegTests).Assembly.CodeBase).LocalPath);
        static readonly string Root = Path.GetFullPath(Path.Combine(Bin, ".."));
        readonly string dir = Path.Combine(Path.GetTempPath(), "w2r_" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// The server is started once per test instance and is killed and awaited in Dispose.
        /// </summary>
        readonly Process server;

        public Weather2RegTests()
        {
            Directory.CreateDirectory(Path.Combine(dir, "reg", "LocalMachine", "software", "throttlelauncher"));
            // The exe is copied so that the Weather2Reg.exe.config written beside it is the
            // configuration it loads.
            File.Copy(Path.Combine(Bin, "Weather2Reg.exe"), Path.Combine(dir, "Weather2Reg.exe"));
            server = Process.Start(new ProcessStartInfo("python3", "\"" + Path.Combine(Root, "stubs", "weather", "server.py") + "\" --port 0 --data \""
                + Path.Combine(Root, "tests", "ThrottleTests", "data", "weather.json") + "\"") { UseShellExecute = false, RedirectStandardOutput = true });
            // This blocks until the server prints its first line, which is taken as its port
            // number.
            string port = server.StandardOutput.ReadLine();
            File.WriteAllText(Path.Combine(dir, "Weather2Reg.exe.config"), "<configuration><appSettings><add key=\"WeatherUrl\" value=\"http://127.0.0.1:" + port + "/ig/api\" /></appSettings></configuration>");
        }

        public void Dispose()
        {
            server.Kill();
            server.WaitForExit();
            Directory.Delete(dir, true);
        }

        void Run(params string[] args)
        {
            // Each argument is wrapped in quotes, so Springfield,USA reaches the tool as one
            // argument. For example, ("a", "b") becomes "a" "b".
            var psi = new ProcessStartInfo("mono", "\"" + Path.Combine(dir, "Weather2Reg.exe") + "\" \"" + string.Join("\" \"", args) + "\"") { UseShellExecute = false };
            psi.EnvironmentVariables["MONO_REGISTRY_PATH"] = Path.Combine(dir, "reg");
            psi.EnvironmentVariables["MONO_IOMAP"] = "all";
            psi.EnvironmentVariables.Remove("http_proxy");
            psi.EnvironmentVariables.Remove("HTTP_PROXY");
            using (Process p = Process.Start(psi))
            {
                Assert.True(p.WaitForExit(60000));
                Assert.Equal(0, p.ExitCode);
            }
        }

        // Values of HKLM\Software\ThrottleLauncher\GoogleWeather[\sub] as Mono's file registry keeps them.
        Dictionary<string, string> Values(string sub = "")
        {
            var values = new Dictionary<string, string>();
            // Path.Combine with the default empty sub gives the GoogleWeather folder itself, and a
            // name such as forecast1 gives its subkey folder.
            string file = Path.Combine(dir, "reg", "LocalMachine", "software", "throttlelauncher", "googleweather", sub, "values.xml");
            // A key the tool never wrote has no values.xml and yields an empty dictionary, which
            // is how the absence of forecast3 is checked.
            if (!File.Exists(file)) return values;
            var doc = new XmlDocument();
            doc.Load(file);
            // Each child element is one value: its name attribute is the key and its text is the
            // data. A repeated name keeps the last one.
            foreach (XmlElement v in doc.DocumentElement.ChildNodes)
                values[v.GetAttribute("name")] = v.InnerText;
            return values;
        }

        [Fact]
        public void UsCityInCelsius()
        {
            // The fourth argument is the date format, and curDateTime is checked against today's
            // date in that same format.
            Run("Springfield,USA", "es", "c", "dd/MM/yyyy");

            var cur = Values();
            Assert.Equal("20", cur["curTemp"]);
            Assert.Equal("1", cur["curIcon"]);
            Assert.Equal("Sunny", cur["curCondition"]);
            Assert.Equal("Humidity: 30%", cur["curHumidity"]);
            Assert.Equal("Wind: S at 5 mph", cur["curWind"]);
            Assert.Equal("Springfield,USA", cur["curCity"]);
            Assert.Equal("US", cur["curUnits"]);
            Assert.Equal(DateTime.Now.ToString("dd/MM/yyyy"), cur["curDateTime"]);
            var f1 = Values("forecast1");
            // Comparing tuples checks all five forecast fields in one assertion.
            Assert.Equal(("Mon", "Sunny", "1", "25", "10"), (f1["Day"], f1["Condition"], f1["Icon"], f1["High"], f1["Low"]));
            var f2 = Values("forecast2");
            Assert.Equal(("Tue", "Chance of Rain", "14", "15", "5"), (f2["Day"], f2["Condition"], f2["Icon"], f2["High"], f2["Low"]));
            Assert.Empty(Values("forecast3"));
        }

        [Fact]
        public void SiCityInFahrenheit()
        {
            Run("Sevilla,Spain", "es", "f");

            Assert.Equal("77", Values()["curTemp"]);
            var f1 = Values("forecast1");
            Assert.Equal(("86", "59"), (f1["High"], f1["Low"]));
        }

        [Fact]
        public void UnknownCityKeepsForecast()
        {
            Run("Springfield,USA");
            var before = Values("forecast1");

            Run("Nowhere,Atlantis");

            // Assert.Equal compares the two dictionaries entry by entry, so any value changed or
            // removed by the unknown city fails the test.
            Assert.Equal(before, Values("forecast1"));
        }
    }
}
