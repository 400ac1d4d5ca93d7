using System;
using System.Globalization;
using System.Windows.Forms;

namespace ThrottleControls.Controls
{
    public class TLNumber : TLControl
    {
        private int precision = 1;

        public TLNumber()
        {
            SetInner(new NumericUpDown());
            ((NumericUpDown)inner).ValueChanged += new EventHandler(RaiseChanged);
        }

        private NumericUpDown Num
        {
            get { return (NumericUpDown)inner; }
        }

        /// <summary>
        /// Steps per unit: 1 gives whole numbers, 100 gives steps of 0.01.
        /// </summary>
        public int Precision
        {
            get { return precision; }
            set
            {
                precision = value;
                Num.DecimalPlaces = (int)Math.Round(Math.Log10(value));
                Num.Increment = 1m / value;
            }
        }

        public float Min
        {
            get { return (float)Num.Minimum; }
            set { Num.Minimum = (decimal)value; }
        }

        public float Max
        {
            get { return (float)Num.Maximum; }
            set { Num.Maximum = (decimal)value; }
        }

        /// <summary>
        /// Written and read with "." as the decimal separator; a value outside Min..Max is brought
        /// to the nearest bound.
        /// </summary>
        public override string Value
        {
            get { return Num.Value.ToString(CultureInfo.InvariantCulture); }
            set { Num.Value = Math.Max(Num.Minimum, Math.Min(Num.Maximum, decimal.Parse(value, CultureInfo.InvariantCulture))); }
        }
    }
}
