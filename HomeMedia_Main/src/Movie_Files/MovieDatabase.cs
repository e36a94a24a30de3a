using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using HomeMedia_Main.Common_Files;
using HomeMedia_Main.Common_Files.DatabaseObjects;
using HomeMedia_Main.language;
using HomeMedia_Main.logging;
using HomeMedia_Main.Movie_Files.DatabaseObjects;

namespace HomeMedia_Main.Movie_Files
{
    /// <summary>
    /// The movies with their files, directors and actors, the genres and the languages, kept in
    /// movies.xml in the database folder. The members return copies: a change counts only once
    /// it is saved.
    /// </summary>
    public class MovieDatabase : XmlDatabase
    {
        private List<Movie> _movies = new List<Movie>();
        private List<Genre> _genres = new List<Genre>();
        // Languages with the culture code each was made from
        private List<Tuple<Language, string>> _languages = new List<Tuple<Language, string>>();

        public MovieDatabase() : base("movies.xml")
        {
        }

        #region Movies

        public List<Movie> GetMovies()
        {
            lock (Sync)
            {
                EnsureCurrent();
                return _movies.OrderBy(m => m).Select(m => m.Copy()).ToList();
            }
        }

        /// <summary>
        /// Adds every movie to the (bound) collection, through the WPF dispatcher when one runs.
        /// </summary>
        public void GetMoviesFilling(ObservableCollection<Movie> movies)
        {
            // Filled outside the lock: the UI thread may wait for it (GetGenre) while the
            // dispatcher adds.
            Fill(movies, GetMovies());
        }

        /// <summary>
        /// Inserts the movie when its Id is -1, else updates it. The files replace the stored
        /// ones; persons are found by name or added. A cover or backdrop (URL or file) is copied
        /// into the thumbs folder; null keeps the current one. Returns the stored movie.
        /// </summary>
        public Movie SaveMovie(Movie movie, List<File> files, List<Person> directors, List<Person> actors, string coverPath, string backdropPath)
        {
            // Downloads run before the lock
            coverPath = StoreImage(coverPath, "cover");
            backdropPath = StoreImage(backdropPath, "backdrop");
            lock (Sync)
            {
                EnsureCurrent();
                var old = _movies.FirstOrDefault(m => m.Id == movie.Id && m.Id != -1);
                var stored = movie.Copy();
                stored.Id = old != null ? old.Id : NextId(_movies.Select(m => m.Id));
                stored.CoverPath = coverPath ?? (old != null ? old.CoverPath : null);
                stored.BackdropPath = backdropPath ?? (old != null ? old.BackdropPath : null);
                stored.UpdatedOn = DateTime.Now;

                int nextFile = NextId(_movies.SelectMany(m => m.Files).Select(f => f.Id));
                stored.Files = (files ?? movie.Files).Select(f =>
                {
                    var kept = old == null ? null : old.Files.FirstOrDefault(o => o.Equals(f));
                    return new File(kept != null ? kept.Id : nextFile++, f.Path);
                }).ToList();

                var persons = _movies.SelectMany(m => m.Director.Concat(m.Actors)).ToList();
                stored.Director = StorePersons(directors ?? movie.Director, persons);
                stored.Actors = StorePersons(actors ?? movie.Actors, persons);

                if (old != null)
                    _movies[_movies.IndexOf(old)] = stored;
                else
                    _movies.Add(stored);
                Save();
                return stored.Copy();
            }
        }

        /// <summary>
        /// Updates only the values given.
        /// </summary>
        public void SaveMovie(int id, double? rating = null, bool? watched = null)
        {
            lock (Sync)
            {
                EnsureCurrent();
                var movie = _movies.FirstOrDefault(m => m.Id == id);
                if (movie == null)
                    return;
                if (rating.HasValue)
                    movie.Rating = rating.Value;
                if (watched.HasValue)
                    movie.Watched = watched.Value;
                Save();
            }
        }

        public void DeleteMovie(Movie movie)
        {
            lock (Sync)
            {
                EnsureCurrent();
                if (_movies.RemoveAll(m => m.Id == movie.Id) > 0)
                    Save();
            }
        }

        /// <summary>
        /// Drops the file of that path, and its movie when no file is left.
        /// </summary>
        /// <param name="deletedFiles">The number of files dropped.</param>
        /// <param name="deletedMovies">The number of movies dropped.</param>
        public void DeleteMovie(string path, out int deletedFiles, out int deletedMovies)
        {
            lock (Sync)
            {
                EnsureCurrent();
                var file = new File(-1, path);
                var owners = _movies.Where(m => m.Files.Contains(file)).ToList();
                deletedFiles = owners.Sum(m => m.Files.RemoveAll(f => f.Equals(file)));
                deletedMovies = _movies.RemoveAll(m => owners.Contains(m) && m.Files.Count == 0);
                if (deletedFiles > 0)
                    Save();
            }
        }

