using System;
using System.ComponentModel;

namespace HomeMedia_Main.Common_Files.DatabaseObjects
{
    /// <summary>
    /// A genre of movies or albums. Two stored genres are equal by Id; a genre not yet stored
    /// (Id -1) is equal to any genre of the same name, ignoring case. Ordered by Name.
    /// </summary>
    public class Genre : IComparable<Genre>, INotifyPropertyChanged
    {
        private string _name;
        private int _count;

        public int Id { get; set; }

        public string Name
        {
            get { return _name; }
            set { _name = value; OnChanged("Name"); }
        }

        /// <summary>
        /// Number of movies (or albums) of this genre.
        /// </summary>
        public int Count
        {
            get { return _count; }
            set { _count = value; OnChanged("Count"); }
        }

        public Genre() : this(-1, string.Empty)
        {
        }

        public Genre(int id, string name)
        {
            Id = id;
            _name = name;
        }

        public int CompareTo(Genre other)
        {
            if (other == null)
                return 1;
            return string.Compare(Name, other.Name, StringComparison.CurrentCultureIgnoreCase);
        }

        public override bool Equals(object obj)
        {
            var other = obj as Genre;
            if (other == null)
                return false;
            if (Id != -1 && other.Id != -1)
                return Id == other.Id;
            return string.Equals(Name, other.Name, StringComparison.OrdinalIgnoreCase);
        }

        public override int GetHashCode()
        {
            return (Name ?? string.Empty).ToLowerInvariant().GetHashCode();
        }

        public override string ToString()
        {
            return Name;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void OnChanged(string property)
        {
            var handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(property));
        }
    }
}
