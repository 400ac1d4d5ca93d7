using System;
using System.Windows.Forms;

namespace ThrottleControls.Controls
{
    public class TLComboBox : TLControl
    {
        public TLComboBox()
        {
            ComboBox cb = new ComboBox();
            cb.DropDownStyle = ComboBoxStyle.DropDownList;
            cb.SelectedIndexChanged += new EventHandler(RaiseChanged);
            SetInner(cb);
        }

        /// <summary>
        /// The item's text becomes an entry; a separator adds nothing to a drop-down list.
        /// </summary>
        public void Add(TLControl item)
        {
            if (!(item is TLSeparator))
            {
                ((ComboBox)inner).Items.Add(item.Text);
            }
        }

        /// <summary>
        /// The selected entry's text; a value that is no entry leaves nothing selected.
        /// </summary>
        public override string Value
        {
            get { object o = ((ComboBox)inner).SelectedItem; return o != null ? (string)o : ""; }
            set { ((ComboBox)inner).SelectedIndex = ((ComboBox)inner).Items.IndexOf(value); }
        }
    }
}
