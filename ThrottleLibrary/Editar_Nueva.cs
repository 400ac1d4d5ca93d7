/*
 * Edits an application entry, or builds a new one, through text fields for title, name,
 * executable, parameters and icon, plus a two-level checkbox tree of categories. LoadCategories
 * builds the tree from the AppDB singleton. Each check or uncheck runs Categories_AfterCheck,
 * which keeps the hidden categorias box as a comma-separated list of the checked nodes' Tag paths.
 * Ok copies the fields into the App, replaces it in AppDB and asks the owning form to reload its
 * categories.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Microsoft.VisualBasic;
using ThrottleLibrary.Componentes.AppDB;
using ThrottleLibrary.Componentes;
using ThrottleConfig;

namespace ThrottleLibrary
{
    public partial class Editar_Nueva : System.Windows.Forms.Form
    {
        /// <summary>
        /// Opens the form with one category pre-checked; the name is compared with each node's
        /// Text, which for a child is only the part after the slash.
        /// </summary>
        public Editar_Nueva(string category)
        {
            //
            // Required for Windows Form Designer support
            //
            InitializeComponent();

            LoadCategories();
            foreach (TreeNode tn in Categories.Nodes)
            {
                if (tn.Text.Equals(category))
                {
                    tn.Checked = true;
                }
            
                foreach (TreeNode ctn in tn.Nodes)
                {
                   if (ctn.Text.Equals(category))
                   {
                       ctn.Checked = true;
                   }
                }
            }
        }

        /// <summary>
        /// Fills the form from an existing App, which menuItem1_Click later changes in place rather
        /// than copying.
        /// </summary>
        public Editar_Nueva(App app)
        {
            this.app = app;
            //
            // Required for Windows Form Designer support
            //
            InitializeComponent();

            LoadCategories();
            foreach (string cat in app.GetCategories())
            {
                // Only the first slash splits a path, as in LoadCategories: "games/cards" checks
                // child "cards" under root "games". A path starting with a slash has index 0 and
                // is matched whole against the roots.
                if (cat.IndexOf("/") > 0)
                {
                    string mayorCat = cat.Substring(0, cat.IndexOf("/"));

                    foreach (TreeNode tn in Categories.Nodes)
                    {
                        if (tn.Text.Equals(mayorCat))
                        {
                            foreach (TreeNode ctn in tn.Nodes)
                            {
                                if (ctn.Text.Equals(cat.Substring(cat.IndexOf("/") + 1)))
                                {
                                    ctn.Checked = true;
                                }
                            }
                        }
                    }
                }
                else
                {
                    foreach (TreeNode tn in Categories.Nodes)
                    {
                        if (tn.Text.Equals(cat))
                        {
                            tn.Checked = true;
                        }
                    }
                }
            }
            // A null executable or icon shows as an empty box; on Ok an empty box leaves the App's
            // value as it was.
            if (app.GetExecNoDef() != null)
            {
                exec.Text = app.GetExecNoDef();
            }
            else
            {
                exec.Text = "";
            }
            parametros.Text = app.GetParams();
            nombre.Text = app.GetName();
            if (app.GetIconNoDef() != null)
            {
                icono.Text = app.GetIconNoDef();
            }
            else
            {
                icono.Text = "";
            }
            // Set after the tree checks, so the hidden list holds the app's stored categories as
            // GetPlainCategories gives them.
            categorias.Text = app.GetPlainCategories();
            titulo.Text = app.ToString();
        }

        private void button1_Click(object sender, EventArgs e)
        {
        }

        private void SelectApp_Click(object sender, EventArgs e)
        {
        }

        private void menuItem2_Click(object sender, EventArgs e)
        {
            Close();
        }

        private void menuItem1_Click(object sender, EventArgs e)
        {
            // When editing, this fresh App is dropped and the existing object is changed directly.
            App nuevo = new App();

            if (app != null)
            {
                nuevo = app;
            }

            if (exec.Text.Length > 0)
            {
                nuevo.Exec = exec.Text;
            }
            nuevo.Param = parametros.Text;
            if (icono.Text.Length > 0)
            {
                nuevo.Icon = icono.Text;
            }
            nuevo.Name = nombre.Text;
            nuevo.Categories = categorias.Text;
            nuevo.Title = titulo.Text;

            // The edited object is removed and then added back so AppDB registers the new values.
            // Afterwards the owner form rebuilds its category view, and it must implement
            // Editar_Nueva_Listener or the cast throws.
            AppDB.GetInstance().removeApp(nuevo);
            AppDB.GetInstance().addApp(nuevo);
            ((Editar_Nueva_Listener)Owner).LoadCategories();
            Close();
        }

        /// <summary>
        /// Rebuilds the tree from the distinct category names in AppDB, leaving out "all". Each
        /// node's Tag is its full path while Text shows only the last part.
        /// </summary>
        private void LoadCategories()
        {
            TreeNode node = null;

            Categories.Nodes.Clear();

            TreeNode child = null;
            List<string> cats = new List<string>();

            foreach (Category c in AppDB.GetInstance().categories.Values)
            {
                if (!cats.Contains(c.GetName()) && !c.GetName().Equals("all"))
                {
                    cats.Add(c.GetName());
                }
            }
            // Sorting groups a parent's entries together, and a root node is reused only while
            // consecutive paths share the same prefix.
            cats.Sort();
            foreach (string cat in cats)
            {
                int index = cat.IndexOf("/");
                if (index > 0)
                {
                    // For sorted "games", "games/cards", "games/dice": "games" makes a root, and
                    // both children reuse it because node.Text equals "games". A child with no
                    // plain parent entry creates its root here, tagged with the prefix.
                    if (node == null || node.Text != cat.Substring(0, index))
                    {
                        node = Categories.Nodes.Add(cat.Substring(0, index));
                        node.Tag = cat.Substring(0, index);
                    }
                    child = node.Nodes.Add(cat.Substring(index + 1));
                    child.Tag = cat;
                }
                else
                {
                    node = Categories.Nodes.Add(cat);
                    node.Tag = cat;
                }
            }
        }

        private void Editar_Nueva_Load(object sender, EventArgs e)
        {

        }

        private void Categories_AfterSelect(object sender, TreeViewEventArgs e)
        {
            
        }

        private void Categories_AfterSelect_1(object sender, TreeViewEventArgs e)
        {
        }

        private void addCategory(string s)
        {
            // Each comma-separated part is compared exactly, so "games" is added while only
            // "games/cards" is in the list.
            if (Array.IndexOf(categorias.Text.Split(','), s) >= 0)
            {
                return;
            }
            // With an empty list no comma is placed, so adding "games" first gives just "games".
            if (categorias.Text.Length > 0)
            {
                categorias.Text += ",";
            }
            categorias.Text += s;
        }

        private void removeCategory(string s)
        {
            // Rebuilds the list without every part equal to s, so removing "a" from "a,b,a" leaves
            // "b"; partial matches such as "games/cards" for "games" stay.
            string nuevo = "";
            foreach (string cat in categorias.Text.Split(','))
            {
                if (cat != s)
                {
                    if (nuevo.Length != 0)
                    {
                        nuevo += ",";
                    }
                    nuevo += cat;
                }
            }
            categorias.Text = nuevo;
        }

        private App app;

        /// <summary>
        /// Tags, not Text, are stored, so checking a child adds its full path such as
        /// "games/cards".
        /// </summary>
        private void Categories_AfterCheck(object sender, TreeViewEventArgs e)
        {
            if (!e.Node.Checked)
            {
                removeCategory(e.Node.Tag.ToString());
            }
            else
            {
                addCategory(e.Node.Tag.ToString());
            }
        }

        private void menuItem3_Click(object sender, EventArgs e)
        {
            // A child can be added only under a selected root. With a child selected nothing
            // happens, and with nothing selected a root is added instead. New nodes exist only in
            // the tree until they are checked and saved with the app.
            if (Categories.SelectedNode != null && Categories.SelectedNode.Parent == null)
            {
                string cat = Interaction.InputBox("Enter the new category name.", "New category", "", 0, 0);
                // An empty answer adds nothing, and that includes an empty result from a cancelled
                // InputBox.
                if (cat.Length == 0)
                {
                    return;
                }

                string fullcat = Categories.SelectedNode.Text + "/" + cat;
                TreeNode node = Categories.SelectedNode.Nodes.Add(cat);
                node.Tag = fullcat;
            }
            else
            {
                if (Categories.SelectedNode == null)
                {
                    string cat = Interaction.InputBox("Enter the new category name.", "New category", "", 0, 0);
                    if (cat.Length == 0)
                    {
                        return;
                    }
                    TreeNode node = Categories.Nodes.Add(cat);
                    node.Tag = cat;
                }
            }
        }

        private void SelectApp_Click_1(object sender, EventArgs e)
        {
            // The chosen file name replaces the box whatever ShowDialog returns.
            ThrottleConfig.OpenFileDialog fc = new ThrottleConfig.OpenFileDialog();
            fc.Filter = "*.exe,*.lnk";
            fc.ShowDialog();
            exec.Text = fc.FileName;
        }

        private void button1_Click_1(object sender, EventArgs e)
        {
            ThrottleConfig.OpenFileDialog fc = new ThrottleConfig.OpenFileDialog();
            fc.Filter = "*.ico,*.png";
            fc.ShowDialog();
            icono.Text = fc.FileName;
        }

        /// <summary>
        /// Adds a root regardless of the selection, tagged with its own name.
        /// </summary>
        private void menuItem4_Click(object sender, EventArgs e)
        {
            string cat = Interaction.InputBox("Enter the new category name.", "New category", "", 0, 0);
            if (cat.Length == 0)
            {
                return;
            }
            TreeNode node = Categories.Nodes.Add(cat);
            node.Tag = cat;
        }
    }
    /// <summary>
    /// The form that owns this dialog implements this, and menuItem1_Click calls it once the app is
    /// saved so the owner can rebuild its category list.
    /// </summary>
    public interface Editar_Nueva_Listener
    {
        void LoadCategories();
    }
}
