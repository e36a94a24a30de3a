/*
 * Tests how MusicDatabase stores artists, albums and tracks, along with track deletion and moves,
 * image copying, ratings and genre counts. It also tests the tag reader that turns an audio file
 * into parse results. The constructor points both the database and thumbs at one fresh folder
 * through info\paths.xml and connects _db, so each test, on its own instance, starts empty.
 * AddArtist and AddAlbum insert rows and also fill the returned objects' album and track lists,
 * which the tests compare with what is read back. The tag test builds a small WAV file in memory,
 * writes tags into it with TagLib# and parses it.
 */
using System;
using System.IO;
using System.Linq;
using HomeMedia_Main;
using HomeMedia_Main.Common_Files.DatabaseObjects;
using HomeMedia_Main.Music_Files;
using HomeMedia_Main.Music_Files.DatabaseObjects;
using Xunit;

namespace HomeMedia.Tests
{
    public class MusicDatabaseTests : IDisposable
    {
        private readonly string _folder = TestSupport.NewFolder();
        private readonly string _paths = Path.Combine(GlobalSettings.INFO_FOLDER, "paths.xml");
        private readonly MusicDatabase _db = new MusicDatabase();

        public MusicDatabaseTests()
        {
            Directory.CreateDirectory(GlobalSettings.INFO_FOLDER);
            // The same folder serves as database and thumbs, so copied posters and covers land
            // next to the database, as the poster test checks.
            File.WriteAllText(_paths, string.Format("<paths><database>{0}</database><thumbs>{0}</thumbs></paths>", _folder));
            _db.Connect();
        }

        public void Dispose()
        {
            File.Delete(_paths);
        }

        /// <summary>
        /// A stored artist with one stored album (genre "Rock") of the given track paths.
        /// </summary>
        private Artist AddArtist(string name, string title, params string[] paths)
        {
            var artist = new Artist(-1, name);
            // InsertArtist gives the object its stored id, which AddAlbum then uses as ArtistId
            // and DeleteTrack later reports.
            _db.InsertArtist(artist);
            AddAlbum(artist, title, paths);
            return artist;
        }

        private Album AddAlbum(Artist artist, string title, params string[] paths)
        {
            // A stored Rock genre is reused so that every album added in one test shares it.
            // RatingsAndGenreCounts relies on this for Rock:2.
            var genre = _db.GetGenres(false).FirstOrDefault(g => g.Name == "Rock");
            if (genre == null)
                _db.InsertGenre(genre = new Genre(-1, "Rock"));
            var album = new Album(-1, title) { ArtistId = artist.Id, Year = 1999, Genre = genre };
            _db.InsertAlbum(album);
            // The Insert calls store rows, and adding to Albums and Tracks here keeps the returned
            // object matching the stored state.
            artist.Albums.Add(album);
            for (int i = 0; i < paths.Length; i++)
            {
                // Ratings run 0, 2, 4 and so on, and each track lasts 100. Two tracks therefore
                // give a total of 200 and an average rating of (0 + 2) / 2 = 1.
                var track = new Track(-1, "Track " + (i + 1), paths[i]) { AlbumId = album.Id, Number = i + 1, Duration = 100, Rating = 2 * i };
                _db.InsertTrack(track);
                album.Tracks.Add(track);
            }
            return album;
        }

        [Fact]
        public void ArtistIsReadBackWholeAfterReconnect()
        {
            // The source image lives outside _folder and is deleted after saving, so reading it
            // back proves SaveArtist made its own copy.
            var poster = Path.Combine(TestSupport.NewFolder(), "poster.png");
            File.WriteAllBytes(poster, new byte[] { 1, 2, 3 });
            var stored = AddArtist("Band", "First", @"C:\Music\a.mp3", @"C:\Music\b.mp3");
            _db.SaveArtist(stored, poster, null);
            File.Delete(poster);

            _db.Disconnect();
            _db.Connect();
            var artist = _db.GetArtist(stored.Id);
            var album = artist.Albums.Single();
            Assert.Equal("Band", artist.Name);
            Assert.Equal(new byte[] { 1, 2, 3 }, File.ReadAllBytes(artist.PosterPath));
            Assert.Equal(_folder, Path.GetDirectoryName(artist.PosterPath));
            Assert.Equal(new object[] { "First", 1999, "Rock", artist.Id }, new object[] { album.Title, album.Year, album.Genre.Name, album.ArtistId });
            Assert.Equal(new[] { "Track 1", "Track 2" }, album.Tracks.Select(t => t.Title));
            Assert.Equal(200, album.TotalDuration);
            Assert.Equal(1, album.AverageRating);
            // Track paths match regardless of case, and the name search below does too.
            Assert.True(_db.IsTrackInDB(@"c:\music\B.MP3"));
            Assert.Equal(2, _db.GetAllTrackFiles().Count);
            Assert.Equal(artist, _db.GetArtistsByName(false, "BAND").Single());
        }

