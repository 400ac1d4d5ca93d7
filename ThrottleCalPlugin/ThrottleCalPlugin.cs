/*
 * Draws a month calendar as a five-week grid under a month-and-year title and a row of weekday
 * initials, marking days with appointments in red and boxing today in green. Each paint renders
 * into an off-screen bitmap, queries the Pocket Outlook appointments for the 35 days shown and
 * records the grid's first date. Touch handlers use that date to turn a tap on a cell into a
 * launch of the calendar app for that day. A long horizontal swipe moves one month and a long
 * vertical swipe moves one year. Hiding the control, or any change to the appointment list,
 * disposes the session and the bitmap, which are then rebuilt on demand.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;
using System.Diagnostics;
using ThrottleLauncher.PluginFrameWork;
using Microsoft.WindowsMobile.PocketOutlook;

namespace ThrottleCalPlugin {
    public class ThrottleCalPlugin : RowPlugin {
        /// <summary>
        /// Created by GetOL on first use and disposed by ClearBuffers, so it is null whenever the
        /// control is hidden.
        /// </summary>
        OutlookSession ol = null;
        public enum DateStatus {
            Nothing,
            Events
        }
        public enum Appear {
            none = 0x00,
            top = -1,
            bottom = 1,
            left = -2,
            right = 2
        }
        Appear effect = Appear.none;
        /// <summary>
        /// Where the current gesture began, in control coordinates; a completed swipe resets it to
        /// Point.Empty.
        /// </summary>
        Point mousedown = Point.Empty;
        public bool drag = false;
        /// <summary>
        /// Set once a swipe has changed the shown month or year, so the rest of that gesture
        /// changes nothing more.
        /// </summary>
        public bool dragged = false;
        /// <summary>
        /// Program started on a tap; Init replaces it with the "app" argument when one is given.
        /// </summary>
        public string launch = "poutlook";
        Bitmap backbuffer = null;

        /// <summary>
        /// Any day of the month being shown; only its month and year are used for drawing.
        /// </summary>
        DateTime currentDate = DateTime.Now;
        /// <summary>
        /// First date in the grid as of the last paint, which is the cell index 0 that taps are
        /// counted from.
        /// </summary>
        DateTime startDate = DateTime.Now;

        int marginx = 10;
        int marginy = 10;
        int extratop = 12;

        private System.ComponentModel.IContainer components = null;

        public ThrottleCalPlugin() {
            // Screens wider than 320 pixels double every margin, e.g. marginx goes from 10 to 20.
            int f = Screen.PrimaryScreen.WorkingArea.Width > 320 ? 2 : 1;
            marginx *= f;
            marginy *= f;
            extratop *= f;
            InitializeComponent();
            this.MouseMove += new MouseEventHandler(ThrottleCalPlugin_MouseMove);
            this.ShowEvent += new VisibilityChangeEvent(ThrottleCalPlugin_ShowEvent);
            this.HideEvent += new VisibilityChangeEvent(ThrottleCalPlugin_HideEvent);
            this.MouseDown += new MouseEventHandler(ThrottleCalPlugin_MouseDown);
            this.MouseUp += new MouseEventHandler(ThrottleCalPlugin_MouseUp);
        }

        /// <summary>
        /// Maps a point to a cell index counted row by row from the first day cell, using the same
        /// cell size as CalendarForDate; the weekday row gives negative values.
        /// </summary>
        private int GetRelativeDayNumberForPoint(Point e) {
            float wi = (this.Width - 2 * marginx) / 7;
            float hi = (this.Height - 2 * marginy - extratop) / 6;
            int relx = (int)((e.X - marginx) / wi);
            int rely = (int)((e.Y - marginy - extratop) / hi);
            // Row 0 of the grid is the weekday header, so day cells start at row 1; a tap at x=50,
            // y=100 with wi=31 and hi=27 gives relx 1, rely 2, index 8.
            return ((rely - 1) * 7) + relx;
        }

        void ThrottleCalPlugin_MouseUp(object sender, MouseEventArgs e) {
            // A release more than 12 pixels from the press on either axis counts as a drag, even
            // if MouseMove never flagged one.
            if (Math.Abs(e.X - mousedown.X) > 12 || Math.Abs(e.Y - mousedown.Y) > 12) drag = true;
            if (drag) {
                drag = false;
                return;
            }
            int pos = GetRelativeDayNumberForPoint(new Point(e.X, e.Y));
            // Only indexes 0 to 34 are day cells (5 rows of 7), and press and release must fall in
            // the same cell, so sliding between cells launches nothing.
            if (pos >= 0 && pos < 35 && pos == GetRelativeDayNumberForPoint(mousedown)) {
                Debug.WriteLine("EXEC: " + launch + " calendar -d" + startDate.AddDays(pos).ToString("yyyyMMdd") + " -vd");
                // For index 8 with a startDate of 27 April 2025 this passes "calendar -d20250505
                // -vd".
                Process.Start(launch, "calendar -d" + startDate.AddDays(pos).ToString("yyyyMMdd") + " -vd");
            }
        }

        void ThrottleCalPlugin_MouseDown(object sender, MouseEventArgs e) {
            drag = false;
            dragged = false;
            mousedown = new Point(e.X, e.Y);
        }

        /// <summary>
        /// Frees the Outlook session and the bitmap while hidden; the next paint and query create
        /// them again.
        /// </summary>
        void ThrottleCalPlugin_HideEvent() {
            ClearBuffers();
        }

        private void ClearBuffers() {
            if (ol != null) {
                ol.Dispose();
                ol = null;
            }
            if (backbuffer != null) {
                backbuffer.Dispose();
                backbuffer = null;
            }
        }
        void ThrottleCalPlugin_ShowEvent() {

        }

        void ThrottleCalPlugin_MouseMove(object sender, MouseEventArgs e) {
            // Once a swipe has changed the month or year, later moves in the same gesture are
            // ignored until the next MouseDown clears dragged. Moves with no button down (a mouse
            // passing over; a touch screen sends none) are no swipe.
            if (dragged || e.Button == MouseButtons.None) return;
            // Any move beyond 12 pixels marks the gesture as a drag, so MouseUp will not treat it
            // as a tap.
            if (Math.Abs(e.X - mousedown.X) > 12 || Math.Abs(e.Y - mousedown.Y) > 12)
                drag = true;
            // Moving left gives +1 and moving right gives -1, so swiping left shows the next
            // month.
            int rel = -Math.Sign(e.X - mousedown.X);
            // Horizontal travel is checked first, so a diagonal swipe past 60% of the width
            // changes the month, not the year.
            if (Math.Abs(e.X - mousedown.X) > this.Width * 0.6) {
                dragged = true;
                mousedown = Point.Empty;
                currentDate = currentDate.AddMonths(rel);
                Refresh();
                return;
            }
            else if (Math.Abs(e.Y - mousedown.Y) > this.Height * 0.6) {
                // Swiping up gives +1 and shows the next year.
                rel = -Math.Sign(e.Y - mousedown.Y);
                dragged = true;
                mousedown = Point.Empty;
                currentDate = currentDate.AddYears(rel);
                Refresh();
                return;
            }
        }

        public override void Init(Dictionary<string, string> arguments) {
            base.Init(arguments);
            if (arguments.ContainsKey("app"))
                this.launch = arguments["app"];
        }

        protected override void OnPaintBackground(PaintEventArgs e) {
            // disabled - we do all at OnPaint for double buffer capability
        }

        /// <summary>
        /// Draws the title, the weekday initials, the grid lines and 35 day cells into g, and
        /// returns the date of the first cell.
        /// </summary>
        private DateTime CalendarForDate(Graphics g, DateTime currentDate) {
            DateTime ret;
            /* separate sizes */
            int realw = this.Width - 2 * marginx;
            int realh = this.Height - 2 * marginy - extratop;
            float wi = realw / 7;
            float hi = realh / 6;

            // The array starts on Sunday, so on Monday-first cultures each header column k is
            // shifted by one and wraps from 7 back to 0; any other first day keeps Sunday order.
            string[] names = DateTimeFormatInfo.CurrentInfo.AbbreviatedDayNames;
            StringFormat sf = new StringFormat(StringFormatFlags.NoClip);
            sf.Alignment = StringAlignment.Center;
            sf.LineAlignment = StringAlignment.Near;
            /* draw header with names of weekday */
            string monthname = DateTimeFormatInfo.CurrentInfo.MonthNames[currentDate.Month - 1];
            // Capitalises the first letter, since some cultures give month names in lower case.
            monthname = char.ToUpper(monthname[0]) + monthname.Substring(1);
            using (Font font = new Font(FontFamily.GenericSansSerif, 13, FontStyle.Bold))
            using (SolidBrush brush = new SolidBrush(Color.White))
                g.DrawString(monthname + " - " + (currentDate.Year),
                        font,
                        brush,
                        new RectangleF(0, 0, Screen.PrimaryScreen.WorkingArea.Width, extratop),
                        sf);
            sf.LineAlignment = StringAlignment.Center;
            for (int i = 0; i < 7; i++) {
                int k = i;
                if (DateTimeFormatInfo.CurrentInfo.FirstDayOfWeek == DayOfWeek.Monday) {
                    k = k + 1;
                    if (k > 6) k = 0;
                }
                using (Font font = new Font(FontFamily.GenericSansSerif, 12, FontStyle.Bold))
                using (SolidBrush brush = new SolidBrush(Color.White))
                    g.DrawString("" + names[k].ToUpper()[0],
                    font,
                        brush,
                        new RectangleF(marginx + wi * i, marginy + extratop, wi, hi),
                        sf);
            }
            /* draw vertical weekday separators */
            for (int i = 1; i < 7; i++) {
                int w = (int)(marginx + i * wi);
                using (Pen pen = new Pen(Color.White))
                    g.DrawLine(pen, w, marginy + extratop, w, realh + marginy + extratop);
            }
            /* draw horizontal separator */
            using (Pen pen = new Pen(Color.White))
                g.DrawLine(pen, marginx, (int)(marginy + hi + extratop), realw + marginx, (int)(marginy + hi + extratop));
            /* write the days */
            DateTime date = new DateTime(currentDate.Year, currentDate.Month, 1, 0, 0, 0);
            int l = 0;
            // Steps back from the 1st to the start of its week; at most six steps are needed, and
            // the counter caps the loop at ten.
            while (l++ < 10 && date.DayOfWeek != DateTimeFormatInfo.CurrentInfo.FirstDayOfWeek) {
                date = date.AddDays(-1);
            }
            ret = date;
            // The 35-day query matches the 35 cells drawn; it is sorted by start time ascending
            // because AppointmentsForDate scans it with a cursor that only moves forward.
            AppointmentCollection ac = GetDateRangeInfo(date, date.AddDays(35));
            ac.Sort("Start", false);
            int start = 0;
            // Row 0 holds the weekday initials, so the days fill rows 1 to 5.
            for (int j = 1; j < 6; j++) {
                for (int i = 0; i < 7; i++) {
                    // Days of the shown month are drawn bold at size 10, and days of the months
                    // before and after are drawn regular at size 9.
                    using (Font font = new Font(FontFamily.GenericSansSerif, (date.Month == currentDate.Month ? 10 : 9), (date.Month == currentDate.Month ? FontStyle.Bold : FontStyle.Regular)))
                    using (SolidBrush brush = new SolidBrush(AppointmentsForDate(ac, out start, start, date) ? Color.Red : Color.White))
                        g.DrawString("" + date.Day,
                        font,
                            brush,
                            new RectangleF(marginx + wi * i, marginy + hi * j + extratop, wi, hi),
                            sf);
                    // Comparing short date strings ignores the time of day when finding today.
                    if (date.ToShortDateString() == DateTime.Now.ToShortDateString())
                        using (Pen pen = new Pen(Color.Green))
                            g.DrawRectangle(pen,
                            new Rectangle((int)(marginx + wi * i), (int)(marginy + hi * j + extratop), (int)wi, (int)hi));
                    date = date.AddDays(1);
                }
            }
            ac.Dispose();
            sf.Dispose();
            return ret;
        }

        protected override void OnPaint(PaintEventArgs e) {
            // When the width does not match the screen, this pass only corrects the width and
            // draws nothing.
            if (Width != Screen.PrimaryScreen.Bounds.Width) {
                Width = Screen.PrimaryScreen.Bounds.Width;
            } else {
                // Shows the previous frame at once, before the slower redraw with its Outlook
                // query.
                if (this.backbuffer != null)
                    e.Graphics.DrawImage(this.backbuffer, 0, 0);
                // The bitmap is rebuilt only when the width changes; a height change keeps the old
                // size.
                if (backbuffer == null || backbuffer.Width != this.Width) {
                    if (backbuffer != null) backbuffer.Dispose();
                    this.backbuffer = new Bitmap(Width, Height);
                }
                Graphics g = Graphics.FromImage(this.backbuffer);
                PaintBackground(g);
                // Stores the grid's first date so that later taps map to the days just drawn.
                this.startDate = CalendarForDate(g, currentDate);
                g.Dispose();
                e.Graphics.DrawImage(this.backbuffer, 0, 0);
            }
        }

        /// <summary>
        /// Moves the shared cursor past every appointment that starts before the next midnight and
        /// reports whether any of them starts on this date. With starts at 3 May 09:00 and 5 May
        /// 14:00, 3 May consumes the first and returns true, while 4 May stops at the second and
        /// returns false.
        /// </summary>
        private bool AppointmentsForDate(AppointmentCollection ac, out int start, int ini, DateTime date) {
            bool ret = false;
            date = date.AddDays(1);
            start = ini;
            while (start < ac.Count && ac[start].Start < date) {
                if (ac[start].Start <= date && ac[start].Start >= date.AddDays(-1)) ret = true;
                start++;
            }
            return ret;
        }

        private OutlookSession GetOL() {
            if (ol == null) {
                ol = new OutlookSession();
                // Any change to the appointment list drops the session and the bitmap, so the next
                // paint reads fresh data.
                ol.Appointments.Items.ListChanged += new ListChangedEventHandler(Items_ListChanged);
            }
            return ol;
        }
        void Items_ListChanged(object sender, ListChangedEventArgs e) {
            ClearBuffers();
        }
        private AppointmentCollection GetDateRangeInfo(DateTime dstart, DateTime dend) {
            string start = dstart.ToShortDateString();
            string end = dend.ToShortDateString();
            string filter;
            // Keeps only appointments that start on or after the first day and end by the last
            // date, both given as short date strings; one that ends later is left out.
            filter = "[Start] >= \"" + start + "\"" + " AND [End] <= \"" + end + "\"";
            return GetOL().Appointments.Items.Restrict(filter);
        }

        /// <summary>
        /// Frees the designer components; the Outlook session and the bitmap are freed by
        /// ClearBuffers, not here.
        /// </summary>
        protected override void Dispose(bool disposing) {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent() {
            this.SuspendLayout();
            // 
            // ThrottleCalPlugin
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.Name = "ThrottleCalPlugin";
            this.Size = new System.Drawing.Size(240, 196);
            this.ResumeLayout(false);
        }

        #endregion
    }
}
