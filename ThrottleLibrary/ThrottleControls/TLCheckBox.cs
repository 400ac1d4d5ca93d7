using System;
using System.Windows.Forms;

namespace ThrottleControls.Controls
{
    public class TLCheckBox : TLControl
    {
        public TLCheckBox()
        {
            SetInner(new CheckBox());
            ((CheckBox)inner).CheckedChanged += new EventHandler(RaiseChanged);
        }

        /// <summary>
        /// "True" or "False", as the theme reads it back with bool.Parse; any other text shows
        /// unchecked.
        /// </summary>
        public override string Value
        {
            get { return ((CheckBox)inner).Checked.ToString(); }
            set { ((CheckBox)inner).Checked = string.Compare(value, "true", true) == 0; }
        }

        // The description wraps beside the box.
        public override int GetHeight(int width)
        {
            return Math.Max(base.GetHeight(width), TextHeight(width, 24));
        }
    }
}
