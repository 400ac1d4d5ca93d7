/*
 * A single text box holds Value; each edit, or setting Value, raises Changed.
 */
using System;
using System.Windows.Forms;

namespace ThrottleControls.Controls
{
    public class TLTextBox : TLControl
    {
        public TLTextBox()
        {
            SetInner(new TextBox());
            inner.TextChanged += new EventHandler(RaiseChanged);
        }

        public override string Value
        {
            get { return inner.Text; }
            set { inner.Text = value; }
        }
    }
}
