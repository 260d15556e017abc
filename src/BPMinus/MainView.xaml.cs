/*
 * Runs the main player screen. It wires the menu and keyboard commands, keeps the tempo, pitch,
 * mix, equalizer and loop controls bound to whichever playlist item is playing, and fills the
 * track info panel from the file's tags. The constructor takes the shared playlist, playback and
 * update managers from ApplicationManager, binds the commands, hooks playback events and binds
 * volume, pause state and clock to the playback manager. When the playback manager reports a new
 * PlayingItem, the per-track bindings are torn down and rebuilt against that item's TrackSettings,
 * and the tag fields are reread. TempoData and PlayingItemLength changes update the BPM text, the
 * loop editor limits and the clock format. Right-click handlers reset single track settings by
 * writing to TrackSettings, and every dialog or message goes through FadeBoxProvider, with close
 * callbacks acting on the dialog's result.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using TagLib;
using Microsoft.Win32;
using System.Windows.Threading;
using System.Globalization;
using WPFSoundVisualizationLib;
using System.Windows.Controls.Primitives;
using System.Runtime.InteropServices;
using iTunesLib;
using System.Security.Permissions;
using TextBox = System.Windows.Controls.TextBox;

namespace BPMinus
{
    /// <summary>
    /// Interaction logic for MainView.xaml
    /// </summary>
    public partial class MainView : ViewBase
    {
        /// <summary>
        /// Opened through Process.Start by the Website command; the blog command uses the next
        /// constant the same way.
        /// </summary>
        const string websiteURL = @"http://www.tempoplayer.example/";
        const string blogURL = @"http://blog.example";

        /// <summary>
        /// Shared managers taken from ApplicationManager in the constructor. They stay null when
        /// the view is built in the designer, because the constructor returns before assigning
        /// them.
        /// </summary>
        PlaylistManager playlistManager;
        PlaybackManager playbackManager;
        UpdateManager updateManager;

        /// <summary>
        /// Set the first time the check-for-updates command runs, so the failure and up-to-date
        /// handlers are subscribed only once. Until then, an update check shows a message only when
        /// a newer version is found.
        /// </summary>
        bool updateMessagesHooked;

        /// <summary>
        /// Delays the startup update check by three seconds and stops itself on its first tick, so
        /// the automatic check runs at most once for this view.
        /// </summary>
        readonly DispatcherTimer updateDelayTimer;

        /// <summary>
        /// Layout scale factor with a default of 1.0. Every SetValue passes through the coerce
        /// callback, which hands off to the instance method so that NaN becomes 1.0 and anything
        /// below 0.1 is raised to 0.1.
        /// </summary>
        public static readonly DependencyProperty ScaleValueProperty = DependencyProperty.Register("ScaleValue", typeof(double), typeof(MainView), new UIPropertyMetadata(1.0, new PropertyChangedCallback(OnScaleValueChanged), new CoerceValueCallback(OnCoerceScaleValue)));
        private static object OnCoerceScaleValue(DependencyObject o, object value)
        {
            // Coercion applies only to MainView instances; any other object gets its value back
            // unchanged, which is what happens when CalculateScale passes MainGrid.
            MainView mainView = o as MainView;
            if (mainView != null)
                return mainView.OnCoerceScaleValue((double)value);
            else
                return value;
        }

        private static void OnScaleValueChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            MainView mainView = o as MainView;
            if (mainView != null)
                mainView.OnScaleValueChanged((double)e.OldValue, (double)e.NewValue);
        }

        /// <summary>
        /// Examples: NaN gives 1.0, 0.05 gives 0.1 and 1.3 stays 1.3.
        /// </summary>
        protected virtual double OnCoerceScaleValue(double value)
        {
            if (double.IsNaN(value))
                return 1.0;

            return Math.Max(0.1, value);
        }

        /// <summary>
        /// Empty virtual hook: a derived view can override it to react to each scale change after
        /// coercion.
        /// </summary>
        protected virtual void OnScaleValueChanged(double oldValue, double newValue)
        {
        }

        public double ScaleValue
        {
            get
            {
                return (double)GetValue(ScaleValueProperty);
            }
            set
            {
                SetValue(ScaleValueProperty, value);
            }
        }


        public MainView()
        {
            InitializeComponent();

            // In the designer nothing past the XAML is set up, so managers, command bindings,
            // timers and data bindings exist only at run time.
            if (System.ComponentModel.DesignerProperties.GetIsInDesignMode(this))
                return;

            // Commands are bound before the manager fields are filled. This works because the
            // lambdas read the fields only when a command is executed or queried, not when it is
            // bound.
            BindApplicationCommands();
            
            playlistManager = ApplicationManager.PlaylistManager;
            playbackManager = ApplicationManager.PlaybackManager;
            updateManager = ApplicationManager.UpdateManager;

            // PropertyChanged drives the per-track rebinding, the tag display, the BPM text and
            // the clock format; see playbackManager_PropertyChanged.
            playbackManager.PropertyChanged += playbackManager_PropertyChanged;
            playbackManager.MissingEncoder += playbackManager_MissingEncoder;

            // The spectrum analyzer and the waveform timeline each register a separate player
            // object exposed by the playback manager.
            spectrumAnalyzer.RegisterSoundPlayer(playbackManager.SpectrumPlayer);
            waveformTimeline.RegisterSoundPlayer(playbackManager.WaveformPlayer);

            // Tempo is a percentage of the original speed, from 25 to 200; 100 is the value a
            // right-click on the slider restores.
            TempoSlider.Minimum = 25.0;
            TempoSlider.Maximum = 200.0;

            // Pitch runs from -24 to 24, with 0 as the right-click reset value.
            PitchSlider.Minimum = -24;
            PitchSlider.Maximum = 24;

            // Subscribed unconditionally, so both the delayed automatic check and a manual check
            // show the update view when a newer version is found.
            ApplicationManager.UpdateManager.NewVersionFound += new EventHandler<NewVersionEventArgs>(NewVersionFound);

            updateDelayTimer = new DispatcherTimer();
            updateDelayTimer.Interval = TimeSpan.FromSeconds(3);
            updateDelayTimer.Tick += new EventHandler((s, e) =>
                {
                    // Stopping before the check makes the timer fire only once.
                    updateDelayTimer.Stop();
                    updateManager.RunUpdateCheck();
                });

            // With this preference off, no automatic check runs; the manual command still works.
            if (ApplicationManager.PreferencesManager.UserSettings.CheckForUpdates)
                updateDelayTimer.Start();
            
            // Pause state and clock flow one way from the playback manager, while volume is
            // two-way so the control both shows and sets it. ChannelPosition goes through
            // SecondsTimespanConverter before reaching the clock's Time property.
            UIHelper.Bind(playbackManager, "CanPause", PlaybackControls, PlaybackButtons.IsPauseProperty, BindingMode.OneWay);
            UIHelper.Bind(playbackManager, "Volume", PlaybackControls, PlaybackButtons.VolumeProperty, BindingMode.TwoWay);
            UIHelper.Bind(playbackManager.WaveformPlayer, "ChannelPosition", Clock, DigitalClock.TimeProperty , null, BindingMode.OneWay, new SecondsTimespanConverter());
            // The saved volume is applied after the two-way binding exists, so the volume control
            // picks it up through that binding.
            playbackManager.Volume = ApplicationManager.PreferencesManager.UserSettings.Volume;

        }

        /// <summary>
        /// Called on every PlayingItem change and after the preferences dialog closes with a true
        /// result. The previous item's bindings are always cleared first, so with a null item the
        /// controls are left unbound and write to no track.
        /// </summary>
        private void BindTrackSettings(PlaylistItem playingItem)
        {
            ClearBindings();
            if (playingItem != null)
            {
                // Tempo, pitch, equalizer, mix and loop points are two-way: moving a control
                // writes into this item's TrackSettings, and code that writes to TrackSettings
                // moves the control.
                UIHelper.Bind(playingItem.TrackSettings, "Tempo", TempoSlider, Slider.ValueProperty, BindingMode.TwoWay);
                // The text boxes only display. As a .NET custom numeric format, the backslash
                // makes the percent sign literal, so a tempo of 85 reads 85% instead of being
                // multiplied by 100.
                UIHelper.Bind(playingItem.TrackSettings, "Tempo", TempoTextBox, TextBlock.TextProperty, @"0\%", BindingMode.OneWay);
                UIHelper.Bind(playingItem.TrackSettings, "Pitch", PitchSlider, Slider.ValueProperty, BindingMode.TwoWay);
                UIHelper.Bind(playingItem.TrackSettings, "Pitch", PitchTextBox, TextBlock.TextProperty, BindingMode.OneWay);
                UIHelper.Bind(playingItem.TrackSettings, "EqualizerValues", MainEqualizer, Equalizer.EqualizerValuesProperty, BindingMode.TwoWay);
                UIHelper.Bind(playingItem.TrackSettings, "StereoMix", MixSlider, Slider.ValueProperty, BindingMode.TwoWay);
                UIHelper.Bind(playingItem.TrackSettings, "LoopStart", RepeatStartTimeEdit, TimeEditor.ValueProperty, BindingMode.TwoWay);
                UIHelper.Bind(playingItem.TrackSettings, "LoopStop", RepeatStopTimeEdit, TimeEditor.ValueProperty, BindingMode.TwoWay);
            }
        }

        /// <summary>
        /// Clears exactly the eight bindings BindTrackSettings creates. A new per-track binding has
        /// to be added to both methods, or the previous item would keep receiving control changes.
        /// </summary>
        private void ClearBindings()
        {
            BindingOperations.ClearBinding(TempoSlider, Slider.ValueProperty);
            BindingOperations.ClearBinding(TempoTextBox, TextBlock.TextProperty);
            BindingOperations.ClearBinding(MixSlider, Slider.ValueProperty);
            BindingOperations.ClearBinding(MainEqualizer, Equalizer.EqualizerValuesProperty);
            BindingOperations.ClearBinding(PitchSlider, Slider.ValueProperty);
            BindingOperations.ClearBinding(PitchTextBox, TextBlock.TextProperty);
            BindingOperations.ClearBinding(RepeatStartTimeEdit, TimeEditor.ValueProperty);
            BindingOperations.ClearBinding(RepeatStopTimeEdit, TimeEditor.ValueProperty);
        }

        private void BindApplicationCommands()
        {
            CommandBinding closeBinding = new CommandBinding(ApplicationCommands.Close,
                new ExecutedRoutedEventHandler((sender, e) =>
                {
                    // Close shuts down the whole application, not only this view.
                    Application.Current.Shutdown();
                }),
                new CanExecuteRoutedEventHandler((sender, e) =>
                {
                    e.CanExecute = true;
                }));

            CommandBindings.Add(closeBinding);

            CommandBinding saveBinding = new CommandBinding(ApplicationCommands.SaveAs,
                new ExecutedRoutedEventHandler((sender, e) =>
                {
                    // Nothing is saved without a playing item; CanExecute already blocks this case
                    // through HasPlayingItem.
                    if (playbackManager.PlayingItem == null)
                        return;

                    UserSettings userSettings = ApplicationManager.PreferencesManager.UserSettings;
                    
                    // The suggested name embeds the tempo rounded to a whole number: artist A,
                    // title B and tempo 87.6 give "A - B (88% Speed)". The filter index preselects
                    // the user's preferred save format.
                    SaveFileDialog saveFileDialog = new SaveFileDialog()
                    {
                        InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.MyMusic),
                        FileName = String.Format("{0} - {1} ({2:0}% Speed)", playbackManager.PlayingItem.Artist, playbackManager.PlayingItem.Title, playbackManager.PlayingItem.TrackSettings.Tempo),
                        Filter = playbackManager.GetSaveFileFilter(),
                        FilterIndex = playbackManager.FormatToFilterIndex(userSettings.SaveFormat),
                        ValidateNames = true
                    };

                    try
                    {
                        // ShowDialog returns a nullable bool, so both cancel and null skip the
                        // save.
                        if (saveFileDialog.ShowDialog() == true)
                        {
                            // The format comes from the filter the user picked in the dialog,
                            // which can differ from the stored preference.
                            SaveFormat selectedFormat = playbackManager.FilterIndexToFormat(saveFileDialog.FilterIndex);
                            // On true the save progress view is shown; on false only the error
                            // message appears.
                            if (playbackManager.SaveFile(saveFileDialog.FileName, selectedFormat))
                            {
                                FadeBoxProvider.Show(new SaveProgressView());
                            }
                            else
                            {
                                FadeBoxProvider.Show(new MessageBoxView("BPMinus was unable to save the file."));
                            }
                        }
                    }
                    catch (InvalidOperationException ex)
                    {
                        // An InvalidOperationException from the dialog or the save is shown and
                        // traced instead of escaping the command handler.
                        FadeBoxProvider.Show(new MessageBoxView("BPMinus was unable to save one or more of the files."));
                        Trace.TraceError(String.Format("InvalidOperationException during file save: {0}", ex.Message));
                    }

                }),
                new CanExecuteRoutedEventHandler((sender, e) =>
                    {
                        e.CanExecute = playbackManager.HasPlayingItem;
                    }));

            CommandBindings.Add(saveBinding);

            // Same flow as Save As, but it calls SaveLoop for the marked loop; the suggested file
            // name is built exactly as for a full save.
            CommandBinding saveLoopBinding = new CommandBinding(ExtendedMediaCommands.SaveLoop,
                new ExecutedRoutedEventHandler((sender, e) =>
                {
                    if (playbackManager.PlayingItem == null)
                        return;

                    UserSettings userSettings = ApplicationManager.PreferencesManager.UserSettings;
                    
                    SaveFileDialog saveFileDialog = new SaveFileDialog()
                    {
                        InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.MyMusic),
                        FileName = String.Format ("{0} - {1} ({2:0}% Speed)", playbackManager.PlayingItem.Artist, playbackManager.PlayingItem.Title, playbackManager.PlayingItem.TrackSettings.Tempo), 
                        Filter = playbackManager.GetSaveFileFilter(),
                        FilterIndex = playbackManager.FormatToFilterIndex(userSettings.SaveFormat),
                        ValidateNames = true
                    };

                    try
                    {
                        if (saveFileDialog.ShowDialog() == true)
                        {
                            SaveFormat selectedFormat = playbackManager.FilterIndexToFormat(saveFileDialog.FilterIndex);
                            if (playbackManager.SaveLoop (saveFileDialog.FileName, selectedFormat))
                            {
                                FadeBoxProvider.Show(new SaveProgressView());
                            }
                            else
                            {
                                FadeBoxProvider.Show(new MessageBoxView("BPMinus was unable to save the file."));
                            }
                        }
                    }
                    catch (InvalidOperationException ex)
                    {
                        FadeBoxProvider.Show(new MessageBoxView("BPMinus was unable to save one or more of the files."));
                        Trace.TraceError(String.Format("InvalidOperationException during file save: {0}", ex.Message));
                    }
                }),
                new CanExecuteRoutedEventHandler((sender, e) =>
                    {
                        // Requires a loop of positive length. A start of 0:10 and a stop of 0:30
                        // enable the command, while equal values, including both at zero after
                        // right-click resets, disable it.
                        e.CanExecute = playbackManager.HasPlayingItem && (playbackManager.PlayingItem.TrackSettings.LoopStop > playbackManager.PlayingItem.TrackSettings.LoopStart);
                    }));

            CommandBindings.Add(saveLoopBinding);

            CommandBinding aboutBinding = new CommandBinding(GeneralCommands.About, 
                new ExecutedRoutedEventHandler((sender, e) => 
                    {
                           FadeBoxProvider.Show (new AboutView());
                    }),
                new CanExecuteRoutedEventHandler((sender, e) =>
                    {
                            e.CanExecute = true;
                    }));

            CommandBindings.Add(aboutBinding);

            CommandBinding preferencesBinding = new CommandBinding(GeneralCommands.Preferences,
                new ExecutedRoutedEventHandler((sender, e) =>
                {
                    // The close callback runs when the box closes, and settings are applied only
                    // when the dialog result is true.
                    OptionsView optionsView = new OptionsView();
                    FadeBoxProvider.Show(optionsView, new FadeInMessageBox.CloseCallback(() =>
                    {
                        if (optionsView.DialogResult == true)
                        {
                            // Bindings are dropped before the time stretcher is rebuilt and the
                            // theme is reloaded, and they are restored at the end against the item
                            // playing at that moment.
                            ClearBindings();
                            UserSettings userSettings = ApplicationManager.PreferencesManager.UserSettings;
                            // Rebuilds playback processing from the new settings; the advanced
                            // options dialog calls the same method when it closes with a true
                            // result.
                            playbackManager.UpdateTimeStretcherAndOptions();

                            ((App)Application.Current).LoadTheme(userSettings.Theme);
                            // Warns when the chosen save format has no usable encoder.
                            CheckValidSavePreference();

                            // It's not very elegant that we have to rebind these.
                            BindTrackSettings(playbackManager.PlayingItem);
                        }
                    }));
                }),
                new CanExecuteRoutedEventHandler((sender, e) =>
                {
                    e.CanExecute = true;
                }));

            CommandBindings.Add(preferencesBinding);

            CommandBinding keyboardShortcutsBinding = new CommandBinding(GeneralCommands.KeyboardShortcuts,
            new ExecutedRoutedEventHandler((sender, e) =>
                {
                    FadeBoxProvider.Show(new KeyboardShortcutsView());
                }),
                new CanExecuteRoutedEventHandler((sender, e) =>
                {
                    e.CanExecute = false;
                }));

            CommandBindings.Add(keyboardShortcutsBinding);

            CommandBinding advancedOptionsBinding = new CommandBinding(GeneralCommands.AdvancedOptions,
                new ExecutedRoutedEventHandler((sender, e) =>
                {
                    AdvancedOptionsView aov = new AdvancedOptionsView();
                    FadeBoxProvider.Show(aov, new FadeInMessageBox.CloseCallback(() =>
                        {
                            if (aov.DialogResult == true)
                            {
                                playbackManager.UpdateTimeStretcherAndOptions();
                            }
                        }));
                }),
                new CanExecuteRoutedEventHandler((sender, e) =>
                {
                    e.CanExecute = true;
                }));

            CommandBindings.Add(advancedOptionsBinding);

            CommandBinding checkUpdatesBinding = new CommandBinding(GeneralCommands.CheckUpdates,
            new ExecutedRoutedEventHandler((sender, e) =>
                {
                    // Only the first manual check subscribes the failure and up-to-date handlers;
                    // later checks reuse them, so each result raises one message rather than
                    // several.
                    if (!updateMessagesHooked)
                    {
                        updateMessagesHooked = true;
                        updateManager.UpdateCheckFailed += new EventHandler(UpdateCheckFailed);
                        updateManager.VerifiedIsCurrentVersion += new EventHandler(VerifiedIsCurrentVersion);
                    }

                    // The outcome arrives later through the update manager's events:
                    // NewVersionFound, UpdateCheckFailed or VerifiedIsCurrentVersion.
                    updateManager.RunUpdateCheck();
                }),
                new CanExecuteRoutedEventHandler((sender, e) =>
                {
                    e.CanExecute = true;
                }));

            CommandBindings.Add(checkUpdatesBinding);

            CommandBinding importITunesBinding = new CommandBinding(PlaylistCommands.ImportFromITunes,
                new ExecutedRoutedEventHandler((sender, e) =>
                {
                    try
                    {
                        // Reading the iTunes playlists goes through COM, so failures surface as
                        // COMException and are caught below.
                        IITPlaylistCollection playlistCollection = ITunesLoader.GetPlaylists();

                        ImportITunesView importITunesView = new ImportITunesView(playlistCollection);
                        FadeBoxProvider.Show(importITunesView);

                        // Subscribed after the view is shown. The handler unsubscribes itself, so
                        // each import view is handled once, when it asks to close.
                        importITunesView.CloseRequested += new EventHandler(importITunesView_CloseRequested);
                    }
                    catch (COMException comex)
                    {
                        Trace.TraceError(String.Format("COMException during iTunes playlist import: {0}", comex.Message));
                        MessageBoxView mbv = new MessageBoxView("BPMinus failed to access the iTunes library. Please make sure you're using the latest version of iTunes and BPMinus. Opening iTunes before attempting an import is recommended.", MessageBoxButton.OK);
                        FadeBoxProvider.Show(mbv);
                    }
                }),
                new CanExecuteRoutedEventHandler((sender, e) =>
                {
                    // Evaluated on each CanExecute query, so the import command is enabled only
                    // while iTunes is reported available.
                    e.CanExecute = ITunesLoader.GetIsITunesAvailable();
                }));

            CommandBindings.Add(importITunesBinding);

            CommandBinding visitBinding = new CommandBinding(GeneralCommands.Website,
               new ExecutedRoutedEventHandler((sender, e) =>
               {
                   // Process.Start with a URL hands it to the shell, which opens it in the default
                   // browser; the help and blog commands work the same way.
                   Process.Start(websiteURL);
               }),
               new CanExecuteRoutedEventHandler((sender, e) =>
               {
                   e.CanExecute = true;
               }));

            CommandBindings.Add(visitBinding);

            CommandBinding helpBinding = new CommandBinding(ApplicationCommands.Help,
               new ExecutedRoutedEventHandler((sender, e) =>
               {
                   Process.Start(@"http://www.tempoplayer.example/guide.php");
               }),
               new CanExecuteRoutedEventHandler((sender, e) =>
               {
                   e.CanExecute = true;
               }));

            CommandBindings.Add(helpBinding);

            CommandBinding blogBinding = new CommandBinding(GeneralCommands.Blog,
                new ExecutedRoutedEventHandler((sender, e) =>
                {
                    Process.Start(blogURL);
                }),
                new CanExecuteRoutedEventHandler((sender, e) =>
                {
                    e.CanExecute = true;
                }));

            CommandBindings.Add(blogBinding);

            CommandBinding addOnsBinding = new CommandBinding(GeneralCommands.AddOns,
                new ExecutedRoutedEventHandler((sender, e) =>
                {
                    AddOnsView addOnsView = new AddOnsView();
                    // The add-ons view is shown with no close callback, so nothing here reacts to
                    // how it closes.
                    FadeBoxProvider.Show(addOnsView);
                }),
                new CanExecuteRoutedEventHandler((sender, e) =>
                {
                    e.CanExecute = true;
                }));

            CommandBindings.Add(addOnsBinding);
            //
            // Binding Window Scoped Commands
            //
            CommandBinding addFilesToPlaylistBinding = new CommandBinding(PlaylistCommands.AddItemsToPlaylist,
                new ExecutedRoutedEventHandler((sender, e) =>
                {
                    // Multiselect lets several files be added in one step; the filter lists the
                    // formats the playback manager can open.
                    OpenFileDialog openFileDialog = new OpenFileDialog()
                    {
                        Filter = playbackManager.GetFileFilter(),
                        Multiselect = true
                    };
                    try
                    {
                        if (openFileDialog.ShowDialog() == true)
                        {
                            // Files go to whichever playlist is active, and CanExecute requires
                            // that one exists.
                            playlistManager.AddFilesToActivePlaylist(openFileDialog.FileNames);
                        }
                    }
                    catch (InvalidOperationException ex)
                    {
                        // A failure adding files is shown and traced instead of escaping the
                        // command handler.
                        FadeBoxProvider.Show(new MessageBoxView("BPMinus was unable to open one or more of the files."));
                        Trace.TraceError(String.Format("InvalidOperationException adding items to playlist: {0}", ex.Message));
                    }
                }),
                new CanExecuteRoutedEventHandler((sender, e) =>
                    {
                        e.CanExecute = playlistManager.ActivePlaylist != null;
                    }));

            // Playlist commands are bound on the main window rather than on this view, so they are
            // handled for command sources anywhere under that window.
            MainWindow.Instance.CommandBindings.Add(addFilesToPlaylistBinding);

            CommandBinding removeItemsFromPlaylistBinding = new CommandBinding(PlaylistCommands.RemoveItemsFromPlaylist,
                new ExecutedRoutedEventHandler((sender, e) =>
                {
                    playlistManager.RemoveItemsFromActivePlaylist();
                }),
                new CanExecuteRoutedEventHandler((sender, e) =>
                    {
                        e.CanExecute = playlistManager.ActivePlaylist != null;
                    }));

            MainWindow.Instance.CommandBindings.Add(removeItemsFromPlaylistBinding);

            CommandBinding addPlaylistBinding = new CommandBinding(PlaylistCommands.AddPlaylist,
                new ExecutedRoutedEventHandler((sender, e) =>
                {
                    // Starts an inline title edit on a new playlist; during that edit
                    // ListOfPlaylists_IsEditingPlaylistTitleChanged suppresses keyboard shortcuts.
                    ListOfPlaylists.BeginEditOnNewPlaylist();
                }),
                new CanExecuteRoutedEventHandler((sender, e) =>
                    {
                        e.CanExecute = true;
                    }));

            MainWindow.Instance.CommandBindings.Add(addPlaylistBinding);

            CommandBinding removePlaylistBinding = new CommandBinding(PlaylistCommands.RemovePlaylist,
                new ExecutedRoutedEventHandler((sender, e) =>
                    {
                        // The playlist is deleted only on Yes; No, or closing the box, leaves it
                        // in place.
                        MessageBoxView confirmDeleteMessageBox = new MessageBoxView("Are you sure you want to delete this playlist?", MessageBoxButton.YesNo);
                        FadeBoxProvider.Show(confirmDeleteMessageBox, new FadeInMessageBox.CloseCallback(() =>
                            {
                                if (confirmDeleteMessageBox.DialogResult == true)
                                {
                                    playlistManager.RemoveActivePlaylist();
                                }
                            }));
                        
                    }), 
                new CanExecuteRoutedEventHandler((sender, e) =>
                    {
                        e.CanExecute = playlistManager.ActivePlaylist != null;
                    }));

            MainWindow.Instance.CommandBindings.Add(removePlaylistBinding);
        }

        /// <summary>
        /// Checks the stored save format against the encoders the playback manager can use. When
        /// that format cannot be saved, the missing-encoder view is queued through the dispatcher,
        /// so it opens after the current handler, here the options close callback, has returned.
        /// </summary>
        private void CheckValidSavePreference()
        {
            UserSettings userSettings = ApplicationManager.PreferencesManager.UserSettings;
            if (!playbackManager.CanSaveFormat (userSettings.SaveFormat))
            {
                Dispatcher.BeginInvoke(new Action(() =>
                    {
                        MissingEncoderView missingEncoderView = new MissingEncoderView(userSettings.SaveFormat);
                        FadeBoxProvider.Show(missingEncoderView);
                    }));
            }
        }

        /// <summary>
        /// Copies each field's text into its tooltip. Both BPM fields share one tooltip that joins
        /// the original and modified values, for example "120.0 (132.0)", or "120.0 " with a
        /// trailing space when the tempo is unchanged.
        /// </summary>
        private void UpdateTooltips()
        {
            ArtistText.ToolTip = ArtistText.Text;
            AlbumText.ToolTip = AlbumText.Text;
            TitleText.ToolTip = TitleText.Text;
            YearText.ToolTip = YearText.Text;
            GenreText.ToolTip = GenreText.Text;
            TrackText.ToolTip = TrackText.Text;
            DiscText.ToolTip = DiscText.Text;
            string bpmTooltip = String.Format("{0} {1}", OrigBpmText.Text, ModifiedBpmText.Text);
            OrigBpmText.ToolTip = bpmTooltip;
            ModifiedBpmText.ToolTip = bpmTooltip;
        }

        private void AssignTagFieldsToUI(PlaylistItem playingItem)
        {
            // This stays null with no playing item and on any of the caught read failures, which
            // makes every field show "N/A" and clears the album art. Other exception types
            // propagate to the caller.
            Tag fileTags = null;
            try
            {
                if (playingItem != null)
                {
                    // TagLib picks the parser from the file. A missing file or folder, a read
                    // error, an unknown format or a corrupt file lands in one of the catches
                    // below.
                    TagLib.File file = TagLib.File.Create(playingItem.FileLocation);
                    fileTags = file.Tag;
                }
            }
            catch (FileNotFoundException fnfex)
            {
                Trace.TraceError(String.Format("FileNotFoundException while assigning tags: {0}", fnfex.Message));
            }
            catch (DirectoryNotFoundException dnfex)
            {
                Trace.TraceError(String.Format("DirectoryNotFoundException while assigning tags: {0}", dnfex.Message));
            }
            catch (IOException ioex)
            {
                Trace.TraceError(String.Format("IOException while assigning tags: {0}", ioex.Message));
            }
            catch (UnsupportedFormatException uex)
            {
                Trace.TraceError(String.Format("UnsupportedFormatException while assigning tags: {0}", uex.Message));
            }
            catch (CorruptFileException cfex)
            {
                Trace.TraceError(String.Format("CorruptFileException while assigning tags: {0}", cfex.Message));
            }

            if (fileTags != null)
            {
                AlbumText.Text = fileTags.Album;
                // Empty performer or genre arrays give an empty string instead of indexing past
                // the end.
                ArtistText.Text = fileTags.Performers.Length > 0 ? fileTags.FirstPerformer : String.Empty;
                TitleText.Text = fileTags.Title;
                // Numbers are formatted with the invariant culture; a year, track or disc that
                // TagLib reports as unset shows as 0.
                YearText.Text = fileTags.Year.ToString(CultureInfo.InvariantCulture);
                GenreText.Text = fileTags.Genres.Length > 0 ? fileTags.Genres[0] : String.Empty;
                TrackText.Text = fileTags.Track.ToString(CultureInfo.InvariantCulture);
                DiscText.Text = fileTags.Disc.ToString(CultureInfo.InvariantCulture);

                if (fileTags.Pictures.Length > 0)
                {
                    // Only the first embedded picture is used.
                    using (MemoryStream artStream = new MemoryStream(fileTags.Pictures[0].Data.Data))
                    {
                        try
                        {
                            BitmapImage bi = new BitmapImage();
                            bi.BeginInit();
                            // OnLoad decodes the whole image during EndInit, so the bitmap keeps
                            // working after the using block disposes the stream.
                            bi.CacheOption = BitmapCacheOption.OnLoad;
                            bi.StreamSource = artStream;
                            bi.EndInit();
                            AlbumArtPanel.AlbumArtImage = bi;
                        }
                        catch (ArgumentException argEx)
                        {
                            // A picture the decoder rejects clears the art, so the previous
                            // track's image does not linger.
                            Trace.TraceError(String.Format("ArgumentException while reading album art: {0}", argEx.Message));
                            AlbumArtPanel.AlbumArtImage = null;
                        }
                        catch (NotSupportedException notSuppEx)
                        {
                            Trace.TraceError(String.Format("NotSupportedException while reading album art: {0}", notSuppEx.Message));
                            AlbumArtPanel.AlbumArtImage = null;
                        }
                        artStream.Close();
                    }
                }
                else
                {
                    // A tagged file with no pictures also clears the art.
                    AlbumArtPanel.AlbumArtImage = null;
                }
            }
            else
            {
                AlbumText.Text = "N/A";
                ArtistText.Text = "N/A";
                TitleText.Text = "N/A";
                YearText.Text = "N/A";
                GenreText.Text = "N/A";
                TrackText.Text = "N/A";
                DiscText.Text = "N/A";

                AlbumArtPanel.AlbumArtImage = null;
            }

            // Tooltips are refreshed on every path, including the N/A one.
            UpdateTooltips();
        }

        void playbackManager_MissingEncoder(object sender, EventArgs e)
        {
            // Raised by the playback manager instead of a failed return value when it cannot load
            // the encoder for a save.
            FadeBoxProvider.Show(new MessageBoxView("BPMinus was unable to save the file because it was unable to load the appropriate encoder."));
        }

        void playbackManager_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "TempoData":
                    // Without a tempo, the original value shows N/A and the modified field is
                    // blank.
                    if (!playbackManager.TempoData.TempoAvailable)
                    {
                        OrigBpmText.Text = "N/A";
                        ModifiedBpmText.Text = "";
                    }
                    else
                    {
                        // One decimal place, so 120 shows as 120.0. The modified value appears in
                        // parentheses only when it differs from the original, for example
                        // "(132.0)".
                        OrigBpmText.Text = playbackManager.TempoData.OriginalTempo.ToString("0.0");
                        if (playbackManager.TempoData.OriginalTempo == playbackManager.TempoData.ModifiedTempo)
                        {
                            ModifiedBpmText.Text = "";
                        }
                        else
                        {
                            ModifiedBpmText.Text = String.Format("({0})", playbackManager.TempoData.ModifiedTempo.ToString("0.0"));
                        }
                    }
                    // Tooltips are refreshed here because the BPM text changes outside
                    // AssignTagFieldsToUI.
                    UpdateTooltips();
                    break;
                case "PlayingItem":
                    // Rebinding comes first so the controls track the new item's settings, and
                    // then the tags are reread from its file. A null item leaves the controls
                    // unbound and shows N/A in every field.
                    BindTrackSettings(playbackManager.PlayingItem);
                    AssignTagFieldsToUI(playbackManager.PlayingItem);
                    break;

                case "PlayingItemLength":
                    // PlayingItemLength is read as seconds: 3725 gives 1:02:05.
                    TimeSpan songLength = TimeSpan.FromSeconds(playbackManager.PlayingItemLength);

                    // Caps both loop editors at the track length.
                    RepeatStartTimeEdit.Maximum = songLength;
                    RepeatStopTimeEdit.Maximum = songLength;

                    // Tracks of an hour or more show hours and drop sub-seconds, and shorter ones
                    // do the reverse: 3725 seconds shows hours, while 245 seconds shows
                    // sub-seconds.
                    if (songLength >= TimeSpan.FromHours (1))
                    {
                        Clock.ShowHours = true;
                        Clock.ShowSubSeconds = false;
                    }
                    else
                    {
                        Clock.ShowHours = false;
                        Clock.ShowSubSeconds = true;
                    }

                    break;
            }
        }

        void importITunesView_CloseRequested(object sender, EventArgs e)
        {
            ImportITunesView importView = sender as ImportITunesView;
            // An empty or null selection imports nothing, but the handler is still removed in the
            // finally block.
            String playlistName = importView.SelectedPlaylist;
            try
            {
                if (!String.IsNullOrEmpty(playlistName))
                {
                    // The selected name indexes the iTunes collection the view holds, and the
                    // converted playlist is appended to the shared playlist list.
                    Playlist convertedPlaylist = ITunesLoader.ConvertPlaylist(importView.PlaylistCollection[playlistName]);
                    ApplicationManager.PlaylistManager.Playlists.Add(convertedPlaylist);
                }
            }
            catch (COMException comex)
            {
                Trace.TraceError(String.Format("COMException during iTunes playlist import. \nPlaylist name: {0}\n Exception: {1}", playlistName, comex.Message));
                FadeBoxProvider.Show(new MessageBoxView("BPMinus encountered an error while importing the playlist(s) from iTunes."));
            }
            finally
            {
                // Runs on success, on failure and on an empty selection, so one view never
                // triggers a second import.
                importView.CloseRequested -= importITunesView_CloseRequested;
            }
        }

        private void This_Loaded(object sender, RoutedEventArgs e)
        {
            // Open the first item of the active playlist.
            if (playlistManager.ActivePlaylist != null && playlistManager.ActivePlaylist.Count > 0)
            {
                // The active playlist is passed along with its first item.
                playbackManager.OpenItem(playlistManager.ActivePlaylist[0], playlistManager.ActivePlaylist);
            }
        }

        private void MainGrid_SizeChanged(object sender, EventArgs e)
        {
            CalculateScale();
        }

        /// <summary>
        /// Scales against a 900 by 700 layout and takes the smaller ratio so the whole layout fits:
        /// a 1350 by 700 view gives ratios of 1.5 and 1.0, so the scale is 1.0.
        /// </summary>
        private void CalculateScale()
        {
            double xScale = ActualWidth / 900.0;
            double yScale = ActualHeight / 700.0;


            double newValue = Math.Min(xScale, yScale);
            // MainGrid is not a MainView, so the static callback returns newValue unchanged. The
            // NaN check and the lower bound of 0.1 still apply when ScaleValue is set and the
            // registered coercion runs, so a zero size ends up as 0.1.
            ScaleValue = (double)OnCoerceScaleValue(MainGrid, newValue);
        }

        /// <summary>
        /// Any mouse press on the view gives the main grid focus, which pulls focus out of the time
        /// editors. The grid's transparent background lets a press on its empty parts reach here.
        /// </summary>
        protected override void OnMouseDown(MouseButtonEventArgs e)
        {
            base.OnMouseDown(e);
            MainGrid.Focus();
        }

        private void RepeatStartTimeEdit_IsKeyboardFocusWithinChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Shortcuts are off while either time editor or a playlist title edit holds keyboard
            // focus, so typed characters go to the field. Each handler writes its own new state,
            // so focus leaving one of them turns suppression off.
            ApplicationManager.KeyboardManager.SuppressKeyboardShortcuts = (bool)e.NewValue;
        }

        private void RepeatStopTimeEdit_IsKeyboardFocusWithinChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            ApplicationManager.KeyboardManager.SuppressKeyboardShortcuts = (bool)e.NewValue;
        }

        private void ListOfPlaylists_IsEditingPlaylistTitleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            ApplicationManager.KeyboardManager.SuppressKeyboardShortcuts = (bool)e.NewValue;
        }

        private void MarkStartButton_Click(object sender, RoutedEventArgs e)
        {
            if (playbackManager.HasPlayingItem)
            {
                // The position is read in seconds, so 95.5 marks 1:35.5 as the loop start. Nothing
                // happens without a playing item.
                playbackManager.PlayingItem.TrackSettings.LoopStart = TimeSpan.FromSeconds(playbackManager.GetCurrentPosition());
            }
        }

        private void MarkStopButton_Click(object sender, RoutedEventArgs e)
        {
            if (playbackManager.HasPlayingItem)
            {
                // Like the start mark; a stop at or before the start leaves the Save Loop command
                // disabled.
                playbackManager.PlayingItem.TrackSettings.LoopStop = TimeSpan.FromSeconds(playbackManager.GetCurrentPosition());
            }
        }

        // Prevents the context menu from showing on a right-click.
        private void SuppressContextMenu(MouseButtonEventArgs e)
        {
            // Walk up the tree from the original source of the event
            // until we find the text box.
            DependencyObject originalSource = (DependencyObject)e.OriginalSource;
            while (originalSource != null && !(originalSource is TextBox))
            {
                originalSource = VisualTreeHelper.GetParent(originalSource);
            }

            if (originalSource == null)
                return;

            TextBox timeEditor = originalSource as TextBox;
            if (timeEditor != null)
            {
                // An empty context menu whose opening is always handled
                // keeps any menu from showing.
                if (timeEditor.ContextMenu == null)
                {
                    // The null check attaches the empty menu and the handler only once per text
                    // box, on its first right-click.
                    timeEditor.ContextMenu = new ContextMenu();
                    timeEditor.ContextMenuOpening += new ContextMenuEventHandler(TimeEditor_ContextMenuOpening);
                }
            }
        }

        // Event handler that prevents a context menu from actually being drawn.
        private void TimeEditor_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            // Prevents the context menu from showing.
            e.Handled = true;
        }

        private void RepeatStartTimeEdit_PreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (playbackManager.HasPlayingItem)
            {
                // Right-click on the start editor resets the loop start to zero through
                // TrackSettings, and the two-way binding updates the editor before the menu is
                // blocked.
                playbackManager.PlayingItem.TrackSettings.LoopStart = TimeSpan.Zero;
            }

            SuppressContextMenu(e);
        }

        private void RepeatStopTimeEdit_PreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (playbackManager.HasPlayingItem)
            {
                // Resetting the stop to zero re-arms the seeding in RepeatStopTimeEdit_Editing as
                // long as a start is still set.
                playbackManager.PlayingItem.TrackSettings.LoopStop = TimeSpan.Zero;
            }

            SuppressContextMenu(e);
        }

        private void RepeatStartTimeEdit_Editing(object sender, TimeEditorEventArgs e)
        {
        }

        private void RepeatStopTimeEdit_Editing(object sender, TimeEditorEventArgs e)
        {
            PlaylistItem playingItem = playbackManager.PlayingItem;

            if (playingItem == null)
                return;

            TimeSpan loopStart = playingItem.TrackSettings.LoopStart;

            // Seeds the stop point only when a start is set and no stop is, so the first step on
            // the stop editor jumps one unit of the active field past the start instead of
            // counting up from zero. A start of 1:30 with the seconds field gives 1:31, and with
            // the minutes field gives 2:30.
            if (loopStart != TimeSpan.Zero && playingItem.TrackSettings.LoopStop == TimeSpan.Zero)
            {
                switch (e.ActiveField)
                {
                    case TimeEditorField.Seconds:
                        playingItem.TrackSettings.LoopStop = loopStart.Add(TimeSpan.FromSeconds(1));
                        break;
                    case TimeEditorField.Minutes:
                        playingItem.TrackSettings.LoopStop = loopStart.Add(TimeSpan.FromMinutes(1));
                        break;
                    case TimeEditorField.Hours:
                        playingItem.TrackSettings.LoopStop = loopStart.Add(TimeSpan.FromHours(1));
                        break;
                }

                // The edit is marked handled in this case even when the active field matches no
                // case, which leaves the stop at zero.
                e.Handled = true;
            }
        }

        /// <summary>
        /// Right-click resets act on TrackSettings, and the two-way bindings move the controls:
        /// pitch 0, tempo 100, stereo mix 0.5.
        /// </summary>
        private void PitchSlider_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (playbackManager.HasPlayingItem)
            {
                playbackManager.PlayingItem.TrackSettings.Pitch = 0;
            }
        }

        private void TempoSlider_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (playbackManager.HasPlayingItem)
            {
                playbackManager.PlayingItem.TrackSettings.Tempo = 100;
            }
        }

        private void MixSlider_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (playbackManager.HasPlayingItem)
            {
                playbackManager.PlayingItem.TrackSettings.StereoMix = 0.5f;
            }
        }

        private void MainEqualizer_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (playbackManager.HasPlayingItem)
            {
                // The equalizer reset assigns a new seven-element array, all zero.
                playbackManager.PlayingItem.TrackSettings.EqualizerValues = new float[7];
            }
        }

        private void NewVersionFound(object sender, NewVersionEventArgs e)
        {
            // The update view gets the changelog from the event; it opens for both automatic and
            // manual checks.
            UpdateView uv = new UpdateView() { Changelog = e.Changelog };
            FadeBoxProvider.Show(uv);
        }

        private void VerifiedIsCurrentVersion(object sender, EventArgs e)
        {
            // Shown only after the manual check command has subscribed this handler.
            FadeBoxProvider.Show(new MessageBoxView("This is the most current version of BPMinus."));
        }

        private void UpdateCheckFailed(object sender, EventArgs e)
        {
            // Also subscribed only by the manual command, so a failed automatic check before then
            // shows nothing.
            FadeBoxProvider.Show(new MessageBoxView("Unable to connect to the BPMinus update server."));
        }
    }
}
