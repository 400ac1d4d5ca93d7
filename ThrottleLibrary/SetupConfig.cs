/*
 * Builds a settings dialog from an XML setup description and a saved-values file, then writes the
 * edited values back. The constructor loads the setup file and vars.xml into a Config, adds an
 * info panel, and groups the variables into drop-down panels. Each group starts at a
 * separator-type variable, and the group's variables are kept in the panel's Tag list. LoadTab
 * then turns each variable into an editor control chosen by the prefix of its type string, and
 * each editor's Changed event copies its value into config.htVars by name. Save writes every
 * variable to a new vars.xml, while Exit closes with the Cancel result set at construction.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Forms;
using System.Drawing;
using System.Xml;
using System.IO;
using ThrottleLibrary.Util;
using ThrottleLibrary.Componentes.AppDB;
using Microsoft.WindowsMobile.PocketOutlook;
using Microsoft.WindowsCE.Forms;
using ThrottleControls;
using ThrottleControls.Controls;
using ThrottleControls.Dialog;

namespace ThrottleLibrary
{
    public class SetupConfig : TLDialog
    {

        /// <summary>
        /// Each name is "type_" plus the part of a variable's type string before "(", matched
        /// case-insensitively in LoadTab; none marks an unrecognised prefix, and such a variable
        /// gets no control.
        /// </summary>
        private enum ElementTypes
        {
            none=0,
            type_string=1,
            type_decimal=2,
            type_integer=3,
            type_combo=4,
            type_separator=5,
            type_boolean=6,
            type_path=7,
            type_appcategory=8,
            type_todayplugin=9,
            type_orderlist=10,
            type_singlemailchooser=11,
            type_multiplemailchooser=12,
        }

        /// <summary>
        /// Full path of vars.xml inside the setup folder: read in the constructor if present, and
        /// overwritten by Save.
        /// </summary>
        private string varspath;

        /// <summary>
        /// Parsed setup; it stays null when parsing fails, and then no panels are built and the
        /// dialog closes with a message.
        /// </summary>
        Config config;

        /// <summary>
        /// Lets decimal bounds parse with "." whatever the device culture, so "0.5" in a type
        /// string always reads as one half.
        /// </summary>
        public static NumberFormatInfo _NumberFormatInfo;

        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.MainMenu mainMenu1;
        private System.Windows.Forms.MenuItem menuItem1;
        private System.Windows.Forms.MenuItem menuItem2;
        private Microsoft.WindowsCE.Forms.Notification ChangesSaved;

        static SetupConfig()
        {
            _NumberFormatInfo = new NumberFormatInfo();
            _NumberFormatInfo.NumberDecimalSeparator = ".";
        }

        /// <summary>
        /// For null or empty text this returns a blank label with the default font and colour, so a
        /// missing info field still takes its slot in the panel.
        /// </summary>
        private TLLabel createLabel(int size, FontStyle bold, String text, Color color)
        {
            TLLabel lbl = new TLLabel();
            if (text!=null && text.Length>0)
            {
                lbl.Text = text;
                lbl.Font = new Font(lbl.Font.Name, size, bold);
                lbl.ForeColor = color;
            }
            return lbl;
        }

        /// <summary>
        /// Adds the first child of MainPanel; the constructor counts on it being index 0 and skips
        /// it when filling tabs.
        /// </summary>
        public void LoadInfo(Config config)
        {
            TLDropDownPanel tabp = new TLDropDownPanel();
            tabp.Text = "Info " + config.setupname;

            tabp.Add(createLabel(10, FontStyle.Bold, config.createdby, Color.Black));
            tabp.Add(new TLSeparator());
            tabp.Add(createLabel(12, FontStyle.Regular, config.description, Color.DarkBlue));
            tabp.Add(createLabel(9, FontStyle.Regular, config.comments, Color.Black));

            this.MainPanel.Add(tabp);
        }

        /// <summary>
        /// Reads the variable list the constructor stored in tabp.Tag. Most editors are a vertical
        /// panel with the label at Controls[0] and the input at Controls[1], and the wiring after
        /// the switch depends on that layout. An exception on one variable is logged and only that
        /// variable is skipped.
        /// </summary>
        private void LoadTab(TLDropDownPanel tabp)
        {
            TLControl tlai=null;
            TLVerticalPanel tlvp=null;

            List<Config.Variable> vars = tabp.Tag as List<Config.Variable>;

            int i = 0, subi=0;
            foreach (Config.Variable v in vars)
            {
                // i counts every variable, recognised or not, and is compared with vars.Count to
                // drop the separator after the last one; if the last variable has no control, the
                // one before it keeps a trailing separator.
                i++;
                tlai = null;
                try
                {
                    ElementTypes typev = ElementTypes.none;

                    try
                    {
                        // For example, "combo(a,b)" becomes "type_combo" and "integer(0,10)"
                        // becomes "type_integer"; an unknown prefix throws here and leaves typev
                        // at none.
                        typev = (ElementTypes) Enum.Parse(typeof(ElementTypes), "type_" + (v.type.Split('(')[0]), true);
                    }
                    catch (Exception)
                    {
                    }

                    switch (typev)
                    {
                        case ElementTypes.type_string:
                            tlvp = new TLVerticalPanel();
                            tlvp.Add(new TLLabel());
                            tlvp.Add(new TLTextBox());

                            tlai = tlvp;
                            break;
                        case ElementTypes.type_path:
                            tlvp = new TLVerticalPanel();
                            tlvp.Add(new TLLabel());
                            TLPath tp=new TLPath();
                            tp.OpenPathDialog += new EventHandler(tlai_OpenPathDialog);
                            tlvp.Add(tp);

                            tlai = tlvp;
                            // Tag holds the file filter, empty unless the type string has
                            // non-empty parentheses; tlai_OpenPathDialog passes it to the file
                            // dialog.
                            tp.Tag="";

                            if (v.type!=null && v.type.Length>0 && v.type.EndsWith(")") && !v.type.EndsWith("()"))
                            {
                                try
                                {
                                    // Takes the text between the first "(" and the last ")": for
                                    // "path(*.txt)", "(" is at 4 and ")" at 10, so the length is
                                    // 10-1-4=5, giving "*.txt".
                                    tp.Tag = v.type.Substring(v.type.IndexOf('(')+1, v.type.LastIndexOf(')')-1-v.type.IndexOf('(')); 
                                }
                                catch (Exception ex)
                                {
                                    System.Diagnostics.Debug.WriteLine("" + ex, "Exception");
                                }
                            }
                            break;
                        case ElementTypes.type_appcategory:
                            tlvp = new TLVerticalPanel();
                            tlvp.Add(new TLLabel());

                            TLComboBox tlc = new TLComboBox();
                            tlvp.Add(tlc);
                            // Entries come from the keys of the shared AppDB category table, with
                            // a separator between entries but none after the last (subi reaches
                            // cats.Count).
                            ICollection cats = AppDB.GetInstance().categories.Keys;
                            subi = 0;
                            foreach (string s in cats)
                            {
                                TLLabel entry = new TLLabel();
                                entry.PaddingX = (int)(10 / Scale);
                                entry.PaddingY = (int)(10 / Scale);
                                entry.Text = s;
                                tlc.Add(entry);
                                if ((++subi)!=cats.Count)
                                {
                                    tlc.Add(new TLSeparator());
                                }
                            }

                            tlai = tlvp;

                            break;
                        case ElementTypes.type_combo:
                            tlvp = new TLVerticalPanel();
                            tlvp.Add(new TLLabel());

                            tlc = new TLComboBox();
                            tlvp.Add(tlc);

                            // Strips the "combo(" prefix and the last character: "combo(a,b,c)"
                            // gives "a,b,c". This runs outside the inner try, so a too-short type
                            // string is caught by the outer handler and the variable is skipped.
                            string ss = v.type.Substring("combo(".Length, v.type.Length - "combo(".Length - 1);
                            try
                            {
                                subi = 0;
                                foreach (string s in ss.Split(','))
                                {
                                    TLLabel entry = new TLLabel();
                                    entry.PaddingX = (int)(10 / Scale);
                                    entry.PaddingY = (int)(10 / Scale);
                                    entry.Text = s;
                                    tlc.Add(entry);
                                    // ss is split again on each pass only to get the entry count,
                                    // so the separator is left out after the last choice.
                                    if ((++subi)!=ss.Split(',').Length)
                                    {
                                        tlc.Add(new TLSeparator());
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                System.Diagnostics.Debug.WriteLine("" + ex, "Exception");
                            }
                            tlai = tlvp;
                            break;
                        case ElementTypes.type_singlemailchooser:
                            tlvp = new TLVerticalPanel();
                            tlvp.Add(new TLLabel());

                            tlc = new TLComboBox();
                            tlc.PaddingX=(int)(10/Scale);
                            tlvp.Add(tlc);

                            try
                            {
                                // Each mail account name becomes one choice; if the mail session
                                // throws, the error is logged and the combo keeps whatever entries
                                // were already added.
                                OutlookSession session = new OutlookSession();

                                subi = 0;
                                foreach (Account msg in session.EmailAccounts)
                                {
                                    TLLabel entry = new TLLabel();
                                    entry.PaddingX = (int)(10 / Scale);
                                    entry.PaddingY = (int)(10 / Scale);
                                    entry.Text = msg.Name;
                                    tlc.Add(entry);
                                    if ((++subi) != session.EmailAccounts.Count)
                                    {
                                        tlc.Add(new TLSeparator());
                                    }
                                }
                                session.Dispose();
                            }
                            catch (Exception ex)
                            {
                                System.Diagnostics.Debug.WriteLine("" + ex, "Exception");
                            }
                            tlai = tlvp;
                            break;
                        case ElementTypes.type_multiplemailchooser:
                            tlvp = new TLVerticalPanel();
                            tlvp.Add(new TLLabel());
                            TLAdvancedInput listInput = new TLAdvancedInput();
                            listInput.Clicked += new MouseEventHandler(tlai_Clicked);
                            tlvp.Add(listInput);
                            // The value is also set by the common wiring below, which assigns it
                            // to Controls[1].
                            listInput.Value = v.value;

                            ss = "";
                            try
                            {
                                OutlookSession session = new OutlookSession();
                                foreach (Account msg in session.EmailAccounts)
                                {
                                    ss += "," + msg.Name;
                                }
                                session.Dispose();
                            }
                            catch (Exception ex)
                            {
                                System.Diagnostics.Debug.WriteLine("" + ex, "Exception");
                            }
                            // Comma-joined names with the leading comma removed: accounts A and B
                            // build ",A,B", giving "A,B"; tlai_Clicked offers these as the
                            // choices.
                            listInput.Tag = ss.Length > 0 ? ss.Substring(1) : "";

                            tlai = tlvp;
                            break;
                        case ElementTypes.type_decimal:
                            tlvp = new TLVerticalPanel();
                            tlvp.Add(new TLLabel());
                            TLNumber tln = new TLNumber();
                            tlvp.Add(tln);
                            tln.Precision = 100;
                            // "decimal(0.5,2)" gives Min 0.5 and Max 2; a missing second bound
                            // throws, and the outer handler skips the variable.
                            ss = v.type.Substring("decimal(".Length, v.type.Length - "decimal(".Length - 1);
                            string[] bounds = ss.Split(',');
                            tln.Min = float.Parse(bounds[0], _NumberFormatInfo);
                            tln.Max = float.Parse(bounds[1], _NumberFormatInfo);

                            tlai = tlvp;
                            break;
                        case ElementTypes.type_integer:
                            tlvp = new TLVerticalPanel();
                            tlvp.Add(new TLLabel());
                            tln = new TLNumber();
                            tlvp.Add(tln);


                            // "integer(1,60)" gives Min 1 and Max 60; these bounds use int.Parse
                            // with the current culture, not _NumberFormatInfo.
                            ss = v.type.Substring("integer(".Length, v.type.Length - "integer(".Length - 1);
                            bounds = ss.Split(',');
                            tln.Min = int.Parse(bounds[0]);
                            tln.Max = int.Parse(bounds[1]);

                            tlai = tlvp;
                            break;
                        case ElementTypes.type_boolean:
                            // The check box is not wrapped in a panel: it shows the description
                            // itself and gets its name, value and handler in the else branch
                            // below.
                            tlai = new TLCheckBox();
                            (tlai as TLCheckBox).Text = config.parse(v.description);
                            break;
                        case ElementTypes.type_todayplugin:
                            tlvp = new TLVerticalPanel();
                            tlvp.Add(new TLLabel());
                            listInput = new TLAdvancedInput();
                            listInput.Clicked += new MouseEventHandler(tlai_Clicked);
                            tlvp.Add(listInput);

                            ss = "";
                            foreach (string s in RegHelper.getTodayPlugins())
                            {
                                // The first five characters of each registry plugin name are
                                // dropped; a name shorter than five characters throws and the
                                // variable is skipped.
                                ss += "," + s.Substring(5);
                            }
                            listInput.Tag = ss.Length > 0 ? ss.Substring(1) : ss;

                            tlai = tlvp;
                            break;
                        case ElementTypes.type_orderlist:
                            tlvp = new TLVerticalPanel();
                            tlvp.Add(new TLLabel());
                            listInput = new TLAdvancedInput();
                            listInput.Clicked += new MouseEventHandler(tlai_Clicked);
                            tlvp.Add(listInput);

                            // "orderlist(a,b,c)" gives "a,b,c", and the loop rebuilds that same
                            // comma list as the allowed choices in Tag.
                            string ss2 = v.type.Substring("orderlist(".Length, v.type.Length - "orderlist(".Length - 1);
                            ss = "";
                            foreach (string s in ss2.Split(','))
                            {
                                ss += "," + s;
                            }
                            listInput.Tag = ss.Length > 0 ? ss.Substring(1) : ss;

                            tlai = tlvp;
                            break;
                    }

                    // tlai is still null for none and for any type the switch does not handle, so
                    // nothing is added for those.
                    if (tlai != null)
                    {
                        if (tlai is TLVerticalPanel)
                        {
                            tlvp = tlai as TLVerticalPanel;
                            (tlvp.Controls[0] as TLLabel).Text = config.parse(v.description);
                            // The input in Controls[1] carries the variable's name, which
                            // txt_Change uses to find the variable again.
                            tlvp.Controls[1].Value = v.value;
                            tlvp.Controls[1].Name = v.name;
                            tlvp.Controls[1].Changed += new EventHandler(txt_Change);
                        }
                        else
                        {
                            tlai.Name = v.name;
                            tlai.Value = v.value;
                            tlai.Changed += new EventHandler(txt_Change);
                        }
                        tlai.PaddingY = (int)(10 / Scale);
                        tabp.Add(tlai);
                        if (i != vars.Count)
                        {
                            tabp.Add(new TLSeparator());
                        }
                    }
                }
                catch (Exception ex)
                {
                    System.Diagnostics.Debug.WriteLine("" + ex, "Exception");
                }
            }
        }

        /// <summary>
        /// The sender is the TLPath whose Tag holds the filter taken from the type string; the
        /// chosen file replaces the value only when the dialog returns OK.
        /// </summary>
        void tlai_OpenPathDialog(object sender, EventArgs e)
        {
            TLControl tlai = (TLControl)sender;
            ThrottleConfig.OpenFileDialog dlg = new ThrottleConfig.OpenFileDialog();
            dlg.FileName = tlai.Value;
            dlg.Filter = (string)tlai.Tag;
            System.Diagnostics.Debug.WriteLine("Filtering "+(string)tlai.Tag);
            if (dlg.ShowDialog()==DialogResult.OK)
            {
                tlai.Value = dlg.FileName;
            }
        }

        /// <summary>
        /// conf is the setup folder; the setup description is read from config.xml inside it.
        /// </summary>
        public SetupConfig(string conf)
            : this(conf, "config.xml")
        {
        
        }

        Hashtable ht=new Hashtable();
        /// <summary>
        /// DialogResult starts as Cancel so that any close other than a successful Save reports
        /// Cancel. A missing or unreadable setup file makes doc.Load throw, and that exception is
        /// not caught here.
        /// </summary>
        public SetupConfig(string conf, string xmlName)
        {
            MainPanel.PaddingX = (int)(10 / Scale);
            MainPanel.PaddingY = (int)(10 / Scale);
            DialogResult = DialogResult.Cancel;

            string path = conf;
            varspath = conf + "\\vars.xml";
            conf = conf + "\\" + xmlName;

            InitializeComponent();
            XmlDocument doc = new XmlDocument();
            doc.Load(conf);

            XmlDocument docvars = new XmlDocument();
            // Set when vars.xml or Config fails to load; the dialog then shows a message and
            // closes once the rest of the constructor has run.
            bool notloaded=false;
            config = null;
            // Without a vars.xml, docvars stays empty and Config gets no saved values.
            if (File.Exists(varspath))
                try
                {
                    docvars.Load(varspath);
                }
                catch (Exception)
                {
                    notloaded = true;
                }

            try
            {
                // Uses the first configuration element; any exception leaves config null, and that
                // skips all panel building below.
                config = new Config(doc.GetElementsByTagName("configuration")[0], docvars, path);
            }
            catch (Exception)
            {
                notloaded = true;
            }
            if (config != null)
            {
                config.path = path;
                LoadInfo(config);
            }

            // The current group; variables that come before the first separator have no panel and
            // are never shown.
            TLDropDownPanel tabp = null;
            if (config != null)
            foreach (Config.Variable v in config.variables)
            {
                try
                {
                    // A separator variable opens a new panel whose Tag list collects the variables
                    // that follow, until the next separator; LoadTab reads these lists only after
                    // all grouping is done.
                    if (v.type.StartsWith("separator"))
                    {
                        tabp = new TLDropDownPanel();
                        tabp.Tag = new List<Config.Variable>();
                        this.MainPanel.Add(tabp);
                        tabp.Text = config.parse(v.description);
                        continue;
                    }
                    if (tabp!=null)
                    {
                        (tabp.Tag as List<Config.Variable>).Add(v);
                    }
                }
                catch (Exception ex)
                {
                    MessageBox.Show("" + ex);
                }
            }

            // i skips child 0, the info panel from LoadInfo; every later child is a drop-down
            // panel created above.
            int i = 0;
            foreach (TLControl child in this.MainPanel.Controls)
            {
                child.Font = new Font(FontFamily.GenericSansSerif, 11, FontStyle.Bold);
                if ((i++) > 0)   // Ignore the info panel :)
                    LoadTab(child as TLDropDownPanel);
            }

            if (notloaded)
            {
                MessageBox.Show("This setup is designed for an older version of ThrottleLauncher and it's not configurable. Please check for an update in www.product-site.example.");
                Close();
            }
        }

        /// <summary>
        /// Finds the variable by the control's Name in config.htVars and copies the control's value
        /// into it; any exception is only logged, and that change is lost.
        /// </summary>
        private void txt_Change(Object sender, EventArgs e)
        {
            try
            {
                TLControl tlai = (TLControl)sender;
                String name = tlai.Name;
                config.htVars[name].value = tlai.Value;
            }
            catch (Exception ex)
            {
                System.Diagnostics.Debug.WriteLine("Text change error: " + ex);
            }
        }

        private void menuItem2_Click(object sender, EventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Builds a new document with a UTF-8 declaration and a root element, appends each
        /// variable's GetXML output in config.variables order, and overwrites vars.xml. On success
        /// it returns OK and closes; on failure it shows an error and the dialog stays open.
        /// </summary>
        private void menuItem1_Click(object sender, EventArgs e)
        {
            try
            {
                XmlDocument docvars = new XmlDocument();
                XmlNode docNode = docvars.CreateXmlDeclaration("1.0", "utf-8", null);
                docvars.AppendChild(docNode);

                docvars.AppendChild(docvars.CreateElement("root"));
                XmlElement elementroot = docvars.DocumentElement;


                XmlElement element;
                foreach (Config.Variable v in config.variables)
                {
                    element = v.GetXML(docvars);
                    elementroot.AppendChild(element);
                }
                docvars.Save(varspath);

                DialogResult = DialogResult.OK;
                Close();
            }
            catch (Exception ex)
            {
                MessageBox.Show("Saving was not possible due to an error. Please post a bug report at www.product-site.example.", "Error while saving!", MessageBoxButtons.OK, MessageBoxIcon.Stop, MessageBoxDefaultButton.Button1);
                System.Diagnostics.Debug.WriteLine("Saving error: " + ex);
            }
        }

        

        /// <summary>
        /// Value is the ordered, comma-separated selection and Tag is the list of allowed items.
        /// Selected items are added first as checked, keeping their order. Every allowed item not
        /// found in ",Value," is then added unchecked; the surrounding commas stop "A" from
        /// matching inside "AB". With Value "B,A" and Tag "A,B,C", the dialog gets B and A checked
        /// and C unchecked. On OK, Value becomes the dialog's result, and the dialog is disposed
        /// either way.
        /// </summary>
        private void tlai_Clicked(object sender, MouseEventArgs e)
        {

            TLControl tl = sender as TLControl;
            string val = tl.Value;
            string allwd = tl.Tag as string;

            OrderListDialog f = new OrderListDialog();
            if (val.Length > 0)
            {
                foreach (string s in val.Split(','))
                {
                    f.Add(s, true);
                }
            }

            val = "," + val + ",";
            foreach (string s in allwd.Split(','))
            {
                if (val.IndexOf("," + s + ",") < 0)
                {
                    f.Add(s, false);
                }
            }
            
            f.ShowDialog();
            if (f.DialogResult == DialogResult.OK)
            {
                tl.Value = f.Value;
            }
            f.Dispose();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the Save (menuItem1) and Exit (menuItem2) menu with their handlers, and sets the
        /// form to scale by DPI and scroll its content.
        /// </summary>
        private void InitializeComponent()
        {
            this.mainMenu1 = new System.Windows.Forms.MainMenu();
            this.menuItem1 = new System.Windows.Forms.MenuItem();
            this.menuItem2 = new System.Windows.Forms.MenuItem();
            this.ChangesSaved = new Microsoft.WindowsCE.Forms.Notification();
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
            // ChangesSaved
            // 
            this.ChangesSaved.Caption = "Changes saved";
            this.ChangesSaved.InitialDuration = 2;
            this.ChangesSaved.Text = "Changes done to the setup has been saved. You must restart the app for changes to take effect.";
            // 
            // SetupConfig
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.AutoScroll = true;
            this.ClientSize = new System.Drawing.Size(240, 268);
            this.ControlBox = false;
            this.Menu = this.mainMenu1;
            this.Name = "SetupConfig";
            this.Text = "SetupConfig";
            this.ResumeLayout(false);
        }
    }
}
