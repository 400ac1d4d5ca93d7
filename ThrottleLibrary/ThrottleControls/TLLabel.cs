using System;
using System.Windows.Forms;

namespace ThrottleControls.Controls
{
    public class TLLabel : TLControl
    {
        public TLLabel()
        {
            SetInner(new Label());
        }

        // Long descriptions wrap onto as many lines as they need.
        public override int GetHeight(int width)
        {
            return TextHeight(width, 0);
        }
    }
}
