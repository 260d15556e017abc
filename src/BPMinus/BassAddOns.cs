namespace BPMinus
{
    #region

    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.IO;
    using System.Linq;

    using Un4seen.Bass;

    #endregion

    /// <summary>
    /// Loads the Bass format plug-ins beside the program, lists the file types it can open and the
    /// formats it can save, and notices the encoder programs in the app data folder
    /// </summary>
    public class BassAddOns : INotifyPropertyChanged
    {
        #region Constants

        /// <summary>
        /// The formats Bass opens without plug-ins.
        /// </summary>
        private static readonly string[] builtInFileTypes = { ".mp3", ".mp2", ".mp1", ".ogg", ".wav", ".aif", ".aiff" };

        #endregion

        #region Fields

        private readonly List<int> addOnHandles = new List<int>();

        private readonly List<string> addOnNames = new List<string>();

        private readonly List<string> supportedFileTypes = new List<string>(builtInFileTypes);

        private readonly FileSystemWatcher encoderWatcher;

        private bool foundMp3Encoder;

        private bool foundAacEncoder;

        #endregion

        #region Constructors and Destructors

        public BassAddOns()
        {
            // Every Bass add-on is named bass*.dll; those that are not format plug-ins fail to load.
            foreach (string path in Directory.GetFiles(ApplicationManager.ExecutingFolder, "bass*.dll"))
            {
                int handle = Bass.BASS_PluginLoad(path);
                if (handle == 0)
                {
                    continue;
                }

                this.addOnHandles.Add(handle);
                this.addOnNames.Add(path);
                foreach (BASS_PLUGINFORM pluginForm in Bass.BASS_PluginGetInfo(handle).formats)
                {
                    // The patterns look like "*.flac;*.fla".
                    foreach (string pattern in pluginForm.exts.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
                    {
                        string fileType = pattern.TrimStart('*').ToLowerInvariant();
                        if (!this.supportedFileTypes.Contains(fileType))
                        {
                            this.supportedFileTypes.Add(fileType);
                        }
                    }
                }
            }

            this.UpdateEncoders();

            // A dropped encoder is copied into the app data folder while the program runs.
            this.encoderWatcher = new FileSystemWatcher(ApplicationManager.AppDataFolder, "*.exe");
            this.encoderWatcher.Created += (s, e) => this.UpdateEncoders();
            this.encoderWatcher.EnableRaisingEvents = true;
        }

        #endregion

        #region Public Events

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

        #region Public Properties

        /// <summary>
        /// Notified off the UI thread when the encoder appears.
        /// </summary>
        public bool FoundMp3Encoder
        {
            get
            {
                return this.foundMp3Encoder;
            }

            protected set
            {
                if (this.foundMp3Encoder == value)
                {
                    return;
                }

                this.foundMp3Encoder = value;
                this.NotifyPropertyChanged("FoundMp3Encoder");
            }
        }

        /// <summary>
        /// Notified off the UI thread when the encoder appears.
        /// </summary>
        public bool FoundAacEncoder
        {
            get
            {
                return this.foundAacEncoder;
            }

            protected set
            {
                if (this.foundAacEncoder == value)
                {
                    return;
                }

                this.foundAacEncoder = value;
                this.NotifyPropertyChanged("FoundAacEncoder");
            }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// The encoder program a format needs in the app data folder, or null for WAV, which needs
        /// none.
        /// </summary>
        public static string GetEncoderPath(SaveFormat format)
        {
            switch (format)
            {
                case SaveFormat.Mp3:
                    return Path.Combine(ApplicationManager.AppDataFolder, "lame.exe");
                case SaveFormat.Aac:
                    return Path.Combine(ApplicationManager.AppDataFolder, "faac.exe");
                default:
                    return null;
            }
        }

        /// <summary>
        /// The loaded plug-ins' handles, in the order of GetAddOnNames.
        /// </summary>
        public int[] GetAddOnHandles()
        {
            return this.addOnHandles.ToArray();
        }

        /// <summary>
        /// The loaded plug-ins' file paths.
        /// </summary>
        public string[] GetAddOnNames()
        {
            return this.addOnNames.ToArray();
        }

        /// <summary>
        /// The extensions, with their dot and in lower case, of every format that can be opened.
        /// </summary>
        public string[] GetSupportedFileTypes()
        {
            return this.supportedFileTypes.ToArray();
        }

        /// <summary>
        /// An open dialog filter for every format that can be opened.
        /// </summary>
        public string GetSupportedFileTypesFilter()
        {
            string patterns = string.Join(";", this.supportedFileTypes.Select(fileType => "*" + fileType));
            return string.Format("Audio files ({0})|{0}", patterns);
        }

        /// <summary>
        /// A save dialog filter with one entry per SaveFormat, in its order.
        /// </summary>
        public string GetSaveFileFilter()
        {
            return "WAV (*.wav)|*.wav|MP3 (*.mp3)|*.mp3|AAC (*.aac)|*.aac";
        }

        /// <summary>
        /// A dialog's filter index counts from 1.
        /// </summary>
        public int FormatToFilterIndex(SaveFormat format)
        {
            return (int)format + 1;
        }

        public SaveFormat FilterIndexToFormat(int index)
        {
            return (SaveFormat)(index - 1);
        }

        #endregion

        #region Methods

        private void NotifyPropertyChanged(string info)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }

        private void UpdateEncoders()
        {
            this.FoundMp3Encoder = File.Exists(GetEncoderPath(SaveFormat.Mp3));
            this.FoundAacEncoder = File.Exists(GetEncoderPath(SaveFormat.Aac));
        }

        #endregion
    }
}
