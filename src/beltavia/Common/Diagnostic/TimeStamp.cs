/*
 * Captures the local date and time once as two preformatted strings, which ToString joins with a
 * comma.
 */
using System;
using System.Globalization;

namespace beltavia.Common.Diagnostic
{
    public sealed class TimeStamp
    {
        private readonly string _sDate;
        private readonly string _sTime;

        private TimeStamp(string date, string time)
        {
            _sDate = date;
            _sTime = time;
        }

        public string Date {
            get { return _sDate; }
        }

        public string Time {
            get { return _sTime; }
        }

        public static TimeStamp Get(string dateFormat, string timeFormat)
        {
            // The invariant culture's format info is read-only, so a clone is needed before the
            // patterns can be set.
            DateTimeFormatInfo oDateTimeFormat = (System.Globalization.DateTimeFormatInfo)CultureInfo.InvariantCulture.DateTimeFormat.Clone();
            oDateTimeFormat.LongDatePattern = dateFormat; 
            oDateTimeFormat.LongTimePattern = timeFormat;
            // DateTime.Now is read once, so the date and time are of the same moment.
            System.DateTime oNow = System.DateTime.Now;
            // The standard "D" and "T" specifiers use LongDatePattern and LongTimePattern, so they
            // produce the caller's patterns.
            string sDate = oNow.ToString("D", oDateTimeFormat);
            string sTime = oNow.ToString("T", oDateTimeFormat);
            return new TimeStamp(sDate, sTime);
        }

        public static TimeStamp Get()
        {
            return Get("dd.MM.yyyy", "HH:mm:ss");
        }

        public string GetAsFileName()
        {
            // Takes a new stamp of the current moment rather than this instance's values;
            // "dd-MM-yyyy, HH-mm" becomes "dd-MM-yyyy_HH-mm", with no colons or dots.
            TimeStamp oStamp = TimeStamp.Get("dd-MM-yyyy", "HH-mm");
            return oStamp.ToString().Replace(", ", "_");
        }

        public override string ToString()
        {
            return Date + ", " + Time;
        }
    }
}
