namespace ThrottleLibrary
{
    partial class Editar_Nueva
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.mainMenu1 = new System.Windows.Forms.MainMenu();
            this.menuItem1 = new System.Windows.Forms.MenuItem();
            this.menuItem2 = new System.Windows.Forms.MenuItem();
            this.nombre = new System.Windows.Forms.TextBox();
            this.categorias = new System.Windows.Forms.TextBox();
            this.titulo = new System.Windows.Forms.TextBox();
            this.label6 = new System.Windows.Forms.Label();
            this.parametros = new System.Windows.Forms.TextBox();
            this.button1 = new System.Windows.Forms.Button();
            this.icono = new System.Windows.Forms.TextBox();
            this.SelectApp = new System.Windows.Forms.Button();
            this.exec = new System.Windows.Forms.TextBox();
            this.label8 = new System.Windows.Forms.Label();
            this.label7 = new System.Windows.Forms.Label();
            this.label5 = new System.Windows.Forms.Label();
            this.label4 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.Categories = new System.Windows.Forms.TreeView();
            this.contextMenu1 = new System.Windows.Forms.ContextMenu();
            this.menuItem3 = new System.Windows.Forms.MenuItem();
            this.menuItem4 = new System.Windows.Forms.MenuItem();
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
            // nombre
            // 
            this.nombre.Location = new System.Drawing.Point(172, 2);
            this.nombre.Name = "nombre";
            this.nombre.Size = new System.Drawing.Size(62, 21);
            this.nombre.TabIndex = 40;
            // 
            // categorias
            // 
            this.categorias.Location = new System.Drawing.Point(0, 139);
            this.categorias.Name = "categorias";
            this.categorias.Size = new System.Drawing.Size(53, 21);
            this.categorias.TabIndex = 38;
            this.categorias.Visible = false;
            // 
            // titulo
            // 
            this.titulo.Location = new System.Drawing.Point(59, 3);
            this.titulo.Name = "titulo";
            this.titulo.Size = new System.Drawing.Size(70, 21);
            this.titulo.TabIndex = 39;
            // 
            // label6
            // 
            this.label6.Location = new System.Drawing.Point(4, 116);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(49, 20);
            this.label6.Text = "Cats";
            // 
            // parametros
            // 
            this.parametros.Location = new System.Drawing.Point(59, 61);
            this.parametros.Name = "parametros";
            this.parametros.Size = new System.Drawing.Size(176, 21);
            this.parametros.TabIndex = 37;
            // 
            // button1
            // 
            this.button1.Location = new System.Drawing.Point(209, 87);
            this.button1.Name = "button1";
            this.button1.Size = new System.Drawing.Size(26, 22);
            this.button1.TabIndex = 36;
            this.button1.Text = "...";
            this.button1.Click += new System.EventHandler(this.button1_Click_1);
            // 
            // icono
            // 
            this.icono.Location = new System.Drawing.Point(59, 88);
            this.icono.Name = "icono";
            this.icono.Size = new System.Drawing.Size(144, 21);
            this.icono.TabIndex = 35;
            // 
            // SelectApp
            // 
            this.SelectApp.Location = new System.Drawing.Point(209, 34);
            this.SelectApp.Name = "SelectApp";
            this.SelectApp.Size = new System.Drawing.Size(26, 22);
            this.SelectApp.TabIndex = 34;
            this.SelectApp.Text = "...";
            this.SelectApp.Click += new System.EventHandler(this.SelectApp_Click_1);
            // 
            // exec
            // 
            this.exec.Location = new System.Drawing.Point(59, 34);
            this.exec.Name = "exec";
            this.exec.Size = new System.Drawing.Size(144, 21);
            this.exec.TabIndex = 33;
            // 
            // label8
            // 
            this.label8.Location = new System.Drawing.Point(135, 3);
            this.label8.Name = "label8";
            this.label8.Size = new System.Drawing.Size(49, 20);
            this.label8.Text = "Name";
            // 
            // label7
            // 
            this.label7.Location = new System.Drawing.Point(4, 5);
            this.label7.Name = "label7";
            this.label7.Size = new System.Drawing.Size(49, 20);
            this.label7.Text = "Title";
            // 
            // label5
            // 
            this.label5.Location = new System.Drawing.Point(4, 63);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(59, 20);
            this.label5.Text = "Params";
            // 
            // label4
            // 
            this.label4.Location = new System.Drawing.Point(4, 90);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(59, 20);
            this.label4.Text = "Icon";
            // 
            // label3
            // 
            this.label3.Location = new System.Drawing.Point(4, 36);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(59, 20);
            this.label3.Text = "Exec";
            // 
            // Categories
            // 
            this.Categories.CheckBoxes = true;
            this.Categories.ContextMenu = this.contextMenu1;
            this.Categories.Indent = 35;
            this.Categories.Location = new System.Drawing.Point(59, 116);
            this.Categories.Name = "Categories";
            this.Categories.Size = new System.Drawing.Size(175, 143);
            this.Categories.TabIndex = 47;
            this.Categories.AfterCheck += new System.Windows.Forms.TreeViewEventHandler(this.Categories_AfterCheck);
            this.Categories.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.Categories_AfterSelect_1);
            // 
            // contextMenu1
            // 
            this.contextMenu1.MenuItems.Add(this.menuItem3);
            this.contextMenu1.MenuItems.Add(this.menuItem4);
            // 
            // menuItem3
            // 
            this.menuItem3.Text = "Add child category";
            this.menuItem3.Click += new System.EventHandler(this.menuItem3_Click);
            // 
            // menuItem4
            // 
            this.menuItem4.Text = "Add root category";
            this.menuItem4.Click += new System.EventHandler(this.menuItem4_Click);
            // 
            // Editar_Nueva
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.AutoScroll = true;
            this.ClientSize = new System.Drawing.Size(240, 268);
            this.Controls.Add(this.Categories);
            this.Controls.Add(this.nombre);
            this.Controls.Add(this.categorias);
            this.Controls.Add(this.titulo);
            this.Controls.Add(this.label6);
            this.Controls.Add(this.parametros);
            this.Controls.Add(this.button1);
            this.Controls.Add(this.icono);
            this.Controls.Add(this.SelectApp);
            this.Controls.Add(this.exec);
            this.Controls.Add(this.label8);
            this.Controls.Add(this.label7);
            this.Controls.Add(this.label5);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.label3);
            this.Menu = this.mainMenu1;
            this.Name = "Editar_Nueva";
            this.Text = "Edit App";
            this.Load += new System.EventHandler(this.Editar_Nueva_Load);
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.MainMenu mainMenu1;
        private System.Windows.Forms.TextBox nombre;
        private System.Windows.Forms.TextBox categorias;
        private System.Windows.Forms.TextBox titulo;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.TextBox parametros;
        private System.Windows.Forms.Button button1;
        private System.Windows.Forms.TextBox icono;
        private System.Windows.Forms.Button SelectApp;
        private System.Windows.Forms.TextBox exec;
        private System.Windows.Forms.Label label8;
        private System.Windows.Forms.Label label7;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.MenuItem menuItem1;
        private System.Windows.Forms.MenuItem menuItem2;
        private System.Windows.Forms.TreeView Categories;
        private System.Windows.Forms.ContextMenu contextMenu1;
        private System.Windows.Forms.MenuItem menuItem3;
        private System.Windows.Forms.MenuItem menuItem4;

    }
}
