/*
 * Places bound items in a two-column grid by counting calls, so each answer depends on call order
 * and count, not on the bound value; the counters are never reset.
 */
using System;
using System.Windows.Data;

namespace HomeMedia_Watcher.Tabs
{
    /// <summary>
    /// Hands out grid positions in call order, which only works if "row" is asked before "column"
    /// for each item.
    /// </summary>
    class GridConverter : IValueConverter
    {
        /// <summary>
        /// Starting the column at -1 puts the first item at row 0, column 0; row calls then give 0,
        /// 0, 1, 1 and column calls give 0, 1, 0, 1.
        /// </summary>
        private int _row = 0, _col = -1;

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // A missing parameter gives 0, and an unknown one gives 1 at the end.
            if (parameter == null) {
                return 0;
            }
            else if (parameter.ToString().Equals("row")) {
                //0, 0, 1, 1, 2, 2, ...
                if (_col == 1) {
                    // The row moves on only after a right-hand item; for example, the third item's
                    // row call sees column 1 and gets row 1.
                    _row++;
                }

                var result = _row;
                System.Console.WriteLine("Row: {0}; Column: {1}; calculating row for {2}", result, _col, value);
                return result;
            }
            else if (parameter.ToString().Equals("column")) {
                //0, 1, 0, 1, 0, 1, ...
                _col = (_col + 1) % 2;

                var result = _col;
                System.Console.WriteLine("Row: {0}; Column: {1}; calculating column for {2}", _row, result, value);
                return result;
            }

            return 1;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }
    }
}
