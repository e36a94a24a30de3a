/*
 * A WPF settings panel lets the user maintain the TV-series scan folders and the episode file-name
 * patterns, with this instance as its own data context so its change-notifying properties drive
 * the bindings. Folders are stored in folderlist.xml under GlobalSettings.INFO_FOLDER together
 * with movie and music entries. Each time the control becomes visible the file is read into three
 * lists, and every series-folder change rewrites the whole file from those lists. Patterns are
 * stored in Settings.Default.EPISODE_REGEX, and each add, remove, move or reset changes that
 * collection and the bound RegExList together, then saves at once. Folders dropped onto the list
 * are checked on a background worker while the control is disabled.
 */
namespace HomeMedia_DatabaseManager.Settings_Files.GroupBoxes
{
  using System;
  using System.ComponentModel;
  using System.Windows;
  using System.Windows.Controls;

  using HomeMedia_DatabaseManager.wpf;
  using HomeMedia_Main;
  using HomeMedia_Main.language;
  using HomeMedia_Main.logging;
  using HomeMedia_Main.Properties;
  using HomeMedia_Main.wpf;

  using System.Collections.ObjectModel;
  using System.Collections.Specialized;
  using System.IO;
  using System.Windows.Input;
  using System.Xml;

  /// <summary>
  /// Interaction logic for LocalTVSeriesFolderScanGroup.xaml
  /// </summary>
  public partial class LocalTVSeriesFolderScanGroup : UserControl, INotifyPropertyChanged
  {
    /// <summary>
    /// Movie and music folders are not edited here; they are kept only so SetLocalScanFolders can
    /// write them back and the shared file keeps its non-series entries.
    /// </summary>
    private StringCollection _localMovieFolderList = new StringCollection();
    private ObservableCollection<string> _localSeriesFolderList;
    private StringCollection _localMusicFolderList = new StringCollection();
    
    /// <summary>
    /// A new instance is created only while the field is still null; otherwise GetLocalScanFolders
    /// clears and refills it in place.
    /// </summary>
    public ObservableCollection<string> LocalSeriesFolderList
    {
      get { return this._localSeriesFolderList; }
      private set
      {
        this._localSeriesFolderList = value;
        this.OnChanged("LocalSeriesFolderList");
      }
    }

    private string _currentSeriesFolder;
    public string CurrentSeriesFolder
    {
      get { return this._currentSeriesFolder; }
      set
      {
        this._currentSeriesFolder = value;
        this.OnChanged("CurrentSeriesFolder");
      }
    }

    private string _samplePath;
    /// <summary>
    /// Holds a preview rather than the pattern itself: the setter swaps each placeholder for a
    /// fixed sample value, so "s&lt;season&gt;e&lt;episode&gt;.&lt;extension&gt;" becomes
    /// "s10e03.avi". Placeholders match case-sensitively, and null or empty input is stored
    /// unchanged.
    /// </summary>
    public string SamplePath
    {
      get { return this._samplePath; }
      private set
      {
        this._samplePath = value;
        if (!string.IsNullOrEmpty(this._samplePath))
        {
          this._samplePath = this._samplePath.Replace("<series>", "Friends");
          this._samplePath = this._samplePath.Replace("<season>", "10");
          this._samplePath = this._samplePath.Replace("<episode>", "03");
          this._samplePath = this._samplePath.Replace("<title>", "The One With Ross's Tan");
          this._samplePath = this._samplePath.Replace("<extension>", "avi");
        }

        this.OnChanged("SamplePath");
      }
    }

    private ObservableCollection<string> _regExList;

    public ObservableCollection<string> RegExList
    {
      get { return this._regExList; }
      private set
      {
        this._regExList = value;
        this.OnChanged("RegExList");
      }
    }

