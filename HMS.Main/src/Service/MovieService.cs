using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using HomeMedia_Main.Movie_Files;
using HomeMedia_Main.Movie_Files.DatabaseObjects;
using RESTService;

namespace HMS.Main.Service
{
    /// <summary>
    /// /movie: every movie; /movie/{id}: the movie with its files, directors and actors;
    /// /movie/{id}/info: shows the movie on the info screen, a window on the server's display.
    /// The members that touch the info screen are the only ones that need WPF.
    /// </summary>
    public class MovieService : IRESTService
    {
        private static readonly Regex MoviePath = new Regex(@"^/movie(?:/(\d{1,9})(/info)?)?$", RegexOptions.IgnoreCase);

        /// <summary>
        /// Set by the service window, which connects it after the host has started.
        /// </summary>
        public static MovieDatabase MovieDatabase { get; set; }

        public bool HandleRequest(string httpRequest, int from, int to, Socket client)
        {
            var match = MoviePath.Match(HttpUtil.GetPath(httpRequest));
            if (!match.Success)
                return false;

            if (!ServiceUtil.IsReady(MovieDatabase, client))
                return true;

            if (!match.Groups[1].Success)
            {
                HttpUtil.SendXml(client, GetList());
                return true;
            }

            int id = int.Parse(match.Groups[1].Value);
            var movie = MovieDatabase.GetMovies().FirstOrDefault(m => m.Id == id);
            if (movie == null)
            {
                HttpUtil.SendStatus(client, "404 Not Found");
                return true;
            }

            if (match.Groups[2].Success)
                ShowInfo(movie);

            HttpUtil.SendXml(client, ToXml(movie, Genres(), true));
            return true;
        }

        /// <summary>
        /// Hides the info screen; call on the UI thread.
        /// </summary>
        public static void MakeInfoScreenInvisible()
        {
            MovieInfoScreen.HideScreen();
        }

        /// <summary>
        /// Closes the info screen; call on the UI thread.
        /// </summary>
        public static void CloseInfoScreen()
        {
            MovieInfoScreen.CloseScreen();
        }

        /// <summary>
        /// The answer to /movie, also the list of the web page: &lt;movies&gt; with a &lt;movie&gt;
        /// for each movie. The database must be connected.
        /// </summary>
        internal static XElement GetList()
        {
            var genres = Genres();
            return new XElement("movies", MovieDatabase.GetMovies().Select(m => ToXml(m, genres, false)));
        }

        private static Dictionary<int, string> Genres()
        {
            return MovieDatabase.GetGenres(false).ToDictionary(g => g.Id, g => g.Name);
        }

        private static XElement ToXml(Movie movie, Dictionary<int, string> genres, bool withDetails)
        {
            string genre;
            genres.TryGetValue(movie.GenreId, out genre);
            var element = new XElement("movie",
                new XAttribute("id", movie.Id),
                new XAttribute("title", movie.Title ?? string.Empty),
                new XAttribute("year", movie.Year),
                new XAttribute("rating", movie.Rating),
                new XAttribute("watched", movie.Watched),
                new XAttribute("genre", genre ?? string.Empty));
            if (!withDetails)
                return element;

            var language = MovieDatabase.GetLanguage(movie.LangId);
            element.Add(new XAttribute("runtime", movie.Runtime),
                new XAttribute("certification", movie.Certification ?? string.Empty),
                new XAttribute("language", language != null ? language.Name : string.Empty),
                new XAttribute("type", movie.Type ?? string.Empty),
                new XElement("tagline", movie.Tagline ?? string.Empty),
                new XElement("plot", movie.Plot ?? string.Empty),
                movie.Files.Select(f => new XElement("file", new XAttribute("id", f.Id), new XAttribute("path", f.Path ?? string.Empty))),
                Persons("director", movie.Director),
                Persons("actor", movie.Actors));
            return element;
        }

        private static IEnumerable<XElement> Persons(string name, List<Person> persons)
        {
            return persons.Select(p => new XElement(name, new XAttribute("id", p.Id), new XAttribute("name", p.Name ?? string.Empty)));
        }

        // Kept apart, so that a request without /info never loads WPF.
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void ShowInfo(Movie movie)
        {
            MovieInfoScreen.ShowMovie(movie);
        }
    }
}
