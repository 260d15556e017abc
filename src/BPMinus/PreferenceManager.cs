using System;
using System.Diagnostics;
using System.IO;
using System.Xml;

namespace BPMinus
{
    /// <summary>
    /// Holds the user settings, read from the app data folder when the manager is made and
    /// written back by SaveUserSettings.
    /// </summary>
    public class PreferenceManager
    {
        private const string userSettingsFileName = "UserSettings.xml";

        private readonly UserSettings userSettings;

        private readonly string userSettingsPath;

        /// <summary>
        /// No settings file gives the defaults, and so does a file that cannot be read, after the
        /// failure is logged.
        /// </summary>
        public PreferenceManager()
        {
            userSettingsPath = Path.Combine(ApplicationManager.AppDataFolder, userSettingsFileName);

            try
            {
                userSettings = ReadUserSettings(userSettingsPath);
            }
            catch (UserSettingsReadException ex)
            {
                Trace.TraceError(String.Format("UserSettingsReadException: {0} {1}", ex.Message, ex.InnerException.Message));
                userSettings = new UserSettings();
            }
        }

        public UserSettings UserSettings
        {
            get { return userSettings; }
        }

        /// <summary>
        /// Writes the settings indented, so the file is easy to read.
        /// </summary>
        public void SaveUserSettings()
        {
            XmlWriterSettings writerSettings = new XmlWriterSettings { Indent = true };
            using (XmlWriter xmlWriter = XmlWriter.Create(userSettingsPath, writerSettings))
            {
                userSettings.WriteXMLElement(xmlWriter);
            }
        }

        /// <summary>
        /// Any failure to read an existing file is thrown as UserSettingsReadException, with the
        /// failure as its inner exception.
        /// </summary>
        private static UserSettings ReadUserSettings(string path)
        {
            if (!File.Exists(path))
            {
                return new UserSettings();
            }

            try
            {
                using (XmlReader xmlReader = XmlReader.Create(path))
                {
                    return UserSettings.ReadXMLElement(xmlReader);
                }
            }
            catch (XmlException ex)
            {
                throw new UserSettingsReadException("The user settings file is not valid.", ex);
            }
            catch (ArgumentException ex)
            {
                throw new UserSettingsReadException("The user settings file holds an unknown value.", ex);
            }
            catch (IOException ex)
            {
                throw new UserSettingsReadException("The user settings file could not be opened.", ex);
            }
            catch (UnauthorizedAccessException ex)
            {
                throw new UserSettingsReadException("The user settings file could not be opened.", ex);
            }
        }
    }
}