    private string _currentRegEx;
    public string CurrentRegEx
    {
      get { return this._currentRegEx; }
      set
      {
        this._currentRegEx = value;
        this.OnChanged("CurrentRegEx");
        // Selecting a stored pattern previews it; setting null, as the move buttons and
        // RegexBox_TextChanged do, clears the preview.
        this.SamplePath = value;
      }
    }

    private string _enteredRegEx;
    public string EnteredRegEx
    {
      get { return this._enteredRegEx; }
      set
      {
        this._enteredRegEx = value;
        this.OnChanged("EnteredRegEx");
        // The typed pattern also drives the preview, so whichever of the two properties was set
        // last decides SamplePath.
        this.SamplePath = value;
      }
    }

    /// <summary>
    /// Maps inversely to the stored flag: true here is saved as BUILT_IN_REGEX = false, and each
    /// set writes the settings file immediately.
    /// </summary>
    public bool BuiltIn
    {
      get
      {
        return !Settings.Default.BUILT_IN_REGEX;
      }
      set
      {
        Settings.Default.BUILT_IN_REGEX = !value;
        Settings.Default.Save();
        this.OnChanged("BuiltIn");
      }
    }

    public LocalTVSeriesFolderScanGroup()
    {
      InitializeComponent();
      // The bindings resolve against this control's own properties.
      this.DataContext = this;
    }

    /// <summary>
    /// Reloads both lists each time the control turns visible, so changes to the file or settings
    /// made elsewhere show up; turning hidden does nothing.
    /// </summary>
    private void UserControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
      try
      {
        if (e.NewValue is bool && (bool)e.NewValue)
        {
          this.GetLocalScanFolders();
          // Scrolls to the last entry; with one or no entry there is nothing to scroll.
          if (this.LocalSeriesFolderList.Count > 1)
          {
            this.folderList.ScrollIntoView(this.LocalSeriesFolderList[this.LocalSeriesFolderList.Count - 1]);
          }

          // Assigning a new collection raises RegExList's change notification, so bound lists pick
          // up the fresh items.
          this.RegExList = new ObservableCollection<string>();
          // A missing setting is replaced by an empty collection in memory only; it reaches disk
          // when a later handler calls Save.
          if (Settings.Default.EPISODE_REGEX == null)
          {
            Settings.Default.EPISODE_REGEX = new StringCollection() { };
          }

          foreach (string regex in Settings.Default.EPISODE_REGEX)
          {
            this.RegExList.Add(regex);
          }
          if (this.RegExList.Count > 1)
          {
            this.regExDataList.ScrollIntoView(this.RegExList[this.RegExList.Count - 1]);
          }
        }
      }
      catch (Exception ex)
      {
        ErrorLogger.Log("LocalTVSeriesFolderScanGroup.UserControl_IsVisibleChanged(s,e)", ex);
      }
    }

    /// <summary>
    /// Adds one folder picked in the dialog. A cancelled dialog does nothing, and a path that no
    /// longer exists or is already listed only shows a message.
    /// </summary>
    private void AddSeriesFolderButton_Click(object sender, RoutedEventArgs e)
    {
      try
      {
        System.Windows.Forms.FolderBrowserDialog dialog = new System.Windows.Forms.FolderBrowserDialog();
        if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
        {
          if (Directory.Exists(dialog.SelectedPath))
          {
            // Duplicates are found with an ordinal ignore-case comparison, so C:\Shows and
            // c:\shows count as the same folder.
            if (!CollectionExtensions.Contains(this.LocalSeriesFolderList, dialog.SelectedPath, StringComparison.OrdinalIgnoreCase))
            {
              this.LocalSeriesFolderList.Add(dialog.SelectedPath);
              this.folderList.ScrollIntoView(dialog.SelectedPath);
              // Every accepted folder rewrites the whole folder file, including the movie and
              // music entries read at load.
              this.SetLocalScanFolders();
            }
            else
            {
              WPFMessageBox.Show(Application.Current.MainWindow, Internationalization.Error_Path_Exists + ".", Internationalization.Error_Path_Exists, MessageBoxButton.OK, MessageBoxImage.Exclamation);
            }
          }
          else
          {
            WPFMessageBox.Show(Application.Current.MainWindow, Internationalization.Error_Path_Not_Exist, Internationalization.Error_Path, MessageBoxButton.OK, MessageBoxImage.Exclamation);
          }
        }
      }
      catch (Exception ex)
      {
        ErrorLogger.Log("LocalTVSeriesFolderScanGroup.AddSeriesFolderButton_Click(s,e)", ex);
      }
    }

