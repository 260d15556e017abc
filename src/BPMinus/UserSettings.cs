/*
 * Holds the user's persisted preferences: key mappings, window placement and state, audio and
 * time-stretch options, theme, update choices, volume and save format. Every setter returns early
 * on an unchanged value and otherwise raises PropertyChanged with the property's name, so bindings
 * hear only real changes. The constructor seeds a default key mapping set. Clone builds a fresh
 * instance through the same setters. WriteXMLElement and ReadXMLElement store and restore the
 * values under matching element names, and anything absent on read keeps its field default.
 */
namespace BPMinus
{
    using System;
    using System.ComponentModel;
    using System.Globalization;
    using System.Windows;
    using System.Windows.Input;
    using System.Xml;
    using Un4seen.Bass.AddOn.Dirac;
    using Un4seen.Bass.AddOn.Fx;
    using Un4seen.Bass.AddOn.RubberBand;

    /// <summary>
    /// Stores peristed user values for application state across multiple program executions.
    /// </summary>
    public class UserSettings : INotifyPropertyChanged, ICloneable
    {
        #region fields and props

        /// <summary>
        /// Default key mappings.
        /// </summary>
        private KeyMappingCollection keyMappings = new KeyMappingCollection();

        /// <summary>
        /// The volume to play tracks at.
        /// </summary>
        public double volume = 1.0;

        /// <summary>
        /// The user's desired top position of the window.
        /// </summary>
        private double windowTop;

        /// <summary>
        /// The user's desired bottom position of the window.
        /// </summary>
        private double windowBottom;

        /// <summary>
        /// The user's desired left position of the window.
        /// </summary>
        private double windowLeft;

        /// <summary>
        /// The user's desired right position of the window.
        /// </summary>
        private double windowRight;

        /// <summary>
        /// Desired save format for BPM info.
        /// </summary>
        public SaveFormat saveFormat;

        /// <summary>
        /// The user's desired application startup state (min/max/normal).
        /// </summary>
        private WindowState windowState;

        /// <summary>
        /// If we want the playing streams to be mono-mixed together.
        /// </summary>
        private bool monoMix;

        /// <summary>
        /// If we want to check for updates on startup.
        /// </summary>
        private bool checkForUpdates = true;

        /// <summary>
        /// If we want to check/download latest test version when checking for updates.
        /// </summary>
        private bool updateToTestVersions = true;

        /// <summary>
        /// The last stream algorithm used for time stretching.
        /// </summary>
        private TimeStretchEngine timeStretcher;

        /// <summary>
        /// The last theme used for the GUI.
        /// </summary>
        private string theme = "Element Ice";

        /// <summary>
        /// The user's preferred Dirac options.
        /// </summary>
        private DiracQuality diracOptions = BassDirac.DefaultQuality;

        /// <summary>
        /// The user's preferred RubberBand options.
        /// </summary>
        private RubberBandOptions rubberBandOptions = BassRubberBand.DefaultOptions;

        /// <summary>
        /// The user's preferred SounTouch options.
        /// </summary>
        private SoundTouchOptions soundTouchOptions = BassSoundTouch.DefaultSoundTouchOptions;

        /// <summary>
        /// The name of the active keymapping preset.
        /// </summary>
        private string keyMappingPreset = "Default";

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
            // The event field is tested for subscribers first; with none, nothing is raised.
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }

        /// <summary>
        /// Gets or sets the desired key mappings, by way of KeyMapping class.
        /// </summary>
        public KeyMappingCollection KeyMappings
        {
            get
            {
                return keyMappings;
            }

            set
            {
                // Equal values return before notifying; the same guard is used in every setter
                // below.
                if (keyMappings == value)
                {
                    return;
                }

                keyMappings = value;

                // Only replacing the collection raises this notification; changes made inside the
                // current collection do not pass through this setter.
                NotifyPropertyChanged("KeyMappings");
            }
        }

        /// <summary>
        /// Gets or sets the name of the GUI theme to use.
        /// </summary>
        public string Theme
        {
            get
            {
                return theme;
            }

            set
            {
                // Strings compare by content, so setting the same theme name from a different
                // string instance raises nothing.
                if (theme == value)
                {
                    return;
                }

                theme = value;

                NotifyPropertyChanged("Theme");
            }
        }

