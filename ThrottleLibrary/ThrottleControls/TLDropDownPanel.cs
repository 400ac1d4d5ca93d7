using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace ThrottleControls.Controls
{
    /// <summary>
    /// A group under a header button: pressing the header folds or unfolds the group. The
    /// panel's Font is the header's; the controls in the group keep the default font.
    /// </summary>
    public class TLDropDownPanel : TLControl
    {
        private TLVerticalPanel body = new TLVerticalPanel();
        private bool expanded = true;

        public TLDropDownPanel()
        {
            Button header = new Button();
            header.TextAlign = ContentAlignment.MiddleLeft;
            header.UseMnemonic = false;
            header.Click += new EventHandler(header_Click);
            inner = header;
            base.Controls.Add(header);
            body.Font = Control.DefaultFont;
            base.Controls.Add(body);
        }

        public new List<TLControl> Controls
        {
            get { return body.Controls; }
        }

        public void Add(TLControl c)
        {
            body.Add(c);
        }

        private int HeaderHeight(int w)
        {
            return Math.Max(23, TextRenderer.MeasureText(Text, Font, new Size(Math.Max(1, w), int.MaxValue), TextFormatFlags.WordBreak).Height + 8);
        }

        public override int GetHeight(int width)
        {
            int w = width - Padding.Horizontal;
            return HeaderHeight(w) + (expanded ? body.GetHeight(w) : 0) + Padding.Vertical;
        }

        protected override void OnLayout(LayoutEventArgs levent)
        {
            int w = Width - Padding.Horizontal, h = HeaderHeight(w);
            inner.SetBounds(Padding.Left, Padding.Top, w, h);
            body.Visible = expanded;
            body.SetBounds(Padding.Left, Padding.Top + h, w, body.GetHeight(w));
            body.PerformLayout();
        }

        private void header_Click(object sender, EventArgs e)
        {
            expanded = !expanded;
            // Every group below moves, so the whole dialog is laid out again.
            if (TopLevelControl != null) TopLevelControl.PerformLayout();
        }
    }
}
