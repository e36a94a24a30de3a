/*
 * Provides a WPF dialog that links a series title, parsed from a chosen video file, to a series
 * found online. Browse fills the parsed-title box from a file name. Search runs a background
 * lookup with the search box text, or the parsed title when that box is blank, and fills
 * FetchedSeries, which the window binds to. Save copies the lower-cased parsed title and the
 * selected series' name and id into MatchResult and sets DialogResult to true, so the caller reads
 * MatchResult after the dialog closes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using HomeMedia_DatabaseManager.Common_Files;
using HomeMedia_DatabaseManager.Series_Files.Grabber;
using HomeMedia_DatabaseManager.Settings_Files.Objects;
using HomeMedia_Main;
using HomeMedia_Main.Common_Files;
using HomeMedia_Main.language;
using HomeMedia_Main.logging;
using HomeMedia_Main.Series_Files;
using HomeMedia_Main.wpf;
using Microsoft.Win32;

namespace HomeMedia_DatabaseManager.Dialogs {
	public partial class MatchMakerDialog : Window, INotifyPropertyChanged {
		private SortedObservableCollection<OnlineSeries> _fetchedSeries;
		/// <summary>
		/// Existing matches keyed by lower-cased parsed title; used only to refuse a search for a
		/// title that is already matched.
		/// </summary>
		private Dictionary<string, MatchMaker> _matchmakerDict;

		public event PropertyChangedEventHandler PropertyChanged;

		public MatchMaker MatchResult { get; private set; }
		public SortedObservableCollection<OnlineSeries> FetchedSeries {
			get { return _fetchedSeries; }
			set {
				if(_fetchedSeries == value) {
					return;
				}
				_fetchedSeries = value;
				OnChanged("FetchedSeries");
			}
		}
		/// <summary>
		/// Only settable from outside, so the result list's selection can be pushed in;
		/// SaveButton_Click reads it.
		/// </summary>
		public OnlineSeries SelectedSeries { private get; set; }

		public MatchMakerDialog(Dictionary<string, MatchMaker> matchMakerDict) {
			InitializeComponent();
			// Gives MatchResult a value from the start so it is not null even when the dialog
			// closes without saving; its fields are filled only on save.
			MatchResult = new MatchMaker("Unknown");
			_matchmakerDict = matchMakerDict;
			if(_matchmakerDict == null) {
				_matchmakerDict = new Dictionary<string, MatchMaker>(System.StringComparer.InvariantCultureIgnoreCase);
			}
			// Lets bindings in the window resolve against this dialog's properties, such as
			// FetchedSeries.
			DataContext = this;
		}

		public void OnChanged(string propertyName) {
			PropertyChangedEventHandler handler = PropertyChanged;
			if(handler != null) {
				handler(this, new PropertyChangedEventArgs(propertyName));
			}
		}

		private void BrowseButton_Click(object sender, RoutedEventArgs e) {
			OpenFileDialog ofd = new OpenFileDialog();
			string filter = "";
			// Joins the configured extensions with "; ", so entries a and b give "a; b; "; with no
			// extensions the filter stays empty and only the all-files entry is offered.
			foreach(string extension in Properties.Settings.Default.VIDEO_EXTENSIONS) {
				filter += extension + "; ";
			}
			try {
				ofd.Filter = (filter != "" ? Internationalization.Video_File_Filter + String.Format("|{0}|", filter) : "")
							+ String.Format("{0} (*.*)|*.*", Internationalization.All_File_Filter);
			} catch(System.ArgumentException exc) {
				ErrorLogger.Log("Internationalization.Video_File_Filter; Not in correct format, see [language].xml file", exc);
				ofd.Filter = (filter != "" ? "Common Video Files" + String.Format("|{0}|", filter) : "")
							+ "All Files (*.*)|*.*";
			}
			if(ofd.ShowDialog() == true) {
				if(File.Exists(ofd.FileName)) {
					FileModeEpisodePath epPath = new FileModeEpisodePath(ofd.FileName);
					epPath.Parse();
					if(epPath.HasParseFailed) {
						WPFMessageBox.Show(this, String.Format(Internationalization.Error_Parse_Failed, ofd.FileName),
							Internationalization.Error_Occurred, MessageBoxButton.OK, MessageBoxImage.Exclamation);
						return;
					}
					parsedTitleBox.Text = epPath.ParsedSeriesTitle;
				} else {
					WPFMessageBox.Show(this, Internationalization.Error_Path_Not_Exist,
						Internationalization.Error_Path, MessageBoxButton.OK, MessageBoxImage.Exclamation);
				}
			}
		}

		private void SearchButton_Click(object sender, RoutedEventArgs e) {
			string searchString = searchTitleBox.Text;
			// Because of short-circuiting, the search string is replaced by the parsed title only
			// when the search box is blank; nothing happens if both are blank.
			if((string.IsNullOrWhiteSpace(searchString) && string.IsNullOrWhiteSpace(searchString = parsedTitleBox.Text))) {
				return;
			}
			// The check uses the lower-cased parsed title, the same key form SaveButton_Click
			// stores, not the search string.
			if(_matchmakerDict.ContainsKey(parsedTitleBox.Text.ToLower())) {
				WPFMessageBox.Show(this, Internationalization.Error_Match_Exists + ".",
					Internationalization.Error_Match_Exists, MessageBoxButton.OK, MessageBoxImage.Exclamation);
				return;
			}
			BackgroundGrabWorker worker = new BackgroundGrabWorker(HomeMedia_Main.GlobalSettings.GRAB_INFO_TIMEOUT) {
				IsProgressIndeterminate = true,
				ProgressTitle = Internationalization.Grabbing_TV_Series_Info,
				ProgressLabel = Internationalization.Grabbing
			};
			worker.DoGrabbing += Do_GetSeries;
			worker.GrabbingCompleted += GetSeries_Completed;
			worker.StartGrabbing(searchString);
		}

		private void Do_GetSeries(object sender, System.ComponentModel.DoWorkEventArgs e) {
			try {
				TheTVDB grabber = new TheTVDB();
				// Any other exception is logged and leaves e.Result unset, which
				// GetSeries_Completed reports as a lookup error.
				e.Result = grabber.GetSeries(e.Argument.ToString());
			} catch(System.Threading.ThreadAbortException) {
			} catch(Exception exc) {
				ErrorLogger.Log("MatchMakerDialog.Do_GetSeries(s,e)", exc);
			}
		}

		private void GetSeries_Completed(object sender, System.ComponentModel.RunWorkerCompletedEventArgs e) {
			// The collection is created once and then cleared on later searches, so the change
			// notification is raised only the first time.
			if(FetchedSeries == null) {
				FetchedSeries = new SortedObservableCollection<OnlineSeries>();
			} else {
				FetchedSeries.Clear();
			}
			List<OnlineSeries> result;
			if(e.Cancelled || ((result = e.Result as List<OnlineSeries>) == null)) {
				WPFMessageBox.Show(this, Internationalization.Error_TheTVDB,
					Internationalization.Error_Occurred, MessageBoxButton.OK, MessageBoxImage.Asterisk);
				return;
			}
			foreach(OnlineSeries series in result) {
				// Skips series already in the list, as judged by OnlineSeries equality.
				if(!FetchedSeries.Contains(series)) {
					FetchedSeries.Add(series);
				}
			}
		}

		private void ResultList_MouseDoubleClick(object sender, MouseButtonEventArgs e) {
			IInputElement element = e.MouseDevice.DirectlyOver;
			if(element == null) {
				return;
			}
			// Only a double-click inside a list item saves; clicks on empty list space do nothing.
			ListBoxItem item = InputElementExtensions.GetVisualParent<ListBoxItem>(element);
			if(item != null) {
				SaveButton_Click(sender, e);
			}
		}

		private void SaveButton_Click(object sender, RoutedEventArgs e) {
			if(SelectedSeries != null) {
				if(string.IsNullOrWhiteSpace(parsedTitleBox.Text)) {
					WPFMessageBox.Show(this, Internationalization.Error_Empty_Title + ".", Internationalization.Error_Empty_Title,
						MessageBoxButton.OK, MessageBoxImage.Exclamation);
					return;
				}
				MatchResult.Title = parsedTitleBox.Text.ToLower();
				MatchResult.OnlineTitle = SelectedSeries.SeriesName;
				MatchResult.OnlineId = SelectedSeries.SeriesId;
				DialogResult = true;
			}
			// Runs even without a selection, closing the dialog with DialogResult unset and
			// MatchResult still holding the placeholder.
			this.Close();
		}
	}
}
