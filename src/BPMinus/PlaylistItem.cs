using System;
using System.ComponentModel;
using System.Xml;

namespace BPMinus
{
    /// <summary>
    /// A track in a playlist: its file, the details shown in the playlist and its own track
    /// settings.
    /// </summary>
    public class PlaylistItem : INotifyPropertyChanged, ICloneable
    {
        private string title;

        private string artist;

        private string album;

        private TimeSpan time;

        private bool isPlaying;

        private TrackSettings trackSettings = new TrackSettings();

        /// <summary>
        /// Will notify of property changes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Helper method to call registered PropertyChanged handlers.
        /// </summary>
        /// <param name="info">the name of the changed property.</param>
        private void NotifyPropertyChanged(String info)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }

        /// <summary>
        /// Gets or sets the full path of the track's file.
        /// </summary>
        public string FileLocation { get; set; }

        /// <summary>
        /// Gets or sets the file's last write time when its tags were last read.
        /// </summary>
        public DateTime FileModificationDate { get; set; }

        public string Title
        {
            get
            {
                return title;
            }

            set
            {
                if (title == value)
                {
                    return;
                }

                title = value;

                NotifyPropertyChanged("Title");
            }
        }

        public string Artist
        {
            get
            {
                return artist;
            }

            set
            {
                if (artist == value)
                {
                    return;
                }

                artist = value;

                NotifyPropertyChanged("Artist");
            }
        }

        public string Album
        {
            get
            {
                return album;
            }

            set
            {
                if (album == value)
                {
                    return;
                }

                album = value;

                NotifyPropertyChanged("Album");
            }
        }

        /// <summary>
        /// Gets or sets the length of the track.
        /// </summary>
        public TimeSpan Time
        {
            get
            {
                return time;
            }

            set
            {
                if (time == value)
                {
                    return;
                }

                time = value;

                NotifyPropertyChanged("Time");
            }
        }

        /// <summary>
        /// Gets or sets whether this is the item being played; the playlist grid marks it.
        /// </summary>
        public bool IsPlaying
        {
            get
            {
                return isPlaying;
            }

            set
            {
                if (isPlaying == value)
                {
                    return;
                }

                isPlaying = value;

                NotifyPropertyChanged("IsPlaying");
            }
        }

        public TrackSettings TrackSettings
        {
            get
            {
                return trackSettings;
            }

            set
            {
                if (trackSettings == value)
                {
                    return;
                }

                trackSettings = value;

                NotifyPropertyChanged("TrackSettings");
            }
        }

        /// <summary>
        /// Copies the item with a copy of its track settings. The copy is not marked as playing.
        /// </summary>
        /// <returns>A copy of the item.</returns>
        public object Clone()
        {
            return new PlaylistItem
                       {
                           Title = this.title,
                           Artist = this.artist,
                           Album = this.album,
                           FileLocation = this.FileLocation,
                           FileModificationDate = this.FileModificationDate,
                           Time = this.time,
                           TrackSettings = (TrackSettings)this.trackSettings.Clone()
                       };
        }

        /// <summary>
        /// Reads an item from a reader scoped to one PlaylistItem element.
        /// </summary>
        /// <param name="xmlReader">The XML reader, currently reading a PlaylistItem element.</param>
        /// <returns>The playlist item specified by the element.</returns>
        public static PlaylistItem ReadXMLElement(XmlReader xmlReader)
        {
            xmlReader.MoveToContent();
            PlaylistItem playlistItem = new PlaylistItem();
            // ReadElementContentAs… already moves past its element, so the reader advances only on
            // other nodes and an element written right after another is not skipped.
            while (!xmlReader.EOF)
            {
                switch (xmlReader.Name)
                {
                    case "Title":
                        playlistItem.Title = xmlReader.ReadElementContentAsString();
                        break;
                    case "Artist":
                        playlistItem.Artist = xmlReader.ReadElementContentAsString();
                        break;
                    case "Album":
                        playlistItem.Album = xmlReader.ReadElementContentAsString();
                        break;
                    case "FileLocation":
                        playlistItem.FileLocation = xmlReader.ReadElementContentAsString();
                        break;
                    case "FileModificationDate":
                        playlistItem.FileModificationDate = XmlConvert.ToDateTime(xmlReader.ReadElementContentAsString(), XmlDateTimeSerializationMode.RoundtripKind);
                        break;
                    case "Time":
                        playlistItem.Time = XmlConvert.ToTimeSpan(xmlReader.ReadElementContentAsString());
                        break;
                    case "TrackSettings":
                        playlistItem.TrackSettings = TrackSettings.ReadXMLElement(xmlReader.ReadSubtree());
                        xmlReader.Read();
                        break;
                    default:
                        xmlReader.Read();
                        break;
                }
            }

            return playlistItem;
        }

        /// <summary>
        /// Writes a PlaylistItem element in the layout ReadXMLElement reads.
        /// </summary>
        /// <param name="xmlWriter">The xml writer.</param>
        public void WriteXMLElement(XmlWriter xmlWriter)
        {
            xmlWriter.WriteStartElement("PlaylistItem");
            xmlWriter.WriteElementString("Title", this.Title);
            xmlWriter.WriteElementString("Artist", this.Artist);
            xmlWriter.WriteElementString("Album", this.Album);
            xmlWriter.WriteElementString("FileLocation", this.FileLocation);
            xmlWriter.WriteElementString("FileModificationDate", XmlConvert.ToString(this.FileModificationDate, XmlDateTimeSerializationMode.RoundtripKind));
            xmlWriter.WriteElementString("Time", XmlConvert.ToString(this.Time));
            this.TrackSettings.WriteXMLElement(xmlWriter);
            xmlWriter.WriteEndElement();
        }
    }
}