        /// <summary>
        /// Gets or sets the user's window's top position on application close.
        /// Restored at application startup if setting so dictates.
        /// </summary>
        public double WindowTop
        {
            get
            {
                return windowTop;
            }

            set
            {
                // No range is enforced: any double, including a negative one, is stored and later
                // written out.
                if (windowTop == value)
                {
                    return;
                }
                
                windowTop = value;

                NotifyPropertyChanged("WindowTop");
            }
        }

        /// <summary>
        /// Gets or sets the user's window's bottom position on application close.
        /// Restored at application startup if setting so dictates.
        /// </summary>
        public double WindowBottom
        {
            get
            {
                return windowBottom;
            }

            set
            {
                if (windowBottom == value)
                {
                    return;
                }

                windowBottom = value;

                NotifyPropertyChanged("WindowBottom");
            }
        }

        /// <summary>
        /// Gets or sets the user's window's left position on application close.
        /// Restored at application startup if setting so dictates.
        /// </summary>
        public double WindowLeft
        {
            get
            {
                return windowLeft;
            }

            set
            {
                if (windowLeft == value)
                {
                    return;
                }

                windowLeft = value;

                NotifyPropertyChanged("WindowLeft");
            }
        }

        /// <summary>
        /// Gets or sets the user's window's right position on application close.
        /// Restored at application startup if setting so dictates.
        /// </summary>
        public double WindowRight
        {
            get
            {
                return windowRight;
            }

            set
            {
                if (windowRight == value)
                {
                    return;
                }

                windowRight = value;

                NotifyPropertyChanged("WindowRight");
            }
        }

        /// <summary>
        /// Gets or sets the user's window's state (min/max/normal) on application close.
        /// Restored at application startup.
        /// </summary>
        public WindowState WindowState
        {
            get
            {
                return windowState;
            }

            set
            {
                // This value is saved under the element name StartupWindowMode, not WindowState,
                // and read back from that name.
                if (windowState == value)
                {
                    return;
                }

                windowState = value;

                NotifyPropertyChanged("WindowState");
            }
        }

        /// <summary>
        /// Gets or sets the user's monomix settings on application close.
        /// Restored at application startup.
        /// </summary>
        public bool MonoMix
        {
            get
            {
                return monoMix;
            }

            set
            {
                if (monoMix == value)
                {
                    return;
                }

                monoMix = value;

                NotifyPropertyChanged("MonoMix");
            }
        }

        /// <summary>
        /// Gets or sets a value representing whether to check for updates on startup.
        /// </summary>
        public bool CheckForUpdates
        {
            get
            {
                return checkForUpdates;
            }

            set
            {
                // The field defaults to true, so a settings file without a CheckForUpdates element
                // leaves checking on.
                if (checkForUpdates == value)
                {
                    return;
                }

                checkForUpdates = value;

                NotifyPropertyChanged("CheckForUpdates");
            }
        }

        /// <summary>
        /// Gets or sets a value representing whether to check for updates to test versions or just stable.
        /// </summary>
        public bool UpdateToTestVersions
        {
            get
            {
                return updateToTestVersions;
            }

            set
            {
                // UpdateManager reads this both when comparing changelog versions and when
                // choosing which installer to download; the default is true.
                if (updateToTestVersions == value)
                {
                    return;
                }

                updateToTestVersions = value;

                NotifyPropertyChanged("UpdateToTestVersions");
            }
        }

        /// <summary>
        /// Gets or sets the time stretching engine to use.
        /// </summary>
        public TimeStretchEngine TimeStretcher
        {
            get
            {
                return timeStretcher;
            }

            set
            {
                if (timeStretcher == value)
                {
                    return;
                }

                timeStretcher = value;

                NotifyPropertyChanged("TimeStretcher");
            }
        }

        /// <summary>
        /// Gets or sets the user's preferred Dirac Options.
        /// </summary>
        public DiracQuality DiracOptions
        {
            get
            {
                return diracOptions;
            }

            set
            {
                // These option enums are stored in XML as integers and compared here as whole
                // values.
                if (diracOptions == value)
                {
                    return;
                }

                diracOptions = value;

                NotifyPropertyChanged("DiracOptions");
            }
        }

