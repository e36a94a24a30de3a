/*
 * Merges several bound values into one width for a WPF multi-binding by parsing each value's text
 * as a double and returning the largest, while converting back yields null.
 */
using System;
using System.Linq;
using System.Windows.Data;

namespace HomeMedia_Watcher.Converter
{
    class WidthConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            try {
                double width = 0;
                foreach (var v in values) {
                    // Takes the largest parsed width, skipping an unset or unparsable value;
                    // starting from 0 means negative widths give 0.
                    double w;
                    if (v != null && Double.TryParse(v.ToString(), out w)) {
                        width = Math.Max(width, w);
                    }
                }

                // For values "120", null and "80.5" this returns 120.0.
                return width;
            }
            catch { }
            // Reached when the loop throws, such as on a null values array.
            return 0.0;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }
    }
}
