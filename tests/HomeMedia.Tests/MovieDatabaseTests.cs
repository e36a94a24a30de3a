/*
 * Runs MovieDatabase end to end on a real database file. It covers saving and reading movies with
 * their files and people, deleting by file path, genre and language counts, two instances on one
 * database, and the file-mode title parser. The constructor points info\paths.xml at a fresh
 * folder. Because xUnit builds a new instance for each test, every test starts with an empty
 * database. Connected and Save are helpers that give a connected database and a minimal movie.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using HomeMedia_Main;
using HomeMedia_Main.Common_Files.DatabaseObjects;
using HomeMedia_Main.Movie_Files;
using HomeMedia_Main.Movie_Files.DatabaseObjects;
using Xunit;
using File = HomeMedia_Main.Movie_Files.DatabaseObjects.File;

namespace HomeMedia.Tests
{
    /// <summary>
    /// Each test gets its own database and thumbs folder through info\paths.xml.
    /// </summary>
    public class MovieDatabaseTests : IDisposable
    {
        private readonly string _folder = TestSupport.NewFolder();
        private readonly string _paths = Path.Combine(GlobalSettings.INFO_FOLDER, "paths.xml");

        public MovieDatabaseTests()
        {
            Directory.CreateDirectory(GlobalSettings.INFO_FOLDER);
            System.IO.File.WriteAllText(_paths, string.Format("<paths><database>{0}</database><thumbs>{1}</thumbs></paths>",
                Path.Combine(_folder, "db"), Path.Combine(_folder, "thumbs")));
        }

        public void Dispose()
        {
            System.IO.File.Delete(_paths);
        }

        private static MovieDatabase Connected()
        {
            var db = new MovieDatabase();
            db.Connect();
            return db;
        }

        /// <summary>
        /// Saves a movie with the given file paths, one director, two actors and no cover or
        /// backdrop. The actor dir differs from the director only in case, so the two are stored as
        /// one person, as the first test shows for Mann.
        /// </summary>
        private static Movie Save(MovieDatabase db, string title, int genreId, params string[] paths)
        {
            var movie = new Movie { Title = title, GenreId = genreId, Plot = "plot of " + title, Year = 1999 };
            return db.SaveMovie(movie, paths.Select(p => new File(-1, p)).ToList(),
                new List<Person> { new Person(-1, "Dir") }, new List<Person> { new Person(-1, "Act"), new Person(-1, "dir") }, null, null);
        }

        [Fact]
        public void SavedMovieReadsBackWholeAfterReconnectAndUpdateReplacesFiles()
        {
            var db = Connected();
            var genre = db.AddGenre(new Genre(-1, "Drama"));
            var image = Path.Combine(_folder, "poster.jpg");
            System.IO.File.WriteAllText(image, "jpg");
            var movie = new Movie { Title = "Heat", GenreId = genre.Id, LangId = db.GetDefaultLanguageId(), Rating = 8.5, Type = "hd" };
            var saved = db.SaveMovie(movie, new List<File> { new File(-1, "a.avi"), new File(-1, "b.avi") },
                new List<Person> { new Person(-1, "Mann") }, new List<Person> { new Person(-1, "Pacino"), new Person(-1, "mann") }, image, null);
            // Disconnecting and reconnecting makes the read come from the stored data rather than
            // from anything the instance kept.
            db.Disconnect();
            db.Connect();

            var read = db.GetMovies().Single();
            Assert.Equal(new object[] { saved.Id, "Heat", genre.Id, movie.LangId, 8.5, "hd" }, new object[] { read.Id, read.Title, read.GenreId, read.LangId, read.Rating, read.Type });
            // The default language id is positive, so the LangId check above does not pass merely
            // because both values are zero.
            Assert.True(movie.LangId > 0);
            Assert.Equal(new[] { "a.avi", "b.avi" }, read.Files.Select(f => f.Path));
            // The actor mann and the director Mann share one id, so people are matched by name
            // regardless of case. The actor reads back with the director's spelling.
            Assert.Equal(read.Director[0].Id, read.Actors[1].Id);
            Assert.Equal(new[] { "Pacino", "Mann" }, read.Actors.Select(p => p.Name));
            // The poster was copied into the thumbs folder rather than kept at its source path.
            Assert.Equal(Path.Combine(_folder, "thumbs"), Path.GetDirectoryName(read.CoverPath));
            Assert.True(System.IO.File.Exists(read.CoverPath));

            var updated = db.SaveMovie(read, new List<File> { read.Files[1], new File(-1, "c.avi") }, read.Director, read.Actors, null, null);
            // A null cover on update leaves the stored cover in place.
            Assert.Equal(read.CoverPath, updated.CoverPath);
            // The kept file keeps its id and the new one gets the next id, so if b.avi is 2 then
            // c.avi is 3. a.avi, left out of the list, is removed.
            Assert.Equal(new[] { read.Files[1].Id, read.Files[1].Id + 1 }, updated.Files.Select(f => f.Id));
            Assert.False(db.IsFileInDB(new File(-1, "a.avi")));
        }

        [Fact]
        public void DeletingTheLastFileByPathDeletesTheMovie()
        {
            var db = Connected();
            Save(db, "Two", 1, "one.avi", "two.avi");
            Save(db, "Other", 1, "other.avi");
            Save(db, "No files", 1);

            int files, movies;
            // Path matching ignores case, so ONE.avi deletes one.avi. files is 1 and movies is 0
            // because two.avi still holds the movie.
            db.DeleteMovie("ONE.avi", out files, out movies);
            Assert.Equal(new[] { 1, 0 }, new[] { files, movies });
            // Removing the last file of a movie also removes the movie, so movies is 1.
            db.DeleteMovie("two.avi", out files, out movies);
            Assert.Equal(new[] { 1, 1 }, new[] { files, movies });

            // No files survives because only removing a movie's last file deletes it by path.
            // Titles come back in name order, not save order.
            Assert.Equal(new[] { "No files", "Other" }, db.GetMovies().Select(m => m.Title));
            Assert.True(db.IsFileInDB(new File(-1, "Other.avi")));
            Assert.Equal(new[] { "other.avi" }, db.GetAllFiles().Select(f => f.Path));
            // The overload taking a movie deletes it even with no files. GetMovies()[0] is No
            // files.
            db.DeleteMovie(db.GetMovies()[0]);
            Assert.Equal("Other", db.GetMovies().Single().Title);
        }

        [Fact]
        public void GenresAndLanguagesAreCountedAndFiltered()
        {
            var db = Connected();
            var drama = db.AddGenre(new Genre(-1, "Drama"));
            var comedy = db.AddGenre(new Genre(-1, "Comedy"));
            // Adding a genre whose name differs only in case gives back the stored genre instead
            // of a second row.
            Assert.Equal(drama.Id, db.AddGenre(new Genre(-1, "drama")).Id);
            Save(db, "A", drama.Id);
            Save(db, "B", drama.Id);
            // A language other than the default is picked so the filtered language lists below can
            // tell it apart.
            var language = db.GetLanguages(false).First(l => l.Id != db.GetDefaultLanguageId());
            var movie = db.GetMovies()[0];
            movie.LangId = language.Id;
            // SaveMovie takes nulls for files, people and images here while changing the stored
            // movie's language.
            db.SaveMovie(movie, null, null, null, null, null);

            // GetGenres(false) lists every genre with its movie count in name order, including the
            // unused Comedy at 0. GetGenres(true) keeps only genres in use.
            Assert.Equal(new[] { "Comedy:0", "Drama:2" }, db.GetGenres(false).Select(g => g.Name + ":" + g.Count));
            Assert.Equal(new[] { "Drama" }, db.GetGenres(true).Select(g => g.Name));
            db.DeleteGenre(comedy.Id);
            Assert.Null(db.GetGenre(comedy.Id));

            // Rebuilding the language table keeps ids, so the movie's language is still found by
            // its old id and still counts as used. The used-only list stays smaller than the full
            // one.
            db.RecreateLanguageTable();
            Assert.Equal(language.Name, db.GetLanguage(language.Id).Name);
            Assert.Contains(language.Id, db.GetLanguages(true).Select(l => l.Id));
            Assert.True(db.GetLanguages(false).Count > db.GetLanguages(true).Count);
        }

        [Fact]
        public void SecondDatabaseSeesWritesAndPartialUpdateLeavesTheRest()
        {
            var first = Connected();
            var second = Connected();
            var movie = Save(first, "Alien", 1, "alien.avi");

            // Named arguments pick single fields to write. Each instance writes only its own
            // field, so neither write undoes the other and the rest of the saved movie stays as it
            // was.
            second.SaveMovie(movie.Id, rating: 7);
            first.SaveMovie(movie.Id, watched: true);

            var read = second.GetMovies().Single();
            // Rating reads back as the double 7.0, and the two actors from Save are still there.
            Assert.Equal(new object[] { 7.0, true, "plot of Alien", 1999, 2 }, new object[] { read.Rating, read.Watched, read.Plot, read.Year, read.Actors.Count });
        }

        [Fact]
        public void MoviePathParsesWithTheIgnoreWordsOfItsMode()
        {
            var ignore = Path.Combine(GlobalSettings.INFO_FOLDER, "ignorelist.xml");
            // File words are stripped from file names and folder words from folder names. Both
            // match regardless of case, as DVDRip and XviD show.
            System.IO.File.WriteAllText(ignore, "<ignorelist><file>xvid</file><file>dvdrip</file><folder>1080p</folder></ignorelist>");
            var settings = HomeMedia_Main.Properties.Settings.Default;
            try
            {
                var path = new FileModeMoviePath(@"C:\movies\The_Thing 1080p\The.Thing.DVDRip.XviD.avi");
                // In file mode the title comes from the file name: dots separate words and DVDRip
                // and XviD drop out, leaving The Thing.
                path.Parse();
                Assert.Equal("The Thing", path.ParsedMovieTitle);
                // With the folder as title, The_Thing 1080p also gives The Thing: the underscore
                // separates words and 1080p is a folder word.
                settings.FOLDER_IS_MOVIETITLE = true;
                path.Parse();
                Assert.Equal("The Thing", path.ParsedMovieTitle);

                // Folder 1080p and file xvid are both ignore words, so nothing is left and the
                // parse fails.
                var empty = new FileModeMoviePath(@"C:\movies\1080p\xvid.avi");
                empty.Parse();
                Assert.True(empty.HasParseFailed);
                // The failure belongs only to the other instance, and this path's flag stays
                // clear.
                Assert.False(path.HasParseFailed);
            }
            finally
            {
                settings.FOLDER_IS_MOVIETITLE = false;
                System.IO.File.Delete(ignore);
            }
        }
    }
}
