/*
 * Builds a configuration form for the launcher's Today plugin and standalone app. Theme folders
 * found under setups beside the executable fill two drop-down lists. Choosing one shows its
 * preview.jpg and, for the Today list, applies the height and bottom-bar flag from its config.xml.
 * A check-box tree shows AppDB's categories and apps, mirroring each App's Used flag, and its
 * context menu edits, creates, deletes or imports apps. ThrottleConfig_Load copies stored registry
 * values into the controls. save writes them back and then saves AppDB; the Save menu and the
 * plugin reload both call it.
 */
using System;
using System.Drawing;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.ComponentModel;
using System.Windows.Forms;
using System.Threading;
using System.Diagnostics;
using System.IO;
using System.Xml;
using ThrottleLibrary;
using ThrottleLibrary.Util;
using ThrottleLibrary.Componentes.AppDB;


namespace ThrottleConfig
{


	/// <summary>
	/// Implements Editar_Nueva_Listener and sets itself as Owner of each Editar_Nueva dialog it
	/// opens from the tree's context menu.
	/// </summary>
	public class ThrottleConfig : System.Windows.Forms.Form ,Editar_Nueva_Listener
		
	{
		/// <summary>
		/// Variable nécessaire au concepteur.
		/// </summary>
		private System.ComponentModel.IContainer components;

        #region Fields
        private System.Windows.Forms.MainMenu mainMenu1;
#pragma warning disable 649
        private System.Windows.Forms.TabControl tabControl1;
		private System.Windows.Forms.TabPage TodayPlugin;
		private System.Windows.Forms.TabPage StandaloneApp;
		private System.Windows.Forms.TabPage About;
		private System.Windows.Forms.LinkLabel Link;
		private System.Windows.Forms.Label TxtLnc2;
		private System.Windows.Forms.Label TxtLnc;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.Label label1;
        private PictureBox pictureBox1;
        private System.Windows.Forms.MenuItem menuItem1;
		private System.Windows.Forms.MenuItem menuItem2;
		/// <summary>
		/// TodaySetup and MainSetup hold the same folder names from resetSetups. The selected name
		/// becomes a full folder path through getTodaySelectedFullPath or getMainSelectedFullPath.
		/// </summary>
		private System.Windows.Forms.ComboBox TodaySetup;
		private System.Windows.Forms.ComboBox MainSetup;
		private System.Windows.Forms.Button button1;
		private System.Windows.Forms.Button ConfigMain;
		private System.Windows.Forms.Button button2;
		private System.Windows.Forms.TextBox bckgrOverride;
		private System.Windows.Forms.PictureBox todaypreview;
		private System.Windows.Forms.PictureBox mainpreview;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.Label label26;
		/// <summary>
		/// Height of the Today plugin in pixels. TxtHeight_Val mirrors it and save stores it as
		/// TodayHeight. Load raises its Maximum to screen height plus 2 before assigning any value.
		/// </summary>
		private System.Windows.Forms.TrackBar ValHeight;
		private TabPage AppCats;
		/// <summary>
		/// Node Tags tell node kinds apart: category nodes hold a string and app nodes hold an App.
		/// </summary>
		private TreeView Categories;
		/// <summary>
		/// Index 0 is the resource image, which category nodes use through the tree's default
		/// ImageIndex. GetImage appends app icons after it, and Load rescales the slot size before
		/// any are added.
		/// </summary>
		private ImageList CategorieIcons;
		private System.Windows.Forms.ContextMenu AppMenu;
		private System.Windows.Forms.MenuItem DeleteApp;
 
		private System.Windows.Forms.Button ResetToday;
		private System.Windows.Forms.Button button4;

		private CheckBox OutsideScroll;
		private MenuItem EditMI;
		private MenuItem New;
        /// <summary>
        /// Cache from an icon path or executable path to its index in CategorieIcons. GetImage
        /// fills it, and it is kept across tree reloads, so a reload reuses the images already
        /// added.
        /// </summary>
        private Hashtable htImages = new Hashtable();		
 
		private System.Windows.Forms.TextBox TxtHeight_Val;
		private CheckBox dciHide;
		private MenuItem menuItem3;
        
		private Label label4;
		private CheckBox Tray;
		private Panel panel1;
		private Panel panel2;
		private Label label5;
        private TextBox IDDispositivo;
        /// <summary>
        /// Splash window shown by the constructor. Load closes it and sets it to null, so the close
        /// happens once.
        /// </summary>
        private Popup popup;
        private bool updating;
#pragma warning restore 649
        #endregion
        
        /// <summary>
        /// Has no body; the thread the constructor starts runs it and ends at once.
        /// </summary>
        public void Popup() {
        }

        #region Constructors

        public ThrottleConfig()
		{
            // Install Trace Listener.
            //create a trace listener for the file
            String currpath = Path.GetDirectoryName(new Uri(Assembly.GetExecutingAssembly().GetName().CodeBase).LocalPath);
            // Debug output goes to throttleconfig.txt in the executable's folder.
            ThrottleLibrary.Util.TextWriterTraceListener myTextListener = new ThrottleLibrary.Util.TextWriterTraceListener(currpath + "\\throttleconfig.txt");

            //add the listener
            Debug.Listeners.Add(myTextListener);

            // The popup is shown and painted before the slow form setup, and ThrottleConfig_Load
            // closes it.
            popup = new Popup();
            popup.Show();
            Application.DoEvents();
            popup.BringToFront();

            Thread popupThread = new Thread(new ThreadStart(Popup));
            popupThread.Start();
            

            // Required for Windows Form Designer support
            

            InitializeComponent();
            // Shows the device ID in the borderless box docked at the bottom of the About tab. The
            // box exists only after InitializeComponent has run.
            IDDispositivo.Text = DeviceID.GetDeviceID();
		}
        #endregion

        #region Dispose

        /// <summary>
        /// Disposes the designer container's components only on an explicit dispose, then lets the
        /// base form release its controls.
        /// </summary>
        protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}
        #endregion
        #region Windows Form Designer

