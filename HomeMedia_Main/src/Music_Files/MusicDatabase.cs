using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Xml.Linq;
using HomeMedia_Main.Common_Files;
using HomeMedia_Main.Common_Files.DatabaseObjects;
using HomeMedia_Main.logging;
using HomeMedia_Main.Music_Files.DatabaseObjects;

namespace HomeMedia_Main.Music_Files
{
    /// <summary>
    /// The music database, music.xml: artist rows (id, name, poster, backdrop), album rows (id,
    /// artist, title, year, genre, cover), track rows (id, album, title, path, number, disc,
    /// duration in seconds, rating 0-10) and genre rows (id, name). Every read hands out new
    /// objects: artists with their albums, albums with their genre and tracks.
    /// </summary>
    public class MusicDatabase : XmlDatabase
    {
        private const string ARTIST = "artist";
        private const string ALBUM = "album";
        private const string TRACK = "track";
        private const string GENRE = "genre";

        private XElement _root;

        public MusicDatabase() : base("music.xml")
        {
            _root = new XElement("music");
        }

        protected override void Read(XElement root)
        {
            _root = root ?? new XElement("music");
        }

        protected override XElement Write()
        {
            return _root;
        }

        #region Reading

        /// <summary>
        /// Adds every artist to target (through the WPF dispatcher when one runs).
        /// </summary>
        public void GetArtistsFilling(ObservableCollection<Artist> target)
        {
            List<Artist> artists;
            lock (Sync)
            {
                EnsureCurrent();
                artists = LoadArtists(r => true);
            }
            Fill(target, artists);
        }

        /// <summary>
        /// Adds every album to target (through the WPF dispatcher when one runs).
        /// </summary>
        public void GetAlbumsFilling(ObservableCollection<Album> target)
        {
            List<Album> albums;
            lock (Sync)
            {
                EnsureCurrent();
                albums = LoadAlbums(r => true);
            }
            Fill(target, albums);
        }

        /// <summary>
        /// Every artist; onlyUsed: only those with albums.
        /// </summary>
        public List<Artist> GetArtists(bool onlyUsed)
        {
            lock (Sync)
            {
                EnsureCurrent();
                return LoadArtists(r => true).Where(a => !onlyUsed || a.Count > 0).ToList();
            }
        }

        /// <summary>
        /// The artist, or null when there is none with that Id.
        /// </summary>
        public Artist GetArtist(int artistId)
        {
            lock (Sync)
            {
                EnsureCurrent();
                return LoadArtists(r => Id(r) == artistId).FirstOrDefault();
            }
        }

        /// <summary>
        /// The track, or null when there is none with that Id.
        /// </summary>
        public Track GetTrack(int trackId)
        {
            lock (Sync)
            {
                EnsureCurrent();
                var row = Row(TRACK, trackId);
                return row == null ? null : ToTrack(row);
            }
        }

        /// <summary>
        /// The artists of that name, ignoring case; onlyUsed: only those with albums.
        /// </summary>
        public List<Artist> GetArtistsByName(bool onlyUsed, string name)
        {
            lock (Sync)
            {
                EnsureCurrent();
                return LoadArtists(r => string.Equals((string)r.Attribute("name"), name, StringComparison.OrdinalIgnoreCase))
                    .Where(a => !onlyUsed || a.Count > 0).ToList();
            }
        }

        /// <summary>
        /// The artist's albums of that title, ignoring case; onlyUsed: only those with tracks.
        /// </summary>
        public List<Album> GetAlbumsForByTitle(bool onlyUsed, int artistId, string title)
        {
            lock (Sync)
            {
                EnsureCurrent();
                return LoadAlbums(r => Int(r, ARTIST) == artistId && string.Equals((string)r.Attribute("title"), title, StringComparison.OrdinalIgnoreCase))
                    .Where(a => !onlyUsed || a.Count > 0).ToList();
            }
        }

        /// <summary>
        /// Every genre, by name, with Count = the albums of that genre; onlyUsed: only genres
        /// with albums. The second argument is taken for the callers' call forms and changes
        /// nothing.
        /// </summary>
        public List<Genre> GetGenres(bool onlyUsed, bool? unused = null)
        {
            lock (Sync)
            {
                EnsureCurrent();
                var counts = _root.Elements(ALBUM).ToLookup(r => Int(r, GENRE));
                return _root.Elements(GENRE)
                    .Select(r => new Genre(Id(r), (string)r.Attribute("name")) { Count = counts[Id(r)].Count() })
                    .Where(g => !onlyUsed || g.Count > 0)
                    .OrderBy(g => g).ToList();
            }
        }

        /// <summary>
        /// One unparsed path for each track.
        /// </summary>
        public List<FileModeMusicPath> GetAllTrackFiles()
        {
            lock (Sync)
            {
                EnsureCurrent();
                return _root.Elements(TRACK).Select(r => new FileModeMusicPath((string)r.Attribute("path"))).ToList();
            }
        }

