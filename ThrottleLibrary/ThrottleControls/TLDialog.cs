using System;
using System.Drawing;
using System.Windows.Forms;
using ThrottleControls.Controls;

namespace ThrottleControls.Dialog
{
    /// <summary>
    /// A form showing MainPanel across its width, scrolling when the panel is taller.
    /// </summary>
    public class TLDialog : Form
    {
        private TLVerticalPanel mainPanel = new TLVerticalPanel();
        private float scale;

        public TLDialog()
        {
            using (Graphics g = Graphics.FromHwnd(IntPtr.Zero))
            {
                scale = 96f / g.DpiX;
            }
            Controls.Add(mainPanel);
        }

        public TLVerticalPanel MainPanel
        {
            get { return mainPanel; }
        }

        /// <summary>
        /// 96 over the screen's dpi: a length meant for a 96 dpi screen divided by Scale gives
        /// pixels on this one.
        /// </summary>
        public new float Scale
        {
            get { return scale; }
        }

        protected override void OnLayout(LayoutEventArgs levent)
        {
            int w = ClientSize.Width;
            // Room for the vertical scroll bar when the panel is taller than the form.
            if (mainPanel.GetHeight(w) > ClientSize.Height) w -= SystemInformation.VerticalScrollBarWidth;
            mainPanel.SetBounds(AutoScrollPosition.X, AutoScrollPosition.Y, w, mainPanel.GetHeight(w));
            mainPanel.PerformLayout();
            base.OnLayout(levent);
        }
    }
}
