using System.ComponentModel;

namespace HomeMedia_Main.Music_Files.DatabaseObjects
{
    /// <summary>
    /// A track of an album: one audio file. Two stored tracks are equal by Id; a track not yet
    /// stored (Id -1) only to itself, because new grid rows all start without a title or path.
    /// </summary>
    public class Track : INotifyPropertyChanged
    {
        private double _rating;
        private bool _isSelected;

        public int Id { get; set; }

        /// <summary>
        /// 0 for a new grid row, which is not tied to an album yet.
        /// </summary>
        public int AlbumId { get; set; }
        public string Title { get; set; }
        public string Path { get; set; }
        public int Number { get; set; }
        public int Disc { get; set; }

        /// <summary>
        /// Seconds.
        /// </summary>
        public int Duration { get; set; }

        /// <summary>
        /// 0 (none) to 10.
        /// </summary>
        public double Rating
        {
            get { return _rating; }
            set { _rating = value; OnChanged("Rating"); }
        }

        public bool IsSelected
        {
            get { return _isSelected; }
            set { _isSelected = value; OnChanged("IsSelected"); }
        }

        public Track() : this(-1, string.Empty, string.Empty)
        {
        }

        public Track(int id, string title, string path)
        {
            Id = id;
            Title = title;
            Path = path;
        }

        public override bool Equals(object obj)
        {
            var other = obj as Track;
            if (other == null)
                return false;
            if (Id >= 0 && other.Id >= 0)
                return Id == other.Id;
            return ReferenceEquals(this, other);
        }

        /// <summary>
        /// Constant: a track gets its Id when it is stored, after it may have been hashed.
        /// </summary>
        public override int GetHashCode()
        {
            return 0;
        }

        public override string ToString()
        {
            return Title;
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
