using System;
using System.ComponentModel;
using System.Xml;

namespace BPMinus
{
    /// <summary>
    /// A named, sortable list of playlist items.
    /// </summary>
    public class Playlist : SortableObservableCollection<PlaylistItem>, ICloneable
    {
        /// <summary>
        /// Made public so that the collection holding the playlist can listen for a new name.
        /// </summary>
        public new event PropertyChangedEventHandler PropertyChanged
        {
            add
            {
                base.PropertyChanged += value;
            }

            remove
            {
                base.PropertyChanged -= value;
            }
        }

        private string name;

        public string Name
        {
            get
            {
                return name;
            }

            set
            {
                // An equal name raises no PropertyChanged event.
                if (name == value)
                {
                    return;
                }

                name = value;
                OnPropertyChanged(new PropertyChangedEventArgs("Name"));
            }
        }

        /// <summary>
        /// Deep copy: every item is cloned, with its track settings.
        /// </summary>
        /// <returns>A copy of the playlist.</returns>
        public object Clone()
        {
            Playlist clone = new Playlist { Name = this.name };

            foreach (PlaylistItem item in Items)
            {
                clone.Add((PlaylistItem)item.Clone());
            }

            return clone;
        }

        /// <summary>
        /// Reads a playlist from a reader scoped to one Playlist element. Name comes from the
        /// element's Name attribute.
        /// </summary>
        /// <param name="xmlReader">The XML reader, currently reading a Playlist element.</param>
        /// <returns>The playlist specified by the element.</returns>
        public static Playlist ReadXMLElement(XmlReader xmlReader)
        {
            xmlReader.MoveToContent();

            Playlist playlist = new Playlist { Name = xmlReader.GetAttribute("Name") };

            while (xmlReader.ReadToFollowing("PlaylistItem"))
            {
                // A subtree reader confines PlaylistItem.ReadXMLElement to one element, so this
                // loop resumes after it.
                playlist.Add(PlaylistItem.ReadXMLElement(xmlReader.ReadSubtree()));
            }

            return playlist;
        }

        /// <summary>
        /// Writes a Playlist element in the layout ReadXMLElement reads: a Name attribute and one
        /// child per item.
        /// </summary>
        /// <param name="xmlWriter">The xml writer.</param>
        public void WriteXMLElement(XmlWriter xmlWriter)
        {
            xmlWriter.WriteStartElement("Playlist");
            xmlWriter.WriteAttributeString("Name", this.Name);

            foreach (PlaylistItem item in Items)
            {
                item.WriteXMLElement(xmlWriter);
            }

            xmlWriter.WriteEndElement();
        }
    }
}
