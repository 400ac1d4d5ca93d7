using System;
using System.Drawing;
using System.Windows.Forms;

namespace ThrottleControls.Controls
{
    /// <summary>
    /// Shows its value on a button; pressing it raises Clicked so the owner can edit the value
    /// in a dialog of its own.
    /// </summary>
    public class TLAdvancedInput : TLControl
    {
        public event MouseEventHandler Clicked;

        public TLAdvancedInput()
        {
            Button b = new Button();
            b.TextAlign = ContentAlignment.MiddleLeft;
            b.UseMnemonic = false;
            b.Click += new EventHandler(b_Click);
            SetInner(b);
            inner.TextChanged += new EventHandler(RaiseChanged);
        }

        private void b_Click(object sender, EventArgs e)
        {
            if (Clicked != null) Clicked(this, new MouseEventArgs(MouseButtons.Left, 1, 0, 0, 0));
        }

        public override string Value
        {
            get { return inner.Text; }
            set { inner.Text = value; }
        }
    }
}
