using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Net;
using System.Runtime.CompilerServices;
using System.Xml;
using System.Xml.Linq;
using HomeMedia_Main.logging;

namespace HomeMedia_Main.Common_Files
{
    /// <summary>
    /// A database kept as one XML file in the database folder (info\paths.xml &lt;database&gt;,
    /// else GlobalSettings.DATABASE_FOLDER). Connect() loads it, Save() writes it, and
    /// EnsureCurrent() loads it again when another program changed it on disk. Every member of a
    /// subclass locks Sync, because one instance is used from several threads.
    /// </summary>
    public abstract class XmlDatabase
    {
        protected readonly object Sync = new object();

        private readonly string _fileName;
        private string _path;
        private DateTime _writeTime;
        private long _length;

        protected XmlDatabase(string fileName)
        {
            _fileName = fileName;
        }

        public bool IsConnected { get; private set; }

        public void Connect()
        {
            lock (Sync)
            {
                _path = Path.Combine(GetFolder("database", GlobalSettings.DATABASE_FOLDER), _fileName);
                Load();
                IsConnected = true;
            }
        }

        public void Disconnect()
        {
            lock (Sync)
            {
                IsConnected = false;
                Read(null);
            }
        }

        /// <summary>
        /// Fills the data from root; null means an empty database.
        /// </summary>
        protected abstract void Read(XElement root);

        /// <summary>
        /// The whole database as an element.
        /// </summary>
        protected abstract XElement Write();

        /// <summary>
        /// Call under Sync before reading: loads the file again when it changed on disk. Throws
        /// when not connected.
        /// </summary>
        protected void EnsureCurrent()
        {
            if (!IsConnected)
                throw new InvalidOperationException("The database is not connected.");

            var info = new FileInfo(_path);
            if (info.Exists && (info.LastWriteTimeUtc != _writeTime || info.Length != _length))
                Load();
        }

        /// <summary>
        /// Call under Sync after a change: writes the file.
        /// </summary>
        protected void Save()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(_path));
            var temp = _path + ".tmp";
            new XDocument(Write()).Save(temp);
            // Replace swaps the files in one step, so another program never finds none
            if (File.Exists(_path))
                File.Replace(temp, _path, null);
            else
                File.Move(temp, _path);
            Remember();
        }

        private void Load()
        {
            if (File.Exists(_path))
            {
                var settings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null };
                using (var reader = XmlReader.Create(_path, settings))
                    Read(XDocument.Load(reader).Root);
            }
            else
            {
                Read(null);
            }
            Remember();
        }

        private void Remember()
        {
            var info = new FileInfo(_path);
            _writeTime = info.Exists ? info.LastWriteTimeUtc : DateTime.MinValue;
            _length = info.Exists ? info.Length : 0;
        }

        /// <summary>
        /// The next free id after those given.
        /// </summary>
        protected static int NextId(IEnumerable<int> ids)
        {
            int max = 0;
            foreach (var id in ids)
                max = Math.Max(max, id);
            return max + 1;
        }

        /// <summary>
        /// Copies an image given as a URL or a file into the thumbs folder and returns the copy's
        /// path. An image already in the thumbs folder, and a null or empty source, are returned
        /// as they are. A copy that fails is logged and gives null, so the row is stored without
        /// the image (and a null image keeps the stored one).
        /// </summary>
        protected static string StoreImage(string source, string name)
        {
            if (string.IsNullOrEmpty(source))
                return source;
            try
            {
                return CopyImage(source, name);
            }
            catch (Exception ex)
            {
                ErrorLogger.LogWarning("The image " + source + " could not be stored: " + ex.Message);
                return null;
            }
        }

        private static string CopyImage(string source, string name)
        {

            var thumbs = GetFolder("thumbs", GlobalSettings.THUMBS_FOLDER);
            if (Path.IsPathRooted(source) && string.Equals(Path.GetDirectoryName(Path.GetFullPath(source)), Path.GetFullPath(thumbs).TrimEnd(Path.DirectorySeparatorChar), StringComparison.OrdinalIgnoreCase))
                return source;

            Directory.CreateDirectory(thumbs);
            var extension = ".jpg";
            Uri uri;
            bool online = Uri.TryCreate(source, UriKind.Absolute, out uri) && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps);
            var sourceExtension = Path.GetExtension(online ? uri.AbsolutePath : source);
            if (!string.IsNullOrEmpty(sourceExtension) && sourceExtension.Length <= 5)
                extension = sourceExtension;

            var target = Path.Combine(thumbs, name + "_" + Guid.NewGuid().ToString("N") + extension);
            if (online)
            {
                using (var client = new WebClient())
                {
                    client.Headers[HttpRequestHeader.UserAgent] = "HomeMedia/" + GlobalSettings.VERSION;
                    client.DownloadFile(uri, target);
                }
            }
            else
            {
                File.Copy(source, target, true);
            }
            return target;
        }

        /// <summary>
        /// The folder of info\paths.xml's element, else the default.
        /// </summary>
        private static string GetFolder(string element, string defaultFolder)
        {
            try
            {
                var paths = Path.Combine(GlobalSettings.INFO_FOLDER, "paths.xml");
                if (File.Exists(paths))
                {
                    var value = (string)XDocument.Load(paths).Root.Element(element);
                    if (!string.IsNullOrEmpty(value))
                        return value;
                }
            }
            catch (XmlException)
            {
                // an unreadable paths.xml gives the default folders, as BasicsGroup does
            }
            return defaultFolder;
        }

        /// <summary>
        /// Adds items to target, through the WPF dispatcher when a WPF application runs.
        /// </summary>
        protected static void Fill<T>(ObservableCollection<T> target, IEnumerable<T> items)
        {
            Action add = () =>
            {
                foreach (var item in items)
                    target.Add(item);
            };

            bool done = false;
            try
            {
                done = InvokeOnDispatcher(add);
            }
            catch (FileNotFoundException)
            {
                // no WPF on this runtime
            }
            catch (TypeLoadException)
            {
            }
            if (!done)
                add();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static bool InvokeOnDispatcher(Action action)
        {
            var application = System.Windows.Application.Current;
            if (application == null)
                return false;
            application.Dispatcher.Invoke(action);
            return true;
        }
    }
}