        /// <summary>
        /// Gets or sets the user's preferred RubberBand Options.
        /// </summary>
        public RubberBandOptions RubberBandOptions
        {
            get
            {
                return rubberBandOptions;
            }

            set
            {
                if (rubberBandOptions == value)
                {
                    return;
                }

                rubberBandOptions = value;

                NotifyPropertyChanged("RubberBandOptions");
            }
        }

        /// <summary>
        /// Gets or sets the user's preferred SoundTouch Options.
        /// </summary>
        public SoundTouchOptions SoundTouchOptions
        {
            get
            {
                return soundTouchOptions;
            }

            set
            {
                if (soundTouchOptions == value)
                {
                    return;
                }

                soundTouchOptions = value;

                NotifyPropertyChanged("SoundTouchOptions");
            }
        }

        /// <summary>
        /// Gets or sets the name of the active keymapping preset.
        /// </summary>
        public string KeyMappingPreset
        {
            get
            {
                return keyMappingPreset;
            }

            set
            {
                // An empty or null name is accepted here but is not written out by
                // WriteXMLElement, so after a save and reload it becomes "Default" again.
                if (keyMappingPreset == value)
                {
                    return;
                }

                keyMappingPreset = value;

                NotifyPropertyChanged("KeyMappingPreset");
            }
        }

        /// <summary>
        /// Gets or sets the user's preferred format to write bpm info to xml.
        /// </summary>
        public SaveFormat SaveFormat
        {
            get
            {
                return saveFormat;
            }

            set
            {
                if (saveFormat == value)
                {
                    return;
                }

                saveFormat = value;

                NotifyPropertyChanged("SaveFormat");
            }
        }

        /// <summary>
        /// Gets or sets the player's last volume (restored upon startup).
        /// </summary>
        public double Volume
        {
            get
            {
                return volume;
            }

            set
            {
                // Volume is not clamped; whatever the caller sets, starting from 1.0, is stored
                // and saved.
                if (volume == value)
                {
                    return;
                }

                volume = value;

                // Volume is the only setting whose backing field is public, and writes made
                // straight to that field raise no notification.
                NotifyPropertyChanged("Volume");
            }
        }
        #endregion

        #region cstor

        /// <summary>
        /// Constructor, loads default keymappings.
        /// </summary>
        public UserSettings()
        {
            // Every new instance, including those created by Clone and ReadXMLElement, starts with
            // these defaults before any values are copied or read.
            LoadKeyMappingDefaults();
        }

