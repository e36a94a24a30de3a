/*
 * Converts a numeric rating using an integer divider passed as the converter parameter. With
 * divider 0 it shows the rating rounded to one decimal. For a Brush target it builds a star fill
 * from the rating times the divider. Otherwise it shows the rating divided by the divider, rounded
 * to one decimal.
 */
using System;
using System.Windows.Data;
using System.Globalization;
using System.Windows.Media;
using System.Windows;

namespace HomeMedia_Watcher.Converter
{
    class MusicRatingConverter : IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
                return null;

            double rating = 0.0;
            int devider = 0;
            if (Double.TryParse(value.ToString(), out rating) && Int32.TryParse(parameter.ToString(), out devider))
            {
                if (devider == 0)
                {
                    return Math.Round(rating, 1).ToString();
                }

                if (targetType == typeof(Brush))
                {
                    return DrawOneStarRating((rating * devider));
                }
                                
                // For example, rating 7 with divider 2 shows "3.5".
                return (Math.Round((rating / devider), 1)).ToString();
            }

            return null;
        }

        private object DrawOneStarRating(double rating)
        {
            LinearGradientBrush brush = new LinearGradientBrush();
            // The fill rises from the bottom: a value of 7.5 gives offset 0.25, so the top quarter
            // stays transparent and the rest is gold shading to dark goldenrod.
            double offset1 = 1.0 - (rating / 10.0);
            brush.StartPoint = new Point(0, 0);
            brush.EndPoint = new Point(0, 1);
            // Two stops at the same offset give a hard edge between the clear part and the gold
            // part instead of a blend.
            brush.GradientStops.Add(new GradientStop(Colors.Transparent, offset1));
            brush.GradientStops.Add(new GradientStop(Colors.Gold, offset1));
            if (offset1 < 0.5)
            {
                // When the fill reaches above the middle, this keeps solid gold down to halfway,
                // so only the lower half darkens.
                brush.GradientStops.Add(new GradientStop(Colors.Gold, 0.5));
            }
            brush.GradientStops.Add(new GradientStop(Colors.DarkGoldenrod, 1.0));

            return brush;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            int devider = 0;
            if (value == null || !Int32.TryParse(parameter.ToString(), out devider))
                return 0;

            return devider * 2;
        }

        #endregion
    }
}