        [Fact]
        public void DeletingLastTrackRemovesAlbumAndEmptiedArtist()
        {
            var kept = AddArtist("Kept", "Album", "k.mp3");
            var gone = AddArtist("Gone", "Album", "g1.mp3", "g2.mp3");

            int artistId;
            // DeleteTrack matches the path ignoring case, returns the deleted track and reports
            // its artist's id. The artist stays while g2.mp3 remains.
            Assert.Equal(gone.Albums[0].Tracks[0], _db.DeleteTrack("G1.mp3", out artistId));
            Assert.Equal(gone.Id, artistId);
            Assert.NotNull(_db.GetArtist(gone.Id));

            // Removing the last track removes the album, and then the artist that has no albums
            // left.
            _db.DeleteTrack("g2.mp3", out artistId);
            Assert.Null(_db.GetArtist(gone.Id));
            Assert.Equal(new[] { kept }, _db.GetArtists(false));
            // A path that is no longer stored gives null and -1 for the artist id.
            Assert.Null(_db.DeleteTrack("g2.mp3", out artistId));
            Assert.Equal(-1, artistId);
        }

        [Fact]
        public void MovesMergeAndRemoveTheSource()
        {
            var target = AddArtist("Target", "Album", "t.mp3");
            var source = AddArtist("Source", "Album", "s.mp3");
            AddAlbum(source, "Extra", "e.mp3");
            var solo = AddArtist("Solo", "Solo", "o.mp3");

            // Source tracks are appended after the target's, both in the passed target object and
            // in the database. The emptied source album is removed, while its artist keeps Extra.
            _db.MoveTracksToAlbum(source.Albums[0], target.Albums[0]);
            Assert.Equal(new[] { "t.mp3", "s.mp3" }, target.Albums[0].Tracks.Select(t => t.Path));
            Assert.Equal(new[] { "t.mp3", "s.mp3" }, _db.GetArtist(target.Id).Albums[0].Tracks.Select(t => t.Path));
            Assert.Equal(new[] { "Extra" }, _db.GetArtist(source.Id).Albums.Select(a => a.Title));
            // Solo had only one album, so moving its tracks away removes the artist too.
            _db.MoveTracksToAlbum(solo.Albums[0], target.Albums[0]);
            Assert.Null(_db.GetArtist(solo.Id));

            // This brings the in-memory source in line with the stored one, whose first album is
            // already gone, before its albums move.
            source.Albums.RemoveAt(0);
            // Moving all albums removes the source artist and appends its albums to the target, in
            // memory and in storage.
            _db.MoveAlbumsToArtist(source, target);
            Assert.Null(_db.GetArtist(source.Id));
            Assert.Equal(new[] { "Album", "Extra" }, target.Albums.Select(a => a.Title));
            Assert.Equal(new[] { "Album", "Extra" }, _db.GetArtist(target.Id).Albums.Select(a => a.Title));
        }

        [Fact]
        public void StoredImageStaysWhenTheNewOnesCopyFails()
        {
            var cover = Path.Combine(TestSupport.NewFolder(), "cover.png");
            File.WriteAllBytes(cover, new byte[] { 4, 5 });
            var artist = AddArtist("Band", "Album", "a.mp3");
            var album = artist.Albums[0];
            // SaveAlbum takes the cover as its third argument and SaveArtist the poster as its
            // second. Each stores its own copy.
            _db.SaveAlbum(album, null, cover);
            _db.SaveArtist(artist, cover, null);
            var stored = _db.GetArtist(artist.Id);
            // This file is never created, so copying it fails.
            var missing = Path.Combine(TestSupport.NewFolder(), "missing.png");

            // The failed copies leave the stored cover and poster paths, and their files, as they
            // were.
            _db.SaveAlbum(album, null, missing);
            _db.SaveArtist(artist, missing, null);

            var read = _db.GetArtist(artist.Id);
            Assert.Equal(stored.Albums[0].CoverPath, read.Albums[0].CoverPath);
            Assert.Equal(stored.PosterPath, read.PosterPath);
            Assert.Equal(new byte[] { 4, 5 }, File.ReadAllBytes(read.Albums[0].CoverPath));
        }

        [Fact]
        public void SaveAlbumMakesTheListTheAlbumsTracks()
        {
            var album = AddArtist("Band", "Album", "a.mp3", "b.mp3").Albums[0];
            // The list leaves out a.mp3, renames b.mp3 and adds c.mp3 with no album id.
            var tracks = album.Tracks.Skip(1).ToList();
            tracks[0].Title = "Renamed";
            tracks.Add(new Track(-1, "New", "c.mp3") { Number = 3 });
            album.Title = "Retitled";

            // The list becomes the album's tracks: omitted tracks are deleted, new ones are
            // inserted under this album, and album.Tracks is replaced by the list.
            _db.SaveAlbum(album, tracks, null);

            var stored = _db.GetArtists(false).Single().Albums.Single();
            Assert.Equal("Retitled", stored.Title);
            Assert.Equal(new[] { "Renamed", "New" }, stored.Tracks.Select(t => t.Title));
            Assert.Equal(album.Id, stored.Tracks[1].AlbumId);
            Assert.False(_db.IsTrackInDB("a.mp3"));
            Assert.Equal(tracks, album.Tracks);
        }