        /// <summary>
        /// True when a track has this path, ignoring case.
        /// </summary>
        public bool IsTrackInDB(string path)
        {
            lock (Sync)
            {
                EnsureCurrent();
                return TrackRow(path) != null;
            }
        }

        #endregion

        #region Inserting

        /// <summary>
        /// Stores the artist (not its albums), copying its images into the thumbs folder, and
        /// sets its Id and image paths.
        /// </summary>
        public void InsertArtist(Artist artist)
        {
            var poster = StoreImage(artist.PosterPath, "poster");
            var backdrop = StoreImage(artist.BackdropPath, "backdrop");
            lock (Sync)
            {
                EnsureCurrent();
                artist.PosterPath = poster;
                artist.BackdropPath = backdrop;
                artist.Id = Add(ARTIST, "name", artist.Name, "poster", poster, "backdrop", backdrop);
                Save();
            }
        }

        /// <summary>
        /// Stores the album (not its tracks) with its genre's Id, copying its cover into the thumbs
        /// folder, and sets its Id and CoverPath.
        /// </summary>
        public void InsertAlbum(Album album)
        {
            var cover = StoreImage(album.CoverPath, "cover");
            lock (Sync)
            {
                EnsureCurrent();
                album.CoverPath = cover;
                album.Id = Add(ALBUM, ARTIST, album.ArtistId, "title", album.Title, "year", album.Year,
                    GENRE, album.Genre == null ? -1 : album.Genre.Id, "cover", cover);
                Save();
            }
        }

        /// <summary>
        /// Stores the track under its AlbumId and sets its Id.
        /// </summary>
        public void InsertTrack(Track track)
        {
            lock (Sync)
            {
                EnsureCurrent();
                track.Id = Add(TRACK, ALBUM, track.AlbumId);
                SetTrack(Row(TRACK, track.Id), track);
                Save();
            }
        }

        public void InsertGenre(Genre genre)
        {
            lock (Sync)
            {
                EnsureCurrent();
                genre.Id = Add(GENRE, "name", genre.Name);
                Save();
            }
        }

        #endregion

        #region Saving

        /// <summary>
        /// Writes the stored artist's name and images (a URL or file is copied into the thumbs
        /// folder; a copy that fails keeps the stored image) and sets artist.PosterPath and
        /// BackdropPath to what is stored. An artist that is not stored is left alone.
        /// </summary>
        public void SaveArtist(Artist artist, string posterPath, string backdropPath)
        {
            var poster = StoreImage(posterPath, "poster");
            var backdrop = StoreImage(backdropPath, "backdrop");
            lock (Sync)
            {
                EnsureCurrent();
                var row = Row(ARTIST, artist.Id);
                if (row == null)
                    return;
                // A new image whose copy failed keeps the stored one.
                if (poster == null && !string.IsNullOrEmpty(posterPath))
                    poster = (string)row.Attribute("poster");
                if (backdrop == null && !string.IsNullOrEmpty(backdropPath))
                    backdrop = (string)row.Attribute("backdrop");
                Set(row, "name", artist.Name, "poster", poster, "backdrop", backdrop);
                artist.PosterPath = poster;
                artist.BackdropPath = backdrop;
                Save();
            }
        }

        /// <summary>
        /// Writes the stored album's title, year, genre and cover (copied like SaveArtist's
        /// images). Unless tracks is null, the album's tracks become that list: new ones (Id
        /// below 0) are inserted, the others written, stored ones missing from it deleted, and
        /// album.Tracks is set to it.
        /// </summary>
        public void SaveAlbum(Album album, List<Track> tracks, string coverPath)
        {
            var cover = StoreImage(coverPath, "cover");
            lock (Sync)
            {
                EnsureCurrent();
                var row = Row(ALBUM, album.Id);
                if (row == null)
                    return;
                if (cover == null && !string.IsNullOrEmpty(coverPath))
                    cover = (string)row.Attribute("cover");
                Set(row, "title", album.Title, "year", album.Year, GENRE, album.Genre == null ? -1 : album.Genre.Id, "cover", cover);
                album.CoverPath = cover;

                if (tracks != null)
                {
                    var kept = new HashSet<int>();
                    foreach (var track in tracks)
                    {
                        track.AlbumId = album.Id;
                        var trackRow = track.Id < 0 ? null : Row(TRACK, track.Id);
                        if (trackRow == null)
                        {
                            track.Id = Add(TRACK);
                            trackRow = Row(TRACK, track.Id);
                        }
                        SetTrack(trackRow, track);
                        kept.Add(track.Id);
                    }
                    Remove(_root.Elements(TRACK).Where(r => Int(r, ALBUM) == album.Id && !kept.Contains(Id(r))));
                    album.Tracks = new ObservableCollection<Track>(tracks);
                }
                Save();
            }
        }

