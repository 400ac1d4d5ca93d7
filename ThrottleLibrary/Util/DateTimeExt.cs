using System;

namespace ThrottleLibrary.Util
{
    /// <summary>
    /// The clock the launcher reads: local time.
    /// </summary>
    public static class DateTimeExt
    {
        public static DateTime Now
        {
            get { return DateTime.Now; }
        }
    }
}
