/*
 * Keeps its own list of TLControls beside the base Controls collection, and GetHeight and OnLayout
 * both walk it in the order added.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace ThrottleControls.Controls
{
    /// <summary>
    /// Stacks its controls top to bottom in the order added, each as wide as the panel.
    /// </summary>
    public class TLVerticalPanel : TLControl
    {
        private List<TLControl> controls = new List<TLControl>();

        public new List<TLControl> Controls
        {
            get { return controls; }
        }

        public void Add(TLControl c)
        {
            controls.Add(c);
            // Both lists get the control: the typed list drives sizing, the base collection shows
            // it.
            base.Controls.Add(c);
        }

        public override int GetHeight(int width)
        {
            int h = Padding.Vertical;
            foreach (TLControl c in controls)
            {
                h += c.GetHeight(width - Padding.Horizontal);
            }
            return h;
        }

        protected override void OnLayout(LayoutEventArgs levent)
        {
            int y = Padding.Top, w = Width - Padding.Horizontal;
            foreach (TLControl c in controls)
            {
                // Each child takes the height it asks for at this width and lays out its own
                // children before the next child goes below it.
                int h = c.GetHeight(w);
                c.SetBounds(Padding.Left, y, w, h);
                c.PerformLayout();
                y += h;
            }
        }
    }
}
