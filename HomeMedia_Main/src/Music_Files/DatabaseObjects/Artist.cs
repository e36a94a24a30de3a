using System;
using System.Collections.ObjectModel;

namespace HomeMedia_Main.Music_Files.DatabaseObjects
{
    /// <summary>
    /// An artist with its albums. Two stored artists are equal by Id; an artist not yet stored
    /// (Id -1) is equal to any artist of the same name, ignoring case. Ordered by Name.
    /// </summary>
    public class Artist : IComparable<Artist>
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string PosterPath { get; set; }
        public string BackdropPath { get; set; }

        public ObservableCollection<Album> Albums { get; private set; }

        /// <summary>
        /// Number of albums.
        /// </summary>
        public int Count
        {
            get { return Albums.Count; }
        }

        public Artist() : this(-1, string.Empty)
        {
        }

        public Artist(int id, string name)
        {
            Id = id;
            Name = name;
            Albums = new ObservableCollection<Album>();
        }

        /// <summary>
        /// A copy that shares the album collection.
        /// </summary>
        public Artist CopyShallow()
        {
            return (Artist)MemberwiseClone();
        }

        public int CompareTo(Artist other)
        {
            if (other == null)
                return 1;
            return string.Compare(Name, other.Name, StringComparison.CurrentCultureIgnoreCase);
        }

        public override bool Equals(object obj)
        {
            var other = obj as Artist;
            if (other == null)
                return false;
            if (Id >= 0 && other.Id >= 0)
                return Id == other.Id;
            return string.Equals(Name, other.Name, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Constant: a stored artist equals both a copy of another name and a name probe without
        /// Id, so no field gives equal artists equal hashes.
        /// </summary>
        public override int GetHashCode()
        {
            return 0;
        }

        public override string ToString()
        {
            return Name;
        }
    }
}