        /// <summary>
        /// Loads default keymappings.
        /// </summary>
        private void LoadKeyMappingDefaults()
        {
            // Several commands get two keys, an ordinary key and a media key, so Space and the
            // Play/Pause media key both toggle playback.
            AddKeyShortcut(Key.Space, ModifierKeys.None, MediaCommands.TogglePlayPause);
            AddKeyShortcut(Key.MediaPlayPause, ModifierKeys.None, MediaCommands.TogglePlayPause);
            AddKeyShortcut(Key.Play, ModifierKeys.None, MediaCommands.Play);
            AddKeyShortcut(Key.MediaStop, ModifierKeys.None, MediaCommands.Stop);
            // S is a second key for Stop alongside the Stop media key, just as N and P pair with
            // the next and previous track media keys below.
            AddKeyShortcut(Key.S, ModifierKeys.None, MediaCommands.Stop);
            AddKeyShortcut(Key.N, ModifierKeys.None, MediaCommands.NextTrack);
            AddKeyShortcut(Key.MediaNextTrack, ModifierKeys.None, MediaCommands.NextTrack);
            AddKeyShortcut(Key.P, ModifierKeys.None, MediaCommands.PreviousTrack);
            AddKeyShortcut(Key.MediaPreviousTrack, ModifierKeys.None, MediaCommands.PreviousTrack);
            // R and Escape map to commands from ExtendedMediaCommands rather than the built-in
            // MediaCommands.
            AddKeyShortcut(Key.R, ModifierKeys.None, ExtendedMediaCommands.RestartLoop);
            AddKeyShortcut(Key.Escape, ModifierKeys.None, ExtendedMediaCommands.ResetTrackSettings);
            // The same arrow key gives different mappings depending on its modifier: a plain arrow
            // skips a medium step, Control a small one and Shift a large one.
            AddKeyShortcut(Key.Left, ModifierKeys.None, ExtendedMediaCommands.MediumSkipBackward);
            AddKeyShortcut(Key.Right, ModifierKeys.None, ExtendedMediaCommands.MediumSkipForward);
            AddKeyShortcut(Key.Left, ModifierKeys.Control, ExtendedMediaCommands.SmallSkipBackward);
            AddKeyShortcut(Key.Right, ModifierKeys.Control, ExtendedMediaCommands.SmallSkipForward);
            AddKeyShortcut(Key.Left, ModifierKeys.Shift, ExtendedMediaCommands.LargeSkipBackward);
            AddKeyShortcut(Key.Right, ModifierKeys.Shift, ExtendedMediaCommands.LargeSkipForward);
            // Tempo uses both the main-row plus/minus keys and the numeric keypad ones; adding
            // Control to either pair changes pitch instead.
            AddKeyShortcut(Key.OemPlus, ModifierKeys.None, ExtendedMediaCommands.IncreaseTempo);
            AddKeyShortcut(Key.OemMinus, ModifierKeys.None, ExtendedMediaCommands.DecreaseTempo);
            AddKeyShortcut(Key.Add, ModifierKeys.None, ExtendedMediaCommands.IncreaseTempo);
            AddKeyShortcut(Key.Subtract, ModifierKeys.None, ExtendedMediaCommands.DecreaseTempo);
            AddKeyShortcut(Key.OemPlus, ModifierKeys.Control, ExtendedMediaCommands.IncreasePitch);
            AddKeyShortcut(Key.OemMinus, ModifierKeys.Control, ExtendedMediaCommands.DecreasePitch);
            AddKeyShortcut(Key.Add, ModifierKeys.Control, ExtendedMediaCommands.IncreasePitch);
            AddKeyShortcut(Key.Subtract, ModifierKeys.Control, ExtendedMediaCommands.DecreasePitch);
        }

        /// <summary>
        /// Adds a key mapping for the given key/modifer combo to the supplied command.
        /// </summary>
        /// <param name="key">a key to handle.</param>
        /// <param name="modifiers">the modifiers to check for.</param>
        /// <param name="command">the command to execute.</param>
        private void AddKeyShortcut(Key key, ModifierKeys modifiers, RoutedUICommand command)
        {
            // Each call creates its own KeyMapping, so no two default entries share an object.
            KeyMapping mapping = new KeyMapping();
            mapping.Key = key;
            mapping.ModifierKeys = modifiers;
            mapping.Command = command;
            // Added through the property, so the mapping goes into whichever collection
            // KeyMappings holds at the time.
            this.KeyMappings.Add(mapping);
        }

        #endregion

        #region methods

        /// <summary>
        /// Copies the settings.
        /// </summary>
        /// <returns>Copied settings.</returns>
        public object Clone()
        {
            // The fresh instance has no subscribers yet, so these setters raise nothing. The
            // KeyMappings result from the collection's Clone replaces the defaults the constructor
            // just loaded.
            UserSettings settings = new UserSettings
                                        {
                                            KeyMappings = this.keyMappings.Clone() as KeyMappingCollection,
                                            WindowTop = this.windowTop, 
                                            WindowBottom = this.windowBottom, 
                                            WindowLeft = this.windowLeft, 
                                            WindowRight = this.windowRight, 
                                            WindowState = this.windowState, 
                                            MonoMix = this.monoMix, 
                                            CheckForUpdates = this.checkForUpdates, 
                                            UpdateToTestVersions = this.updateToTestVersions, 
                                            Theme = this.theme, 
                                            TimeStretcher = this.timeStretcher, 
                                            DiracOptions = this.diracOptions, 
                                            RubberBandOptions = this.rubberBandOptions, 
                                            SoundTouchOptions = this.soundTouchOptions,
                                            KeyMappingPreset = this.keyMappingPreset,
                                            SaveFormat = this.saveFormat,
                                            Volume = this.volume
                                        };

            // The result is a separate UserSettings, so scalar and enum properties changed on it
            // leave this instance unchanged.
            return settings;
        }

