/*
 * A configuration form for setups kept as folders under a "setups" folder beside the executable.
 * The user can list, preview, copy, rename or open a setup in the layout editor, choose which
 * setup serves "today" and which serves the main app, and set a today height. Main_Load fills the
 * list through resetSetups, and selecting the first item there fills the name box and the preview.
 * It then reads three registry values into the trackbar and two labels. The Set buttons change
 * only those labels, and the Save menu item turns the labels back into full paths and writes all
 * three values.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.IO;
using System.Reflection;
using ThrottleLibrary.Util;

namespace ThrottleConfig
{
    public class Main : System.Windows.Forms.Form
    {
        private string today = "";
        private string mainapp = "";
        private System.Windows.Forms.MainMenu mainMenu1;
        /// <summary>
        /// Disposed in Dispose only when disposing is true and the field is not null.
        /// </summary>
        private System.ComponentModel.IContainer components;


        /// <summary>
        /// Only the controls are built here; the setups list and the registry values are loaded
        /// later by Main_Load.
        /// </summary>
        public Main()
        {

            //
            // Required for Windows Form Designer support
            //
            InitializeComponent();

        }



        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            // Owned components are released only on an explicit Dispose; the base call runs on
            // both paths.
            if( disposing )
            {
                if( components != null )
                    components.Dispose();
            }
            base.Dispose( disposing );
        }

        #region Windows Form Designer generated code
        private System.Windows.Forms.MenuItem menuItem1;
        private System.Windows.Forms.MenuItem menuItem2;
        private System.Windows.Forms.Panel PanelGeneral;
        private System.Windows.Forms.Button SetToday;
        private System.Windows.Forms.Button SetMain;
        private System.Windows.Forms.Button Edit;
        private System.Windows.Forms.PictureBox themepreview;
        /// <summary>
        /// Holds bare folder names; every path helper appends the selected name to the setups
        /// folder.
        /// </summary>
        private System.Windows.Forms.ComboBox Setups;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Button copy;
        private System.Windows.Forms.Label TxtHeight_Val;
        private System.Windows.Forms.Label label26;
        /// <summary>
        /// The range is 1 to 640; Main_Load's assignment throws for a stored value outside it.
        /// </summary>
        private System.Windows.Forms.TrackBar ValHeight;
        private System.Windows.Forms.MenuItem menuItem3;
        private System.Windows.Forms.MenuItem menuItem4;
        private System.Windows.Forms.TextBox SetupName;
        private System.Windows.Forms.Button Rename;
        /// <summary>
        /// Both setup labels hold only a folder name, never a full path, and Save rebuilds the full
        /// path from that text.
        /// </summary>
        private System.Windows.Forms.Label MainSetup;
        private System.Windows.Forms.Label TodaySetup;


        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.mainMenu1 = new System.Windows.Forms.MainMenu();
            this.menuItem4 = new System.Windows.Forms.MenuItem();
            this.menuItem1 = new System.Windows.Forms.MenuItem();
            this.menuItem2 = new System.Windows.Forms.MenuItem();
            this.menuItem3 = new System.Windows.Forms.MenuItem();
            this.PanelGeneral = new System.Windows.Forms.Panel();
            this.MainSetup = new System.Windows.Forms.Label();
            this.TodaySetup = new System.Windows.Forms.Label();
            this.SetupName = new System.Windows.Forms.TextBox();
            this.Rename = new System.Windows.Forms.Button();
            this.TxtHeight_Val = new System.Windows.Forms.Label();
            this.label26 = new System.Windows.Forms.Label();
            this.ValHeight = new System.Windows.Forms.TrackBar();
            this.copy = new System.Windows.Forms.Button();
            this.SetToday = new System.Windows.Forms.Button();
            this.SetMain = new System.Windows.Forms.Button();
            this.Edit = new System.Windows.Forms.Button();
            this.themepreview = new System.Windows.Forms.PictureBox();
            this.Setups = new System.Windows.Forms.ComboBox();
            this.label2 = new System.Windows.Forms.Label();
            this.PanelGeneral.SuspendLayout();
            this.SuspendLayout();

            this.mainMenu1.MenuItems.AddRange(
                new System.Windows.Forms.MenuItem[] {
                                                        this.menuItem4,
                                                        this.menuItem1});
            this.menuItem4.Text = "About";
            this.menuItem4.Click += new System.EventHandler(this.menuItem4_Click);


            this.menuItem1.MenuItems.AddRange(
                new System.Windows.Forms.MenuItem[] {
                                                        this.menuItem2,
                this.menuItem3});
            this.menuItem1.Text = "Actions";
            this.menuItem2.Text = "Exit";


            this.menuItem2.Click += new System.EventHandler(this.menuItem2_Click);
            this.menuItem3.Text = "Save";
            this.menuItem3.Click += new System.EventHandler(this.menuItem3_Click);

            // 
            // Main
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.AutoScroll = true;
            this.ClientSize = new System.Drawing.Size(240, 268);
            this.Controls.Add(this.PanelGeneral);
            this.Menu = this.mainMenu1;
            this.Name = "Main";
            this.Text = "Main";
            this.Load += new System.EventHandler(this.Main_Load);

            // 
            // PanelGeneral
            // 
            this.PanelGeneral.Controls.Add(this.MainSetup);
            this.PanelGeneral.Controls.Add(this.TodaySetup);
            this.PanelGeneral.Controls.Add(this.SetupName);
            this.PanelGeneral.Controls.Add(this.Rename);
            this.PanelGeneral.Controls.Add(this.TxtHeight_Val);
            this.PanelGeneral.Controls.Add(this.label26);
            this.PanelGeneral.Controls.Add(this.ValHeight);
            this.PanelGeneral.Controls.Add(this.copy);
            this.PanelGeneral.Controls.Add(this.SetToday);
            this.PanelGeneral.Controls.Add(this.SetMain);
            this.PanelGeneral.Controls.Add(this.Edit);
            this.PanelGeneral.Controls.Add(this.themepreview);
            this.PanelGeneral.Controls.Add(this.Setups);
            this.PanelGeneral.Controls.Add(this.label2);
            this.PanelGeneral.Dock = System.Windows.Forms.DockStyle.Fill;
            this.PanelGeneral.Location = new System.Drawing.Point(0, 0);
            this.PanelGeneral.Name = "PanelGeneral";
            this.PanelGeneral.Size = new System.Drawing.Size(240, 268);
            this.PanelGeneral.GotFocus += new System.EventHandler(this.PanelGeneral_GotFocus_1);
            // 
            // MainSetup
            // 
            this.MainSetup.Location = new System.Drawing.Point(129, 198);
            this.MainSetup.Name = "MainSetup";
            this.MainSetup.Size = new System.Drawing.Size(104, 21);
            // 
            // TodaySetup
            // 
            this.TodaySetup.Location = new System.Drawing.Point(129, 151); 
            this.TodaySetup.Name = "TodaySetup";
            this.TodaySetup.Size = new System.Drawing.Size(104, 21);
            // 
            // SetupName
            // 
            this.SetupName.Location = new System.Drawing.Point(4, 50);
            this.SetupName.Name = "SetupName";
            this.SetupName.Size = new System.Drawing.Size(118, 21);
            this.SetupName.TabIndex = 44;
            // 
            // Rename
            // 
            this.Rename.Location = new System.Drawing.Point(129, 50);
            this.Rename.Name = "Rename";
            this.Rename.Size = new System.Drawing.Size(108, 20);
            this.Rename.TabIndex = 43;
            this.Rename.Text = "Rename";
            this.Rename.Click += new System.EventHandler(this.Rename_Click);
            // 
            // TxtHeight_Val
            // 
            this.TxtHeight_Val.Location = new System.Drawing.Point(207, 242);
            this.TxtHeight_Val.Name = "TxtHeight_Val";
            this.TxtHeight_Val.Size = new System.Drawing.Size(33, 20);
            this.TxtHeight_Val.Text = "3";
            // 
            // label26
            // 
            this.label26.Location = new System.Drawing.Point(3, 242);
            this.label26.Name = "label26";
            this.label26.Size = new System.Drawing.Size(84, 20);
            this.label26.Text = "Today height";
            // 
            // ValHeight
            // 
            this.ValHeight.LargeChange = 1;
            this.ValHeight.Location = new System.Drawing.Point(85, 242);
            this.ValHeight.Maximum = 640;
            this.ValHeight.Minimum = 1;
            this.ValHeight.Name = "ValHeight";
            this.ValHeight.Size = new System.Drawing.Size(127, 20);
            this.ValHeight.TabIndex = 42;
            this.ValHeight.Value = 3;
            this.ValHeight.ValueChanged += new System.EventHandler(this.ValHeight_ValueChanged);
            // 
            // copy
            // 
            this.copy.Location = new System.Drawing.Point(129, 102);
            this.copy.Name = "copy";
            this.copy.Size = new System.Drawing.Size(108, 20);
            this.copy.TabIndex = 24;
            this.copy.Text = "Copy";
            this.copy.Click += new System.EventHandler(this.copy_Click);
            // 
            // SetToday
            // 
            this.SetToday.Location = new System.Drawing.Point(129, 128);
            this.SetToday.Name = "SetToday";
            this.SetToday.Size = new System.Drawing.Size(108, 20);
            this.SetToday.TabIndex = 23;
            this.SetToday.Text = "Set Today's";
            this.SetToday.Click += new System.EventHandler(this.SetToday_Click);
            // 
            // SetMain
            // 
            this.SetMain.Location = new System.Drawing.Point(129, 175);
            this.SetMain.Name = "SetMain";
            this.SetMain.Size = new System.Drawing.Size(108, 20);
            this.SetMain.TabIndex = 22;
            this.SetMain.Text = "Set Main's App";
            this.SetMain.Click += new System.EventHandler(this.SetMain_Click);
            // 
            // Edit
            // 
            this.Edit.Enabled = false;
            this.Edit.Location = new System.Drawing.Point(129, 76);
            this.Edit.Name = "Edit";
            this.Edit.Size = new System.Drawing.Size(108, 20);
            this.Edit.TabIndex = 21;
            this.Edit.Text = "Edit";
            this.Edit.Click += new System.EventHandler(this.Edit_Click);
            // 
            // themepreview
            // 
            this.themepreview.Location = new System.Drawing.Point(3, 76);
            this.themepreview.Name = "themepreview";
            this.themepreview.Size = new System.Drawing.Size(120, 160);
            // 
            // Setups
            // 
            this.Setups.DisplayMember = "Normal";
            this.Setups.Location = new System.Drawing.Point(124, 9);
            this.Setups.Name = "Setups";
            this.Setups.Size = new System.Drawing.Size(113, 22);
            this.Setups.TabIndex = 15;
            this.Setups.ValueMember = "Normal";
            this.Setups.SelectedIndexChanged += new System.EventHandler(this.Setups_SelectedIndexChanged);
            // 
            // label2
            // 
            this.label2.Location = new System.Drawing.Point(3, 9);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(100, 20);
            this.label2.Text = "Available setups";

            this.PanelGeneral.ResumeLayout(false);
            this.ResumeLayout(false);

        }
        #endregion

  
        private void skin_SelectedIndexChanged(object sender, System.EventArgs e)
        {
        }

        private void botscreenshot_CheckStateChanged(object sender, System.EventArgs e)
        {
        }

        private void Animation_CheckStateChanged(object sender, System.EventArgs e)
        {
        }

        private void windowstatus_SelectedIndexChanged(object sender, System.EventArgs e)
        {
        }




        private void df_ValueChanged(object sender, System.EventArgs e)
        {
        }

        private void isf_ValueChanged(object sender, System.EventArgs e)
        {
        }

        private void PanelGeneral_GotFocus(object sender, System.EventArgs e)
        {
        }

        /// <summary>
        /// The Edit button starts disabled in InitializeComponent, so this runs only once it is
        /// enabled.
        /// </summary>
        private void Edit_Click(object sender, System.EventArgs e)
        {
            Config.Elements.LayoutEditor editor;
            // The editor receives the setup folder path, not the path of config.xml.
            editor = new Config.Elements.LayoutEditor(getSelectedFullPath());

            // The warning is modal, so the editor opens only after it is dismissed.
            MessageBox.Show("This app will only generate 0.6 compatible setups. 0.7 new features may not be available.");
            // The editor gets this form as its opener.
            editor.opener = this;
            // Show is not modal, so this form stays usable while the editor is open.
            editor.Show();
        }

        private void PanelGeneral_GotFocus_1(object sender, System.EventArgs e)
        {
        }

        /// <summary>
        /// resetSetups runs first, so the list and preview are filled before any registry value is
        /// read.
        /// </summary>
        private void Main_Load(object sender, System.EventArgs e)
        {
            resetSetups();

           // The whole key path, value name included, is passed as one string, and a null result
           // is treated as a missing value.
           object o = RegHelper.readKey("HKEY_LOCAL_MACHINE\\Software\\ThrottleLauncher\\TodayHeight");

            if (o != null)
            {
                // int.Parse throws on a non-numeric stored value, and a value outside the trackbar
                // range of 1 to 640 also throws, which stops the rest of loading.
                ValHeight.Value = int.Parse(o.ToString());
            }
            else
            {
                // With no stored height the default is 100, not the designer value of 3.
                ValHeight.Value = 100;
            }

            o = RegHelper.readKey("HKEY_LOCAL_MACHINE\\Software\\ThrottleLauncher\\TodayPluginSetup");

            if (o != null)
            {
                string fullPath = o.ToString();

                // Only the last path segment is shown and later saved back; getMainSetupFullPath
                // and getTodaySetupFullPath rebuild the full path from it under the setups
                // folder.
                FileInfo fi = new FileInfo(fullPath);
                string name = fi.Name;

                TodaySetup.Text = name;
            }

            o = RegHelper.readKey("HKEY_LOCAL_MACHINE\\Software\\ThrottleLauncher\\MainAppSetup");

            if (o != null)
            {
                string fullPath = o.ToString();

                FileInfo fi = new FileInfo(fullPath);
                string name = fi.Name;

                MainSetup.Text = name;
            }
        
        }

        /// <summary>
        /// Unsaved label and trackbar changes are lost, because nothing is written to the registry
        /// here.
        /// </summary>
        private void menuItem2_Click(object sender, System.EventArgs e)
        {
            Application.Exit();
        }

        /// <summary>
        /// Rebuilds the list from disk on load and after each copy or rename, so the list always
        /// matches the folder contents.
        /// </summary>
        private void resetSetups()
        {
            // CodeBase is a URI string, so this directory name comes from that URI form rather
            // than a plain file path; every path helper below builds on it the same way.
            string basePath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().GetName().CodeBase);
            basePath = basePath + "\\setups";
            Setups.Items.Clear();
            DirectoryInfo setupsDir = new DirectoryInfo(basePath);

            if (setupsDir != null)
            {
                // If the setups folder does not exist, this throws, and resetSetups has no catch
                // of its own.
                FileSystemInfo[] fileSystemInfo = setupsDir.GetFileSystemInfos();
                foreach (FileSystemInfo fileSysInfo in fileSystemInfo)
                {
                    // Only entries without an extension are listed, so folders show up as setups
                    // while loose files such as a zip are skipped.
                    if ((fileSysInfo.Extension == null) || (fileSysInfo.Extension.Equals("")))
                    {
                        Setups.Items.Add(fileSysInfo.Name);
                    }
                }

            }
            // Selecting the first item raises SelectedIndexChanged, which fills the name box and
            // the preview; with an empty folder nothing is selected and both keep their earlier
            // contents.
            if (Setups.Items.Count > 0)
            {
                Setups.SelectedIndex = 0;
            }
        }

        /// <summary>
        /// With nothing selected, SelectedItem is null and the result is just the setups folder
        /// path ending in a backslash.
        /// </summary>
        private string getSelectedFullPath()
        {
            string basePath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().GetName().CodeBase);
            basePath = basePath + "\\setups\\";
            basePath = basePath + Setups.SelectedItem;
            return basePath;
        }

        private string getSelectedCopyFullPath()
        {
            string basePath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().GetName().CodeBase);
            basePath = basePath + "\\setups\\";
            // Example: selecting "Dark" gives "<app folder>\setups\copyDark". A second copy of the
            // same setup targets the same path; File.Copy does not overwrite, so it lands in the
            // catch.
            basePath = basePath + "copy" + Setups.SelectedItem;
            return basePath;
        }

        /// <summary>
        /// Takes the name box text as typed; for example, typing "Blue" gives "&lt;app
        /// folder&gt;\setups\Blue".
        /// </summary>
        private string getSelectedNewFullPath()
        {
            string basePath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().GetName().CodeBase);
            basePath = basePath + "\\setups\\";
            basePath = basePath + SetupName.Text;
            return basePath;
        }

        private string getMainSetupFullPath()
        {
            string basePath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().GetName().CodeBase);
            basePath = basePath + "\\setups\\";
            // An unset label gives just the setups folder path, and Save writes that path to the
            // registry.
            basePath = basePath + MainSetup.Text;
            return basePath;
        }

        /// <summary>
        /// This is the reverse of Main_Load, which reduced the stored full path to its last
        /// segment.
        /// </summary>
        private string getTodaySetupFullPath()
        {
            string basePath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().GetName().CodeBase);
            basePath = basePath + "\\setups\\";
            basePath = basePath + TodaySetup.Text;
            return basePath;
        }

        /// <summary>
        /// Copies the selected setup into a new sibling folder.
        /// </summary>
        private void copy_Click(object sender, System.EventArgs e)
        {


            try {
                
                    // The copy folder is "copy" plus the selected name in the same setups folder;
                    // only config.xml is carried over, so preview.jpg is not copied.
                    System.IO.Directory.CreateDirectory(getSelectedCopyFullPath());
                    System.IO.File.Copy(getSelectedFullPath()+ "\\config.xml",  getSelectedCopyFullPath()+ "\\config.xml");
            // The list is refreshed only after both steps succeed, and the refresh selects the
            // first item, not the new copy.
            resetSetups();

            } catch (System.Exception) {
                MessageBox.Show("Cannot copy file!");
            }
        }



        private void TxtWidth_ValueChanged(object sender, System.EventArgs e)
        {

        }

        private void ValHeight_ValueChanged(object sender, System.EventArgs e)
        {
            // Keeps the number label in step with the trackbar, including when Main_Load sets its
            // value.
            TxtHeight_Val.Text = ValHeight.Value.ToString();
        }

        /// <summary>
        /// A new About window is created and shown without being modal on each click.
        /// </summary>
        private void menuItem4_Click(object sender, System.EventArgs e)
        {
            ThrottleLibrary.Elements.About a = new ThrottleLibrary.Elements.About();
            a.Show();
        }

        /// <summary>
        /// Moves the selected setup folder to the name typed in the name box, within the setups
        /// folder.
        /// </summary>
        private void Rename_Click(object sender, System.EventArgs e)
        {

            try
            {

    
                // When the new name is empty or already taken, the exception is shown as "Cannot
                // rename file!" and the list is left as it was.
                System.IO.Directory.Move(getSelectedFullPath(),  getSelectedNewFullPath());
                // After the refresh the selection returns to the first item, not to the renamed
                // folder.
                resetSetups();

            }
            catch (System.Exception)
            {
                MessageBox.Show("Cannot rename file!");
            }
        }

        private void Setups_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            // Copying the name into the box gives Rename a starting value that matches the current
            // setup.
            SetupName.Text = (string)Setups.SelectedItem;
            // A 1x1 blank image is set first, so a setup without a readable preview.jpg shows an
            // empty box instead of the previous setup's picture.
            themepreview.Image = new Bitmap(1, 1);
            try
            {
                themepreview.Image = new Bitmap(getSelectedFullPath() + "\\preview.jpg");
                // The stretch mode is set only after a preview loads.
                themepreview.SizeMode = PictureBoxSizeMode.StretchImage;

            }
            catch (System.Exception)
            {
                // Ignore
            }
        }

        private void SetToday_Click(object sender, System.EventArgs e)
        {
            // This only updates the label; nothing reaches the registry until Save is chosen from
            // the menu.
            TodaySetup.Text = (string)Setups.SelectedItem;
        }

        /// <summary>
        /// Like SetToday, this changes only the label until Save is chosen.
        /// </summary>
        private void SetMain_Click(object sender, System.EventArgs e)
        {
            MainSetup.Text = (string)Setups.SelectedItem;
        }

        private void menuItem3_Click(object sender, System.EventArgs e)
        {
            // The height is stored as a string, matching the int.Parse done on load.
            RegHelper.setKey("HKEY_LOCAL_MACHINE\\Software\\ThrottleLauncher\\TodayHeight", "" + ValHeight.Value);
            // The full path rebuilt from the label is what Main_Load later shortens again with
            // FileInfo.Name.
            RegHelper.setKey("HKEY_LOCAL_MACHINE\\Software\\ThrottleLauncher\\MainAppSetup", getMainSetupFullPath());
            RegHelper.setKey("HKEY_LOCAL_MACHINE\\Software\\ThrottleLauncher\\TodayPluginSetup", getTodaySetupFullPath());
        }






    }
}
