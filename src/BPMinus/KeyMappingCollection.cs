/*
 * Holds a named, observable list of key mappings that can be deep-copied, written to XML and read
 * back from it. WriteXMLElement emits a KeyMappings element with a Name attribute and wraps each
 * mapping's own element inside it. ReadXMLElement reads that shape back, adding one mapping for
 * each KeyMapping element it finds.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Xml;
using System.ComponentModel;

namespace BPMinus
{
    public class KeyMappingCollection : ObservableCollection<KeyMapping>, ICloneable
    {
        public KeyMappingCollection() : base()
        {
            // Each constructor names the collection Default; the setter raises PropertyChanged
            // here because the name starts out null.
            Name = "Default";
        }

        public KeyMappingCollection(List<KeyMapping> list) : base(list)
        {
            Name = "Default";
        }

        public KeyMappingCollection(IEnumerable<KeyMapping> collection) : base(collection)
        {
            Name = "Default";
        }

        /// <summary>
        /// Deep copy: each mapping is cloned, so editing the copy leaves this collection's mappings
        /// untouched.
        /// </summary>
        public object Clone()
        {
            KeyMappingCollection clone = new KeyMappingCollection();
            clone.Name = this.name;

            foreach (KeyMapping km in Items)
            {
                clone.Add((KeyMapping)km.Clone());
            }

            return clone;
        }

        #region Properties
        private string name;
        public string Name
        {
            get { return name; }
            set
            {
                if (name == value)
                    return;

                name = value;
                OnPropertyChanged(new PropertyChangedEventArgs("Name"));
            }
        }
        #endregion

        #region Public static methods
        public static KeyMappingCollection ReadXMLElement(XmlReader xmlReader)
        {
            xmlReader.MoveToContent();

            KeyMappingCollection kmc = new KeyMappingCollection();
            // GetAttribute returns null when the attribute is missing, so the name becomes null
            // rather than Default.
            kmc.Name = xmlReader.GetAttribute("Name");

            // ReadToFollowing finds each later KeyMapping element, nested or not, and ReadSubtree
            // hands KeyMapping a reader limited to that one element.
            while (xmlReader.ReadToFollowing("KeyMapping"))
            {
                KeyMapping km = KeyMapping.ReadXMLElement(xmlReader.ReadSubtree());
                kmc.Add(km);
            }
            return kmc;
        }
        #endregion

        #region Public methods

        public void WriteXMLElement(XmlWriter xmlWriter)
        {
            xmlWriter.WriteStartElement("KeyMappings");
            xmlWriter.WriteAttributeString("Name", this.Name);

            foreach (KeyMapping m in Items)
            {
                m.WriteXMLElement(xmlWriter);
            }

            xmlWriter.WriteEndElement();
        }
        #endregion
    }
}
