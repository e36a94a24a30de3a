/*
 * Holds one movie record. Every property setter raises PropertyChanged through Set, so bound views
 * update on any assignment, even one that stores the same value. The constructors fill fields
 * directly and supply defaults, and the three list properties turn null into an empty list so they
 * stay non-null. Copy gives an independent copy for editing, while Equals, GetHashCode and
 * CompareTo let movies be matched by Id and sorted by Title.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;

namespace HomeMedia_Main.Movie_Files.DatabaseObjects
{
    /// <summary>
    /// A movie of the movie database. A new movie has Id -1; two movies are equal by Id and
    /// ordered by Title. Files, Director and Actors are never null.
    /// </summary>
    public class Movie : INotifyPropertyChanged, IComparable<Movie>
    {
        private int _id;
        private string _title;
        private string _tagline;
        private string _plot;
        private int _year;
        private int _runtime;
        private double _rating;
        private string _certification;
        private int _genreId;
        private int _langId;
        private string _type;
        private bool _watched;
        private string _coverPath;
        private string _backdropPath;
        private DateTime _updatedOn;
        private List<File> _files;
        private List<Person> _director;
        private List<Person> _actors;

        public int Id { get { return _id; } set { Set(ref _id, value); } }
        public string Title { get { return _title; } set { Set(ref _title, value); } }
        public string Tagline { get { return _tagline; } set { Set(ref _tagline, value); } }
        public string Plot { get { return _plot; } set { Set(ref _plot, value); } }
        public int Year { get { return _year; } set { Set(ref _year, value); } }

        /// <summary>
        /// Minutes.
        /// </summary>
        public int Runtime { get { return _runtime; } set { Set(ref _runtime, value); } }

        /// <summary>
        /// 0 to 10; 0 means not rated.
        /// </summary>
        public double Rating { get { return _rating; } set { Set(ref _rating, value); } }
        public string Certification { get { return _certification; } set { Set(ref _certification, value); } }
        public int GenreId { get { return _genreId; } set { Set(ref _genreId, value); } }
        public int LangId { get { return _langId; } set { Set(ref _langId, value); } }

        /// <summary>
        /// "ld", "sd" or "hd", after the size of the files.
        /// </summary>
        public string Type { get { return _type; } set { Set(ref _type, value); } }
        public bool Watched { get { return _watched; } set { Set(ref _watched, value); } }
        public string CoverPath { get { return _coverPath; } set { Set(ref _coverPath, value); } }
        public string BackdropPath { get { return _backdropPath; } set { Set(ref _backdropPath, value); } }

        /// <summary>
        /// When the movie was last saved whole (a sort key of the Watcher).
        /// </summary>
        public DateTime UpdatedOn { get { return _updatedOn; } set { Set(ref _updatedOn, value); } }

        /// <summary>
        /// Assigning null stores a new empty list and still raises PropertyChanged, so readers
        /// never need a null check.
        /// </summary>
        public List<File> Files { get { return _files; } set { Set(ref _files, value ?? new List<File>()); } }
        public List<Person> Director { get { return _director; } set { Set(ref _director, value ?? new List<Person>()); } }
        public List<Person> Actors { get { return _actors; } set { Set(ref _actors, value ?? new List<Person>()); } }

        /// <summary>
        /// Id -1 marks a new movie; the title starts empty rather than null.
        /// </summary>
        public Movie() : this(-1, string.Empty, null, null, null)
        {
        }

        public Movie(int id, string title, List<File> files, List<Person> director, List<Person> actors)
        {
            _id = id;
            _title = title;
            // Defaults: GenreId -1, the language from DEFAULT_LANGUAGE_ID read at construction,
            // and Type "sd"; Year, Runtime and Rating stay 0, and a Rating of 0 means not rated.
            _genreId = -1;
            _langId = Properties.Settings.Default.DEFAULT_LANGUAGE_ID;
            _type = "sd";
            _files = files ?? new List<File>();
            _director = director ?? new List<Person>();
            _actors = actors ?? new List<Person>();
        }

        /// <summary>
        /// A copy with copies of the lists and of their files and persons, so editing it leaves
        /// this movie as it is.
        /// </summary>
        public Movie Copy()
        {
            // MemberwiseClone copies every field, including the PropertyChanged delegate; clearing
            // it keeps the original's listeners from hearing about edits to the copy.
            var copy = (Movie)MemberwiseClone();
            copy.PropertyChanged = null;
            // These are new lists of new File and Person objects that carry over only Id and Path,
            // or Id and Name, so edits to the copy's lists or items leave this movie untouched.
            copy._files = _files.Select(f => new File(f.Id, f.Path)).ToList();
            copy._director = _director.Select(p => new Person(p.Id, p.Name)).ToList();
            copy._actors = _actors.Select(p => new Person(p.Id, p.Name)).ToList();
            return copy;
        }

        public int CompareTo(Movie other)
        {
            // Any movie ranks above null, so nulls sort first.
            if (other == null)
                return 1;
            // Culture-aware and case-insensitive, so "alien" and "Alien" compare as 0 whatever
            // their Ids.
            return string.Compare(Title, other.Title, StringComparison.CurrentCultureIgnoreCase);
        }

        public override bool Equals(object obj)
        {
            var other = obj as Movie;
            // Only Id counts, so two new movies (both Id -1) are equal whatever their titles.
            return other != null && other.Id == Id;
        }

        public override int GetHashCode()
        {
            // Matches Equals: equal Ids give equal hash codes.
            return Id;
        }

        public override string ToString()
        {
            return Title;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void Set<T>(ref T field, T value, [CallerMemberName] string property = null)
        {
            // There is no equality check, so the event fires even for an unchanged value. The
            // handler is copied to a local so that a listener removed on another thread between
            // the check and the call cannot cause a call on null.
            field = value;
            var handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(property));
        }
    }
}
