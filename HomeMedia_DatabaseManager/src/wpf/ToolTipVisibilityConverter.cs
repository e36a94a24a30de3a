/*
 * A WPF value converter that decides whether a TextBlock's tooltip is visible by checking whether
 * its text looks cut off. It measures the text with FormattedText in the block's own font
 * settings, then compares the block's actual width with its desired width. Anything that is not a
 * TextBlock, or any exception, yields Visible.
 */
using System;
using System.Windows.Data;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Media;
using System.Globalization;

namespace HomeMedia_DatabaseManager.wpf
{
    class ToolTipVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            try
            {
                TextBlock textBlock = value as TextBlock;
                if (textBlock == null)
                    return Visibility.Visible;

                // The typeface uses the block's own font family, style, weight and stretch, so the
                // measured width matches the rendered text.
                Typeface typeface = new Typeface(textBlock.FontFamily, textBlock.FontStyle, textBlock.FontWeight, textBlock.FontStretch);
                FormattedText formatted = new FormattedText(textBlock.Text, culture, textBlock.FlowDirection, typeface, textBlock.FontSize, textBlock.Foreground);

                bool tooltip = false;

                // Example: with an actual width of 80, a desired width of 120 and a text width of
                // 115, the widths differ, 80 < 120 holds, and the result is Visible.
                tooltip = formatted.Width == textBlock.ActualWidth ? (textBlock.ActualWidth > textBlock.DesiredSize.Width) : (textBlock.ActualWidth < textBlock.DesiredSize.Width);

                return tooltip ? Visibility.Visible : Visibility.Hidden;
            }
            catch { }
            // When measuring fails, the tooltip stays visible.
            return Visibility.Visible;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }
    }
}