    /// <summary>
    /// Removes the selected folder and then selects a neighbour, preferring the entry that moves
    /// into its place.
    /// </summary>
    private void RemoveSeriesFolderButton_Click(object sender, RoutedEventArgs e)
    {
      try
      {
        if (this.CurrentSeriesFolder == null)
        {
          return;
        }

        int index = -1;
        // Loops until CurrentSeriesFolder is null; nothing in this loop assigns it, so the loop
        // ends only when that property is cleared from outside this method.
        while (this.CurrentSeriesFolder != null)
        {
          index = this.LocalSeriesFolderList.IndexOf(this.CurrentSeriesFolder);
          // Removing the last entry steps the index back one. With three folders, removing index 2
          // selects the new index 1, removing index 0 selects the former second folder now at 0,
          // and removing the only folder gives -1 and selects nothing.
          if (index >= (this.LocalSeriesFolderList.Count - 1))
          {
            index--;
          }

          this.LocalSeriesFolderList.Remove(this.CurrentSeriesFolder);
        }
        this.SetLocalScanFolders();

        if (0 <= index && index < this.LocalSeriesFolderList.Count)
        {
          this.CurrentSeriesFolder = this.LocalSeriesFolderList[index];
        }
      }
      catch (Exception ex)
      {
        ErrorLogger.Log("LocalTVSeriesFolderScanGroup.RemoveSeriesFolderButton_Click(s,e)", ex);
      }
    }

    /// <summary>
    /// Accepts only file-drop data and meanwhile scrolls the list when the pointer is near an edge,
    /// so a long list can be reached during a drag.
    /// </summary>
    private void FolderList_DragOver(object sender, DragEventArgs e)
    {
      try
      {
        e.Handled = true;
        // Handled with no effect by default, so data without a file list shows the no-drop cursor.
        e.Effects = DragDropEffects.None;

        // Scrolling is best effort: any failure is swallowed so the effect check below still runs.
        try
        {
          ListBox listBox = sender as ListBox;
          if (listBox == null)
          {
            return;
          }

          Point ptOverScrollViewer = e.GetPosition(listBox);
          // The scroll commands are sent to the first item container so they route up to the
          // list's ScrollViewer; an empty list has no container and does not scroll.
          IInputElement firstItem = listBox.ItemContainerGenerator.ContainerFromIndex(0) as IInputElement;
          // The edge zone is one scrollbar thickness plus 10 units. Y is compared with the top and
          // bottom zones and X with the left and right zones, so each DragOver event moves at most
          // one line per direction.
          double nTolerance = SystemParameters.HorizontalScrollBarHeight + 10;
          double nVtTolerance = SystemParameters.VerticalScrollBarWidth + 10;

          if (firstItem != null)
          {
            if (ptOverScrollViewer.Y < nTolerance)
            {
              System.Windows.Controls.Primitives.ScrollBar.LineUpCommand.Execute(null, firstItem);
            }
            else if (ptOverScrollViewer.Y > (listBox.ActualHeight - nTolerance))
            {
              System.Windows.Controls.Primitives.ScrollBar.LineDownCommand.Execute(null, firstItem);
            }

            if (ptOverScrollViewer.X < nVtTolerance)
            {
              System.Windows.Controls.Primitives.ScrollBar.LineLeftCommand.Execute(null, firstItem);
            }
            else if (ptOverScrollViewer.X > (listBox.ActualWidth - nVtTolerance))
            {
              System.Windows.Controls.Primitives.ScrollBar.LineRightCommand.Execute(null, firstItem);
            }
          }

        }
        catch { }

        // Only the presence of file-drop data is checked here; whether the entries are directories
        // is checked on drop.
        object foldersObject = e.Data.GetData(DataFormats.FileDrop);
        if (foldersObject == null)
        {
          return;
        }

        e.Effects = DragDropEffects.Copy;
      }
      catch (Exception ex)
      {
        ErrorLogger.Log("LocalTVSeriesFolderScanGroup.folderList_DragOver(s,e)", ex);
      }
    }

