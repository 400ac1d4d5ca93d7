using System;
using System.Drawing;
using System.Windows.Forms;

namespace ThrottleControls
{
    /// <summary>
    /// Base of the setup dialog controls: a panel holding one standard control that fills it
    /// inside the padding. Value is the text the setup reads and writes; Changed is raised each
    /// time it changes, by the user or by setting Value.
    /// </summary>
    public class TLControl : Panel
    {
        protected Control inner;
        protected int innerHeight;

        public event EventHandler Changed;

        protected void SetInner(Control c)
        {
            inner = c;
            // The standard control's own height before it is made to fill the panel.
            innerHeight = c.Height;
            c.Dock = DockStyle.Fill;
            base.Controls.Add(c);
        }

        protected void RaiseChanged(object sender, EventArgs e)
        {
            if (Changed != null) Changed(this, EventArgs.Empty);
        }

        public virtual string Value
        {
            get { return Text; }
            set { Text = value; }
        }

        public int PaddingX
        {
            get { return Padding.Left; }
            set { Padding = new Padding(value, Padding.Top, value, Padding.Bottom); }
        }

        public int PaddingY
        {
            get { return Padding.Top; }
            set { Padding = new Padding(Padding.Left, value, Padding.Right, value); }
        }

        // The shown text goes to the inner control (label, check box, header).
        protected override void OnTextChanged(EventArgs e)
        {
            if (inner != null) inner.Text = Text;
            base.OnTextChanged(e);
        }

        /// <summary>
        /// Height needed at the given width: the inner control's own height plus the padding.
        /// </summary>
        public virtual int GetHeight(int width)
        {
            return innerHeight + Padding.Vertical;
        }

        /// <summary>
        /// Height of the text wrapped at the given width, less room kept beside it.
        /// </summary>
        protected int TextHeight(int width, int room)
        {
            return TextRenderer.MeasureText(Text, Font, new Size(Math.Max(1, width - Padding.Horizontal - room), int.MaxValue), TextFormatFlags.WordBreak).Height + Padding.Vertical;
        }
    }
}
