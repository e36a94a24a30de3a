/*
 * Formats a number of seconds, given as any value whose text parses as a number, as "m:ss" or
 * "h:mm:ss" for display; null or unparseable input shows "0:00".
 */
using System;
using System.Windows.Data;
using System.Globalization;

namespace HomeMedia_Watcher.Converter
{
    class DurationConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
                return "0:00";

            double duration;
            if (!Double.TryParse(value.ToString(), out duration))
                return "0:00";

            // For example, 125 seconds is 2 minutes 5 seconds and shows as "2:05", while 3725
            // seconds shows as "1:02:05".
            TimeSpan ts = TimeSpan.FromSeconds(duration);

            // The hours include whole days, so 90000 seconds shows as "25:00:00".
            if ((int)ts.TotalHours != 0)
                return String.Format("{0}:{1:00}:{2:00}", (int)ts.TotalHours, ts.Minutes, ts.Seconds);
            else
                return String.Format("{0}:{1:00}", ts.Minutes, ts.Seconds);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
    }
}
