using System;
using System.Reflection;
using System.Windows.Input;
using System.Xml;

namespace BPMinus
{
    /// <summary>
    /// A key with its modifiers and the command it runs. It is kept in the user settings as one
    /// KeyMapping element whose attributes hold the key, the modifiers and the command's name.
    /// </summary>
    public class KeyMapping : ICloneable
    {
        /// <summary>
        /// The classes whose static RoutedUICommand properties a saved command name is looked up
        /// in.
        /// </summary>
        private static readonly Type[] commandTypes = new Type[]
        {
            typeof(MediaCommands),
            typeof(ExtendedMediaCommands),
            typeof(GeneralCommands),
            typeof(PlaylistCommands)
        };

        public Key Key { get; set; }

        public ModifierKeys ModifierKeys { get; set; }

        public RoutedUICommand Command { get; set; }

        /// <summary>
        /// The copy shares the command, since each command exists once.
        /// </summary>
        public object Clone()
        {
            KeyMapping clone = new KeyMapping();
            clone.Key = this.Key;
            clone.ModifierKeys = this.ModifierKeys;
            clone.Command = this.Command;
            return clone;
        }

        /// <summary>
        /// Reads the KeyMapping element the reader is on or before. A missing or unknown key or
        /// modifier throws ArgumentException; an unknown command name throws XmlException.
        /// </summary>
        public static KeyMapping ReadXMLElement(XmlReader xmlReader)
        {
            xmlReader.MoveToContent();

            KeyMapping keyMapping = new KeyMapping();
            keyMapping.Key = (Key)Enum.Parse(typeof(Key), xmlReader.GetAttribute("Key"));
            keyMapping.ModifierKeys = (ModifierKeys)Enum.Parse(typeof(ModifierKeys), xmlReader.GetAttribute("ModifierKeys"));

            string commandName = xmlReader.GetAttribute("Command");
            keyMapping.Command = FindCommand(commandName);
            if (keyMapping.Command == null)
            {
                throw new XmlException(String.Format("Unknown command in key mapping: {0}", commandName));
            }

            return keyMapping;
        }

        /// <summary>
        /// Writes one KeyMapping element in the layout ReadXMLElement reads.
        /// </summary>
        public void WriteXMLElement(XmlWriter xmlWriter)
        {
            xmlWriter.WriteStartElement("KeyMapping");
            xmlWriter.WriteAttributeString("Key", this.Key.ToString());
            xmlWriter.WriteAttributeString("ModifierKeys", this.ModifierKeys.ToString());
            xmlWriter.WriteAttributeString("Command", this.Command.Name);
            xmlWriter.WriteEndElement();
        }

        /// <summary>
        /// Returns the program's command of the given name, or null when there is none.
        /// </summary>
        private static RoutedUICommand FindCommand(string name)
        {
            foreach (Type commandType in commandTypes)
            {
                foreach (PropertyInfo property in commandType.GetProperties(BindingFlags.Public | BindingFlags.Static))
                {
                    RoutedUICommand command = property.GetValue(null, null) as RoutedUICommand;
                    if (command != null && command.Name == name)
                    {
                        return command;
                    }
                }
            }

            return null;
        }
    }
}
