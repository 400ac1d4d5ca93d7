/*
 * Lets the user tick which applications belong to the category passed to the constructor. Every
 * app of the database's "all" category is sorted into apps and added to the box in that order, so
 * box item i is apps[i]; each starts ticked when it already has that category. Ok walks both
 * together and, for each app whose tick differs from that membership, removes it from the
 * database, edits its comma-separated Categories and adds it back. The database is saved once
 * after the loop and the form closes with OK; Cancel just closes.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using ThrottleLibrary.Componentes.AppDB;

namespace ThrottleLibrary
{
    /// <summary>
    /// Lists every application, checked where it is in the category. Ok moves the changed ones
    /// in or out of the category and saves the application database.
    /// </summary>
    public class AplicacionesAppACategoria : System.Windows.Forms.Form
    {
        private string category;
        private List<App> apps;

        private System.Windows.Forms.MainMenu mainMenu1;
        private System.Windows.Forms.MenuItem menuItem1;
        private System.Windows.Forms.MenuItem menuItem2;
        private System.Windows.Forms.CheckedListBox lista;

        public AplicacionesAppACategoria(string category)
        {
            this.category = category;
            InitializeComponent();

            // Every app is in "all", also those without an executable path.
            apps = new List<App>();
            foreach (App app in ((Category)AppDB.GetInstance().categories["all"]).apps.Values)
            {
                apps.Add(app);
            }
            apps.Sort();
            foreach (App app in apps)
            {
                lista.Items.Add(app, EnCategoria(app));
            }
        }

        private bool EnCategoria(App app)
        {
            // Whole-name match against each entry, so a category name is never matched as a
            // substring.
            return Array.IndexOf(app.GetCategories(), category) >= 0;
        }

        private void menuItem1_Click(object sender, EventArgs e)
        {
            for (int i = 0; i < apps.Count; i++)
            {
                App app = apps[i];
                // Unchanged ticks are skipped, so untouched apps are neither removed nor re-added.
                if (lista.GetItemChecked(i) == EnCategoria(app))
                {
                    continue;
                }
                // Taken out before its categories change, so it leaves the old ones, then added
                // back into the new ones.
                AppDB.GetInstance().removeApp(app);
                if (lista.GetItemChecked(i))
                {
                    // Example: "games" with category "tools" becomes "games,tools"; an empty
                    // string becomes just "tools".
                    app.Categories = app.Categories.Length > 0 ? app.Categories + "," + category : category;
                }
                else
                {
                    string nuevo = "";
                    foreach (string cat in app.Categories.Split(','))
                    {
                        if (cat != category)
                        {
                            // Example: removing "tools" from "games,tools,office" rebuilds
                            // "games,office".
                            nuevo += (nuevo.Length > 0 ? "," : "") + cat;
                        }
                    }
                    // An app left in no category goes back to the default "all".
                    app.Categories = nuevo.Length > 0 ? nuevo : "all";
                }
                AppDB.GetInstance().addApp(app);
            }
            AppDB.GetInstance().save();
            DialogResult = DialogResult.OK;
            Close();
        }

        private void menuItem2_Click(object sender, EventArgs e)
        {
            Close();
        }

        private void InitializeComponent()
        {
            this.mainMenu1 = new System.Windows.Forms.MainMenu();
            this.menuItem1 = new System.Windows.Forms.MenuItem();
            this.menuItem2 = new System.Windows.Forms.MenuItem();
            this.lista = new System.Windows.Forms.CheckedListBox();
            this.SuspendLayout();
            // 
            // mainMenu1
            // 
            this.mainMenu1.MenuItems.Add(this.menuItem1);
            this.mainMenu1.MenuItems.Add(this.menuItem2);
            // 
            // menuItem1
            // 
            this.menuItem1.Text = "Ok";
            this.menuItem1.Click += new System.EventHandler(this.menuItem1_Click);
            // 
            // menuItem2
            // 
            this.menuItem2.Text = "Cancel";
            this.menuItem2.Click += new System.EventHandler(this.menuItem2_Click);
            // 
            // lista
            // 
            this.lista.CheckOnClick = true;
            this.lista.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lista.Name = "lista";
            // 
            // AplicacionesAppACategoria
            // 
            this.ClientSize = new System.Drawing.Size(240, 268);
            this.Controls.Add(this.lista);
            this.Menu = this.mainMenu1;
            this.Name = "AplicacionesAppACategoria";
            this.Text = category;
            this.ResumeLayout(false);
        }
    }
}
