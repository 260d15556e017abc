using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml;

namespace BPMinus
{
    /// <summary>
    /// The playback settings a track keeps in its playlist: tempo, pitch, stereo mix, equalizer
    /// and loop.
    /// </summary>
    public class TrackSettings : INotifyPropertyChanged, ICloneable
    {
        /// <summary>
        /// Tempo in percent of the original speed.
        /// </summary>
        private double tempo = 100;

        /// <summary>
        /// Pitch shift in semitones.
        /// </summary>
        private double pitch;

        /// <summary>
        /// Stereo mix from 0 to 1; 0.5 is the centre.
        /// </summary>
        private float stereoMix = 0.5f;

        /// <summary>
        /// One gain value for each of the seven equalizer bands.
        /// </summary>
        private float[] equalizerValues = new float[7];

        /// <summary>
        /// Loop start; zero means no loop start.
        /// </summary>
        private TimeSpan loopStart;

        /// <summary>
        /// Loop stop; zero means no loop.
        /// </summary>
        private TimeSpan loopStop;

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

        public double Tempo
        {
            get
            {
                return tempo;
            }

            set
            {
                if (tempo == value)
                {
                    return;
                }

                tempo = value;

                NotifyPropertyChanged("Tempo");
            }
        }

        public double Pitch
        {
            get
            {
                return pitch;
            }

            set
            {
                if (pitch == value)
                {
                    return;
                }

                pitch = value;

                NotifyPropertyChanged("Pitch");
            }
        }

        public float StereoMix
        {
            get
            {
                return stereoMix;
            }

            set
            {
                if (stereoMix == value)
                {
                    return;
                }

                stereoMix = value;

                NotifyPropertyChanged("StereoMix");
            }
        }

        public float[] EqualizerValues
        {
            get
            {
                return equalizerValues;
            }

            set
            {
                if (equalizerValues == value)
                {
                    return;
                }

                equalizerValues = value;

                NotifyPropertyChanged("EqualizerValues");
            }
        }

        public TimeSpan LoopStart
        {
            get
            {
                return loopStart;
            }

            set
            {
                if (loopStart == value)
                {
                    return;
                }

                loopStart = value;

                NotifyPropertyChanged("LoopStart");
            }
        }

        public TimeSpan LoopStop
        {
            get
            {
                return loopStop;
            }

            set
            {
                if (loopStop == value)
                {
                    return;
                }

                loopStop = value;

                NotifyPropertyChanged("LoopStop");
            }
        }

        /// <summary>
        /// Puts every setting back to its default, each change notified.
        /// </summary>
        public void Reset()
        {
            Tempo = 100;
            Pitch = 0;
            StereoMix = 0.5f;
            EqualizerValues = new float[7];
            LoopStart = TimeSpan.Zero;
            LoopStop = TimeSpan.Zero;
        }

        /// <summary>
        /// Copies the settings; the equalizer values are copied into a new array.
        /// </summary>
        /// <returns>Copied settings.</returns>
        public object Clone()
        {
            return new TrackSettings
                       {
                           Tempo = this.tempo,
                           Pitch = this.pitch,
                           StereoMix = this.stereoMix,
                           EqualizerValues = (float[])this.equalizerValues.Clone(),
                           LoopStart = this.loopStart,
                           LoopStop = this.loopStop
                       };
        }

        /// <summary>
        /// Reads the settings from a reader scoped to one TrackSettings element. Missing values
        /// keep their defaults.
        /// </summary>
        /// <param name="xmlReader">The XML reader, currently reading a TrackSettings element.</param>
        /// <returns>The track settings specified by the element.</returns>
        public static TrackSettings ReadXMLElement(XmlReader xmlReader)
        {
            xmlReader.MoveToContent();
            TrackSettings trackSettings = new TrackSettings();
            List<float> equalizerValues = new List<float>();
            // ReadElementContentAs… already moves past its element, so the reader advances only on
            // other nodes and an element written right after another is not skipped.
            while (!xmlReader.EOF)
            {
                switch (xmlReader.Name)
                {
                    case "Tempo":
                        trackSettings.Tempo = xmlReader.ReadElementContentAsDouble();
                        break;
                    case "Pitch":
                        trackSettings.Pitch = xmlReader.ReadElementContentAsDouble();
                        break;
                    case "StereoMix":
                        trackSettings.StereoMix = xmlReader.ReadElementContentAsFloat();
                        break;
                    case "Band":
                        equalizerValues.Add(xmlReader.ReadElementContentAsFloat());
                        break;
                    case "LoopStart":
                        trackSettings.LoopStart = XmlConvert.ToTimeSpan(xmlReader.ReadElementContentAsString());
                        break;
                    case "LoopStop":
                        trackSettings.LoopStop = XmlConvert.ToTimeSpan(xmlReader.ReadElementContentAsString());
                        break;
                    default:
                        xmlReader.Read();
                        break;
                }
            }

            if (equalizerValues.Count > 0)
            {
                trackSettings.EqualizerValues = equalizerValues.ToArray();
            }

            return trackSettings;
        }

        /// <summary>
        /// Writes a TrackSettings element in the layout ReadXMLElement reads.
        /// </summary>
        /// <param name="xmlWriter">The xml writer.</param>
        public void WriteXMLElement(XmlWriter xmlWriter)
        {
            xmlWriter.WriteStartElement("TrackSettings");
            xmlWriter.WriteElementString("Tempo", XmlConvert.ToString(this.Tempo));
            xmlWriter.WriteElementString("Pitch", XmlConvert.ToString(this.Pitch));
            xmlWriter.WriteElementString("StereoMix", XmlConvert.ToString(this.StereoMix));

            xmlWriter.WriteStartElement("EqualizerValues");
            foreach (float value in this.EqualizerValues)
            {
                xmlWriter.WriteElementString("Band", XmlConvert.ToString(value));
            }

            xmlWriter.WriteEndElement();

            xmlWriter.WriteElementString("LoopStart", XmlConvert.ToString(this.LoopStart));
            xmlWriter.WriteElementString("LoopStop", XmlConvert.ToString(this.LoopStop));
            xmlWriter.WriteEndElement();
        }
    }
}