        [Fact]
        public void RatingsAndGenreCounts()
        {
            var album = AddArtist("Band", "Album", "a.mp3", "b.mp3").Albums[0];
            AddArtist("Other", "Other", "o.mp3");
            _db.InsertGenre(new Genre(-1, "Jazz"));

            // The album-wide rating comes first, because running it after SaveTrack would
            // overwrite the single track's 3.
            _db.UpdateAlbumTrackRating(album.Id, 8);
            _db.SaveTrack(album.Tracks[0].Id, 3);
            Assert.Equal(new[] { 3.0, 8.0 }, _db.GetArtist(album.ArtistId).Albums[0].Tracks.Select(t => t.Rating));

            // Counts are per album, not per track: Band's and Other's albums give Rock 2 although
            // they hold three tracks. The unused Jazz is listed with 0.
            Assert.Equal(new[] { "Jazz:0", "Rock:2" }, _db.GetGenres(false, false).Select(g => g.Name + ":" + g.Count));
            Assert.Equal(new[] { "Rock" }, _db.GetGenres(true).Select(g => g.Name));
        }

        /// <summary>
        /// Two seconds of silence as 8 kHz 16-bit mono WAV.
        /// </summary>
        private static byte[] Wav()
        {
            var stream = new MemoryStream();
            var writer = new BinaryWriter(stream);
            // The RIFF size is the 36 header bytes after it plus 32000 data bytes. Next come a
            // 16-byte fmt chunk, PCM format 1 and one channel. BinaryWriter writes these ASCII
            // letters as one byte each.
            writer.Write("RIFF".ToCharArray()); writer.Write(36 + 32000); writer.Write("WAVEfmt ".ToCharArray());
            // 8000 samples a second at 2 bytes each gives a byte rate of 16000.
            writer.Write(16); writer.Write((short)1); writer.Write((short)1); writer.Write(8000); writer.Write(16000);
            // Block align is 2 and there are 16 bits per sample. 32000 data bytes at 16000 a
            // second make the 2 seconds that ParsedDuration reports.
            writer.Write((short)2); writer.Write((short)16); writer.Write("data".ToCharArray()); writer.Write(32000);
            writer.Write(new byte[32000]);
            return stream.ToArray();
        }

        [Fact]
        public void TagsAreParsedAndNonAudioFails()
        {
            var path = Path.Combine(_folder, "song.wav");
            File.WriteAllBytes(path, Wav());
            using (var file = TagLib.File.Create(path))
            {
                file.Tag.Performers = new[] { "Singer" };
                file.Tag.AlbumArtists = new[] { "Band" };
                file.Tag.Album = "Album";
                file.Tag.Title = "Song";
                file.Tag.Year = 2001;
                file.Tag.Genres = new[] { "Rock", "Pop" };
                file.Tag.Disc = 2;
                file.Tag.Track = 7;
                // This embeds a three-byte front cover, which GetParsedCover later writes out.
                file.Tag.Pictures = new TagLib.IPicture[] { new TagLib.Picture(new TagLib.ByteVector(new byte[] { 9, 8, 7 })) { MimeType = "image/jpeg", Type = TagLib.PictureType.FrontCover } };
                file.Save();
            }

            var parsed = new FileModeMusicPath(path);
            parsed.Parse();
            Assert.False(parsed.HasParseFailed);
            // Performers give the artist by default. Year, disc, track and title come from the
            // tags, and the duration from the audio length.
            Assert.Equal(new object[] { "Singer", "Album", 2001, 2, 7, "Song", 2 },
                new object[] { parsed.ParsedArtist, parsed.ParsedAlbum, parsed.ParsedYear, parsed.ParsedDisc, parsed.ParsedTrack, parsed.ParsedTrackTitle, parsed.ParsedDuration });
            Assert.Equal(new[] { "Rock", "Pop" }, parsed.ParsedGenres);

            // With this setting the album artist takes the artist's place. It is reset in finally
            // because the settings object is shared.
            HomeMedia_Main.Properties.Settings.Default.ALBUM_ARTIST_IS_ARTIST = true;
            try
            {
                parsed.Parse();
                Assert.Equal("Band", parsed.ParsedArtist);
            }
            finally
            {
                HomeMedia_Main.Properties.Settings.Default.ALBUM_ARTIST_IS_ARTIST = false;
            }

            string cover;
            // GetParsedCover writes the embedded picture to a file and gives back its path, and
            // the test deletes that file afterwards.
            Assert.True(parsed.GetParsedCover(out cover));
            Assert.Equal(new byte[] { 9, 8, 7 }, File.ReadAllBytes(cover));
            File.Delete(cover);
            // Two parse objects compare equal when their paths differ only in case.
            Assert.Equal(new FileModeMusicPath(path.ToUpperInvariant()), parsed);

            var text = Path.Combine(_folder, "notes.mp3");
            // A file with an .mp3 name but text content fails to parse and has no cover to give.
            File.WriteAllText(text, "not audio at all");
            var failed = new FileModeMusicPath(text);
            failed.Parse();
            Assert.True(failed.HasParseFailed);
            Assert.False(failed.GetParsedCover(out cover));
        }
    }
}