    /// <summary>
    /// Adds each dropped directory that exists and is not yet listed; dropped files are skipped
    /// without a message.
    /// </summary>
    private void FolderList_Drop(object sender, DragEventArgs e)
    {
      try
      {
        e.Effects = DragDropEffects.None;
        e.Handled = true;

        ListBox folderList = sender as ListBox;
        if (folderList == null)
        {
          return;
        }

        object foldersObject = null;
        if ((foldersObject = e.Data.GetData(DataFormats.FileDrop)) != null)
        {
          // FileDrop data that is not a string array is ignored.
          string[] folders = foldersObject as string[];
          if (folders == null)
          {
            return;
          }

          if (this.LocalSeriesFolderList == null)
          {
            this.LocalSeriesFolderList = new ObservableCollection<string>();
          }

          // The folder checks run in the background. Reads and changes of the bound collection
          // are marshalled through Dispatcher.Invoke onto the UI thread.
          var worker = new BackgroundWorker();
          // Runs off the UI thread so Directory.Exists does not block it. Dispatcher.Invoke is
          // synchronous, so the worker waits for each add and each message box before going on to
          // the next folder.
          worker.DoWork += (s, args) =>
          {
            try
            {
              foreach (string folder in folders)
              {
                string path = folder;
                if (Directory.Exists(path))
                {
                  // The duplicate test reads the bound collection, so it also runs on the UI
                  // thread, ignoring case as AddSeriesFolderButton_Click does.
                  if (!this.Dispatcher.Invoke(new Func<bool>(() => CollectionExtensions.Contains(this.LocalSeriesFolderList, path, StringComparison.OrdinalIgnoreCase))))
                  {
                    this.Dispatcher.Invoke(new Action(() =>
                    {
                      this.LocalSeriesFolderList.Add(path);
                      folderList.ScrollIntoView(path);
                      // The file is rewritten once for each added folder, not once per drop.
                      this.SetLocalScanFolders();
                    }));
                  }
                  else
                  {
                    this.Dispatcher.Invoke(new Action(() =>
                    {
                      WPFMessageBox.Show(Application.Current.MainWindow, Internationalization.Error_Path_Exists + ".", Internationalization.Error_Path_Exists, MessageBoxButton.OK, MessageBoxImage.Exclamation);
                      // This return leaves only the lambda; the loop goes on with the next folder,
                      // showing one message per duplicate.
                      return;
                    }));
                  }
                }
              }
            }
            catch (Exception ex)
            {
              ErrorLogger.Log("LocalTVSeriesFolderScanGroup.folderList_Drop.DoWorkEventHandler(s,e)", ex);
            }
          };
          // DoWork catches its own exceptions, so this runs after every started drop and
          // re-enables the control on the UI thread.
          worker.RunWorkerCompleted += (s, args) =>
          {
            this.IsEnabled = true;
          };
          worker.RunWorkerAsync(folders);
          // Disabling after starting the worker is enough: the completion handler is posted to
          // this thread and cannot run before this handler returns.
          this.IsEnabled = false;

          e.Effects = DragDropEffects.Copy;
        }
      }
      catch (Exception ex)
      {
        ErrorLogger.Log("LocalTVSeriesFolderScanGroup.folderList_Drop(s,e)", ex);
        // Restores the control if setup failed after it was disabled.
        this.IsEnabled = true;
      }
    }