        /// <summary>
        /// Creates the Today Plugin, Standalone App, App Categories and About tabs and their
        /// controls for a 240x268 client area, and wires the menu, button, list, tree and form
        /// handlers. Layout is suspended while controls are added and resumed once at the end.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ThrottleConfig));
            this.mainMenu1 = new System.Windows.Forms.MainMenu();
            this.menuItem1 = new System.Windows.Forms.MenuItem();
            this.menuItem2 = new System.Windows.Forms.MenuItem();
            this.tabControl1 = new System.Windows.Forms.TabControl();
            this.TodayPlugin = new System.Windows.Forms.TabPage();
            this.panel2 = new System.Windows.Forms.Panel();
            this.panel1 = new System.Windows.Forms.Panel();
            this.label5 = new System.Windows.Forms.Label();
            this.todaypreview = new System.Windows.Forms.PictureBox();
            this.label4 = new System.Windows.Forms.Label();
            this.Tray = new System.Windows.Forms.CheckBox();
            this.dciHide = new System.Windows.Forms.CheckBox();
            this.TxtHeight_Val = new System.Windows.Forms.TextBox();
            this.ValHeight = new System.Windows.Forms.TrackBar();
            this.OutsideScroll = new System.Windows.Forms.CheckBox();
            this.button4 = new System.Windows.Forms.Button();
            this.ResetToday = new System.Windows.Forms.Button();
            this.button1 = new System.Windows.Forms.Button();
            this.TodaySetup = new System.Windows.Forms.ComboBox();
            this.label26 = new System.Windows.Forms.Label();
            this.StandaloneApp = new System.Windows.Forms.TabPage();
            this.label3 = new System.Windows.Forms.Label();
            this.mainpreview = new System.Windows.Forms.PictureBox();
            this.button2 = new System.Windows.Forms.Button();
            this.bckgrOverride = new System.Windows.Forms.TextBox();
            this.ConfigMain = new System.Windows.Forms.Button();
            this.MainSetup = new System.Windows.Forms.ComboBox();
            this.AppCats = new System.Windows.Forms.TabPage();
            this.Categories = new System.Windows.Forms.TreeView();
            this.AppMenu = new System.Windows.Forms.ContextMenu();
            this.menuItem3 = new System.Windows.Forms.MenuItem();
            this.DeleteApp = new System.Windows.Forms.MenuItem();
            this.EditMI = new System.Windows.Forms.MenuItem();
            this.New = new System.Windows.Forms.MenuItem();
            this.CategorieIcons = new System.Windows.Forms.ImageList();
            this.About = new System.Windows.Forms.TabPage();
            this.Link = new System.Windows.Forms.LinkLabel();
            this.TxtLnc2 = new System.Windows.Forms.Label();
            this.TxtLnc = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.IDDispositivo = new System.Windows.Forms.TextBox();
            this.tabControl1.SuspendLayout();
            this.TodayPlugin.SuspendLayout();
            this.panel1.SuspendLayout();
            this.StandaloneApp.SuspendLayout();
            this.AppCats.SuspendLayout();
            this.About.SuspendLayout();
            this.SuspendLayout();
            // 
            // mainMenu1
            // 
            this.mainMenu1.MenuItems.Add(this.menuItem1);
            this.mainMenu1.MenuItems.Add(this.menuItem2);
            // 
            // menuItem1
            // 
            this.menuItem1.Text = "Save";
            this.menuItem1.Click += new System.EventHandler(this.menuItem1_Click);
            // 
            // menuItem2
            // 
            this.menuItem2.Text = "Exit";
            this.menuItem2.Click += new System.EventHandler(this.menuItem2_Click);
            // 
            // tabControl1
            // 
            this.tabControl1.Controls.Add(this.TodayPlugin);
            this.tabControl1.Controls.Add(this.StandaloneApp);
            this.tabControl1.Controls.Add(this.AppCats);
            this.tabControl1.Controls.Add(this.About);
            this.tabControl1.Location = new System.Drawing.Point(0, 0);
            this.tabControl1.Name = "tabControl1";
            this.tabControl1.SelectedIndex = 0;
            this.tabControl1.Size = new System.Drawing.Size(240, 268);
            this.tabControl1.TabIndex = 0;
            // 
            // TodayPlugin
            // 
            this.TodayPlugin.Controls.Add(this.panel2);
            this.TodayPlugin.Controls.Add(this.panel1);
            this.TodayPlugin.Controls.Add(this.label4);
            this.TodayPlugin.Controls.Add(this.Tray);
            this.TodayPlugin.Controls.Add(this.dciHide);
            this.TodayPlugin.Controls.Add(this.TxtHeight_Val);
            this.TodayPlugin.Controls.Add(this.ValHeight);
            this.TodayPlugin.Controls.Add(this.OutsideScroll);
            this.TodayPlugin.Controls.Add(this.button4);
            this.TodayPlugin.Controls.Add(this.ResetToday);
            this.TodayPlugin.Controls.Add(this.button1);
            this.TodayPlugin.Controls.Add(this.TodaySetup);
            this.TodayPlugin.Controls.Add(this.label26);
            this.TodayPlugin.Location = new System.Drawing.Point(0, 0);
            this.TodayPlugin.Name = "TodayPlugin";
            this.TodayPlugin.Size = new System.Drawing.Size(240, 245);
            this.TodayPlugin.Text = "Today Plugin";
            this.TodayPlugin.Click += new System.EventHandler(this.TodayPlugin_Click);
            // 
            // panel2
            // 
            this.panel2.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(224)))), ((int)(((byte)(224)))), ((int)(((byte)(224)))));
            this.panel2.Location = new System.Drawing.Point(0, 31);
            this.panel2.Name = "panel2";
            this.panel2.Size = new System.Drawing.Size(240, 1);
            // 
            // panel1
            // 
            this.panel1.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(224)))), ((int)(((byte)(224)))), ((int)(((byte)(224)))));
            this.panel1.Controls.Add(this.label5);
            this.panel1.Controls.Add(this.todaypreview);
            this.panel1.Location = new System.Drawing.Point(125, 70);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(110, 170);
            // 
            // label5
            // 
            this.label5.Dock = System.Windows.Forms.DockStyle.Top;
            this.label5.Location = new System.Drawing.Point(0, 0);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(110, 15);
            this.label5.Text = "Preview";
            // 
            // todaypreview
            // 
            this.todaypreview.BackColor = System.Drawing.Color.Black;
            this.todaypreview.Location = new System.Drawing.Point(5, 15);
            this.todaypreview.Name = "todaypreview";
            this.todaypreview.Size = new System.Drawing.Size(100, 150);
            // 
            // label4
            // 
            this.label4.Location = new System.Drawing.Point(27, 75);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(91, 32);
            this.label4.Text = "Outside today\r\nscrolling panel";
            // 
            // Tray
            // 
            this.Tray.Location = new System.Drawing.Point(7, 154);
            this.Tray.Name = "Tray";
            this.Tray.Size = new System.Drawing.Size(111, 35);
            this.Tray.TabIndex = 57;
            this.Tray.Text = "hide traybar";
            // 
            // dciHide
            // 
            this.dciHide.Location = new System.Drawing.Point(7, 113);
            this.dciHide.Name = "dciHide";
            this.dciHide.Size = new System.Drawing.Size(111, 35);
            this.dciHide.TabIndex = 55;
            this.dciHide.Text = "hide bottom";
            this.dciHide.CheckedChanged += new System.EventHandler(this.dciHide_CheckStateChanged);
            // 
            // TxtHeight_Val
            // 
            this.TxtHeight_Val.Location = new System.Drawing.Point(140, 42);
            this.TxtHeight_Val.Name = "TxtHeight_Val";
            this.TxtHeight_Val.Size = new System.Drawing.Size(31, 21);
            this.TxtHeight_Val.TabIndex = 52;
            this.TxtHeight_Val.Text = "textBox2";
            // 
            // ValHeight
            // 
            this.ValHeight.LargeChange = 1;
            this.ValHeight.Location = new System.Drawing.Point(49, 43);
            this.ValHeight.Maximum = 640;
            this.ValHeight.Minimum = 1;
            this.ValHeight.Name = "ValHeight";
            this.ValHeight.Size = new System.Drawing.Size(92, 20);
            this.ValHeight.TabIndex = 45;
            this.ValHeight.Value = 3;
            this.ValHeight.ValueChanged += new System.EventHandler(this.ValHeight_ValueChanged);
            // 
            // OutsideScroll
            // 
            this.OutsideScroll.Location = new System.Drawing.Point(7, 67);
            this.OutsideScroll.Name = "OutsideScroll";
            this.OutsideScroll.Size = new System.Drawing.Size(26, 40);
            this.OutsideScroll.TabIndex = 48;
            // 
            // button4
            // 
            this.button4.Location = new System.Drawing.Point(177, 41);
            this.button4.Name = "button4";
            this.button4.Size = new System.Drawing.Size(59, 22);
            this.button4.TabIndex = 47;
            this.button4.Text = "full";
            this.button4.Click += new System.EventHandler(this.button4_Click);
            // 
            // ResetToday
            // 
            this.ResetToday.Location = new System.Drawing.Point(3, 220);
            this.ResetToday.Name = "ResetToday";
            this.ResetToday.Size = new System.Drawing.Size(106, 20);
            this.ResetToday.TabIndex = 46;
            this.ResetToday.Text = "Reload Plugin";
            this.ResetToday.Click += new System.EventHandler(this.ResetToday_Click);
            // 
            // button1
            // 
            this.button1.Location = new System.Drawing.Point(165, 3);
            this.button1.Name = "button1";
            this.button1.Size = new System.Drawing.Size(72, 20);
            this.button1.TabIndex = 3;
            this.button1.Text = "Config";
            this.button1.Click += new System.EventHandler(this.button1_Click);
            // 
            // TodaySetup
            // 
            this.TodaySetup.Location = new System.Drawing.Point(7, 3);
            this.TodaySetup.Name = "TodaySetup";
            this.TodaySetup.Size = new System.Drawing.Size(152, 22);
            this.TodaySetup.TabIndex = 0;
            this.TodaySetup.SelectedIndexChanged += new System.EventHandler(this.TodaySetup_SelectedIndexChanged);
            // 
            // label26
            // 
            this.label26.Location = new System.Drawing.Point(7, 44);
            this.label26.Name = "label26";
            this.label26.Size = new System.Drawing.Size(84, 20);
            this.label26.Text = "Height";
            // 
            // StandaloneApp
            // 
            this.StandaloneApp.Controls.Add(this.label3);
            this.StandaloneApp.Controls.Add(this.mainpreview);
            this.StandaloneApp.Controls.Add(this.button2);
            this.StandaloneApp.Controls.Add(this.bckgrOverride);
            this.StandaloneApp.Controls.Add(this.ConfigMain);
            this.StandaloneApp.Controls.Add(this.MainSetup);
            this.StandaloneApp.Location = new System.Drawing.Point(0, 0);
            this.StandaloneApp.Name = "StandaloneApp";
            this.StandaloneApp.Size = new System.Drawing.Size(232, 242);
            this.StandaloneApp.Text = "Standalone App";
            // 
            // label3
            // 
            this.label3.Location = new System.Drawing.Point(7, 34);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(73, 20);
            this.label3.Text = "Background";
            // 
            // mainpreview
            // 
            this.mainpreview.BackColor = System.Drawing.Color.Black;
            this.mainpreview.Location = new System.Drawing.Point(7, 82);
            this.mainpreview.Name = "mainpreview";
            this.mainpreview.Size = new System.Drawing.Size(120, 160);
            // 
            // button2
            // 
            this.button2.Location = new System.Drawing.Point(205, 31);
            this.button2.Name = "button2";
            this.button2.Size = new System.Drawing.Size(32, 21);
            this.button2.TabIndex = 4;
            this.button2.Text = "...";
            this.button2.Click += new System.EventHandler(this.button2_Click_1);
            // 
            // bckgrOverride
            // 
            this.bckgrOverride.Location = new System.Drawing.Point(81, 31);
            this.bckgrOverride.Name = "bckgrOverride";
            this.bckgrOverride.Size = new System.Drawing.Size(126, 21);
            this.bckgrOverride.TabIndex = 3;
            // 
            // ConfigMain
            // 
            this.ConfigMain.Location = new System.Drawing.Point(165, 3);
            this.ConfigMain.Name = "ConfigMain";
            this.ConfigMain.Size = new System.Drawing.Size(72, 20);
            this.ConfigMain.TabIndex = 2;
            this.ConfigMain.Text = "Config";
            this.ConfigMain.Click += new System.EventHandler(this.ConfigMain_Click);
            // 
            // MainSetup
            // 
            this.MainSetup.Location = new System.Drawing.Point(7, 3);
            this.MainSetup.Name = "MainSetup";
            this.MainSetup.Size = new System.Drawing.Size(152, 22);
            this.MainSetup.TabIndex = 1;
            this.MainSetup.SelectedIndexChanged += new System.EventHandler(this.MainSetup_SelectedIndexChanged);
            // 
            // AppCats
            // 
            this.AppCats.Controls.Add(this.Categories);
            this.AppCats.Location = new System.Drawing.Point(0, 0);
            this.AppCats.Name = "AppCats";
            this.AppCats.Size = new System.Drawing.Size(232, 242);
            this.AppCats.Text = "App Categories";
            this.AppCats.Click += new System.EventHandler(this.AppCats_Click);
            // 
            // Categories
            // 
            this.Categories.CheckBoxes = true;
            this.Categories.ContextMenu = this.AppMenu;
            this.Categories.Dock = System.Windows.Forms.DockStyle.Fill;
            this.Categories.ImageIndex = 0;
            this.Categories.ImageList = this.CategorieIcons;
            this.Categories.Indent = 35;
            this.Categories.Location = new System.Drawing.Point(0, 0);
            this.Categories.Name = "Categories";
            this.Categories.SelectedImageIndex = 0;
            this.Categories.Size = new System.Drawing.Size(232, 242);
            this.Categories.TabIndex = 0;
            this.Categories.AfterCheck += new System.Windows.Forms.TreeViewEventHandler(this.Categories_AfterCheck);
            this.Categories.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.Categories_AfterSelect);
            // 
            // AppMenu
            // 
            this.AppMenu.MenuItems.Add(this.menuItem3);
            this.AppMenu.MenuItems.Add(this.DeleteApp);
            this.AppMenu.MenuItems.Add(this.EditMI);
            this.AppMenu.MenuItems.Add(this.New);
            this.AppMenu.Popup += new System.EventHandler(this.AppMenu_Popup);
            // 
            // menuItem3
            // 
            this.menuItem3.Text = "Import from Startmenu";
            this.menuItem3.Click += new System.EventHandler(this.menuItem3_Click);
            // 
            // DeleteApp
            // 
            this.DeleteApp.Text = "Delete";
            this.DeleteApp.Click += new System.EventHandler(this.DeleteApp_Click);
            // 
            // EditMI
            // 
            this.EditMI.Text = "Edit";
            this.EditMI.Click += new System.EventHandler(this.EditMI_Click);
            // 
            // New
            // 
            this.New.Text = "New";
            this.New.Click += new System.EventHandler(this.New_Click_1);
            // 
            // CategorieIcons
            // 
            this.CategorieIcons.ImageSize = new System.Drawing.Size(32, 32);
            this.CategorieIcons.Images.Clear();
            this.CategorieIcons.Images.Add(((System.Drawing.Image)(resources.GetObject("resource"))));
            // 
            // About
            // 
            this.About.Controls.Add(this.IDDispositivo);
            this.About.Controls.Add(this.Link);
            this.About.Controls.Add(this.TxtLnc2);
            this.About.Controls.Add(this.TxtLnc);
            this.About.Controls.Add(this.label2);
            this.About.Controls.Add(this.label1);
            this.About.Controls.Add(this.pictureBox1);
            this.About.Location = new System.Drawing.Point(0, 0);
            this.About.Name = "About";
            this.About.Size = new System.Drawing.Size(240, 245);
            this.About.Text = "About";
            // 
            // Link
            // 
            this.Link.Location = new System.Drawing.Point(112, 108);
            this.Link.Name = "Link";
            this.Link.Size = new System.Drawing.Size(130, 20);
            this.Link.TabIndex = 12;
            this.Link.Text = "Check for Updates";
            // 
            // TxtLnc2
            // 
            this.TxtLnc2.Font = new System.Drawing.Font("Arial", 12F, System.Drawing.FontStyle.Regular);
            this.TxtLnc2.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(0)))), ((int)(((byte)(0)))));
            this.TxtLnc2.Location = new System.Drawing.Point(112, 69);
            this.TxtLnc2.Name = "TxtLnc2";
            this.TxtLnc2.Size = new System.Drawing.Size(130, 59);
            this.TxtLnc2.Text = "Made by Jordan Vale";
            // 
            // TxtLnc
            // 
            this.TxtLnc.Font = new System.Drawing.Font("Arial", 9F, System.Drawing.FontStyle.Regular);
            this.TxtLnc.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(0)))), ((int)(((byte)(0)))));
            this.TxtLnc.Location = new System.Drawing.Point(-2, 123);
            this.TxtLnc.Name = "TxtLnc";
            this.TxtLnc.Size = new System.Drawing.Size(239, 98);
            this.TxtLnc.Text = resources.GetString("TxtLnc.Text");
            // 
            // label2
            // 
            this.label2.Font = new System.Drawing.Font("Arial", 10F, System.Drawing.FontStyle.Regular);
            this.label2.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(0)))), ((int)(((byte)(0)))));
            this.label2.Location = new System.Drawing.Point(126, 52);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(100, 28);
            this.label2.Text = "Beta 0.9.3 © ";
            // 
            // label1
            // 
            this.label1.Font = new System.Drawing.Font("Arial", 14F, System.Drawing.FontStyle.Regular);
            this.label1.ForeColor = System.Drawing.Color.Navy;
            this.label1.Location = new System.Drawing.Point(112, 10);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(130, 42);
            this.label1.Text = "Throttle Launcher";
            // 
            // pictureBox1
            // 
            this.pictureBox1.Image = ((System.Drawing.Image)(resources.GetObject("pictureBox1.Image")));
            this.pictureBox1.Location = new System.Drawing.Point(0, 0);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(128, 128);
            this.pictureBox1.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            // 
            // IDDispositivo
            // 
            this.IDDispositivo.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.IDDispositivo.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.IDDispositivo.ForeColor = System.Drawing.Color.Maroon;
            this.IDDispositivo.Location = new System.Drawing.Point(0, 224);
            this.IDDispositivo.Name = "IDDispositivo";
            this.IDDispositivo.Size = new System.Drawing.Size(240, 21);
            this.IDDispositivo.TabIndex = 18;
            // 
            // ThrottleConfig
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.AutoScroll = true;
            this.ClientSize = new System.Drawing.Size(240, 268);
            this.Controls.Add(this.tabControl1);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.KeyPreview = true;
            this.Menu = this.mainMenu1;
            this.Name = "ThrottleConfig";
            this.Text = "ThrottleConfig";
            this.Load += new System.EventHandler(this.ThrottleConfig_Load);
            this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.ThrottleConfig_KeyDown);
            this.tabControl1.ResumeLayout(false);
            this.TodayPlugin.ResumeLayout(false);
            this.panel1.ResumeLayout(false);
            this.StandaloneApp.ResumeLayout(false);
            this.AppCats.ResumeLayout(false);
            this.About.ResumeLayout(false);
            this.ResumeLayout(false);

        }
        #endregion



        #region Links and Buttons

        private void Link_Click_1(object sender, System.EventArgs e)
		{

		}

       
		/// <summary>
		/// Quits the application without calling save.
		/// </summary>
		private void menuItem2_Click(object sender, System.EventArgs e)
		{
			Application.Exit();
		}

		private void AppDB_Click(object sender, System.EventArgs e)
		{

		}

		/// <summary>
		/// Opens the SetupConfig window for the selected Today theme folder. Show is modeless, so
		/// this form stays usable while that window is open.
		/// </summary>
		private void button1_Click(object sender, System.EventArgs e)
		{
			try
			{
				SetupConfig config = new SetupConfig(getTodaySelectedFullPath());
				config.Show();
			}catch(XmlException ex){
                // Errors in the theme's config.xml are shown with line and position, while other
                // failures are only logged.
                Debug.WriteLine("" + ex, "Exception");
                MessageBox.Show("XmlException parsing config.xml. " +
					"\nLine number: " + ex.LineNumber + 
					"\nCharacter: " + ex.LinePosition+ 
					"\nMessage: " + ex.Message);
			}catch(Exception ex){
                Debug.WriteLine("" + ex, "Exception");
			}
		}
		
		/// <summary>
		/// Same as button1_Click, but for the theme chosen for the standalone app.
		/// </summary>
		private void ConfigMain_Click(object sender, System.EventArgs e)
		{
			try
			{
				SetupConfig config = new SetupConfig(getMainSelectedFullPath());
				config.Show();
			}catch(XmlException ex){
                Debug.WriteLine("" + ex, "Exception");
                MessageBox.Show("XmlException parsing config.xml. " +
					"\nLine number: " + ex.LineNumber + 
					"\nCharacter: " + ex.LinePosition+ 
					"\nMessage: " + ex.Message);
			}catch(Exception ex){
                Debug.WriteLine("" + ex, "Exception");
			}
		}
		
		private void TxtWidth_ValueChanged_1(object sender, System.EventArgs e)
		{

		}
        
		/// <summary>
		/// Copies each trackbar change into the text box beside it, including values set by Load, a
		/// theme or the full button.
		/// </summary>
		private void ValHeight_ValueChanged(object sender, System.EventArgs e)
		{
			TxtHeight_Val.Text= ValHeight.Value.ToString();
		}
		#region NotUsed

		
		private void button2_Click(object sender, System.EventArgs e)
		{

		}
		

		private void New_Click(object sender, System.EventArgs e)
		{

		}

		private void Del_Click(object sender, System.EventArgs e)
		{

		}

		private void Add_Click(object sender, System.EventArgs e)
		{

		}
		private void NotUsed_SelectedIndexChanged(object sender, System.EventArgs e)
		{

		}

		private void AppCats_Click(object sender, System.EventArgs e)
		{

		}
        #endregion

        /// <summary>
        /// Rebuilds Categories from AppDB's categories table. A key without a slash becomes a top
        /// node holding its apps. A key with a slash becomes a subcategory node, holding its own
        /// apps, under the top node for its prefix. For keys Games, Games/Cards and Tools, Games
        /// gets its apps, Cards is inserted under Games at position 0 ahead of those apps, and
        /// Tools starts a new top node.
        /// </summary>
        public void LoadCategories()
        {
            TreeNode parent = null;
            // Only the nodes are cleared; CategorieIcons and htImages keep their images, so
            // reloaded apps reuse the same indexes.
            Categories.Nodes.Clear();
            TreeNode cat = null;
            int slash = 0;
            // Keys are sorted so "Games" comes just before "Games/Cards". Each subcategory then
            // finds its top-level node in parent, because parent is the last top node made.
            ArrayList keys = new ArrayList(AppDB.GetInstance().categories.Keys);
            keys.Sort();
            foreach (string key in keys)
            {
                // A failure in one category is logged, and the remaining categories still load.
                try
                {
                    // Only the first slash splits a key, so "A/B/C" becomes child "B/C" under "A".
                    slash = key.IndexOf("/");
                    // A key that starts with a slash has slash 0, and a key with no slash has -1;
                    // both take the top-level branch.
                    if (slash > 0)
                    {
                        // A new top node is made only when the prefix differs from the previous
                        // key's. A prefix seen earlier but not directly before gets a second node.
                        if (parent == null || parent.Text != key.Substring(0, slash))
                        {
                            parent = Categories.Nodes.Add(key.Substring(0, slash));
                            parent.Tag = key.Substring(0, slash);
                        }
                        // Subcategories go before the first app node, so under a top category the
                        // subcategories are listed above its apps.
                        int position = 0;
                        foreach (TreeNode child in parent.Nodes)
                        {
                            if (child.Tag is App)
                                break;
                            position++;
                        }
                        cat = new TreeNode(key.Substring(slash + 1));
                        parent.Nodes.Insert(position, cat);
                        cat.Tag = key.Substring(slash + 1);
                        // Apps are sorted with their own comparison before their nodes are added.
                        // If the sort or an icon load throws, the catch below leaves this
                        // subcategory node holding only the apps added before the failure.
                        ArrayList apps = new ArrayList(((Category)AppDB.GetInstance().categories[key]).apps.Values);
                        apps.Sort();
                        foreach (object appo in apps)
                        {
                            if (appo is App)
                            {
                                App app = (App)appo;
                                TreeNode appn = cat.Nodes.Add(app.GetName());
                                appn.Tag = app;
                                // When the value changes, setting Checked raises AfterCheck. That
                                // handler passes the same value to checkApp, so Used stays the
                                // same and other nodes for this App are synced.
                                appn.Checked = app.Used;
                                appn.ImageIndex = GetImage(app);
                                appn.SelectedImageIndex = appn.ImageIndex;
                            }
                        }
                    }
                    else
                    {
                        cat = Categories.Nodes.Add(key);
                        cat.Tag = key;
                        parent = cat;
                        ArrayList apps = new ArrayList(((Category)AppDB.GetInstance().categories[key]).apps.Values);
                        apps.Sort();
                        foreach (object appo in apps)
                        {
                            if (appo is App)
                            {
                                App app = (App)appo;
                                TreeNode appn = parent.Nodes.Add(app.GetName());
                                appn.Tag = app;
                                appn.Checked = app.Used;
                                appn.ImageIndex = GetImage(app);
                                appn.SelectedImageIndex = appn.ImageIndex;
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    Debug.WriteLine("" + ex, "Exception");
                }
            }
        }
        /// <summary>
        /// Returns an index into CategorieIcons, cached by icon path or, without one, by executable
        /// path. The same file is therefore added only once. Index 0 is the built-in resource
        /// image.
        /// </summary>
        private int GetImage(App app)
        {
            int retVal = 0;
            if (app.GetIconNoDef() != null && 
                app.GetIconNoDef().Length > 0)
            {
                if (htImages.ContainsKey(app.GetIconNoDef()))
                    retVal = (int)htImages[app.GetIconNoDef()];
                else
                {
                    // A relative icon path is resolved against the current directory. A file that
                    // cannot be loaded throws out of GetImage into LoadCategories' catch for that
                    // key.
                    Bitmap bm = new Bitmap(Path.GetFullPath(app.GetIconNoDef()));
                    // A bitmap taller than the slot is redrawn into a slot-sized bitmap, stretched
                    // to that shape whatever its aspect ratio.
                    if (bm.Height > CategorieIcons.ImageSize.Height)
                    {
                        // Only height is checked: with 64x64 slots a 128x96 icon is redrawn at
                        // 64x64, while a 96x48 icon is added unchanged.
                        Bitmap bm2 = new Bitmap((CategorieIcons.ImageSize.Width),
                            CategorieIcons.ImageSize.Height);
                        Graphics gr = Graphics.FromImage(bm2);
                        gr.DrawImage(
                            bm,
                            new Rectangle(0, 0, CategorieIcons.ImageSize.Width, 
                                CategorieIcons.ImageSize.Height),
                            new Rectangle(0,0,bm.Width,bm.Height),
                            GraphicsUnit.Pixel);
                        bm.Dispose();
                        bm = bm2;
                    }
                    CategorieIcons.Images.Add(bm);
                    // Add appends, so the new image's index is Count - 1, and that index is cached
                    // under the icon path.
                    retVal = CategorieIcons.Images.Count - 1;
                    htImages.Add(app.GetIconNoDef(), retVal);
                }
            }
            else
            {
                if (htImages.ContainsKey(app.GetExec()))
                    retVal = (int)htImages[app.GetExec()];
                else
                {
                    // With no icon path, the shell's large icon for the executable is used and
                    // cached under the executable path.
                    Icon ico = ShellIcon.GetLargeIcon(app.GetExec());
                    CategorieIcons.Images.Add(ico);
                    retVal = CategorieIcons.Images.Count - 1;
                    htImages.Add(app.GetExec(), retVal);
                }
            }
            return retVal;
        }

        #endregion

        private void Categories_AfterSelect(object sender, TreeViewEventArgs e)
        {
        }

		
		private void ResetToday_Click(object sender, System.EventArgs e)
		{
			// Answering No skips both the save and the reload.
			DialogResult result = MessageBox.Show("This will save all your changes and reload your today plugin. Do you want to reload the plugin?", 
				"Reload", 
				MessageBoxButtons.YesNo,
				MessageBoxIcon.Question,
				MessageBoxDefaultButton.Button1);
			if (DialogResult.Yes == result)
			{
				// Saving comes first so the reloaded plugin reads the new settings from the
				// registry.
				save();
				// Turning the item off and broadcasting the change, then back on with a second
				// broadcast, makes the Today screen unload the plugin and load it again. The 500
				// ms pause sits between the two broadcasts.
				RegHelper.setKey(@"HKEY_LOCAL_MACHINE\Software\Microsoft\Today\Items\ThrottleToday\enabled",0);
				PlatformAPIs.SendMessage(PlatformAPIs.HWND_BROADCAST, PlatformAPIs.WM_WININICHANGE, 242, 0);
				System.Threading.Thread.Sleep(500);
				RegHelper.setKey(@"HKEY_LOCAL_MACHINE\Software\Microsoft\Today\Items\ThrottleToday\enabled",1);
				PlatformAPIs.SendMessage(PlatformAPIs.HWND_BROADCAST, PlatformAPIs.WM_WININICHANGE, 242, 0);
			}
		}
		/// <summary>
		/// Writes the form's settings to the registry and then saves AppDB. The Save menu and
		/// Reload Plugin both call it.
		/// </summary>
		private void save(){
			// The background is written only when the box has text, so clearing the box keeps the
			// value already stored.
			if (bckgrOverride.Text.Length>0)
			{
				RegHelper.setKey(@"HKEY_LOCAL_MACHINE\Software\ThrottleLauncher\MainAppBackground",
					"" + bckgrOverride.Text);
			}
			// The height is stored as text, e.g. 240, which Load reads back with int.Parse.
			RegHelper.setKey(@"HKEY_LOCAL_MACHINE\Software\ThrottleLauncher\TodayHeight",
				"" + ValHeight.Value);
			// Full theme folder paths are stored. With nothing selected, SelectedItem is null and
			// the path ends at the setups folder.
			RegHelper.setKey(@"HKEY_LOCAL_MACHINE\Software\ThrottleLauncher\MainAppSetup",
				"" + getMainSelectedFullPath());
			RegHelper.setKey(@"HKEY_LOCAL_MACHINE\Software\ThrottleLauncher\TodayPluginSetup",
				"" + getTodaySelectedFullPath());						
			// Writes 5 when OutsideScroll is checked and 4 otherwise. On load, only "5" reads back
			// as checked.
			RegHelper.setKey(@"HKEY_LOCAL_MACHINE\Software\Microsoft\Today\Items\ThrottleToday\type",
				(OutsideScroll.Checked?5:4));

            // Stored as "True" or "False" from bool.ToString(), which bool.Parse reads back on
            // load.
            RegHelper.setKey(@"HKEY_LOCAL_MACHINE\Software\ThrottleLauncher\HideBottom",
                dciHide.Checked.ToString());
            RegHelper.setKey(@"HKEY_LOCAL_MACHINE\Software\ThrottleLauncher\HideTray",
                Tray.Checked.ToString());
             
            // The application database is saved after all registry values.
            AppDB.GetInstance().save();
		}
		/// <summary>
		/// Save menu handler; the confirmation appears only after save returns without throwing.
		/// </summary>
		private void menuItem1_Click(object sender, System.EventArgs e)
		{
			save();
			string info = "All changes maked through ThrottleConfig have been saved.";
			MessageBox.Show(info,
				"Saved!",
				MessageBoxButtons.OK,
				MessageBoxIcon.Information,
				MessageBoxDefaultButton.Button1);
			
		}
		private void button4_Click(object sender, System.EventArgs e)
		{
			// The plugin is moved outside the scrolling panel and sized to the desktop client
			// height plus 2. Bottom-bar hiding is then turned on, which also hides the tray
			// through dciHide_CheckStateChanged.
			OutsideScroll.Checked = true;
			try
			{
				PlatformAPIs.RECT rc = new PlatformAPIs.RECT();
				// rc.bottom of the desktop window's client area is its height, so a bottom of 320
				// sets a height of 322.
				PlatformAPIs.GetClientRect(PlatformAPIs.GetDesktopWindow(), out rc);
				// A height above Maximum throws, and the catch leaves the previous height in
				// place.
				ValHeight.Value = rc.bottom + 2;
			}
			catch(Exception)
			{

			}
			dciHide.Checked = true;
		}

		private void EditMI_Click(object sender, System.EventArgs e)
		{
			// Edit applies only to app nodes, and category nodes or no selection are ignored.
			if (Categories.SelectedNode == null || !(Categories.SelectedNode.Tag is App))
				return;
			App app = (App) Categories.SelectedNode.Tag;
			Editar_Nueva a = new Editar_Nueva(app);
			a.Owner = this;
			// ShowDialog blocks this form until the editor closes; the tree is not reloaded here.
			a.ShowDialog();
		}

		/// <summary>
		/// Re-entry guard for Categories_AfterCheck, true only while that handler is changing
		/// nodes.
		/// </summary>
		bool checking = false;
		private void Categories_AfterCheck(object sender, TreeViewEventArgs e)
		{
			// Setting Checked below raises AfterCheck again, and this flag stops that re-entry.
			if (checking)
				return;
			checking = true;
			// For a top node Games with app nodes and a subcategory Cards, Games' apps, Cards and
			// the apps in Cards all get the new state. Deeper nodes are not visited.
			if (!(e.Node.Tag is App))
			{
				// Checking a category cascades two levels down, to subcategories and their apps.
				// Every App reached is also updated in the database.
				foreach (TreeNode cat in e.Node.Nodes)
				{	
					cat.Checked = e.Node.Checked;
					if (cat.Tag is App)
					{
						checkApp((App)cat.Tag, e.Node.Checked);
					}
						
					// For an app child this inner loop finds nothing, since LoadCategories gives
					// app nodes no children.
					foreach (TreeNode appn in cat.Nodes)
					{
						appn.Checked = e.Node.Checked;
						if (appn.Tag is App)
						{
							checkApp((App)appn.Tag, e.Node.Checked);
						}
					}
				}
			}
			else
			{
				App app = (App) e.Node.Tag;
				 
				checkApp(app, e.Node.Checked);
			}
			checking = false;
		}

		/// <summary>
		/// The menu items are switched by node kind: app nodes allow Edit and Delete, category
		/// nodes allow New. With nothing selected the previous state stays.
		/// </summary>
		private void AppMenu_Popup(object sender, System.EventArgs e)
		{
			if (Categories.SelectedNode == null)
				return;
			if (Categories.SelectedNode.Tag is App)
			{
				New.Enabled = false;
				EditMI.Enabled = true;
				DeleteApp.Enabled  = true;
			}
			else
			{
				New.Enabled = true;
				EditMI.Enabled = false;
				DeleteApp.Enabled = false;
			}
		}
		/// <summary>
		/// The same App can sit under several categories, so every node holding it, up to three
		/// levels deep, is set to match.
		/// </summary>
		private void checkApp(App app, bool status)
		{
			// Used is set on the App first, then each node holding it is updated. Every caller
			// sets checking beforehand, so these Checked changes do not re-enter
			// Categories_AfterCheck.
			app.Used = status;
            foreach (TreeNode cat in Categories.Nodes)
            {
                if (cat.Tag == app)
                    cat.Checked = status;
                foreach (TreeNode subcat in cat.Nodes)
                {
                    if (subcat.Tag == app)
                        subcat.Checked = status;
                    foreach(TreeNode appn in subcat.Nodes)
                    {
                        if (appn.Tag == app)
                            appn.Checked = status;
                    }
                }
            }
		}

		private void DeleteApp_Click(object sender, System.EventArgs e)
		{
			// With nothing selected there is nothing to delete.
			if (Categories.SelectedNode == null)
				return;
			DialogResult result = MessageBox.Show("This will delete the app form all the categories. To remove it from a particular category edit it.", 
				"Delete", 
				MessageBoxButtons.YesNo,
				MessageBoxIcon.Question,
				MessageBoxDefaultButton.Button1);
			if (DialogResult.Yes == result)
			{
				// AppMenu_Popup enables Delete only for app nodes, so the selected Tag is expected
				// to be an App here.
				App app = (App) Categories.SelectedNode.Tag;
				// Nodes are collected first and removed afterwards, since removing while
				// enumerating Nodes would change the collection mid-loop.
				List<TreeNode> toRemove = new List<TreeNode>();
				foreach (TreeNode cat in Categories.Nodes)
				{
                    if (cat.Tag == app)
                        toRemove.Add(cat);
                    foreach (TreeNode subcat in cat.Nodes)
                    {
                        if (subcat.Tag == app)
                            toRemove.Add(subcat);
                        foreach (TreeNode appn in subcat.Nodes)
                        {
                            if (appn.Tag == app)
                                toRemove.Add(appn);
                        }
                    }
				}
				foreach (TreeNode node in toRemove)
					node.Remove();
				// The App is removed from the database and the tree is rebuilt, so no stale node
				// remains.
				AppDB.GetInstance().removeApp(app);
				LoadCategories();
			}
		}

		private void New_Click_1(object sender, System.EventArgs e)
		{
			// For a subcategory node the Tag holds only the part after the slash.
			if (Categories.SelectedNode == null)
				return;
			Editar_Nueva a = new Editar_Nueva(Categories.SelectedNode.Tag.ToString());
			a.Owner = this;
			a.ShowDialog();
		}

		private void button2_Click_1(object sender, System.EventArgs e)
		{
			// The chosen file name is copied into bckgrOverride whatever the dialog returns. A
			// cancel with no file chosen leaves it empty, and save then skips the background.
			OpenFileDialog dialog = new OpenFileDialog();
			dialog.Filter = "*.jpg,*.png";
			dialog.ShowDialog();
			bckgrOverride.Text = dialog.FileName;
		}

		private void menuItem3_Click(object sender, System.EventArgs e)
		{
            // Imports Start menu entries into AppDB, then rebuilds the tree so they appear.
            AppDB.GetInstance().ImportFromSM();
			updating = true;
			LoadCategories();
			updating = false;
		}

		private void TodayPlugin_Click(object sender, System.EventArgs e)
		{

		}

		private void ThrottleConfig_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
		{
			switch(e.KeyCode)
			{
				case System.Windows.Forms.Keys.T:
					break;
				case System.Windows.Forms.Keys.I:
					break;
				case System.Windows.Forms.Keys.A:
					break;
				case System.Windows.Forms.Keys.S:
					break;
				case System.Windows.Forms.Keys.W:
					break;
				default:
					break;
			}
		}

		private void dciHide_CheckStateChanged(object sender, EventArgs e)
		{
			// Hiding the bottom bar forces the tray bar hidden too and locks that box. Unchecking
			// unlocks it but leaves it checked.
			if (dciHide.Checked)
			{
				Tray.Checked = true;
				Tray.Enabled = false;
				return;
			}
			Tray.Enabled = true;
		}

        /// <summary>
        /// Runs when the form first loads: fills the theme lists and the tree, copies stored
        /// settings into the controls, and closes the splash. An exception not caught inside
        /// reaches the outer catch, which logs it and skips the remaining steps, including closing
        /// the popup.
        /// </summary>
        private void ThrottleConfig_Load(object sender, EventArgs evt)
        {
            // Both lists start with no selection, and resetSetups then refills and selects them.
            MainSetup.SelectedIndex = -1;
            TodaySetup.SelectedIndex = -1;
             
            try
            {
                // Maximum is raised before any stored or computed height is assigned, because a
                // Value above Maximum throws. The +2 matches the "full" button, e.g. a
                // 320-pixel-high screen gives a maximum of 322.
                ValHeight.Maximum = Screen.PrimaryScreen.Bounds.Height + 2;
                // The theme lists must be filled before the stored theme names are looked up in
                // them.
                resetSetups();
                Size s = new Size(0, 0);
                // Icon slots scale with screen height from a 320-pixel base, e.g. 32x32 on a
                // 640-high screen becomes 64x64. This runs before LoadCategories so every icon
                // GetImage adds, and its downscale check, use the new size.
                s.Width = this.CategorieIcons.ImageSize.Width * Screen.PrimaryScreen.Bounds.Height / 320;
                s.Height = this.CategorieIcons.ImageSize.Height * Screen.PrimaryScreen.Bounds.Height / 320;
                this.CategorieIcons.ImageSize = s;
                LoadCategories();

                // Without a stored background the box stays empty, and save writes nothing for it.
                object background = RegHelper.readKey(@"HKEY_LOCAL_MACHINE\Software\ThrottleLauncher\MainAppBackground");
                if (background != null)
                    bckgrOverride.Text = background.ToString();
                // HideBottom is read before the height and themes; checking dciHide here also
                // checks and locks Tray.
                object val = RegHelper.readKey(@"HKEY_LOCAL_MACHINE\Software\ThrottleLauncher\HideBottom");
                bool dciValue = false;
                if (val != null)
                {
                    try
                    {
                        // Text that is not "True" or "False" is only logged, and the checkbox
                        // keeps its current state.
                        dciValue = bool.Parse(val.ToString());
                        dciHide.Checked = dciValue;
                    }
                    catch (Exception ex)
                    {
                        Debug.WriteLine("" + ex, "Exception");
                    }
                }
                OutsideScroll.Checked =
                RegHelper.readKey(@"HKEY_LOCAL_MACHINE\Software\Microsoft\Today\Items\ThrottleToday\type").ToString().Equals("5");

                OutsideScroll.Checked = RegHelper.readKey(@"HKEY_LOCAL_MACHINE\Software\Microsoft\Today\Items\ThrottleToday\type").ToString().Equals("5");
                // The stored height is applied after resetSetups, so it replaces any height the
                // first theme set. The stored theme selected below can replace it again.
                string storedHeight = RegHelper.readKey(@"HKEY_LOCAL_MACHINE\Software\ThrottleLauncher\TodayHeight").ToString();

                // An empty stored height falls back to 100.
                if (storedHeight != "")
                {
                    // A stored height below 1 or above Maximum throws and ends Load through the
                    // outer catch.
                    ValHeight.Value = int.Parse(storedHeight);
                }
                else
                    ValHeight.Value = 100;
                object dir;
                dir = RegHelper.readKey(@"HKEY_LOCAL_MACHINE\Software\ThrottleLauncher\TodayPluginSetup");
                if (dir != "")
                {
                    try
                    {
                        // The registry holds the full path, but the list holds only folder names,
                        // so only the final name is matched. Selecting here fires
                        // TodaySetup_SelectedIndexChanged, which may replace the height just read
                        // with the theme's own.
                        TodaySetup.SelectedIndex =
                            TodaySetup.Items.IndexOf(new FileInfo(dir.ToString()).Name);
                    }
                    catch (Exception ex)
                    {
                        // The first theme is used only when building the path or selecting throws.
                        // A name missing from the list gives IndexOf -1, which leaves nothing
                        // selected.
                        if (TodaySetup.Items.Count > 0)
                            TodaySetup.SelectedIndex = 0;
                        Debug.WriteLine("" + ex, "Exception");
                    }
                }
                else
                    if (TodaySetup.Items.Count > 0)
                        TodaySetup.SelectedIndex = 0;

                dir = RegHelper.readKey(@"HKEY_LOCAL_MACHINE\Software\ThrottleLauncher\MainAppSetup");
                if (dir != "")
                {
                    try
                    {
                        // The standalone theme is looked up the same way; selecting it only
                        // changes the preview.
                        MainSetup.SelectedIndex =
                            MainSetup.Items.IndexOf(new FileInfo(dir.ToString()).Name);
                    }
                    catch (Exception ex)
                    {
                        if (MainSetup.Items.Count > 0)
                            MainSetup.SelectedIndex = 0;
                        Debug.WriteLine("" + ex, "Exception");
                    }
                }
                else
                    if (MainSetup.Items.Count > 0)
                        MainSetup.SelectedIndex = 0;
                // The splash popup shown by the constructor closes only once loading has finished.
                if (popup != null)
                {
                    popup.Close();
                    popup = null;
                }
            }
            catch (Exception ex)
            {
                Debug.WriteLine("" + ex, "Exception");
            }
        }

        private void resetSetups()
        {
            String setupsPath = Path.GetDirectoryName(new Uri(Assembly.GetExecutingAssembly().GetName().CodeBase).LocalPath);
            setupsPath += "\\setups";
            TodaySetup.Items.Clear();
            MainSetup.Items.Clear();
            // A missing setups folder makes GetFileSystemInfos throw, and the exception reaches
            // Load's outer catch.
            DirectoryInfo setupsDir = new DirectoryInfo(setupsPath);
            if (setupsDir != null)
            {
                foreach (FileSystemInfo entry in setupsDir.GetFileSystemInfos())
                {
                    // Only entries without an extension are listed, and both lists get the same
                    // names. The first entry is then selected in each.
                    if (entry.Extension == null || entry.Extension.Equals(""))
                    {
                        TodaySetup.Items.Add(entry.Name);
                        MainSetup.Items.Add(entry.Name);
                    }
                }
            }
            // Selecting index 0 fires the SelectedIndexChanged handlers. The first theme's
            // preview, and any height and bottom-bar flag in its config.xml, are therefore applied
            // before Load reads the registry.
            if (TodaySetup.Items.Count > 0)
                TodaySetup.SelectedIndex = 0;
            if (MainSetup.Items.Count > 0)
                MainSetup.SelectedIndex = 0;
        }

        private void MainSetup_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            // A 1x1 blank is set first so that a theme with no preview.jpg does not keep showing
            // the previous theme's picture.
            mainpreview.Image = new Bitmap(1, 1);
            try
            {
                // The preview is read from setups\<theme>\preview.jpg and stretched to fit the
                // 120x160 box.
                mainpreview.Image = new Bitmap(Path.GetFullPath(getMainSelectedFullPath() + "\\preview.jpg"));
                mainpreview.SizeMode = PictureBoxSizeMode.StretchImage;
            }
            catch (Exception ex)
            {
                Debug.WriteLine("" + ex, "Exception");
            }
        }

        /// <summary>
        /// Returns the executable's folder plus setups\ and the selected name, with no trailing
        /// separator, so callers append \file. A theme named Dark gives &lt;exe
        /// folder&gt;\setups\Dark.
        /// </summary>
        private string getMainSelectedFullPath()
        {
            String fullPath = Path.GetDirectoryName(new Uri(Assembly.GetExecutingAssembly().GetName().CodeBase).LocalPath);
            fullPath += "\\setups\\";
            fullPath = fullPath + MainSetup.SelectedItem;
            return fullPath;
        }

        /// <summary>
        /// Same as getMainSelectedFullPath, using the Today list's selection.
        /// </summary>
        private string getTodaySelectedFullPath()
        {
            String fullPath = Path.GetDirectoryName(new Uri(Assembly.GetExecutingAssembly().GetName().CodeBase).LocalPath);
            fullPath += "\\setups\\";
            fullPath = fullPath + TodaySetup.SelectedItem;
            return fullPath;
        }

        /// <summary>
        /// Shows the theme's preview, then applies its config.xml. The two try blocks are separate,
        /// so a missing preview does not stop the config from being applied.
        /// </summary>
        private void TodaySetup_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            todaypreview.Image = new Bitmap(1, 1);
            try
            {
                todaypreview.Image = new Bitmap(Path.GetFullPath(getTodaySelectedFullPath() + "\\preview.jpg"));
                todaypreview.SizeMode = PictureBoxSizeMode.StretchImage;
            }
            catch (Exception ex)
            {
                Debug.WriteLine("" + ex, "Exception");
            }
            try
            {
                XmlDocument doc = new XmlDocument();
                // With no resolver, external DTDs and entities in config.xml are not fetched.
                doc.XmlResolver = null;
                doc.Load(getTodaySelectedFullPath() + "\\config.xml");
                // The first configuration element and the theme folder are passed to Config.
                ThrottleLibrary.Util.Config config = new ThrottleLibrary.Util.Config(doc.GetElementsByTagName("configuration")[0], null, getTodaySelectedFullPath());
                // Only a theme with a positive Height changes the height. The height is VGACompat
                // times Height, e.g. 2 x 80 gives 160. A result outside the trackbar range throws
                // and is only logged.
                if (config.Height > 0)
                {
                    ValHeight.Value = config.VGACompat * config.Height;
                    // Setting dciHide runs dciHide_CheckStateChanged, so a theme that hides the
                    // bottom bar also checks and locks Tray.
                    dciHide.Checked = config.HideBottomBar;
                }
            }
            catch (Exception ex)
            {
                Debug.WriteLine("" + ex, "Exception");
            }
        }
	}
}