        public bool IsFileInDB(File file)
        {
            lock (Sync)
            {
                EnsureCurrent();
                return _movies.Any(m => m.Files.Contains(file));
            }
        }

        public List<FileModeMoviePath> GetAllFiles()
        {
            lock (Sync)
            {
                EnsureCurrent();
                return _movies.SelectMany(m => m.Files).Select(f => new FileModeMoviePath(f.Path)).ToList();
            }
        }

        /// <summary>
        /// The persons with the id of the known person of the same name, else a new id.
        /// </summary>
        private static List<Person> StorePersons(IEnumerable<Person> given, List<Person> known)
        {
            var stored = new List<Person>();
            foreach (var person in given.Where(p => !string.IsNullOrWhiteSpace(p.Name)))
            {
                var same = known.FirstOrDefault(k => k.Equals(person));
                if (same == null)
                {
                    same = new Person(NextId(known.Select(k => k.Id)), person.Name.Trim());
                    known.Add(same);
                }
                stored.Add(new Person(same.Id, same.Name));
            }
            return stored;
        }

        #endregion

        #region Genres

        /// <summary>
        /// The genres by name, each with Count = its movies; onlyUsed leaves out those with none.
        /// </summary>
        public List<Genre> GetGenres(bool onlyUsed)
        {
            lock (Sync)
            {
                EnsureCurrent();
                return _genres.Select(g => new Genre(g.Id, g.Name) { Count = _movies.Count(m => m.GenreId == g.Id) })
                              .Where(g => !onlyUsed || g.Count > 0)
                              .OrderBy(g => g).ToList();
            }
        }

        public Genre GetGenre(int id)
        {
            lock (Sync)
            {
                EnsureCurrent();
                var genre = _genres.FirstOrDefault(g => g.Id == id);
                return genre == null ? null : new Genre(genre.Id, genre.Name);
            }
        }

        /// <summary>
        /// Stores the genre (a genre of the same name is taken as it), sets its Id and returns it.
        /// </summary>
        public Genre AddGenre(Genre genre)
        {
            lock (Sync)
            {
                EnsureCurrent();
                var same = _genres.FirstOrDefault(g => string.Equals(g.Name, genre.Name, StringComparison.OrdinalIgnoreCase));
                if (same == null)
                {
                    same = new Genre(NextId(_genres.Select(g => g.Id)), genre.Name);
                    _genres.Add(same);
                    Save();
                }
                genre.Id = same.Id;
                return genre;
            }
        }

        public void DeleteGenre(int genreId)
        {
            lock (Sync)
            {
                EnsureCurrent();
                if (_genres.RemoveAll(g => g.Id == genreId) > 0)
                    Save();
            }
        }

        #endregion

        #region Languages

        /// <summary>
        /// The languages by name; onlyUsed leaves out those no movie is in.
        /// </summary>
        public List<Language> GetLanguages(bool onlyUsed)
        {
            lock (Sync)
            {
                EnsureCurrent();
                return _languages.Select(l => l.Item1)
                                 .Where(l => !onlyUsed || _movies.Any(m => m.LangId == l.Id))
                                 .OrderBy(l => l.Name, StringComparer.CurrentCultureIgnoreCase)
                                 .Select(l => new Language(l.Id, l.Name)).ToList();
            }
        }

        public Language GetLanguage(int id)
        {
            lock (Sync)
            {
                EnsureCurrent();
                var language = _languages.Select(l => l.Item1).FirstOrDefault(l => l.Id == id);
                return language == null ? null : new Language(language.Id, language.Name);
            }
        }

        /// <summary>
        /// The language of the interface, else English; -1 when there is neither.
        /// </summary>
        public int GetDefaultLanguageId()
        {
            lock (Sync)
            {
                EnsureCurrent();
                var language = _languages.FirstOrDefault(l => l.Item2 == Internationalization.GetLanguage())
                               ?? _languages.FirstOrDefault(l => l.Item2 == "en");
                return language == null ? -1 : language.Item1.Id;
            }
        }

        /// <summary>
        /// Builds the language table again from the neutral cultures; a language keeps its id,
        /// and a language a movie is in stays.
        /// </summary>
        public void RecreateLanguageTable()
        {
            lock (Sync)
            {
                EnsureCurrent();
                _languages = CreateLanguages(_languages.Where(l => _movies.Any(m => m.LangId == l.Item1.Id)).ToList(), _languages);
                Save();
            }
        }

