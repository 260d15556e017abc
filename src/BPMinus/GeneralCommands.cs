/*
 * Defines the application-wide RoutedUICommand instances for About, options, shortcuts, updates,
 * website, blog and add-ons. Each is created once with its menu text, its name and this class as
 * owner, and handlers and menu items must share these instances because routed commands match by
 * reference.
 */
using System.Windows.Input;

namespace BPMinus
{
    /// <summary>
    /// Application-wide commands that MainView binds; menu items show their Text.
    /// </summary>
    public static class GeneralCommands
    {
        public static RoutedUICommand About { get; } = new RoutedUICommand("About BPMinus", "About", typeof(GeneralCommands));

        public static RoutedUICommand Preferences { get; } = new RoutedUICommand("Options...", "Preferences", typeof(GeneralCommands));

        public static RoutedUICommand KeyboardShortcuts { get; } = new RoutedUICommand("Keyboard Shortcuts...", "KeyboardShortcuts", typeof(GeneralCommands));

        public static RoutedUICommand AdvancedOptions { get; } = new RoutedUICommand("Advanced Options...", "AdvancedOptions", typeof(GeneralCommands));

        public static RoutedUICommand CheckUpdates { get; } = new RoutedUICommand("Check for Updates", "CheckUpdates", typeof(GeneralCommands));

        public static RoutedUICommand Website { get; } = new RoutedUICommand("Visit Website", "Website", typeof(GeneralCommands));

        public static RoutedUICommand Blog { get; } = new RoutedUICommand("Read Blog", "Blog", typeof(GeneralCommands));

        public static RoutedUICommand AddOns { get; } = new RoutedUICommand("Add-ons...", "AddOns", typeof(GeneralCommands));
    }
}
