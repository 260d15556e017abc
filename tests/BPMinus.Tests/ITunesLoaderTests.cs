/*
 * Tests ConvertPlaylist using small test classes that implement the library's track, file-track,
 * collection and playlist interfaces. The input playlist holds one file track, one URL track and
 * one CD track. Only the file track should become a PlaylistItem, carrying its name, artist,
 * album, location, modification date and duration.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using iTunesLib;
using Xunit;

namespace BPMinus.Tests
{
    public class ITunesLoaderTests
    {
        /// <summary>
        /// Implements only IITTrack, so a track of this class cannot be treated as IITFileOrCDTrack
        /// and has no location or duration.
        /// </summary>
        private class TestTrack : IITTrack
        {
            public string Name { get; set; }
            public ITTrackKind Kind { get; set; }
            public string Album { get; set; }
            public string Artist { get; set; }
        }

        private class TestFileTrack : TestTrack, IITFileOrCDTrack
        {
            public int Duration { get; set; }
            public DateTime ModificationDate { get; set; }
            public string Location { get; set; }
        }

        private class TestTrackCollection : List<IITTrack>, IITTrackCollection
        {
            /// <summary>
            /// The interface's non-generic enumerator returns the list's own enumerator, so
            /// iterating the IITTrackCollection walks the list items.
            /// </summary>
            IEnumerator IITTrackCollection.GetEnumerator()
            {
                return GetEnumerator();
            }
        }

        private class TestPlaylist : IITPlaylist
        {
            public string Name { get; set; }
            public IITTrackCollection Tracks { get; set; }
        }

        [Fact]
        public void ConvertPlaylistKeepsOnlyFileTracksWithTheirDetails()
        {
            DateTime modified = new DateTime(2011, 3, 4, 5, 6, 7);
            TestTrackCollection tracks = new TestTrackCollection
            {
                new TestFileTrack { Name = "Song", Kind = ITTrackKind.ITTrackKindFile, Album = "Record", Artist = "Band", Duration = 185, ModificationDate = modified, Location = @"C:\Music\song.mp3" },
                new TestTrack { Name = "Stream", Kind = ITTrackKind.ITTrackKindURL, Album = "", Artist = "Radio" },
                new TestFileTrack { Name = "Disc song", Kind = ITTrackKind.ITTrackKindCD, Album = "CD", Artist = "Other", Duration = 60, Location = "" }
            };

            Playlist playlist = ITunesLoader.ConvertPlaylist(new TestPlaylist { Name = "Practice", Tracks = tracks });

            Assert.Equal("Practice", playlist.Name);
            PlaylistItem item = Assert.Single(playlist);
            Assert.Equal("Song", item.Title);
            Assert.Equal("Band", item.Artist);
            Assert.Equal("Record", item.Album);
            Assert.Equal(@"C:\Music\song.mp3", item.FileLocation);
            Assert.Equal(modified, item.FileModificationDate);
            // A Duration of 185 seconds should become a Time of 3 minutes 5 seconds.
            Assert.Equal(TimeSpan.FromSeconds(185), item.Time);
        }
    }
}
