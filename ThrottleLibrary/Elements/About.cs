/*
 * The About window. The designer code builds the labels, the picture, a link and a single Close
 * menu item. On Load, the two text labels receive strings built from the static character arrays.
 * The Close item closes the form, and the link opens a web page through the shell.
 */
using System;
using System.Windows.Forms;
using System.Drawing;

namespace ThrottleLibrary.Elements
{
	public class About : System.Windows.Forms.Form
	{
		private  System.ComponentModel.IContainer components;
		private System.Windows.Forms.MainMenu mainMenu1;
		private System.Windows.Forms.PictureBox pictureBox1;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.Label TxtLnc;
		private System.Windows.Forms.Label TxtLnc2;
		private System.Windows.Forms.MenuItem menuItem1;
		private System.Windows.Forms.LinkLabel Link;
		
        static string s = "Made by Sam Sample\n(AKA SSample)";
        static string s2 = "This app is licensed for personal use only.\n\n"
                                                  + "If you got this app from a place diferent than it's author's thread it's illegal. "+
                                                  "Click the button to get a legal copy, it's for free.";

        /// <summary>
        /// Turned into a string in About_Load and shown in TxtLnc; arr2 likewise fills TxtLnc2.
        /// </summary>
        static char[] arr = new char[] {'T','h','i','s',' ','a','p','p',' ','i','s',' ','l','i','c','e','n','s','e','d',' ',
            'f','o','r',' ','p','e','r','s','o','n','a','l',' ','u','s','e',' ','o','n','l','y','.','\n','\n',
            'I','f',' ','y','o','u',' ','g','o','t',' ','t','h','i','s',' ','a','p','p',' ','f','r','o', 'm',' ', 
            'a', ' ', 'p', 'l', 'a', 'c', 'e', ' ', 'd', 'i', 'f', 'e', 'r', 'e', 'n', 't',' ', 't', 'h', 'a', 'n', 
            ' ', 'i', 't', '\'', 's', ' ', 'a', 'u', 't', 'h', 'o', 'r', '\'', 's',' ','t', 'h', 'r', 'e', 'a', 'd', 
            ' ', 'i', 't', '\'', 's',' ','i', 'l', 'l', 'e', 'g', 'a', 'l', '.',' ', 'C', 'l', 'i', 'c', 'k', ' ', 't', 'h', 'e', 
            ' ', 'b', 'u', 't', 't', 'o', 'n',' ','t', 'o', ' ', 'g', 'e', 't', ' ', 'a', ' ', 'l', 'e', 
            'g', 'a', 'l', ' ', 'c', 'o', 'p', 'y', ',',' ', 'i', 
            't', '\'', 's',' ', 'f', 'o', 'r', ' ', 'f', 'r', 'e', 'e', '.' };

        static char[] arr2 = new char[] { 'M', 'a', 'd', 'e', ' ', 'b', 'y', ' ', 'S', 'a', 'm',
            ' ', 'S', 'a', 'm', 'p', 'l', 'e', '\n', '(', 'A', 'K', 'A', ' ', 'S', 'S', 'a', 'm', 'p', 'l', 'e', ')' };
		
		/// <summary>
		/// Disposes the designer container only on an explicit Dispose, not from the finalizer,
		/// then lets Form release the rest.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}




        #region Windows Form Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(About));
            this.mainMenu1 = new System.Windows.Forms.MainMenu();
            this.menuItem1 = new System.Windows.Forms.MenuItem();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.label1 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.TxtLnc = new System.Windows.Forms.Label();
            this.TxtLnc2 = new System.Windows.Forms.Label();
            this.Link = new System.Windows.Forms.LinkLabel();
            this.SuspendLayout();
            // 
            // mainMenu1
            // 
            this.mainMenu1.MenuItems.Add(this.menuItem1);
            // 
            // menuItem1
            // 
            this.menuItem1.Text = "Close";
            this.menuItem1.Click += new System.EventHandler(this.menuItem1_Click);
            // 
            // pictureBox1
            // 
            this.pictureBox1.Image = ((System.Drawing.Image)(resources.GetObject("pictureBox1.Image")));
            this.pictureBox1.Location = new System.Drawing.Point(-17, 2);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(128, 128);
            this.pictureBox1.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            // 
            // label1
            // 
            this.label1.Font = new System.Drawing.Font("Arial", 14F, System.Drawing.FontStyle.Regular);
            this.label1.ForeColor = System.Drawing.Color.Navy;
            this.label1.Location = new System.Drawing.Point(95, 12);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(130, 42);
            this.label1.Text = "Throttle Launcher";
            // 
            // label2
            // 
            this.label2.Font = new System.Drawing.Font("Arial", 10F, System.Drawing.FontStyle.Regular);
            this.label2.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(0)))), ((int)(((byte)(0)))));
            this.label2.Location = new System.Drawing.Point(117, 54);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(92, 28);
            this.label2.Text = "Alpha 0.7 © ";
            // 
            // TxtLnc
            // 
            this.TxtLnc.Font = new System.Drawing.Font("Arial", 9F, System.Drawing.FontStyle.Regular);
            this.TxtLnc.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(0)))), ((int)(((byte)(0)))));
            this.TxtLnc.Location = new System.Drawing.Point(0, 133);
            this.TxtLnc.Name = "TxtLnc";
            this.TxtLnc.Size = new System.Drawing.Size(222, 132);
            this.TxtLnc.Text = "label3";
            // 
            // TxtLnc2
            // 
            this.TxtLnc2.Font = new System.Drawing.Font("Arial", 12F, System.Drawing.FontStyle.Regular);
            this.TxtLnc2.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(0)))), ((int)(((byte)(0)))));
            this.TxtLnc2.Location = new System.Drawing.Point(95, 71);
            this.TxtLnc2.Name = "TxtLnc2";
            this.TxtLnc2.Size = new System.Drawing.Size(130, 59);
            this.TxtLnc2.Text = "label3";
            // 
            // Link
            // 
            this.Link.Location = new System.Drawing.Point(95, 245);
            this.Link.Name = "Link";
            this.Link.Size = new System.Drawing.Size(130, 20);
            this.Link.TabIndex = 6;
            this.Link.Text = "Check for Updates";
            this.Link.Click += new System.EventHandler(this.Link_Click_1);
            // 
            // About
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.AutoScroll = true;
            this.ClientSize = new System.Drawing.Size(238, 295);
            this.Controls.Add(this.Link);
            this.Controls.Add(this.TxtLnc2);
            this.Controls.Add(this.TxtLnc);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.pictureBox1);
            this.Menu = this.mainMenu1;
            this.Name = "About";
            this.Text = "About";
            this.Load += new System.EventHandler(this.About_Load);
            this.ResumeLayout(false);

        }
        #endregion

        public About()
		{
			// Must run before Load so the labels exist when About_Load sets their text.
			this.InitializeComponent();
			
		}

        private void About_Load(object sender, EventArgs e)
        {
            // Replaces the "label3" placeholder text set by the designer.
            TxtLnc.Text = new string(arr);
            TxtLnc2.Text = new string(arr2);
        }

        private void menuItem1_Click(object sender, System.EventArgs e)
        {
            this.Close();
        }

        private void Link_Click_1(object sender, EventArgs e)
        {
            // Process.Start hands the fixed address to the shell, which opens it in the default
            // handler. The empty second argument passes no arguments.
            System.Diagnostics.Process.Start("http://launcher.example/", "");
        }

    }
}
