/*
 * Builds a throwaway install of the config program in a temp folder, with two setups, an apps
 * database and a file-based registry. Each test then compiles a driver with its own steps spliced
 * in, runs it under mono with environment variables aimed at that folder, and checks the driver's
 * printed lines and the files and registry values the program leaves behind. The constructor
 * prepares the folder before each test. A test may add registry keys with Reg before calling Run,
 * and reads results with RegValues or by loading XML. Dispose removes everything.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Xml;
using Xunit;

namespace ThrottleTests
{
    // Each test installs ThrottleConfig.exe with the library into a temp folder with its own setups,
    // apps database, start menu (THROTTLE_DEVICE_ROOT) and Mono registry, and starts it from its entry
    // point in a child process. A small driver, compiled with mcs around the test's steps, works the
    // forms as a user does (PerformClick, typing into boxes) once the main form has loaded, answers
    // message boxes and dialogs as they open, prints what it sees and ends the program.
    public class ThrottleConfigTests : IDisposable
    {
        /// <summary>
        /// Folder holding the test assembly, found by turning its CodeBase URI into a local path;
        /// the program files are copied from here.
        /// </summary>
        static readonly string Bin = Path.GetDirectoryName(new Uri(typeof(ThrottleConfigTests).Assembly.CodeBase).LocalPath);
        /// <summary>
        /// A fresh GUID in "N" form (32 hex digits, no hyphens) per instance; xUnit builds a new
        /// instance for every test, so tests never share a folder.
        /// </summary>
        readonly string dir = Path.Combine(Path.GetTempPath(), "tc_" + Guid.NewGuid().ToString("N"));
        string App => Path.Combine(dir, "app");
        string Setups => Path.Combine(App, "setups");
        /// <summary>
        /// Lies under dir/dev, the folder Run passes as THROTTLE_DEVICE_ROOT, so start menu
        /// shortcuts written here are what the import test sees.
        /// </summary>
        string StartMenu => Path.Combine(dir, "dev", "Windows", "Start Menu", "Programs");

        /// <summary>
        /// Template for the driver: Run swaps //MEMBERS for extra members and //STEPS for the body
        /// of Steps(main). Both timers tick inside the program's own message loop, because the
        /// entry point is invoked on this thread. A modal form runs its own loop, and the watch
        /// timer still fires there. So When or Answer must be registered before the click that
        /// opens a dialog, since that PerformClick only returns once the dialog is closed.
        /// </summary>
        const string Driver = @"
using System; using System.Collections.Generic; using System.Linq; using System.Reflection; using System.Windows.Forms;
static class Driver {
    static List<KeyValuePair<string, Action<Form>>> when = new List<KeyValuePair<string, Action<Form>>>();
    // Runs act on the next shown form of that type (MessageBoxForm for a message box) when it opens.
    static void When(string type, Action<Form> act) { when.Add(new KeyValuePair<string, Action<Form>>(type, act)); }
    static void Answer(string button) {
        When(""MessageBoxForm"", f => {
            Console.WriteLine(""MSG "" + f.GetType().GetField(""msgbox_text"", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(f));
            f.Controls.OfType<Button>().First(b => b.Text == button).PerformClick();
        });
    }
    static T C<T>(Control root, string name) where T : Control { return (T)root.Controls.Find(name, true)[0]; }
    static MenuItem M(Menu menu, string text) { return menu.MenuItems.Cast<MenuItem>().First(i => i.Text == text); }
    static Form Open(string type) { return Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.GetType().Name == type && f.Visible); }
    static void Tree(TreeNodeCollection nodes, string indent) {
        foreach (TreeNode n in nodes) { Console.WriteLine(""TREE "" + indent + n.Text); Tree(n.Nodes, indent + ""  ""); }
    }
    [STAThread] static void Main() {
        Timer watch = new Timer(), step = new Timer();
        watch.Interval = step.Interval = 100;
        watch.Tick += delegate {
            foreach (Form f in Application.OpenForms.Cast<Form>().ToList())
                for (int i = 0; i < when.Count; i++)
                    if (f.Visible && f.GetType().Name == when[i].Key) { Action<Form> a = when[i].Value; when.RemoveAt(i); a(f); break; }
        };
        step.Tick += delegate {
            Form main = Open(""ThrottleConfig"");
            if (main == null || Open(""Popup"") != null) return;
            step.Stop();
            try { Steps(main); } catch (Exception ex) { Console.WriteLine(""FAIL "" + ex); }
            Application.Exit();
        };
        watch.Start(); step.Start();
        typeof(ThrottleConfig.ThrottleConfig).Assembly.EntryPoint.Invoke(null, null);
    }
//MEMBERS
    static void Steps(Form main) {
//STEPS
    }
}";

        /// <summary>
        /// Runs before every test and leaves Beta as the current setup for both the main app and
        /// the Today item.
        /// </summary>
        public ThrottleConfigTests()
        {
            Directory.CreateDirectory(App);
            foreach (string f in Directory.GetFiles(Bin))
            {
                string n = Path.GetFileName(f);
                // Copies only the program, its library, the named DLLs, System.*.dll and native
                // .so files; other files in the output folder stay behind.
                if (n.StartsWith("ThrottleConfig.exe") || n.StartsWith("ThrottleLibrary.dll") || n == "Microsoft.WindowsMobile.dll"
                    || n == "OpenGLES.dll" || (n.StartsWith("System.") && n.EndsWith(".dll")) || n.EndsWith(".so"))
                    File.Copy(f, Path.Combine(App, n));
            }
            // Alpha has a 60x80 preview and two separators; the config form groups the following
            // variables under each separator's description (see ConfigEditsTheSetupVariables).
            Setup("Alpha", 60, 80, "recomendedHeight=\"90\" hideBottomBar=\"false\"", @"
      <var name=""sep1"" default="""" type=""separator"" description=""Colors""/>
      <var name=""title"" default=""Hello"" type=""string"" description=""Title text""/>
      <var name=""bold"" default=""true"" type=""boolean"" description=""Bold title""/>
      <var name=""sep2"" default="""" type=""separator"" description=""Sizes""/>
      <var name=""rows"" default=""3"" type=""integer(1,9)"" description=""Rows""/>
      <var name=""plugin"" default="""" type=""todayplugin"" description=""Today item""/>");
            // Beta has no variables and a 40-pixel-high preview, the height the first test expects
            // while Beta is selected.
            Setup("Beta", 30, 40, "", "");
            Directory.CreateDirectory(Path.Combine(App, "png"));
            // A 16x16 PNG used as an app icon and as the picked background.
            using (Bitmap b = new Bitmap(16, 16)) b.Save(Path.Combine(App, "png", "red.png"), ImageFormat.Png);
            // One app, Notes, in category Office; exec points into App but no such file is
            // created.
            File.WriteAllText(Path.Combine(App, "apps.xml"), "<apps><app name=\"Notes\" category=\"Office\" exec=\"" + Path.Combine(App, "notes.exe")
                + "\" icon=\"" + Path.Combine(App, "png", "red.png") + "\" used=\"True\" /></apps>");
            // Starting registry state the first test reads back: height 120, HideBottom True
            // (dciHide checked) and the old background path.
            Reg(@"software\throttlelauncher", "MainAppSetup", App + @"\setups\Beta", "TodayPluginSetup", App + @"\setups\Beta",
                "TodayHeight", "120", "MainAppBackground", "/bg/old.png", "HideBottom", "True");
            // The Today item starts as type 4 and enabled; saving is expected to change the type
            // to 5.
            Reg(@"software\microsoft\today\items\throttletoday", "type", 4, "enabled", 1);
        }

        public void Dispose()
        {
            // Recursive delete, taking the registry, HOME and driver with the rest.
            Directory.Delete(dir, true);
        }

        /// <summary>
        /// Writes config.xml with the given configuration attributes and variables, plus one param
        /// and one page. The w×h preview.jpg is what the main form shows, so its height identifies
        /// the selected setup.
        /// </summary>
        void Setup(string name, int w, int h, string attrs, string vars)
        {
            Directory.CreateDirectory(Path.Combine(Setups, name));
            File.WriteAllText(Path.Combine(Setups, name, "config.xml"), "<root><configuration name=\"" + name + "\" createdby=\"Tester\" " + attrs
                + "><variables>" + vars + "</variables><param name=\"appear\" value=\"true\"/></configuration><page name=\"home\"/></root>");
            using (Bitmap b = new Bitmap(w, h)) b.Save(Path.Combine(Setups, name, "preview.jpg"), ImageFormat.Jpeg);
        }

        // Writes values (name, value pairs; int or string) under HKLM\key in Mono's file registry.
        void Reg(string key, params object[] values)
        {
            // Backslashes in the key become folders, e.g. software\throttlelauncher gives
            // reg/LocalMachine/software/throttlelauncher/values.xml.
            string d = Path.Combine(dir, "reg", "LocalMachine", key.Replace('\\', '/'));
            Directory.CreateDirectory(d);
            var doc = new XmlDocument();
            doc.AppendChild(doc.CreateElement("values"));
            // Values are consumed in pairs, so values[i] must be a string name and values[i + 1]
            // its value.
            for (int i = 0; i < values.Length; i += 2)
            {
                XmlElement v = doc.CreateElement("value");
                v.SetAttribute("name", (string)values[i]);
                // Only a boxed int is typed "int"; any other value is stored as its ToString text.
                v.SetAttribute("type", values[i + 1] is int ? "int" : "string");
                v.InnerText = values[i + 1].ToString();
                doc.DocumentElement.AppendChild(v);
            }
            // Replaces any earlier values.xml, so a second Reg on the same key overwrites rather
            // than merges.
            doc.Save(Path.Combine(d, "values.xml"));
        }

        /// <summary>
        /// Reads back whatever values.xml holds after the program ran, name to text, so integers
        /// come back as strings such as "5"; a duplicate name would throw in ToDictionary.
        /// </summary>
        Dictionary<string, string> RegValues(string key)
        {
            var doc = new XmlDocument();
            doc.Load(Path.Combine(dir, "reg", "LocalMachine", key.Replace('\\', '/'), "values.xml"));
            return doc.DocumentElement.ChildNodes.Cast<XmlElement>().ToDictionary(v => v.GetAttribute("name"), v => v.InnerText);
        }

        // Builds the driver around the steps, runs it in the program's folder and returns what it printed.
        List<string> Run(string steps, string members = "")
        {
            // The exe goes into App beside ThrottleConfig.exe and the library, so they resolve at
            // run time.
            string src = Path.Combine(dir, "driver.cs"), exe = Path.Combine(App, "driver.exe");
            File.WriteAllText(src, Driver.Replace("//STEPS", steps).Replace("//MEMBERS", members));
            var mcs = new ProcessStartInfo("mcs", "-out:\"" + exe + "\" -r:\"" + Path.Combine(App, "ThrottleConfig.exe") + "\" -r:\"" + Path.Combine(App, "ThrottleLibrary.dll")
                + "\" -r:System.Windows.Forms -r:System.Drawing -r:System.Xml \"" + src + "\"") { UseShellExecute = false, RedirectStandardOutput = true };
            using (Process p = Process.Start(mcs))
            {
                string o = p.StandardOutput.ReadToEnd();
                p.WaitForExit();
                // The compiler's output becomes the failure message when compilation fails.
                Assert.True(p.ExitCode == 0, o);
            }
            var psi = new ProcessStartInfo("mono", "\"" + exe + "\"") { UseShellExecute = false, RedirectStandardOutput = true, WorkingDirectory = App };
            // Points Mono's registry at the folder Reg writes, so the program reads and writes
            // those files.
            psi.EnvironmentVariables["MONO_REGISTRY_PATH"] = Path.Combine(dir, "reg");
            // Mono's file dialog keeps its last folder under HOME: a later run would open in this
            // run's deleted folder.
            psi.EnvironmentVariables["HOME"] = Path.Combine(dir, "home");
            // Makes Mono match paths regardless of case and backslashes, which the Windows-style
            // values such as App + @"\setups\Beta" need.
            psi.EnvironmentVariables["MONO_IOMAP"] = "all";
            psi.EnvironmentVariables["THROTTLE_DEVICE_ROOT"] = Path.Combine(dir, "dev");
            var lines = new List<string>();
            using (Process p = Process.Start(psi))
            {
                // Output arrives on another thread, hence the lock around the shared list.
                p.OutputDataReceived += (s, e) => { if (e.Data != null) lock (lines) lines.Add(e.Data); };
                p.BeginOutputReadLine();
                // A 90-second limit; on timeout the process is killed and everything printed so
                // far is reported.
                if (!p.WaitForExit(90000)) { p.Kill(); Assert.Fail("timed out: " + string.Join("\n", lines)); }
                // The second wait has no timeout so that the asynchronous output handlers finish
                // before the lines are read.
                p.WaitForExit();
            }
            // The driver prints FAIL when Steps throws; this makes such a run fail the test.
            Assert.DoesNotContain(lines, l => l.StartsWith("FAIL"));
            return lines;
        }

        [Fact]
        public void ListsSetupsShowsCurrentValuesAndSaves()
        {
            // Prints the setup lists, the selections and preview heights, and the form's starting
            // values. It then selects Alpha, changes three check boxes and saves, answering the
            // confirmation box.
            var o = Run(@"
        ComboBox ms = C<ComboBox>(main, ""MainSetup""), ts = C<ComboBox>(main, ""TodaySetup"");
        Console.WriteLine(""LIST "" + string.Join("","", ms.Items.Cast<string>().OrderBy(s => s)) + "" / "" + string.Join("","", ts.Items.Cast<string>().OrderBy(s => s)));
        Console.WriteLine(""SEL "" + ms.Text + "" "" + C<PictureBox>(main, ""mainpreview"").Image.Size.Height + "" "" + ts.Text + "" "" + C<PictureBox>(main, ""todaypreview"").Image.Size.Height);
        Console.WriteLine(""VALUES "" + C<TrackBar>(main, ""ValHeight"").Value + "" "" + C<CheckBox>(main, ""dciHide"").Checked + "" "" + C<CheckBox>(main, ""OutsideScroll"").Checked + "" "" + C<TextBox>(main, ""bckgrOverride"").Text);
        ms.SelectedItem = ""Alpha"";
        Console.WriteLine(""PREVIEW "" + C<PictureBox>(main, ""mainpreview"").Image.Size.Height);
        C<CheckBox>(main, ""OutsideScroll"").Checked = true;
        C<CheckBox>(main, ""dciHide"").Checked = false;
        C<CheckBox>(main, ""Tray"").Checked = true;
        Answer(""OK"");
        M(main.Menu, ""Save"").PerformClick();");

            Assert.Contains("LIST Alpha,Beta / Alpha,Beta", o);
            // Both combos start on Beta from the registry, and each preview shows Beta's 40-pixel
            // height.
            Assert.Contains("SEL Beta 40 Beta 40", o);
            Assert.Contains("VALUES 120 True False /bg/old.png", o);
            // Selecting Alpha switches the main preview to Alpha's 80-pixel image.
            Assert.Contains("PREVIEW 80", o);
            Assert.Contains("MSG All changes maked through ThrottleConfig have been saved.", o);
            var r = RegValues(@"software\throttlelauncher");
            Assert.Equal(App + @"\setups\Alpha", r["MainAppSetup"]);
            Assert.Equal(App + @"\setups\Beta", r["TodayPluginSetup"]);
            // HideTray comes from the Tray box just checked and HideBottom from unchecking
            // dciHide; height and background keep their loaded values.
            Assert.Equal(("120", "False", "True", "/bg/old.png"), (r["TodayHeight"], r["HideBottom"], r["HideTray"], r["MainAppBackground"]));
            Assert.Equal("5", RegValues(@"software\microsoft\today\items\throttletoday")["type"]);
            // Saving also rewrites apps.xml, which must still hold Notes.
            Assert.Contains("name=\"Notes\"", File.ReadAllText(Path.Combine(App, "apps.xml")));
        }

        [Fact]
        public void ConfigEditsTheSetupVariables()
        {
            // The Today items a todayplugin variable offers: the enabled ones.
            Reg(@"software\microsoft\today\items\calendar", "DLL", @"\Windows\cal.dll", "Enabled", 1, "Order", 2, "Type", 4);
            // tasks is disabled, so only calendar should appear in the todayplugin control's Tag.
            Reg(@"software\microsoft\today\items\tasks", "DLL", @"\Windows\tasks.dll", "Enabled", 0, "Order", 1, "Type", 4);
            // Opens the editor for Alpha and prints each group with the variable controls it
            // holds. Each variable control is named after the variable, and its first child is the
            // editing control. After editing and saving, the editor is reopened to read the saved
            // values back.
            var o = Run(@"
        C<TabControl>(main, ""tabControl1"").SelectedIndex = 1;
        C<ComboBox>(main, ""MainSetup"").SelectedItem = ""Alpha"";
        C<Button>(main, ""ConfigMain"").PerformClick();
        Form sc = Open(""SetupConfig"");
        Console.WriteLine(""PLUGINS "" + C<Control>(sc, ""plugin"").Tag);
        foreach (Control g in sc.Controls[0].Controls) Console.WriteLine(""GROUP "" + g.Text + "": "" + string.Join("","", g.Controls.Find(""title"", true).Concat(g.Controls.Find(""bold"", true)).Concat(g.Controls.Find(""rows"", true)).Select(c => c.Name)));
        C<Control>(sc, ""title"").Controls[0].Text = ""World"";
        ((NumericUpDown)C<Control>(sc, ""rows"").Controls[0]).Value = 7;
        M(sc.Menu, ""Save"").PerformClick();
        C<Button>(main, ""ConfigMain"").PerformClick();
        sc = Open(""SetupConfig"");
        Console.WriteLine(""REOPEN "" + C<Control>(sc, ""title"").Controls[0].Text + "" "" + C<Control>(sc, ""rows"").Controls[0].Text);");

            // The first group is an info group for the setup and holds none of the variables.
            Assert.Contains("GROUP Info Alpha: ", o);
            Assert.Contains("GROUP Colors: title,bold", o);
            Assert.Contains("GROUP Sizes: rows", o);
            Assert.Contains("PLUGINS calendar", o);
            Assert.Contains("REOPEN World 7", o);
            var doc = new XmlDocument();
            // Edits are saved to vars.xml in the setup folder; bold, left untouched, keeps its
            // default "true".
            doc.Load(Path.Combine(Setups, "Alpha", "vars.xml"));
            var vars = doc.GetElementsByTagName("var").Cast<XmlElement>().ToDictionary(v => v.GetAttribute("name"), v => v.GetAttribute("value"));
            Assert.Equal(("World", "true", "7"), (vars["title"], vars["bold"], vars["rows"]));
        }

        [Fact]
        public void UnreadableVarsShowsTheMessageAndCloses()
        {
            // Truncated XML, so vars.xml cannot be parsed.
            File.WriteAllText(Path.Combine(Setups, "Alpha", "vars.xml"), "<root><var");
            var o = Run(@"
        C<ComboBox>(main, ""TodaySetup"").SelectedItem = ""Alpha"";
        Answer(""OK"");
        C<Button>(main, ""button1"").PerformClick();
        Console.WriteLine(""OPEN "" + (Open(""SetupConfig"") != null));");

            Assert.Contains(o, l => l.StartsWith("MSG This setup is designed for an older version of ThrottleLauncher"));
            // After the message is answered, no SetupConfig form stays open.
            Assert.Contains("OPEN False", o);
        }

        [Fact]
        public void AppCategoriesNewEditDelete()
        {
            // Word sits in both Office and Office/Docs, which gives the Docs node under Office.
            File.WriteAllText(Path.Combine(App, "apps.xml"), "<apps><app name=\"Notes\" category=\"Office\" exec=\"/x/notes.exe\" icon=\"" + Path.Combine(App, "png", "red.png")
                + "\" /><app name=\"Word\" category=\"Office,Office/Docs\" exec=\"/x/word.exe\" icon=\"" + Path.Combine(App, "png", "red.png") + "\" /></apps>");
            // Adds Paint with all selected, edits Notes from the Office node by checking every
            // Office subcategory, then deletes Word from all, prints the tree and saves.
            var o = Run(@"
        TreeView t = C<TreeView>(main, ""Categories"");
        C<TabControl>(main, ""tabControl1"").SelectedIndex = 2;
        t.Focus();
        // New with no category chosen (the first node, all, is selected): the app lands in all only.
        When(""Editar_Nueva"", f => {
            C<TextBox>(f, ""nombre"").Text = ""Paint"";
            C<TextBox>(f, ""exec"").Text = ""/x/paint.exe"";
            C<TextBox>(f, ""icono"").Text = """ + Path.Combine(App, "png", "red.png") + @""";
            M(f.Menu, ""Ok"").PerformClick();
        });
        M(t.ContextMenu, ""New"").PerformClick();
        foreach (TreeNode n in t.Nodes) if (n.Text == ""Office"") foreach (TreeNode a in n.Nodes) if (a.Text == ""Notes"") t.SelectedNode = a;
        When(""Editar_Nueva"", f => {
            Console.WriteLine(""EDIT "" + C<TextBox>(f, ""nombre"").Text + "" "" + C<TextBox>(f, ""exec"").Text + "" "" + C<TextBox>(f, ""categorias"").Text);
            C<TextBox>(f, ""titulo"").Text = ""My Notes"";
            foreach (TreeNode n in C<TreeView>(f, ""Categories"").Nodes) if (n.Text == ""Office"") foreach (TreeNode c in n.Nodes) c.Checked = true;
            M(f.Menu, ""Ok"").PerformClick();
        });
        M(t.ContextMenu, ""Edit"").PerformClick();
        foreach (TreeNode n in t.Nodes) if (n.Text == ""all"") foreach (TreeNode a in n.Nodes) if (a.Text == ""Word"") t.SelectedNode = a;
        Answer(""Yes"");
        M(t.ContextMenu, ""Delete"").PerformClick();
        Tree(t.Nodes, """");
        Answer(""OK"");
        M(main.Menu, ""Save"").PerformClick();");

            Assert.Contains("EDIT Notes /x/notes.exe Office", o);
            // Word is gone everywhere; Notes now appears under Office and under Office/Docs, and
            // Paint appears only under all.
            Assert.Equal(new[] { "all", "  Paint", "  Notes", "Office", "  Docs", "    Notes", "  Notes" },
                o.Where(l => l.StartsWith("TREE ")).Select(l => l.Substring(5)));
            var apps = new XmlDocument();
            apps.Load(Path.Combine(App, "apps.xml"));
            var byName = apps.GetElementsByTagName("app").Cast<XmlElement>().ToDictionary(a => a.GetAttribute("name"));
            Assert.Equal(new[] { "Notes", "Paint" }, byName.Keys.OrderBy(k => k));
            Assert.Equal(("My Notes", "Office,Office/Docs"), (byName["Notes"].GetAttribute("title"), byName["Notes"].GetAttribute("category")));
            // An app added while all is selected gets an empty category.
            Assert.Equal(("/x/paint.exe", ""), (byName["Paint"].GetAttribute("exec"), byName["Paint"].GetAttribute("category")));
        }

        [Fact]
        public void AppMenuWithNothingSelectedAndARootMadeFromItsChildren()
        {
            // A single app whose only category is nested and which has no icon attribute.
            File.WriteAllText(Path.Combine(App, "apps.xml"), "<apps><app name=\"Solitaire\" category=\"Games/Cards\" exec=\"/x/sol.exe\" /></apps>");
            // Edit, Delete and New are clicked with no node selected and must not throw; then
            // Solitaire is edited with every root category checked.
            var o = Run(@"
        TreeView t = C<TreeView>(main, ""Categories"");
        C<TabControl>(main, ""tabControl1"").SelectedIndex = 2;
        Console.WriteLine(""NONE "" + (t.SelectedNode == null));
        M(t.ContextMenu, ""Edit"").PerformClick();
        M(t.ContextMenu, ""Delete"").PerformClick();
        M(t.ContextMenu, ""New"").PerformClick();
        foreach (TreeNode n in t.Nodes) if (n.Text == ""all"") t.SelectedNode = n.Nodes[0];
        // Only Games/Cards exists: the editor's root Games is made from the prefix.
        When(""Editar_Nueva"", f => {
            try { foreach (TreeNode n in C<TreeView>(f, ""Categories"").Nodes) n.Checked = true; }
            catch (Exception ex) { Console.WriteLine(""FAIL "" + ex); }
            M(f.Menu, ""Ok"").PerformClick();
        });
        M(t.ContextMenu, ""Edit"").PerformClick();
        Answer(""OK"");
        M(main.Menu, ""Save"").PerformClick();");

            Assert.Contains("NONE True", o);
            // Checking the root made from the Games/Cards prefix appends Games to the category
            // list.
            Assert.Contains("category=\"Games/Cards,Games\"", File.ReadAllText(Path.Combine(App, "apps.xml")));
        }

        [Fact]
        public void ImportsTheStartMenu()
        {
            Directory.CreateDirectory(Path.Combine(StartMenu, "Games"));
            // Each .lnk holds "#" followed by the target path.
            File.WriteAllText(Path.Combine(StartMenu, "Calc.lnk"), "#\\Windows\\calc.exe");
            File.WriteAllText(Path.Combine(StartMenu, "Games", "Solitaire.lnk"), "#\\Windows\\solitare.exe");
            var o = Run(@"
        TreeView t = C<TreeView>(main, ""Categories"");
        M(t.ContextMenu, ""Import from Startmenu"").PerformClick();
        Tree(t.Nodes, """");
        Answer(""OK"");
        M(main.Menu, ""Save"").PerformClick();");

            // Calc has no folder, so it appears only under all; Solitaire also gets a Games node,
            // and the existing Notes is kept.
            Assert.Equal(new[] { "all", "  Calc", "  Notes", "  Solitaire", "Games", "  Solitaire", "Office", "  Notes" },
                o.Where(l => l.StartsWith("TREE ")).Select(l => l.Substring(5)));
            string apps = File.ReadAllText(Path.Combine(App, "apps.xml"));
            Assert.Contains("name=\"Solitaire\" category=\"Games\"", apps);
            // Imported apps are marked with imported="True" in the saved file.
            Assert.Contains("imported=\"True\"", apps);
        }

        /// <summary>
        /// The driver replaces the window procedure of handle 1 (index -4, GWL_WNDPROC) and prints
        /// the saved height and the enabled flag on each WM_SETTINGCHANGE (0x1A). The steps set the
        /// height to 150 and answer Yes to the reset prompt.
        /// </summary>
        [Fact]
        public void ReloadPluginTurnsTheTodayItemOffAndOn()
        {
            // A window procedure stands for the Today screen: it reads the item's state at each broadcast.
            var o = Run(@"
        SetWindowLong((IntPtr)1, -4, today);
        C<TrackBar>(main, ""ValHeight"").Value = 150;
        Answer(""Yes"");
        C<Button>(main, ""ResetToday"").PerformClick();", @"
    delegate IntPtr WndProc(IntPtr hwnd, uint msg, IntPtr w, IntPtr l);
    [System.Runtime.InteropServices.DllImport(""coredll.dll"")] static extern IntPtr SetWindowLong(IntPtr hwnd, int index, WndProc proc);
    static WndProc today = (h, m, w, l) => {
        if (m == 0x1A) Console.WriteLine(""BROADCAST "" + Microsoft.Win32.Registry.GetValue(@""HKEY_LOCAL_MACHINE\Software\ThrottleLauncher"", ""TodayHeight"", null) + "" ""
            + Microsoft.Win32.Registry.GetValue(@""HKEY_LOCAL_MACHINE\Software\Microsoft\Today\Items\ThrottleToday"", ""enabled"", null));
        return IntPtr.Zero;
    };");

            // Exactly two broadcasts: the first with the item disabled and the second with it
            // enabled again, both after height 150 was written.
            Assert.Equal(new[] { "BROADCAST 150 0", "BROADCAST 150 1" }, o.Where(l => l.StartsWith("BROADCAST")));
        }

        [Fact]
        public void BackgroundPickerAndFullHeight()
        {
            // The same PNG written in the constructor serves as the background file to pick.
            string bg = Path.Combine(App, "png", "red.png");
            // The file dialog handler types the path into the dialog's empty combo box and presses
            // Open. button2 on the second tab opens the picker, and button4 on the first tab
            // applies full height.
            var o = Run(@"
        When(""DialogForm"", f => {
            f.Controls.OfType<ComboBox>().First(c => c.Text == """").Text = """ + bg + @""";
            f.Controls.OfType<Button>().First(b => b.Text == ""Open"").PerformClick();
        });
        C<TabControl>(main, ""tabControl1"").SelectedIndex = 1;
        C<Button>(main, ""button2"").PerformClick();
        C<TabControl>(main, ""tabControl1"").SelectedIndex = 0;
        C<Button>(main, ""button4"").PerformClick();
        Console.WriteLine(""BG "" + C<TextBox>(main, ""bckgrOverride"").Text);
        Console.WriteLine(""FULL "" + (C<TrackBar>(main, ""ValHeight"").Value - Screen.PrimaryScreen.Bounds.Height) + "" "" + C<CheckBox>(main, ""OutsideScroll"").Checked
            + "" "" + C<CheckBox>(main, ""dciHide"").Checked + "" "" + C<CheckBox>(main, ""Tray"").Checked + "" "" + C<CheckBox>(main, ""Tray"").Enabled);");

            Assert.Contains("BG " + bg, o);
            // Full height sets the track bar to the screen height plus 2, checks all three boxes
            // and disables Tray.
            Assert.Contains("FULL 2 True True True False", o);
        }
    }
}