    #region Scan Folders

    /// <summary>
    /// Clears all three lists before reading, so a missing file leaves them empty. Elements named
    /// movie, series or music add their text; any other element, the root included, is skipped.
    /// </summary>
    private void GetLocalScanFolders()
    {
      this._localMovieFolderList.Clear();
      if (this.LocalSeriesFolderList == null)
      {
        this.LocalSeriesFolderList = new ObservableCollection<string>();
      }
      else
      {
        this.LocalSeriesFolderList.Clear();
      }
      this._localMusicFolderList.Clear();

      if (File.Exists(GlobalSettings.INFO_FOLDER + "\\folderlist.xml"))
      {
        XmlReader xmlReader = null;
        try
        {
          using (xmlReader = XmlReader.Create(GlobalSettings.INFO_FOLDER + "\\folderlist.xml"))
          {
            while (xmlReader.Read())
            {
              if (xmlReader.NodeType == XmlNodeType.Element)
              {
                switch (xmlReader.Name)
                {
                  case "movie":
                    // Steps onto the element's text node and takes its Value, which expects plain
                    // text inside each entry, as SetLocalScanFolders writes it.
                    xmlReader.Read();
                    this._localMovieFolderList.Add(xmlReader.Value);
                    break;
                  case "series":
                    xmlReader.Read();
                    this.LocalSeriesFolderList.Add(xmlReader.Value);
                    break;
                  case "music":
                    xmlReader.Read();
                    this._localMusicFolderList.Add(xmlReader.Value);
                    break;
                }
              }
            }
          }
        }
        catch (XmlException ex)
        {
          // Only malformed XML is reported to the user; other I/O errors propagate to the caller,
          // which logs them.
          ErrorLogger.Log("Settings_Tab.GetLocalScanFolders(); An error occurred while trying to read the xml file 'info\\folderlist.xml'", ex);
          WPFMessageBox.Show(Application.Current.MainWindow, Internationalization.Error_Folderlist, Internationalization.Error_Occurred, MessageBoxButton.OK, MessageBoxImage.Information);
        }
        finally
        {
          if (xmlReader != null)
          {
            xmlReader.Close();
          }
        }
      }
    }

    /// <summary>
    /// Rewrites the whole file from the three in-memory lists, so it has to run after
    /// GetLocalScanFolders has loaded them or the movie and music entries would be dropped.
    /// </summary>
    private void SetLocalScanFolders()
    {
      if (!Directory.Exists(GlobalSettings.INFO_FOLDER))
      {
        Directory.CreateDirectory(GlobalSettings.INFO_FOLDER);
      }

      XmlTextWriter xmlTextWriter = null;
      try
      {
        // Overwrites the file with one folderlist root holding movie, then series, then music
        // elements, the names GetLocalScanFolders reads.
        using (xmlTextWriter = new XmlTextWriter(GlobalSettings.INFO_FOLDER + "\\folderlist.xml", System.Text.Encoding.UTF8))
        {
          xmlTextWriter.Formatting = Formatting.Indented;
          xmlTextWriter.WriteStartDocument();
          xmlTextWriter.WriteStartElement("folderlist");

          foreach (string folder in this._localMovieFolderList)
          {
            xmlTextWriter.WriteElementString("movie", folder);
          }

          foreach (string folder in this.LocalSeriesFolderList)
          {
            xmlTextWriter.WriteElementString("series", folder);
          }

          foreach (string folder in this._localMusicFolderList)
          {
            xmlTextWriter.WriteElementString("music", folder);
          }

          xmlTextWriter.WriteEndElement();
          xmlTextWriter.Flush();
        }
      }
      catch (Exception ex)
      {
        // Write errors are only logged; the user gets no message and the list in memory keeps the
        // change.
        ErrorLogger.Log("Settings_Tab.SetLocalScanFolders(); An error occurred while trying to write to the xml file 'info\\folderlist.xml'", ex);
      }
      finally
      {
        if (xmlTextWriter != null)
        {
          xmlTextWriter.Close();
        }
      }
    }

