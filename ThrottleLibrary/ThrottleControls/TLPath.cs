/*
 * Keeps the path in a text box filling the panel beside a 30-pixel "..." button. Pressing the
 * button raises OpenPathDialog so the owner can set Value, and any text change raises Changed.
 */
using System;
using System.Windows.Forms;

namespace ThrottleControls.Controls
{
    /// <summary>
    /// A path box with a "..." button that raises OpenPathDialog.
    /// </summary>
    public class TLPath : TLControl
    {
        public event EventHandler OpenPathDialog;

        public TLPath()
        {
            SetInner(new TextBox());
            inner.TextChanged += new EventHandler(RaiseChanged);
            Button b = new Button();
            b.Text = "...";
            b.Width = 30;
            b.Dock = DockStyle.Right;
            b.Click += new EventHandler(b_Click);
            // The row is as tall as the taller of box and button, since GetHeight uses
            // innerHeight.
            innerHeight = Math.Max(innerHeight, b.Height);
            base.Controls.Add(b);
        }

        private void b_Click(object sender, EventArgs e)
        {
            if (OpenPathDialog != null) OpenPathDialog(this, EventArgs.Empty);
        }

        public override string Value
        {
            get { return inner.Text; }
            set { inner.Text = value; }
        }
    }
}