        /// <summary>
        /// Writes one track's rating.
        /// </summary>
        public void SaveTrack(int trackId, double rating)
        {
            lock (Sync)
            {
                EnsureCurrent();
                var row = Row(TRACK, trackId);
                if (row == null)
                    return;
                Set(row, "rating", rating);
                Save();
            }
        }

        /// <summary>
        /// Gives every track of the album this rating.
        /// </summary>
        public void UpdateAlbumTrackRating(int albumId, double rating)
        {
            lock (Sync)
            {
                EnsureCurrent();
                foreach (var row in _root.Elements(TRACK).Where(r => Int(r, ALBUM) == albumId))
                    Set(row, "rating", rating);
                Save();
            }
        }

        #endregion

        #region Deleting

        /// <summary>
        /// Deletes the track with this path (ignoring case) and returns it, with artistId its
        /// album's artist; an album left without tracks and an artist left without albums go too.
        /// Null, with artistId -1, when no track has the path.
        /// </summary>
        public Track DeleteTrack(string path, out int artistId)
        {
            lock (Sync)
            {
                EnsureCurrent();
                artistId = -1;
                var row = TrackRow(path);
                if (row == null)
                    return null;

                var track = ToTrack(row);
                var albumRow = Row(ALBUM, track.AlbumId);
                row.Remove();
                if (albumRow != null)
                {
                    artistId = Int(albumRow, ARTIST);
                    if (!_root.Elements(TRACK).Any(r => Int(r, ALBUM) == track.AlbumId))
                    {
                        albumRow.Remove();
                        RemoveIfEmpty(artistId);
                    }
                }
                Save();
                return track;
            }
        }

        /// <summary>
        /// Deletes the artist; cascade: also its albums and their tracks.
        /// </summary>
        public void DeleteArtist(int artistId, bool cascade)
        {
            lock (Sync)
            {
                EnsureCurrent();
                if (cascade)
                {
                    var albums = new HashSet<int>(_root.Elements(ALBUM).Where(r => Int(r, ARTIST) == artistId).Select(Id));
                    Remove(_root.Elements(TRACK).Where(r => albums.Contains(Int(r, ALBUM))));
                    Remove(_root.Elements(ALBUM).Where(r => albums.Contains(Id(r))));
                }
                Remove(_root.Elements(ARTIST).Where(r => Id(r) == artistId));
                Save();
            }
        }

        /// <summary>
        /// Deletes the album and its tracks; deleteEmptyArtist: also the artist when it has no
        /// album left, so that GetArtist(artistId) then gives null.
        /// </summary>
        public void DeleteAlbum(int albumId, int artistId, bool deleteEmptyArtist)
        {
            lock (Sync)
            {
                EnsureCurrent();
                Remove(_root.Elements(TRACK).Where(r => Int(r, ALBUM) == albumId));
                Remove(_root.Elements(ALBUM).Where(r => Id(r) == albumId));
                if (deleteEmptyArtist)
                    RemoveIfEmpty(artistId);
                Save();
            }
        }

        /// <summary>
        /// Deletes the genre; its albums are deleted first by the caller.
        /// </summary>
        public void DeleteGenre(int genreId)
        {
            lock (Sync)
            {
                EnsureCurrent();
                Remove(_root.Elements(GENRE).Where(r => Id(r) == genreId));
                Save();
            }
        }

        #endregion

        #region Moving

        /// <summary>
        /// Merges from into to: from's tracks go to to (also in memory: their AlbumId, to.Tracks),
        /// from is deleted, and so is its artist when left without albums.
        /// </summary>
        public void MoveTracksToAlbum(Album from, Album to)
        {
            lock (Sync)
            {
                EnsureCurrent();
                foreach (var row in _root.Elements(TRACK).Where(r => Int(r, ALBUM) == from.Id))
                    Set(row, ALBUM, to.Id);
                var albumRow = Row(ALBUM, from.Id);
                if (albumRow != null)
                {
                    albumRow.Remove();
                    RemoveIfEmpty(Int(albumRow, ARTIST));
                }
                Save();
            }

            var moved = from.Tracks.ToList();
            foreach (var track in moved)
                track.AlbumId = to.Id;
            Fill(to.Tracks, moved);
        }

        /// <summary>
        /// Merges from into to: from's albums go to to (also in memory: their ArtistId, to.Albums)
        /// and from is deleted.
        /// </summary>
        public void MoveAlbumsToArtist(Artist from, Artist to)
        {
            lock (Sync)
            {
                EnsureCurrent();
                foreach (var row in _root.Elements(ALBUM).Where(r => Int(r, ARTIST) == from.Id))
                    Set(row, ARTIST, to.Id);
                Remove(_root.Elements(ARTIST).Where(r => Id(r) == from.Id));
                Save();
            }

            var moved = from.Albums.ToList();
            foreach (var album in moved)
                album.ArtistId = to.Id;
            Fill(to.Albums, moved);
        }

