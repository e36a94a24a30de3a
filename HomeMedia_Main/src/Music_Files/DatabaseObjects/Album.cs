using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using HomeMedia_Main.Common_Files.DatabaseObjects;

namespace HomeMedia_Main.Music_Files.DatabaseObjects
{
    /// <summary>
    /// An album with its tracks. Two stored albums are equal by Id; an album not yet stored
    /// (Id -1) is equal to any album of the same title, ignoring case. Ordered by Title.
    /// </summary>
    public class Album : IComparable<Album>, INotifyPropertyChanged
    {
        private ObservableCollection<Track> _tracks;
        private int _totalDuration;
        private double _averageRating;
        private bool _isSelected;

        public int Id { get; set; }
        public int ArtistId { get; set; }
        public string Title { get; set; }

        /// <summary>
        /// 0 when unknown.
        /// </summary>
        public int Year { get; set; }
        public Genre Genre { get; set; }
        public string CoverPath { get; set; }

        /// <summary>
        /// Never null; setting it computes TotalDuration and AverageRating again.
        /// </summary>
        public ObservableCollection<Track> Tracks
        {
            get { return _tracks; }
            set
            {
                _tracks = value ?? new ObservableCollection<Track>();
                OnChanged("Tracks");
                TotalDuration = _tracks.Sum(t => t.Duration);
                AverageRating = _tracks.Count == 0 ? 0 : Math.Round(_tracks.Average(t => t.Rating), 1);
            }
        }

        /// <summary>
        /// Number of tracks.
        /// </summary>
        public int Count
        {
            get { return _tracks.Count; }
        }

        /// <summary>
        /// Seconds of all tracks.
        /// </summary>
        public int TotalDuration
        {
            get { return _totalDuration; }
            set { _totalDuration = value; OnChanged("TotalDuration"); }
        }

        /// <summary>
        /// Mean track rating (0-10), one decimal.
        /// </summary>
        public double AverageRating
        {
            get { return _averageRating; }
            set { _averageRating = value; OnChanged("AverageRating"); }
        }

        public bool IsSelected
        {
            get { return _isSelected; }
            set { _isSelected = value; OnChanged("IsSelected"); }
        }

        public Album() : this(-1, string.Empty)
        {
        }

        public Album(int id, string title)
        {
            Id = id;
            ArtistId = -1;
            Title = title;
            Tracks = null;
        }

        /// <summary>
        /// A copy that shares the track collection and notifies nobody.
        /// </summary>
        public Album CopyShallow()
        {
            var copy = (Album)MemberwiseClone();
            copy.PropertyChanged = null;
            return copy;
        }

        public int CompareTo(Album other)
        {
            if (other == null)
                return 1;
            return string.Compare(Title, other.Title, StringComparison.CurrentCultureIgnoreCase);
        }

        public override bool Equals(object obj)
        {
            var other = obj as Album;
            if (other == null)
                return false;
            if (Id >= 0 && other.Id >= 0)
                return Id == other.Id;
            return string.Equals(Title, other.Title, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Constant, for the reason given at Artist.GetHashCode.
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
