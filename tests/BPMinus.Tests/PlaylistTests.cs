/*
 * Tests the playlist layer. It writes a PlaylistCollection to XML and reads it back, both indented
 * and unindented, and checks that broken files surface as PlaylistReadException. It also checks
 * that a collection raises SaveRequested for edits, renames and sorts of the playlists it holds,
 * and stops once a playlist is removed. Finally it checks that TrackSettings.Reset restores
 * defaults and raises PropertyChanged once per setting, in a fixed order.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Xml;
using Xunit;

namespace BPMinus.Tests
{
    public class PlaylistTests
    {
        private static string Write(PlaylistCollection playlists, bool indent)
        {
            StringWriter text = new StringWriter();
            // Disposing the writer flushes it, so the StringWriter holds the complete document
            // before ToString is called.
            using (XmlWriter writer = XmlWriter.Create(text, new XmlWriterSettings { Indent = indent }))
            {
                playlists.WriteXMLElement(writer);
            }

            return text.ToString();
        }

        private static PlaylistCollection Read(string xml)
        {
            using (XmlReader reader = XmlReader.Create(new StringReader(xml)))
            {
                // The reader is handed over before its first Read, so ReadXMLElement must position
                // itself on the root element.
                return PlaylistCollection.ReadXMLElement(reader);
            }
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void WrittenPlaylistsReadBackWithItemsAndTrackSettings(bool indent)
        {
            // Every field holds a non-default value, so the round trip shows that each one is
            // written and parsed back.
            PlaylistItem item = new PlaylistItem
            {
                Title = "Song",
                Artist = "Band",
                Album = "Record",
                FileLocation = @"C:\Music\song.mp3",
                FileModificationDate = new DateTime(2012, 3, 4, 5, 6, 7, DateTimeKind.Local),
                Time = TimeSpan.FromSeconds(245),
                TrackSettings = new TrackSettings
                {
                    Tempo = 87.5,
                    Pitch = -3,
                    StereoMix = 0.25f,
                    EqualizerValues = new float[] { 1, -2, 3.5f, 0, 0, 0, -12 },
                    LoopStart = TimeSpan.FromSeconds(30),
                    LoopStop = TimeSpan.FromSeconds(42.5)
                }
            };
            PlaylistCollection playlists = new PlaylistCollection
            {
                new Playlist { Name = "Practice" },
                new Playlist { Name = "Empty" }
            };
            playlists[0].Add(item);
            // This item sets no TrackSettings, yet it reads back with a Tempo of 100. That matches
            // the default restored by Reset below.
            playlists[0].Add(new PlaylistItem { Title = "Other", FileLocation = @"C:\Music\other.ogg" });

            PlaylistCollection read = Read(Write(playlists, indent));

            Assert.Equal(new[] { "Practice", "Empty" }, read.Select(p => p.Name));
            // A playlist with no items must still be written and read back as an empty playlist.
            Assert.Empty(read[1]);
            Assert.Equal(new[] { "Song", "Other" }, read[0].Select(i => i.Title));
            PlaylistItem readItem = read[0][0];
            Assert.Equal(("Band", "Record", @"C:\Music\song.mp3"), (readItem.Artist, readItem.Album, readItem.FileLocation));
            Assert.Equal(item.FileModificationDate, readItem.FileModificationDate);
            Assert.Equal(item.Time, readItem.Time);
            TrackSettings settings = readItem.TrackSettings;
            Assert.Equal((87.5, -3.0, 0.25f), (settings.Tempo, settings.Pitch, settings.StereoMix));
            Assert.Equal(item.TrackSettings.EqualizerValues, settings.EqualizerValues);
            Assert.Equal((TimeSpan.FromSeconds(30), TimeSpan.FromSeconds(42.5)), (settings.LoopStart, settings.LoopStop));
            Assert.Equal(100, read[0][1].TrackSettings.Tempo);
        }

        /// <summary>
        /// Three cases: a document cut off mid-element, which XmlReader rejects with XmlException;
        /// a Time value that cannot be parsed; and the wrong root element. All three must reach the
        /// caller as PlaylistReadException.
        /// </summary>
        [Theory]
        [InlineData("<Playlists><Playlist Name=\"A\"><PlaylistItem><Title>x</Title>")]
        [InlineData("<Playlists>\n<Playlist Name=\"A\">\n<PlaylistItem>\n<Time>ten</Time>\n</PlaylistItem>\n</Playlist>\n</Playlists>")]
        [InlineData("<UserSettings />")]
        public void BrokenPlaylistsFileGivesPlaylistReadException(string xml)
        {
            Assert.Throws<PlaylistReadException>(() => Read(xml));
        }

        [Fact]
        public void CollectionAsksForSaveOnItemsRenameAndSortButNotForDroppedPlaylist()
        {
            Playlist playlist = new Playlist { Name = "A" };
            PlaylistCollection playlists = new PlaylistCollection { playlist };
            int saves = 0;
            playlists.SaveRequested += (s, e) => saves++;
            // The counter is reset before each action runs, so every assertion counts only the
            // requests raised by its own action.
            Func<Action, int> savesDuring = action =>
            {
                saves = 0;
                action();
                return saves;
            };

            // The test checks only for a nonzero count, because a single edit may raise more than
            // one request.
            Assert.NotEqual(0, savesDuring(() => playlist.Add(new PlaylistItem { Title = "b" })));
            Assert.NotEqual(0, savesDuring(() => playlist.Name = "B"));

            playlist.Add(new PlaylistItem { Title = "a" });
            playlist.Add(new PlaylistItem { Title = "c" });
            bool sorted = false;
            playlist.Sorted += (s, e) => sorted = true;
            // The titles b, a and c, in the order they were added, sorted descending by Title
            // become c, b, a. Sort must also raise Sorted.
            Assert.NotEqual(0, savesDuring(() => playlist.Sort(i => i.Title, ListSortDirection.Descending)));
            Assert.True(sorted);
            Assert.Equal(new[] { "c", "b", "a" }, playlist.Select(i => i.Title));

            // Once the playlist is removed, the collection must stop listening to it, so the three
            // edits that follow raise no request.
            playlists.Remove(playlist);
            Assert.Equal(0, savesDuring(() =>
            {
                playlist.Add(new PlaylistItem());
                playlist.Name = "C";
                playlist.Sort(i => i.Title, ListSortDirection.Ascending);
            }));
        }

        [Fact]
        public void CollectionBuiltFromPlaylistsAsksForSaveOnTheirEdits()
        {
            Playlist playlist = new Playlist { Name = "A" };
            // Building the collection from a list must hook each playlist up just as adding it one
            // by one does.
            PlaylistCollection playlists = new PlaylistCollection(new List<Playlist> { playlist });
            int saves = 0;
            playlists.SaveRequested += (s, e) => saves++;

            playlist.Add(new PlaylistItem());
            Assert.NotEqual(0, saves);
            saves = 0;
            playlist.Name = "B";
            Assert.NotEqual(0, saves);
        }

        [Fact]
        public void ResetRestoresDefaultsAndNotifiesEachSetting()
        {
            TrackSettings settings = new TrackSettings
            {
                Tempo = 150,
                Pitch = 2,
                StereoMix = 1,
                EqualizerValues = new float[] { 1, 1, 1, 1, 1, 1, 1 },
                LoopStart = TimeSpan.FromSeconds(1),
                LoopStop = TimeSpan.FromSeconds(5)
            };
            List<string> changed = new List<string>();
            settings.PropertyChanged += (s, e) => changed.Add(e.PropertyName);

            // Expected defaults are a Tempo of 100, a Pitch of 0, a StereoMix of 0.5, seven zero
            // equalizer values and zero loop points. PropertyChanged is raised once for each, in
            // the listed order.
            settings.Reset();

            Assert.Equal((100.0, 0.0, 0.5f), (settings.Tempo, settings.Pitch, settings.StereoMix));
            Assert.Equal(new float[7], settings.EqualizerValues);
            Assert.Equal((TimeSpan.Zero, TimeSpan.Zero), (settings.LoopStart, settings.LoopStop));
            Assert.Equal(new[] { "Tempo", "Pitch", "StereoMix", "EqualizerValues", "LoopStart", "LoopStop" }, changed);
        }
    }
}