        /// <summary>
        /// Gives the album another artist, in the database and on the object. The old artist
        /// stays, even when left without albums.
        /// </summary>
        public void MoveAlbumToArtist(ref Album album, int artistId)
        {
            lock (Sync)
            {
                EnsureCurrent();
                var row = Row(ALBUM, album.Id);
                if (row == null)
                    return;
                Set(row, ARTIST, artistId);
                album.ArtistId = artistId;
                Save();
            }
        }

        #endregion

        #region Rows

        private static int Id(XElement row)
        {
            return Int(row, "id");
        }

        private static int Int(XElement row, string attribute)
        {
            return (int?)row.Attribute(attribute) ?? -1;
        }

        private XElement Row(string kind, int id)
        {
            return _root.Elements(kind).FirstOrDefault(r => Id(r) == id);
        }

        private XElement TrackRow(string path)
        {
            return _root.Elements(TRACK).FirstOrDefault(r => string.Equals((string)r.Attribute("path"), path, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Adds a row with the next Id and the attributes given as name, value pairs.
        /// </summary>
        private int Add(string kind, params object[] attributes)
        {
            int id = NextId(_root.Elements(kind).Select(Id));
            var row = new XElement(kind, new XAttribute("id", id));
            Set(row, attributes);
            _root.Add(row);
            return id;
        }

        /// <summary>
        /// Sets attributes given as name, value pairs; a null value removes the attribute.
        /// </summary>
        private static void Set(XElement row, params object[] attributes)
        {
            for (int i = 0; i < attributes.Length; i += 2)
                row.SetAttributeValue((string)attributes[i], attributes[i + 1]);
        }

        private static void SetTrack(XElement row, Track track)
        {
            Set(row, ALBUM, track.AlbumId, "title", track.Title, "path", track.Path, "number", track.Number,
                "disc", track.Disc, "duration", track.Duration, "rating", track.Rating);
        }

        private static void Remove(IEnumerable<XElement> rows)
        {
            foreach (var row in rows.ToList())
                row.Remove();
        }

        private void RemoveIfEmpty(int artistId)
        {
            if (!_root.Elements(ALBUM).Any(r => Int(r, ARTIST) == artistId))
                Remove(_root.Elements(ARTIST).Where(r => Id(r) == artistId));
        }

        private static Track ToTrack(XElement row)
        {
            return new Track(Id(row), (string)row.Attribute("title"), (string)row.Attribute("path"))
            {
                AlbumId = Int(row, ALBUM),
                Number = (int?)row.Attribute("number") ?? 0,
                Disc = (int?)row.Attribute("disc") ?? 0,
                Duration = (int?)row.Attribute("duration") ?? 0,
                Rating = (double?)row.Attribute("rating") ?? 0
            };
        }

        /// <summary>
        /// The albums of the rows chosen, by title, each with its genre and its tracks by disc
        /// and number.
        /// </summary>
        private List<Album> LoadAlbums(Func<XElement, bool> which)
        {
            var genres = _root.Elements(GENRE).ToDictionary(Id, r => (string)r.Attribute("name"));
            var tracks = _root.Elements(TRACK).Select(ToTrack).ToLookup(t => t.AlbumId);
            return _root.Elements(ALBUM).Where(which).Select(r =>
            {
                int genre = Int(r, GENRE);
                return new Album(Id(r), (string)r.Attribute("title"))
                {
                    ArtistId = Int(r, ARTIST),
                    Year = (int?)r.Attribute("year") ?? 0,
                    Genre = genres.ContainsKey(genre) ? new Genre(genre, genres[genre]) : null,
                    CoverPath = (string)r.Attribute("cover"),
                    Tracks = new ObservableCollection<Track>(tracks[Id(r)].OrderBy(t => t.Disc).ThenBy(t => t.Number))
                };
            }).OrderBy(a => a).ToList();
        }

        /// <summary>
        /// The artists of the rows chosen, by name, each with its albums.
        /// </summary>
        private List<Artist> LoadArtists(Func<XElement, bool> which)
        {
            var albums = LoadAlbums(r => true).ToLookup(a => a.ArtistId);
            return _root.Elements(ARTIST).Where(which).Select(r =>
            {
                var artist = new Artist(Id(r), (string)r.Attribute("name"))
                {
                    PosterPath = (string)r.Attribute("poster"),
                    BackdropPath = (string)r.Attribute("backdrop")
                };
                foreach (var album in albums[artist.Id])
                    artist.Albums.Add(album);
                return artist;
            }).OrderBy(a => a).ToList();
        }

        #endregion
    }
}
