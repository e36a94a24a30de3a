using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace HomeMedia_Main.Series_Files.DatabaseObjects
{
    /// <summary>
    /// A season of a series with its episodes (never null, by Number). OnlineId is the TheTVDB id:
    /// two seasons are equal by it; SeriesId is the OnlineId of the series. Ordered by Number.
    /// </summary>
    public class Season : INotifyPropertyChanged, IComparable<Season>
    {
        private int _number;
        private bool _watched;
        private string _posterPath;
        private bool _isSelected;
        private ObservableCollection<Episode> _episodes = new ObservableCollection<Episode>();

        public int Id { get; set; }
        public int OnlineId { get; set; }
        public int SeriesId { get; set; }
        public int Number { get { return _number; } set { Set(ref _number, value); } }
        public bool Watched { get { return _watched; } set { Set(ref _watched, value); } }
        public string PosterPath { get { return _posterPath; } set { Set(ref _posterPath, value); } }

        /// <summary>
        /// Bound both ways to the season's tree item.
        /// </summary>
        public bool IsSelected { get { return _isSelected; } set { Set(ref _isSelected, value); } }

        public ObservableCollection<Episode> Episodes { get { return _episodes; } }

        /// <summary>
        /// The number of episodes.
        /// </summary>
        public int Count { get { return _episodes.Count; } }

        public Season() : this(-1, 0)
        {
        }

        public Season(int id, int number)
        {
            Id = id;
            _number = number;
        }

        /// <summary>
        /// A copy of the values that shares this season's Episodes.
        /// </summary>
        public Season CopyShallow()
        {
            var copy = (Season)MemberwiseClone();
            copy.PropertyChanged = null;
            return copy;
        }

        public int CompareTo(Season other)
        {
            return other == null ? 1 : Number.CompareTo(other.Number);
        }

        public override bool Equals(object obj)
        {
            var other = obj as Season;
            return other != null && other.OnlineId == OnlineId;
        }

        public override int GetHashCode()
        {
            return OnlineId;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void Set<T>(ref T field, T value, [CallerMemberName] string property = null)
        {
            field = value;
            var handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(property));
        }
    }
}