        /// <summary>
        /// kept plus a language for each neutral culture not in it, with the id it has in known.
        /// </summary>
        private static List<Tuple<Language, string>> CreateLanguages(List<Tuple<Language, string>> kept, List<Tuple<Language, string>> known)
        {
            int next = NextId(known.Select(l => l.Item1.Id));
            foreach (var culture in CultureInfo.GetCultures(CultureTypes.NeutralCultures).Where(c => c.Name.Length > 0).OrderBy(c => c.Name))
            {
                if (kept.Any(l => l.Item2 == culture.Name))
                    continue;
                var old = known.FirstOrDefault(l => l.Item2 == culture.Name);
                kept.Add(Tuple.Create(new Language(old != null ? old.Item1.Id : next++, culture.DisplayName), culture.Name));
            }
            return kept;
        }

        #endregion

        #region Storage

        protected override void Read(XElement root)
        {
            root = root ?? new XElement("movies");
            _genres = root.Elements("genre").Select(g => new Genre((int)g.Attribute("id"), (string)g.Attribute("name"))).ToList();
            _languages = root.Elements("language").Select(l => Tuple.Create(new Language((int)l.Attribute("id"), (string)l.Attribute("name")), (string)l.Attribute("code"))).ToList();
            // A new database gets the languages at once
            if (_languages.Count == 0)
                _languages = CreateLanguages(_languages, _languages);
            _movies = root.Elements("movie").Select(ReadMovie).ToList();
        }

        private static Movie ReadMovie(XElement m)
        {
            return new Movie((int)m.Attribute("id"), (string)m.Attribute("title"),
                             m.Elements("file").Select(f => new File((int)f.Attribute("id"), (string)f.Attribute("path"))).ToList(),
                             m.Elements("director").Select(ReadPerson).ToList(),
                             m.Elements("actor").Select(ReadPerson).ToList())
            {
                Tagline = (string)m.Element("tagline"),
                Plot = (string)m.Element("plot"),
                Year = (int)m.Attribute("year"),
                Runtime = (int)m.Attribute("runtime"),
                Rating = (double)m.Attribute("rating"),
                Certification = (string)m.Attribute("certification"),
                GenreId = (int)m.Attribute("genre"),
                LangId = (int)m.Attribute("language"),
                Type = (string)m.Attribute("type"),
                Watched = (bool)m.Attribute("watched"),
                CoverPath = (string)m.Attribute("cover"),
                BackdropPath = (string)m.Attribute("backdrop"),
                UpdatedOn = (DateTime?)m.Attribute("updated") ?? DateTime.MinValue
            };
        }

        private static Person ReadPerson(XElement p)
        {
            return new Person((int)p.Attribute("id"), (string)p.Attribute("name"));
        }

        protected override XElement Write()
        {
            return new XElement("movies",
                _genres.Select(g => new XElement("genre", new XAttribute("id", g.Id), new XAttribute("name", g.Name ?? string.Empty))),
                _languages.Select(l => new XElement("language", new XAttribute("id", l.Item1.Id), new XAttribute("code", l.Item2 ?? string.Empty), new XAttribute("name", l.Item1.Name ?? string.Empty))),
                _movies.Select(m => new XElement("movie",
                    new XAttribute("id", m.Id),
                    new XAttribute("title", m.Title ?? string.Empty),
                    new XAttribute("year", m.Year),
                    new XAttribute("runtime", m.Runtime),
                    new XAttribute("rating", m.Rating),
                    new XAttribute("certification", m.Certification ?? string.Empty),
                    new XAttribute("genre", m.GenreId),
                    new XAttribute("language", m.LangId),
                    new XAttribute("type", m.Type ?? string.Empty),
                    new XAttribute("watched", m.Watched),
                    m.CoverPath == null ? null : new XAttribute("cover", m.CoverPath),
                    m.BackdropPath == null ? null : new XAttribute("backdrop", m.BackdropPath),
                    new XAttribute("updated", m.UpdatedOn),
                    m.Tagline == null ? null : new XElement("tagline", m.Tagline),
                    m.Plot == null ? null : new XElement("plot", m.Plot),
                    m.Files.Select(f => new XElement("file", new XAttribute("id", f.Id), new XAttribute("path", f.Path ?? string.Empty))),
                    m.Director.Select(p => new XElement("director", new XAttribute("id", p.Id), new XAttribute("name", p.Name))),
                    m.Actors.Select(p => new XElement("actor", new XAttribute("id", p.Id), new XAttribute("name", p.Name))))));
        }

        #endregion
    }
}