        /// <summary>
        /// Reads the XML element.
        /// </summary>
        /// <param name="xmlReader">The XML reader, currently reading 
        /// a UserSettings element.</param>
        /// <returns>
        /// The user settings specified by the current element on the xml reader.
        /// </returns>
        public static UserSettings ReadXMLElement(XmlReader xmlReader)
        {
            // Skips the XML declaration, comments and whitespace, so the reader starts on the
            // first content node, normally the UserSettings element.
            xmlReader.MoveToContent();
            // Starting from a fresh instance means any element missing from the file keeps its
            // default; for example, Theme stays "Element Ice".
            UserSettings userSettings = new UserSettings();
            // ReadElementContentAs… already moves past its element, so the reader advances only on
            // other nodes and an element written right after another is not skipped.
            while (!xmlReader.EOF)
            {
                // Matching is by element name at any depth. The UserSettings wrapper and unknown
                // elements fall to the default branch and are stepped into one node at a time
                // rather than skipped.
                switch (xmlReader.Name)
                {
                    case "KeyMappings":
                        // The subtree reader confines KeyMappingCollection.ReadXMLElement to this
                        // element. The parsed collection replaces the constructor's defaults
                        // entirely instead of merging with them.
                        userSettings.KeyMappings = KeyMappingCollection.ReadXMLElement(xmlReader.ReadSubtree());
                        // Moves the outer reader past the KeyMappings element once its subtree has
                        // been read, so the loop continues with the next node.
                        xmlReader.Read();
                        break;
                    // Reads the StartupWindowMode element into the WindowState property; the
                    // braces give the local mode its own scope.
                    case "StartupWindowMode":
                        {
                            var mode = WindowState.Normal;
                            // The element's text is consumed either way, and text that is not a
                            // WindowState name leaves the state at its default,
                            // WindowState.Normal.
                            if (!Enum.TryParse(xmlReader.ReadElementContentAsString(), out mode))
                            {
                                // This break leaves both the inner block and the case, skipping
                                // the assignment.
                                break;
                            }

                            userSettings.WindowState = mode;
                        }

                        break;
                    case "WindowTop":
                        // Positions are read in XML number format, which matches the invariant
                        // culture text written by WriteXMLElement; text that is not a number
                        // throws out of this method.
                        userSettings.WindowTop = xmlReader.ReadElementContentAsDouble();
                        break;
                    case "WindowBottom":
                        userSettings.WindowBottom = xmlReader.ReadElementContentAsDouble();
                        break;
                    case "WindowLeft":
                        userSettings.WindowLeft = xmlReader.ReadElementContentAsDouble();
                        break;
                    case "WindowRight":
                        userSettings.WindowRight = xmlReader.ReadElementContentAsDouble();
                        break;
                    case "MonoMix":
                        // Booleans must be in XML form, such as true, false, 1 or 0, which covers
                        // what XmlConvert writes.
                        userSettings.MonoMix = xmlReader.ReadElementContentAsBoolean();
                        break;
                    case "CheckForUpdates":
                        userSettings.CheckForUpdates = xmlReader.ReadElementContentAsBoolean();
                        break;
                    case "UpdateToTestVersions":
                        userSettings.UpdateToTestVersions = xmlReader.ReadElementContentAsBoolean();
                        break;
                    case "TimeStretcher":
                        var engine = TimeStretchEngine.RubberBand;
                        // The name written by ToString parses back here. An unrecognised name
                        // leaves TimeStretcher unchanged, and TryParse overwrites the initial
                        // value of engine either way.
                        if (!Enum.TryParse(xmlReader.ReadElementContentAsString(), out engine))
                        {
                            break;
                        }

                        userSettings.TimeStretcher = engine;
                        break;
                    case "DiracOptions":
                        // Any integer is accepted and cast to the enum, mirroring the integer form
                        // WriteXMLElement uses for the three option values.
                        userSettings.DiracOptions = (DiracQuality)xmlReader.ReadElementContentAsInt();
                        break;
                    case "RubberBandOptions":
                        userSettings.RubberBandOptions = (RubberBandOptions)xmlReader.ReadElementContentAsInt();
                        break;
                    case "SoundTouchOptions":
                        userSettings.SoundTouchOptions = (SoundTouchOptions)xmlReader.ReadElementContentAsInt();
                        break;
                    case "Theme":
                        userSettings.Theme = xmlReader.ReadElementContentAsString();
                        break;
                    case "KeyMappingPreset":
                        // This element is present only when a non-empty preset was saved;
                        // otherwise the default "Default" remains.
                        userSettings.KeyMappingPreset = xmlReader.ReadElementContentAsString();
                        break;
                    case "SaveFormat":
                        // SaveFormat is read as an integer, matching the cast to int used when it
                        // is written.
                        userSettings.SaveFormat = (SaveFormat)xmlReader.ReadElementContentAsInt();
                        break;
                    case "Volume":
                        // Volume is written with XmlConvert, whose format this read accepts, so
                        // 0.75 round-trips as 0.75.
                        userSettings.Volume = xmlReader.ReadElementContentAsDouble();
                        break;
                    default:
                        // Anything unrecognised advances exactly one node, which also moves the
                        // loop over whitespace, end tags and the wrapping element until EOF.
                        xmlReader.Read();
                        break;
                }
            }

            return userSettings;
        }

