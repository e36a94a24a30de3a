/*
 * Builds a results label for a WPF multi-binding by formatting a count (values[0]) into a
 * localized format string (values[1]). If the format does not fit the count, the converter
 * parameter picks an English fallback sentence for movies, series, seasons, episodes, artists,
 * albums, tracks or stars, and the faulty format is logged. Any other failure is logged and yields
 * an empty string.
 */
using System;
using System.Linq;
using System.Text;
using System.Linq.Expressions;

namespace HomeMedia_Watcher.Converter
{
    class ResultLabelConverter : System.Windows.Data.IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Both the count and the format are needed; with fewer values the binding gets null
            // rather than text.
            if (values.Count() < 2) {
                return null;
            }

            string result = string.Empty;
            try {
                // A format value that is not a string becomes null here; string.Format then throws
                // ArgumentNullException, and the outer catch logs it and returns the empty result.
                string format = values[1] as string;
                try {
                    // For example, count 3 with format "{0} films" gives "3 films", while a format
                    // such as "{1} films" names a missing argument and throws FormatException.
                    result = string.Format(format, values[0]);
                }
                catch (FormatException e) {
                    // Without a parameter there is no way to choose a fallback sentence, so the
                    // label is left empty.
                    if (parameter == null) {
                        return string.Empty;
                    }

                    switch (parameter.ToString()) {
                        case "movie":
                            HomeMedia_Main.logging.ErrorLogger.Log("Internationalization.Movie_Found_Plural; Not in correct format, see [language].xml file", e);
                            
                            result = string.Format("{0} Movies found.", values[0]);
                            break;
                        case "series":
                            HomeMedia_Main.logging.ErrorLogger.Log("Internationalization.TV_Series_Found_Plural; Not in correct format, see [language].xml file", e);
                            
                            result = string.Format("{0} TV Series found.", values[0]);
                            break;
                        case "season":
                            HomeMedia_Main.logging.ErrorLogger.Log("Internationalization.Season_Found_Plural; Not in correct format, see [language].xml file", e);

                            result = string.Format("{0} Seasons found.", values[0]);
                            break;
                        case "episode":
                            HomeMedia_Main.logging.ErrorLogger.Log("Internationalization.Episode_Found_Plural; Not in correct format, see [language].xml file", e);

                            result = string.Format("{0} Episodes found.", values[0]);
                            break;
                        case "artist":
                            HomeMedia_Main.logging.ErrorLogger.Log("Internationalization.Artist_Found_Plural; Not in correct format, see [language].xml file", e);
                            
                            result = string.Format("{0} Artists found.", values[0]);
                            break;
                        case "album":
                            HomeMedia_Main.logging.ErrorLogger.Log("Internationalization.Album_Found_Plural; Not in correct format, see [language].xml file", e);
                            
                            result = string.Format("{0} Albums found.", values[0]);
                            break;
                        case "track":
                            HomeMedia_Main.logging.ErrorLogger.Log("Internationalization.Track_Found_Plural; Not in correct format, see [language].xml file", e);

                            result = string.Format("{0} Tracks found.", values[0]);
                            break;
                        case "star":
                            HomeMedia_Main.logging.ErrorLogger.Log("Internationalization.Star_Plural; Not in correct format, see [language].xml file", e);

                            result = string.Format("{0} Stars", values[0]);
                            break;
                        // An unrecognised parameter neither logs nor sets text, so the empty
                        // result is returned.
                        default:
                            break;
                    }
                }
            }
            catch (Exception e) {
                HomeMedia_Main.logging.ErrorLogger.Log("ResultLabelConverter.Convert(v,t,p,c); An error occurred", e);
            }

            return result;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            // Labels are one-way, so converting back is not supported.
            throw new NotSupportedException();
        }
    }
}
