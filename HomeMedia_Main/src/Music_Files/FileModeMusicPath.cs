using System;
using System.IO;
using System.Linq;

namespace HomeMedia_Main.Music_Files
{
    /// <summary>
    /// An audio file and what its tags tell. Parse() reads the tags; until then, and when they
    /// can't be read, the parsed values are empty and the title is the file name. Equal by Path,
    /// ignoring case.
    /// </summary>
    public class FileModeMusicPath
    {
        public string Path { get; private set; }

        /// <summary>
        /// True when the tags can't be read or name no artist or album.
        /// </summary>
        public bool HasParseFailed { get; private set; }

        /// <summary>
        /// The artist, or the album artist when ALBUM_ARTIST_IS_ARTIST is set and the file has one.
        /// </summary>
        public string ParsedArtist { get; private set; }
        public string ParsedAlbum { get; private set; }

        /// <summary>
        /// 0 when none.
        /// </summary>
        public int ParsedYear { get; private set; }
        public string[] ParsedGenres { get; private set; }
        public int ParsedDisc { get; private set; }
        public int ParsedTrack { get; private set; }
        public string ParsedTrackTitle { get; private set; }

        /// <summary>
        /// Seconds.
        /// </summary>
        public int ParsedDuration { get; private set; }

        public FileModeMusicPath(string path)
        {
            Path = path;
            ParsedArtist = ParsedAlbum = string.Empty;
            ParsedGenres = new string[0];
            ParsedTrackTitle = System.IO.Path.GetFileNameWithoutExtension(path ?? string.Empty);
        }

        public void Parse()
        {
            HasParseFailed = true;
            try
            {
                using (var file = TagLib.File.Create(Path))
                {
                    var tag = file.Tag;
                    ParsedArtist = (Properties.Settings.Default.ALBUM_ARTIST_IS_ARTIST && !string.IsNullOrEmpty(tag.FirstAlbumArtist) ? tag.FirstAlbumArtist : tag.FirstPerformer) ?? string.Empty;
                    ParsedAlbum = tag.Album ?? string.Empty;
                    ParsedYear = (int)tag.Year;
                    ParsedGenres = tag.Genres ?? new string[0];
                    ParsedDisc = (int)tag.Disc;
                    ParsedTrack = (int)tag.Track;
                    if (!string.IsNullOrEmpty(tag.Title))
                        ParsedTrackTitle = tag.Title;
                    if (file.Properties != null)
                        ParsedDuration = (int)Math.Round(file.Properties.Duration.TotalSeconds);
                }
                HasParseFailed = ParsedArtist.Length == 0 || ParsedAlbum.Length == 0;
            }
            catch (Exception)
            {
                // not audio, unsupported, damaged or unreadable: HasParseFailed stays set
            }
        }

        /// <summary>
        /// Writes the file's embedded picture (the front cover if there are several) to a
        /// temporary file. True, with its path, when there is one: the caller deletes it.
        /// False, with an empty path, when there is none.
        /// </summary>
        public bool GetParsedCover(out string coverPath)
        {
            coverPath = string.Empty;
            try
            {
                using (var file = TagLib.File.Create(Path))
                {
                    var pictures = file.Tag.Pictures;
                    var picture = pictures.FirstOrDefault(p => p.Type == TagLib.PictureType.FrontCover) ?? pictures.FirstOrDefault();
                    if (picture == null || picture.Data.Count == 0)
                        return false;

                    var extension = string.Equals(picture.MimeType, "image/png", StringComparison.OrdinalIgnoreCase) ? ".png" : ".jpg";
                    var temp = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "homemedia_cover_" + Guid.NewGuid().ToString("N") + extension);
                    File.WriteAllBytes(temp, picture.Data.Data);
                    coverPath = temp;
                    return true;
                }
            }
            catch (Exception)
            {
                return false;
            }
        }

        public override bool Equals(object obj)
        {
            var other = obj as FileModeMusicPath;
            return other != null && string.Equals(Path, other.Path, StringComparison.OrdinalIgnoreCase);
        }

        public override int GetHashCode()
        {
            return (Path ?? string.Empty).ToLowerInvariant().GetHashCode();
        }
    }
}
