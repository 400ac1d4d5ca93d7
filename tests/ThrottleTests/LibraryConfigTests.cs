/*
 * Holds the collection definition that keeps all "Library" tests from running in parallel, since
 * the state they touch is shared by the whole process. Load builds a Config the way the launcher
 * does, from a theme's configuration element and an optional vars.xml, and the other test classes
 * call it from their constructors. The tests check which user values reach the typed params and
 * that a bad boolean param stops loading.
 */
using System;
using System.Xml;
using ThrottleLibrary.Util;
using Xunit;

namespace ThrottleTests
{
    // Config.Current, Variables and Tools.lpath are process-wide, so these tests run alone.
    [CollectionDefinition("Library", DisableParallelization = true)]
    public class LibraryCollection { }

    // Util.Config as MainForm builds it from a theme's <configuration> and the setup's vars.xml.
    [Collection("Library")]
    public class LibraryConfigTests
    {
        const string Setup = "\\Storage\\Throttle\\setups\\Blue";

        internal static Config Load(string configuration, string vars)
        {
            var theme = new XmlDocument();
            theme.LoadXml(configuration);
            XmlDocument varsDoc = null;
            if (vars != null)
            {
                varsDoc = new XmlDocument();
                varsDoc.LoadXml(vars);
            }
            // The old configuration is cleared before the new one is built, so the new one becomes
            // Config.Current.
            Config.ResetConfig();
            // Only the first <configuration> element of the theme is read.
            return new Config(theme.GetElementsByTagName("configuration")[0], varsDoc, Setup);
        }

        [Fact]
        public void UserValuesOfDeclaredVariablesReachTheParams()
        {
            Config c = Load(
                "<configuration name='Blue'><variables>"
                + "<var name='timeout' default='1000' type='int' description='OSD time'/>"
                + "<var name='sound' default='pop.wav' type='string' description='Wheel sound'/>"
                + "</variables>"
                + "<param name='osdtimeout' value='#@timeout#'/>"
                + "<param name='wheelsound' value='\\Sounds\\#@sound#'/>"
                + "<param name='BatterySavingMode' value='False'/></configuration>",
                "<root><var name='timeout' value='2500'/><var name='other' value='x'/></root>");

            Assert.Same(c, Config.Current);
            Assert.Equal(Setup, c.path);
            // vars.xml's 2500 wins over the declared default of 1000.
            Assert.Equal(2500, c.osdtimeout);
            Assert.Equal("\\Sounds\\pop.wav", c.wheelsound);
            Assert.False(c.BatterySavingMode);
            // vars.xml only sets names the theme declares.
            Assert.Equal("", c.GetVariable("other"));
            Assert.Equal("#@other#", c.parse("#@other#"));
        }

        [Fact]
        public void ABooleanParamOtherThanTrueOrFalseStopsLoading()
        {
            // The exception is not caught inside Load, so it reaches the caller.
            Assert.Throws<FormatException>(() => Load("<configuration><param name='appear' value='yes'/></configuration>", null));
        }
    }
}