    #endregion

    #region RegEx

    /// <summary>
    /// Swaps the selected pattern with the one above it in both RegExList and EPISODE_REGEX, which
    /// must hold the same order. For [a, b, c] with b selected the result is [b, a, c] with b still
    /// selected.
    /// </summary>
    private void UpButton_Click(object sender, RoutedEventArgs e)
    {
      try
      {
        int selectedPos = this.RegExList.IndexOf(this.CurrentRegEx);
        // Does nothing for the first entry (0) or when nothing matches (-1).
        if ((selectedPos > 0) && (selectedPos < this.RegExList.Count))
        {
          var selectedRegex = this.CurrentRegEx;
          // Clears the selection before its slot is overwritten and reselects the moved value
          // afterwards, so the selection follows the pattern to its new position.
          this.CurrentRegEx = null;
          // Each chained assignment writes the settings entry first and then puts the same value
          // in the bound list.
          this.RegExList[selectedPos] = Settings.Default.EPISODE_REGEX[selectedPos] = this.RegExList[selectedPos - 1];
          this.RegExList[selectedPos - 1] = Settings.Default.EPISODE_REGEX[selectedPos - 1] = selectedRegex;
          Settings.Default.Save();
          this.CurrentRegEx = selectedRegex;
        }
      }
      catch (Exception ex)
      {
        ErrorLogger.Log("LocalTVSeriesFolderScanGroup.UpButton_Click(s,e)", ex);
      }
    }

    private void DownButton_Click(object sender, RoutedEventArgs e)
    {
      try
      {
        int selectedPos = this.RegExList.IndexOf(this.CurrentRegEx);

        // Excludes the last entry, which cannot move down, and -1 for no selection.
        if ((selectedPos > -1) && (selectedPos < this.RegExList.Count - 1))
        {
          var selectedRegex = this.CurrentRegEx;
          this.CurrentRegEx = null;
          this.RegExList[selectedPos] = Settings.Default.EPISODE_REGEX[selectedPos] = this.RegExList[selectedPos + 1];
          this.RegExList[selectedPos + 1] = Settings.Default.EPISODE_REGEX[selectedPos + 1] = selectedRegex;
          this.CurrentRegEx = selectedRegex;
          Settings.Default.Save();
        }
      }
      catch (Exception ex)
      {
        ErrorLogger.Log("LocalTVSeriesFolderScanGroup.DownButton_Click(s,e)", ex);
      }
    }

    /// <summary>
    /// Removes the selected pattern from settings and list, then selects a neighbour as folder
    /// removal does: the next entry, or the previous one when the last was removed.
    /// </summary>
    private void RemoveRegexButton_Click(object sender, RoutedEventArgs e)
    {
      try
      {
        if (string.IsNullOrEmpty(this.CurrentRegEx))
        {
          return;
        }

        int index = this.RegExList.IndexOf(this.CurrentRegEx);
        if (index >= (this.RegExList.Count - 1))
        {
          index--;
        }

        // StringCollection.Remove drops the first equal string, matching IndexOf on the list while
        // both keep the same order.
        Settings.Default.EPISODE_REGEX.Remove(this.CurrentRegEx);
        Settings.Default.Save();
        this.RegExList.Remove(this.CurrentRegEx);

        if (0 <= index && index < this.RegExList.Count)
        {
          this.CurrentRegEx = this.RegExList[index];
        }
      }
      catch (Exception ex)
      {
        ErrorLogger.Log("LocalTVSeriesFolderScanGroup.RemoveRegexButton_Click(s,e)", ex);
      }
    }

