/*
 * Turns movie data into display text, with the case chosen by the converter parameter. "genre" and
 * "language" look up an id in the shared movie database and show its name. "director" joins a list
 * of people with commas, and "actors" lists the first four names one per line. A null input or
 * parameter, an unknown parameter or a failed lookup gives an empty string, and so does an
 * exception, which is also logged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Data;
using System.Globalization;
using HomeMedia_Main.Movie_Files.DatabaseObjects;
using HomeMedia_Main.Movie_Files;
using HomeMedia_Main.Common_Files.DatabaseObjects;

namespace HomeMedia_Watcher.Converter
{    
    class MovieInfoConverter : IValueConverter
    {
        /// <summary>
        /// Shared by every instance; it must be assigned before genre or language values are
        /// converted, since those cases call it directly.
        /// </summary>
        public static MovieDatabase MovieDb = null;

        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null || parameter == null)
                return String.Empty;

            try
            {
                int id = -1;

                switch (parameter.ToString())
                {
                    case "genre":
                        // An id of -1 or text that is not an integer returns empty without a
                        // lookup; a valid id with no matching genre falls through to the empty
                        // result at the end.
                        if (Int32.TryParse(value.ToString(), out id) && id != -1)
                        {
                            Genre genre = MovieDb.GetGenre(id);
                            if (genre != null)
                                return genre.Name;
                        }
                        else
                        {
                            return String.Empty;
                        }
                        break;
                    case "language":
                        if (Int32.TryParse(value.ToString(), out id) && id != -1)
                        {
                            Language language = MovieDb.GetLanguage(id);
                            if (language != null)
                                return language.Name;
                        }
                        else
                        {
                            return String.Empty;
                        }
                        break;
                    case "director":
                        // A value that is not a List of Person, including any other collection
                        // type, falls through to the empty result.
                        if (value is List<Person>)
                        {
                            StringBuilder directors = new StringBuilder();
                            int i = 0;
                            foreach (Person director in value as List<Person>)
                            {
                                // The counter adds the separator only before the second and later
                                // names, so A, B and C give "A, B, C".
                                if (i++ == 0)
                                    directors.Append(director.Name);
                                else
                                    directors.AppendFormat(", {0}", director.Name);
                            }
                            return directors.ToString();
                        }
                        break;
                    case "actors":
                        if (value is List<Person>)
                        {
                            int i = 0;
                            StringBuilder actors = new StringBuilder();
                            foreach (Person actor in value as List<Person>)
                            {
                                // The counter is tested before it is incremented, so the names at
                                // positions 0 to 3 are added and the fifth name stops the loop;
                                // every added name, the last one included, ends with a line break.
                                if (i++ > 3)
                                    break;

                                actors.AppendLine(actor.Name);
                            }
                            return actors.ToString();
                        }
                        break;
                }
            }
            catch (Exception ex)
            {
                HomeMedia_Main.logging.ErrorLogger.Log(String.Format("MovieInfoConverter.Convert(v,t,p,c); Movie info ({0}) could not be retrieved", parameter), ex);
            }

            return String.Empty;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }

        #endregion
    }
}
