using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace HomeMedia_Main.Series_Files.DatabaseObjects
{
    /// <summary>
    /// An episode of a season. OnlineId is the TheTVDB id: two episodes are equal by it; SeasonId
    /// is the OnlineId of the season. Path is never null (empty when there is no file).
    /// </summary>
    public class Episode : INotifyPropertyChanged
    {
        private int _number;
        private string _title;
        private string _plot;
        private string _path;
        private bool _watched;
        private string _bannerPath;
        private bool _isSelected;

        public int Id { get; set; }
        public int OnlineId { get; set; }
        public int SeasonId { get; set; }
        public int Number { get { return _number; } set { Set(ref _number, value); } }
        public string Title { get { return _title; } set { Set(ref _title, value); } }
        public string Plot { get { return _plot; } set { Set(ref _plot, value); } }
        public string Path { get { return _path; } set { Set(ref _path, value ?? string.Empty); } }
        public bool Watched { get { return _watched; } set { Set(ref _watched, value); } }
        public string BannerPath { get { return _bannerPath; } set { Set(ref _bannerPath, value); } }

        /// <summary>
        /// Bound both ways to the episode's tree item.
        /// </summary>
        public bool IsSelected { get { return _isSelected; } set { Set(ref _isSelected, value); } }

        public Episode() : this(-1, string.Empty, 0, string.Empty)
        {
        }

        public Episode(int id, string title, int number, string path)
        {
            Id = id;
            _title = title;
            _number = number;
            _path = path ?? string.Empty;
        }

        public Episode Copy()
        {
            var copy = (Episode)MemberwiseClone();
            copy.PropertyChanged = null;
            return copy;
        }

        public override bool Equals(object obj)
        {
            var other = obj as Episode;
            return other != null && other.OnlineId == OnlineId;
        }

        public override int GetHashCode()
        {
            return OnlineId;
        }

        /// <summary>
        /// "5. Title" (the info display shows the episode through it).
        /// </summary>
        public override string ToString()
        {
            return Number + ". " + Title;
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
