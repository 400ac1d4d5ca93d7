/*
 * Draws a horizontal line halfway down its height, between the left and right padding.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace ThrottleControls.Controls
{
    /// <summary>
    /// A thin line across the panel.
    /// </summary>
    public class TLSeparator : TLControl
    {
        public TLSeparator()
        {
            // The control repaints on every resize, so the line stays centred when the height
            // changes.
            SetStyle(ControlStyles.ResizeRedraw, true);
        }

        public override int GetHeight(int width)
        {
            return 5 + Padding.Vertical;
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            e.Graphics.DrawLine(SystemPens.ControlDark, Padding.Left, Height / 2, Width - Padding.Right, Height / 2);
        }
    }
}
