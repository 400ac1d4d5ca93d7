/*
 * Builds a borderless form whose only content is a centred label, filling the client area, that
 * shows a loading message.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace ThrottleConfig
{
    /// <summary>
    /// Splash shown by ThrottleConfig while it loads; ThrottleConfig_Load closes it.
    /// </summary>
    public class Popup : System.Windows.Forms.Form
    {
        private System.Windows.Forms.Label label1;

        public Popup()
        {
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            this.label1 = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.label1.Font = new System.Drawing.Font("Arial", 12F, System.Drawing.FontStyle.Regular);
            this.label1.Name = "label1";
            this.label1.Text = "Loading ThrottleConfig...";
            this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // Popup
            // 
            this.ClientSize = new System.Drawing.Size(240, 268);
            this.Controls.Add(this.label1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Name = "Popup";
            this.Text = "ThrottleConfig";
            this.ResumeLayout(false);
        }
    }
}