        /// <summary>
        /// Writes this instance to the supplied xml document.
        /// </summary>
        /// <param name="xmlWriter">The xml writer currently on a UserSettings element.</param>
        public void WriteXMLElement(XmlWriter xmlWriter)
        {
            // Writes its own UserSettings wrapper element, the same structure ReadXMLElement reads
            // back.
            xmlWriter.WriteStartElement("UserSettings");

            // write key mappings.
            this.KeyMappings.WriteXMLElement(xmlWriter);

            // write window position and size specifics.
            xmlWriter.WriteElementString("StartupWindowMode", WindowState.ToString());
            // Invariant culture keeps a decimal point whatever the user's locale: 1234.5 is
            // written as "1234.5", not "1234,5", which is the form the XML number read expects.
            xmlWriter.WriteElementString("WindowTop", WindowTop.ToString(CultureInfo.InvariantCulture));
            xmlWriter.WriteElementString("WindowBottom", WindowBottom.ToString(CultureInfo.InvariantCulture));
            xmlWriter.WriteElementString("WindowLeft", WindowLeft.ToString(CultureInfo.InvariantCulture));
            xmlWriter.WriteElementString("WindowRight", WindowRight.ToString(CultureInfo.InvariantCulture));

            // write monomix
            xmlWriter.WriteElementString("MonoMix", XmlConvert.ToString(this.MonoMix));

            // write theme
            xmlWriter.WriteElementString("Theme", this.Theme);

            // update settings.
            xmlWriter.WriteElementString("CheckForUpdates", XmlConvert.ToString(this.CheckForUpdates));
            // Written as XmlConvert booleans, "true" or "false", which ReadElementContentAsBoolean
            // reads back.
            xmlWriter.WriteElementString("UpdateToTestVersions", XmlConvert.ToString(this.UpdateToTestVersions));

            // time stretch options
            xmlWriter.WriteElementString("TimeStretcher", this.TimeStretcher.ToString());
            // The time-stretch options are written as integers that ReadXMLElement casts back,
            // while TimeStretcher and the window state are written as enum names.
            xmlWriter.WriteElementString("DiracOptions", ((int)this.DiracOptions).ToString(CultureInfo.InvariantCulture));
            xmlWriter.WriteElementString("RubberBandOptions", ((int)this.RubberBandOptions).ToString(CultureInfo.InvariantCulture));
            xmlWriter.WriteElementString("SoundTouchOptions", ((int)this.SoundTouchOptions).ToString(CultureInfo.InvariantCulture));

            // key mapping settings
            if(!string.IsNullOrEmpty(this.KeyMappingPreset))
            {
                // Skipped when null or empty, so on reload the preset falls back to "Default".
                xmlWriter.WriteElementString("KeyMappingPreset", this.KeyMappingPreset);
            }

            // SaveFormat is written as its integer value, the form its read branch casts back.
            xmlWriter.WriteElementString("SaveFormat", ((int)this.SaveFormat).ToString(CultureInfo.InvariantCulture));

            // write volume.
            xmlWriter.WriteElementString("Volume", XmlConvert.ToString(this.Volume));
            // Closes the wrapper opened at the start. Every element written in between is a direct
            // child, and the reader does not depend on their order.
            xmlWriter.WriteEndElement();
        }

        #endregion
    }
}
