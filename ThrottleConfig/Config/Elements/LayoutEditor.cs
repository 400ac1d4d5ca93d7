using System;
using System.Collections;
using System.Windows.Forms;

namespace Config.Elements
{
    /// <summary>
    /// Layout editor of one setup: its pages, their rows and the rows' elements (and the footer's),
    /// read from config.xml by Config.loadConfig. Elements can be moved up and down or deleted;
    /// Save writes the layout back to config.xml.
    /// </summary>
    public class LayoutEditor : System.Windows.Forms.Form
    {
        /// <summary>
        /// The form that opened the editor; it comes back to the front when the editor closes.
        /// </summary>
        public Form opener;
        private Config config;

        private System.Windows.Forms.MainMenu mainMenu1;
        private System.Windows.Forms.MenuItem menuItem1;
        private System.Windows.Forms.MenuItem menuItem2;
        private System.Windows.Forms.MenuItem menuItem3;
        private System.Windows.Forms.MenuItem menuItem4;
        private System.Windows.Forms.MenuItem menuItem5;
        private System.Windows.Forms.MenuItem menuItem6;
        private System.Windows.Forms.TreeView Tree;

        public LayoutEditor(string setup)
        {
            InitializeComponent();
            config = new Config(setup + "\\config.xml");
            config.loadConfig();
            LoadLayout();
        }

        private void InitializeComponent()
        {
            this.mainMenu1 = new System.Windows.Forms.MainMenu();
            this.menuItem1 = new System.Windows.Forms.MenuItem();
            this.menuItem2 = new System.Windows.Forms.MenuItem();
            this.menuItem3 = new System.Windows.Forms.MenuItem();
            this.menuItem4 = new System.Windows.Forms.MenuItem();
            this.menuItem5 = new System.Windows.Forms.MenuItem();
            this.menuItem6 = new System.Windows.Forms.MenuItem();
            this.Tree = new System.Windows.Forms.TreeView();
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
            this.menuItem2.MenuItems.Add(this.menuItem3);
            this.menuItem2.MenuItems.Add(this.menuItem4);
            this.menuItem2.MenuItems.Add(this.menuItem5);
            this.menuItem2.MenuItems.Add(this.menuItem6);
            this.menuItem2.Text = "Menu";
            // 
            // menuItem3
            // 
            this.menuItem3.Text = "Up";
            this.menuItem3.Click += new System.EventHandler(this.menuItem3_Click);
            // 
            // menuItem4
            // 
            this.menuItem4.Text = "Down";
            this.menuItem4.Click += new System.EventHandler(this.menuItem4_Click);
            // 
            // menuItem5
            // 
            this.menuItem5.Text = "Delete";
            this.menuItem5.Click += new System.EventHandler(this.menuItem5_Click);
            // 
            // menuItem6
            // 
            this.menuItem6.Text = "Exit";
            this.menuItem6.Click += new System.EventHandler(this.menuItem6_Click);
            // 
            // Tree
            // 
            this.Tree.Dock = System.Windows.Forms.DockStyle.Fill;
            this.Tree.HideSelection = false;
            this.Tree.Name = "Tree";
            // 
            // LayoutEditor
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.ClientSize = new System.Drawing.Size(240, 268);
            this.Controls.Add(this.Tree);
            this.Menu = this.mainMenu1;
            this.Name = "LayoutEditor";
            this.Text = "Setup editor";
            this.Closed += new System.EventHandler(this.LayoutEditor_Closed);
            this.ResumeLayout(false);
        }

        /// <summary>
        /// Pages with their rows and elements, then the footer's elements under a "footer" node.
        /// Each node's Tag is its model object.
        /// </summary>
        private void LoadLayout()
        {
            Tree.Nodes.Clear();
            foreach (Page p in config.pages)
            {
                TreeNode pn = Tree.Nodes.Add(p.ToString());
                pn.Tag = p;
                foreach (Row r in p.rows)
                    AddRow(pn.Nodes, r, r.ToString());
            }
            if (config.footer.elementos.Count > 0)
                AddRow(Tree.Nodes, config.footer, "footer");
            Tree.ExpandAll();
        }

        private void AddRow(TreeNodeCollection nodes, Row r, string text)
        {
            TreeNode rn = nodes.Add(text);
            rn.Tag = r;
            foreach (Elemento e in r.elementos)
                rn.Nodes.Add(e.ToString()).Tag = e;
        }

        /// <summary>
        /// The model list that holds the node's object: the pages, a page's rows or a row's
        /// elements. The footer node itself sits in none.
        /// </summary>
        private IList ListOf(TreeNode node)
        {
            if (node.Parent == null)
                return node.Tag is Footer ? null : config.pages;
            if (node.Parent.Tag is Page)
                return ((Page)node.Parent.Tag).rows;
            return ((Row)node.Parent.Tag).elementos;
        }

        /// <summary>
        /// Moves the selected item by delta places within its list, and its node with it (the
        /// footer node is last, so node and list indexes match).
        /// </summary>
        private void MoveSelected(int delta)
        {
            TreeNode node = Tree.SelectedNode;
            if (node == null || ListOf(node) == null)
                return;
            IList list = ListOf(node);
            int i = list.IndexOf(node.Tag);
            if (i + delta < 0 || i + delta >= list.Count)
                return;
            list.RemoveAt(i);
            list.Insert(i + delta, node.Tag);
            TreeNodeCollection nodes = node.Parent == null ? Tree.Nodes : node.Parent.Nodes;
            nodes.Remove(node);
            nodes.Insert(i + delta, node);
            Tree.SelectedNode = node;
        }

        private void menuItem3_Click(object sender, EventArgs e)
        {
            MoveSelected(-1);
        }

        private void menuItem4_Click(object sender, EventArgs e)
        {
            MoveSelected(1);
        }

        private void menuItem5_Click(object sender, EventArgs e)
        {
            TreeNode node = Tree.SelectedNode;
            if (node == null || ListOf(node) == null)
                return;
            ListOf(node).Remove(node.Tag);
            node.Remove();
        }

        private void menuItem1_Click(object sender, EventArgs e)
        {
            config.save().Save(config.configpath);
            Close();
        }

        private void menuItem6_Click(object sender, EventArgs e)
        {
            Close();
        }

        private void LayoutEditor_Closed(object sender, EventArgs e)
        {
            if (opener != null)
                opener.Activate();
        }
    }
}
