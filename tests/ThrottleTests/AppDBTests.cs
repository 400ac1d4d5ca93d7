using System;
using System.IO;
using System.Reflection;
using System.Xml;
using ThrottleLibrary.Componentes.AppDB;
using ThrottleLibrary.Util;
using Xunit;

namespace ThrottleTests
{
    // The application database in apps.xml beside the library, as ThrottleConfig and Editar_Nueva use
    // it. The start menu is the coredll stand-in's, under $THROTTLE_DEVICE_ROOT.
    [Collection("Library")]
    public class AppDBTests : IDisposable
    {
        readonly string dir = Path.Combine(Path.GetTempPath(), "appdb_" + Guid.NewGuid().ToString("N"));
        readonly string programs;
        readonly string lpath = Tools.lpath;
        readonly string root = Environment.GetEnvironmentVariable("THROTTLE_DEVICE_ROOT");

        public AppDBTests()
        {
            programs = Path.Combine(dir, "Windows", "Start Menu", "Programs");
            Directory.CreateDirectory(programs);
            // Start menu lookups and apps.xml both point into this fresh temp directory; Dispose
            // puts both back.
            Environment.SetEnvironmentVariable("THROTTLE_DEVICE_ROOT", dir);
            Tools.lpath = dir;
            // Drops any instance an earlier test loaded, so GetInstance reads this directory.
            Reopen();
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("THROTTLE_DEVICE_ROOT", root);
            Tools.lpath = lpath;
            // Reset again, so the next test does not see this directory's database.
            Reopen();
            Directory.Delete(dir, true);
        }

        // The next GetInstance reads apps.xml again, as a new run of the program does.
        static void Reopen()
        {
            // Clears the private static field "instance" by name; renaming that field breaks every
            // test here.
            typeof(AppDB).GetField("instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
        }

        static Category Cat(AppDB db, string name)
        {
            return (Category)db.categories[name];
        }

        [Fact]
        public void AnAppMovedToAnotherCategoryIsSavedThere()
        {
            File.WriteAllText(Path.Combine(dir, "apps.xml"),
                "<apps><app name='Solitaire' exec='\\Windows\\solitare.exe' category='Games/Cards' params='-new' icon='\\Icons\\sol.png' title='Cards' used='True' imported='False'/>"
                + "<app name='Notes' exec='\\Windows\\notes.exe' category='Tools'/></apps>");
            AppDB db = AppDB.GetInstance();
            // db.apps is keyed by executable path, a category's apps by app name.
            App sol = db.apps["\\Windows\\solitare.exe"];
            Assert.Same(sol, Cat(db, "Games/Cards").apps["Solitaire"]);
            Assert.Equal(2, Cat(db, "all").apps.Count);

            // As Editar_Nueva does: change the app, then remove it and add it again.
            sol.Categories = "Games";
            db.removeApp(sol);
            db.addApp(sol);
            db.save();
            Reopen();

            db = AppDB.GetInstance();
            sol = db.apps["\\Windows\\solitare.exe"];
            Assert.Same(sol, Cat(db, "Games").apps["Solitaire"]);
            // After reopening, the old category is gone.
            Assert.False(db.categories.ContainsKey("Games/Cards"));
            Assert.Same(db.apps["\\Windows\\notes.exe"], Cat(db, "Tools").apps["Notes"]);
            // The other attributes survive the round trip, and ToString gives the title.
            Assert.Equal("-new", sol.GetParams());
            Assert.Equal("\\Icons\\sol.png", sol.GetIcon());
            Assert.Equal("Cards", sol.ToString());
            Assert.True(sol.Used);
        }

        [Fact]
        public void StartMenuShortcutsAreImportedIntoTheirFoldersCategories()
        {
            Directory.CreateDirectory(Path.Combine(programs, "Games"));
            File.WriteAllText(Path.Combine(programs, "Games", "Solitaire.lnk"), "");
            File.WriteAllText(Path.Combine(programs, "Notes.lnk"), "");
            AppDB db = AppDB.GetInstance();
            db.ImportFromSM();

            App sol = (App)Cat(db, "Games").apps["Solitaire"];
            // An imported app is keyed by its shortcut's full path.
            Assert.Same(sol, db.apps[Path.Combine(programs, "Games", "Solitaire.lnk")]);
            Assert.True(sol.Imported);
            // Both shortcuts are in "all", the one at the top level too.
            Assert.Equal(2, Cat(db, "all").apps.Count);
        }

        [Fact]
        public void AnAppWithoutExecutableKeepsItsShortcutWhenSaved()
        {
            // The default executable of an app named Calc is Calc.lnk in the start menu.
            File.WriteAllText(Path.Combine(programs, "Calc.lnk"), "");
            var doc = new XmlDocument();
            doc.LoadXml("<app name='Calc' category='Tools'/>");
            App calc = new App(doc.DocumentElement);
            AppDB db = AppDB.GetInstance();
            db.addApp(calc);
            db.save();
            Reopen();

            // The shortcut path found at load is written out, so the reopened app has the same
            // executable.
            Assert.Equal(calc.GetExec(), ((App)Cat(AppDB.GetInstance(), "Tools").apps["Calc"]).GetExec());
            Assert.NotNull(calc.GetExec());
        }
    }
}
