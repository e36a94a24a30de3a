/*
 * Converts between a MusicView value and its integer text, so a member whose value is 2 becomes
 * "2" and "2" converts back to that member. Any other input passes through unchanged in either
 * direction.
 */
using System;
using HomeMedia_Watcher.Tabs;
using System.Windows.Data;
using System.Globalization;

namespace HomeMedia_Watcher.Converter
{
    class MusicViewConverter : IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (!(value is MusicView))
                return value;

            return ((int)value).ToString();
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            int result = 0;
            if (!Int32.TryParse(value as string, out result))
                return value;

            return (MusicView)result;
        }

        #endregion

    }
}