    /// <summary>
    /// Replaces the stored patterns with those from GlobalSettings.GetDefaultRegex, discarding user
    /// entries, and rebuilds RegExList as a new instance from them.
    /// </summary>
    private void ResetRegexButton_Click(object sender, RoutedEventArgs e)
    {
      try
      {
        Settings.Default.EPISODE_REGEX = GlobalSettings.GetDefaultRegex();
        Settings.Default.Save();

        this.RegExList = new ObservableCollection<string>();
        foreach (string regex in Settings.Default.EPISODE_REGEX)
        {
          this.RegExList.Add(regex);
        }
      }
      catch (Exception ex)
      {
        ErrorLogger.Log("LocalTVSeriesFolderScanGroup.ResetRegexButton_Click(s,e)", ex);
      }
    }

    private void AddRegexButton_Click(object sender, RoutedEventArgs e)
    {
      try
      {
        // Pushes the focused TextBox's text into its bound property, so EnteredRegEx holds what
        // was typed even if the binding has not updated yet.
        this.UpdateSource();

        string newRegEx = this.EnteredRegEx;
        // Lowercasing before the duplicate test makes placeholders case-insensitive: "<Series>" is
        // stored as "<series>", along with the rest of the pattern in lower case.
        newRegEx = newRegEx.ToLower();

        if (!Settings.Default.EPISODE_REGEX.Contains(newRegEx))
        {
          // The series, season and episode placeholders are required; title and extension are
          // optional.
          if (newRegEx.Contains("<series>") && newRegEx.Contains("<season>") && newRegEx.Contains("<episode>"))
          {
            Settings.Default.EPISODE_REGEX.Add(newRegEx);
            Settings.Default.Save();
            this.RegExList.Add(newRegEx);

            this.regExDataList.ScrollIntoView(newRegEx);
            // Clearing the entry also clears the preview through the EnteredRegEx setter.
            this.EnteredRegEx = String.Empty;
          }
          else
          {
            WPFMessageBox.Show(Application.Current.MainWindow, Internationalization.Error_Regex_Contain, Internationalization.Error_Regex_Not_Valid, MessageBoxButton.OK, MessageBoxImage.Exclamation);
          }
        }
        else
        {
          WPFMessageBox.Show(Application.Current.MainWindow, Internationalization.Error_Regex_Exists + ".", Internationalization.Error_Regex_Exists, MessageBoxButton.OK, MessageBoxImage.Exclamation);
        }
      }
      catch (Exception ex)
      {
        ErrorLogger.Log("LocalTVSeriesFolderScanGroup.AddRegexButton_Click(s,e)", ex);
      }
    }

    /// <summary>
    /// Typing deselects any stored pattern, so the preview shows the typed text instead.
    /// </summary>
    private void RegexBox_TextChanged(object sender, TextChangedEventArgs e)
    {
      try
      {
        this.CurrentRegEx = null;
        this.UpdateSource();
        this.SamplePath = this.EnteredRegEx;
      }
      catch (Exception ex)
      {
        ErrorLogger.Log("LocalTVSeriesFolderScanGroup.RegexBox_TextChanged(s,e)", ex);
      }
    }

    private void UpdateSource()
    {
      // Only a TextBox holding focus within the main window is updated; with focus elsewhere the
      // bindings stay as they are.
      var focusdElement = FocusManager.GetFocusedElement(Application.Current.MainWindow) as TextBox;
      if (focusdElement != null)
      {
        focusdElement.GetBindingExpression(TextBox.TextProperty).UpdateSource();
      }
    }

    #endregion

    #region INotifyPropertyChanged Members

    public event PropertyChangedEventHandler PropertyChanged;

    /// <summary>
    /// Raises PropertyChanged for the given name; with no subscribers it does nothing.
    /// </summary>
    public void OnChanged(string propertyName)
    {
      if (this.PropertyChanged != null)
      {
        this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
      }
    }

    #endregion
  }
}
