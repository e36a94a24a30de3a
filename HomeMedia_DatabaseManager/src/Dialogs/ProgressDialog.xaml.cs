/*
 * A WPF window that exposes a progress title, a label, a range, a current value and an
 * indeterminate flag as properties that raise change notifications. The constructor makes the
 * window its own DataContext, so bindings in its markup resolve against these properties. Each
 * setter stores the new value only when it differs from the current one, then calls OnChanged,
 * which raises PropertyChanged. A caller updates the properties and any bound controls refresh
 * from the event.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace HomeMedia_DatabaseManager.Dialogs
{
    //******************** Class: Progress Dialog ********************//
    public partial class ProgressDialog : Window, INotifyPropertyChanged
    {
        private string _progressLabel;
        public string ProgressLabel {
            get { return _progressLabel; }
            set
            {
                // Returning early on an equal value means setting the same text twice raises no
                // event.
                if (_progressLabel == value)
                    return;
                _progressLabel = value;
                OnChanged(nameof(ProgressLabel));
            }
        }

        private string _progressTitle;
        public string ProgressTitle {
            get { return _progressTitle; }
            set
            {
                if (_progressTitle == value)
                    return;
                _progressTitle = value;
                OnChanged(nameof(ProgressTitle));
            }
        }

        private double _progressMinimum;
        public double ProgressMinimum
        {
            get { return _progressMinimum; }
            set
            {
                // Doubles are compared with ==, so a NaN value never equals itself and always
                // raises a change.
                if (_progressMinimum == value)
                    return;
                _progressMinimum = value;
                OnChanged(nameof(ProgressMinimum));
            }
        }

        private double _progressMaximum;
        public double ProgressMaximum
        {
            get { return _progressMaximum; }
            set
            {
                if (_progressMaximum == value)
                    return;
                _progressMaximum = value;
                OnChanged(nameof(ProgressMaximum));
            }
        }

        /// <summary>
        /// Nothing here clamps the value to the minimum and maximum, so callers must keep it within
        /// that range.
        /// </summary>
        private double _progressValue;
        public double ProgressValue
        {
            get { return _progressValue; }
            set
            {
                if (_progressValue == value)
                    return;
                _progressValue = value;
                OnChanged(nameof(ProgressValue));
            }
        }

        /// <summary>
        /// When true, bound controls can show ongoing activity without using the numeric value.
        /// </summary>
        private Boolean _isProgressIndeterminate;
        public Boolean IsProgressIndeterminate
        {
            get { return _isProgressIndeterminate; }
            set
            {
                if (_isProgressIndeterminate == value)
                    return;
                _isProgressIndeterminate = value;
                OnChanged(nameof(IsProgressIndeterminate));
            }
        }

        /// <summary>
        /// INotifyPropertyChanged Event(s)
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Public, so outside code can raise a notification for any property name.
        /// </summary>
        public void OnChanged(String propertyName)
        {
            // The event is null while no handler is attached, so the check skips raising it.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        public ProgressDialog()
        {
            InitializeComponent();
            // Binding to itself lets the dialog serve as both view and data source.
            this.DataContext = this;
        }
    }
}
