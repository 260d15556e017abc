/*
 * Edits the time-stretch settings. The constructor copies the engine choice and the RubberBand,
 * Dirac and SoundTouch options from the shared user settings into this view's properties, and
 * RefreshSettingsView maps those values onto radio buttons and combo box indexes. OK reads the
 * controls back, rebuilds each option set from the selected indexes, and writes the results into
 * the user settings; Cancel closes without writing. Defaults replaces the properties with the
 * library defaults and refreshes the controls, but saves nothing until OK. Checking a radio button
 * enables only that engine's option grid.
 */
using System.Windows;
using System.Windows.Controls;
using Un4seen.Bass.AddOn.Dirac;
using Un4seen.Bass.AddOn.RubberBand;
using Un4seen.Bass.AddOn.Fx;

namespace BPMinus
{
    /// <summary>
    /// Interaction logic for AdvancedOptionsView.xaml
    /// </summary>
    public partial class AdvancedOptionsView : ViewBase
    {
        /// <summary>
        /// The settings object shared through PreferencesManager; this view changes it only in
        /// OKButton_Click, where the new values are assigned to it.
        /// </summary>
        private UserSettings userSettings = ApplicationManager.PreferencesManager.UserSettings;

        public AdvancedOptionsView()
        {
            InitializeComponent();

            // Working copies: the controls are loaded from these properties rather than straight
            // from userSettings, so Defaults can swap them and refresh without touching the saved
            // settings.
            this.TimeStretcher = userSettings.TimeStretcher;

            this.RubberBandOptions = userSettings.RubberBandOptions;
            this.DiracQuality = userSettings.DiracOptions;
            this.SoundTouchOptions = userSettings.SoundTouchOptions;

            RefreshSettingsView();
        }
        /// <summary>
        /// Maps each flag set onto combo box indexes that OKButton_Click reads back, so the order
        /// of the combo items and both methods must agree. For a three-way choice, index 0 means
        /// neither flag is set.
        /// </summary>
        private void RefreshSettingsView()
        {
            #region TimeStretcher
            // Checking a radio here runs its Checked handler when it was not already checked,
            // which enables the matching option grid; an engine value matching none of the cases
            // checks no radio.
            switch (this.TimeStretcher)
            {
                case TimeStretchEngine.DiracLE:
                    this.DiracRadio.IsChecked = true;
                    break;
                case TimeStretchEngine.RubberBand:
                    this.RubberBandRadio.IsChecked = true;
                    break;
                case TimeStretchEngine.SoundTouch:
                    this.SoundTouchRadio.IsChecked = true;
                    break;
            }

            // Smooth is tested before Mixed, so if both bits were set the combo shows Smooth, and
            // OK then writes only Smooth back.
            if ((RubberBandOptions & Un4seen.Bass.AddOn.RubberBand.RubberBandOptions.OptionTransientsSmooth) == Un4seen.Bass.AddOn.RubberBand.RubberBandOptions.OptionTransientsSmooth)
            {
                this.TransientsComboBox.SelectedIndex = 2;
            }
            else if ((RubberBandOptions & Un4seen.Bass.AddOn.RubberBand.RubberBandOptions.OptionTransientsMixed) == Un4seen.Bass.AddOn.RubberBand.RubberBandOptions.OptionTransientsMixed)
            {
                this.TransientsComboBox.SelectedIndex = 1;
            }
            else
            {
                this.TransientsComboBox.SelectedIndex = 0;
            }


            // Detector, window and pitch follow the same three-way pattern, with the index 2 flag
            // tested first; phase, smoothing and formant are two-way, where index 1 means the flag
            // is set.
            if ((RubberBandOptions & Un4seen.Bass.AddOn.RubberBand.RubberBandOptions.OptionDetectorSoft) == Un4seen.Bass.AddOn.RubberBand.RubberBandOptions.OptionDetectorSoft)
            {
                this.DetectorComboBox.SelectedIndex = 2;
            }
            else if ((RubberBandOptions & Un4seen.Bass.AddOn.RubberBand.RubberBandOptions.OptionDetectorPercussive) == Un4seen.Bass.AddOn.RubberBand.RubberBandOptions.OptionDetectorPercussive)
            {
                this.DetectorComboBox.SelectedIndex = 1;
            }
            else
            {
                this.DetectorComboBox.SelectedIndex = 0;
            }

            if ((RubberBandOptions & Un4seen.Bass.AddOn.RubberBand.RubberBandOptions.OptionPhaseIndependent) == Un4seen.Bass.AddOn.RubberBand.RubberBandOptions.OptionPhaseIndependent)
            {
                this.PhaseComboBox.SelectedIndex = 1;
            }
            else
            {
                this.PhaseComboBox.SelectedIndex = 0;
            }

            if ((RubberBandOptions & Un4seen.Bass.AddOn.RubberBand.RubberBandOptions.OptionWindowLong) == Un4seen.Bass.AddOn.RubberBand.RubberBandOptions.OptionWindowLong)
            {
                this.WindowComboBox.SelectedIndex = 2;
            }
            else if ((RubberBandOptions & Un4seen.Bass.AddOn.RubberBand.RubberBandOptions.OptionWindowShort) == Un4seen.Bass.AddOn.RubberBand.RubberBandOptions.OptionWindowShort)
            {
                this.WindowComboBox.SelectedIndex = 1;
            }
            else
            {
                this.WindowComboBox.SelectedIndex = 0;
            }

            if ((RubberBandOptions & Un4seen.Bass.AddOn.RubberBand.RubberBandOptions.OptionSmoothingOn) == Un4seen.Bass.AddOn.RubberBand.RubberBandOptions.OptionSmoothingOn)
            {
                this.SmoothingComboBox.SelectedIndex = 1;
            }
            else
            {
                this.SmoothingComboBox.SelectedIndex = 0;
            }

            if ((RubberBandOptions & Un4seen.Bass.AddOn.RubberBand.RubberBandOptions.OptionFormantPreserved) == Un4seen.Bass.AddOn.RubberBand.RubberBandOptions.OptionFormantPreserved)
            {
                this.FormantComboBox.SelectedIndex = 1;
            }
            else
            {
                this.FormantComboBox.SelectedIndex = 0;
            }

            if ((RubberBandOptions & Un4seen.Bass.AddOn.RubberBand.RubberBandOptions.OptionPitchHighConsistency) == Un4seen.Bass.AddOn.RubberBand.RubberBandOptions.OptionPitchHighConsistency)
            {
                this.PitchComboBox.SelectedIndex = 2;
            }
            else if ((RubberBandOptions & Un4seen.Bass.AddOn.RubberBand.RubberBandOptions.OptionPitchHighQuality) == Un4seen.Bass.AddOn.RubberBand.RubberBandOptions.OptionPitchHighQuality)
            {
                this.PitchComboBox.SelectedIndex = 1;
            }
            else
            {
                this.PitchComboBox.SelectedIndex = 0;
            }


            // SoundTouch indexes run the other way: index 0 means the option is on and index 1
            // means off, matching the switches at the end of OKButton_Click.
            if ((SoundTouchOptions & Un4seen.Bass.AddOn.Fx.SoundTouchOptions.AntiAliasOn) == Un4seen.Bass.AddOn.Fx.SoundTouchOptions.AntiAliasOn)
            {
                this.SoundTouchUseAAComboBox.SelectedIndex = 0;
            }
            else
            {
                this.SoundTouchUseAAComboBox.SelectedIndex = 1;
            }

            if ((SoundTouchOptions & Un4seen.Bass.AddOn.Fx.SoundTouchOptions.ClickPreventionOn) == Un4seen.Bass.AddOn.Fx.SoundTouchOptions.ClickPreventionOn)
            {
                this.SoundTouchClickPreventionComboBox.SelectedIndex = 0;
            }
            else
            {
                this.SoundTouchClickPreventionComboBox.SelectedIndex = 1;
            }

            // A quality that matches none of these four cases leaves the combo box selection as it
            // was.
            switch (DiracQuality)
            {
                case Un4seen.Bass.AddOn.Dirac.DiracQuality.Best:
                    this.DiracQualityComboBox.SelectedIndex = 3;
                    break;
                case Un4seen.Bass.AddOn.Dirac.DiracQuality.Better:
                    this.DiracQualityComboBox.SelectedIndex = 2;
                    break;
                case Un4seen.Bass.AddOn.Dirac.DiracQuality.Good:
                    this.DiracQualityComboBox.SelectedIndex = 1;
                    break;
                case Un4seen.Bass.AddOn.Dirac.DiracQuality.Preview:
                    this.DiracQualityComboBox.SelectedIndex = 0;
                    break;
            }
            #endregion
        }

        /// <summary>
        /// Set by the constructor, Defaults and OK; the getters are public, so these values can be
        /// read from outside the view.
        /// </summary>
        public TimeStretchEngine TimeStretcher { get; protected set; }

        public Un4seen.Bass.AddOn.RubberBand.RubberBandOptions RubberBandOptions { get; protected set; }
        
        public Un4seen.Bass.AddOn.Dirac.DiracQuality DiracQuality { get; protected set; }

        public SoundTouchOptions SoundTouchOptions { get; protected set; }

        /// <summary>
        /// Rebuilds every option set from the controls instead of editing the loaded values, so a
        /// flag that no control covers is dropped.
        /// </summary>
        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            #region TimeStretcher
            // IsChecked is a nullable bool, hence the comparison with true; if neither Dirac nor
            // RubberBand is checked, SoundTouch is chosen.
            if (DiracRadio.IsChecked == true)
            {
                TimeStretcher = TimeStretchEngine.DiracLE;
            }
            else if (RubberBandRadio.IsChecked == true)
            {
                TimeStretcher = TimeStretchEngine.RubberBand;
            }
            else
            {
                TimeStretcher = TimeStretchEngine.SoundTouch;
            }
            #endregion

            #region RubberBand options
            // Because the property shares its type's name, RubberBandOptions.OptionProcessRealTime
            // here names the enum member. Every saved set starts from these three flags, and each
            // combo box then adds at most one more. Example: Transients at index 2 and Pitch at
            // index 1, with every other combo at 0, give the three base flags plus
            // OptionTransientsSmooth plus OptionPitchHighQuality.
            RubberBandOptions = (RubberBandOptions.OptionProcessRealTime |
                    RubberBandOptions.OptionStretchPrecise |
                    RubberBandOptions.OptionThreadingNever);
            // SoundTouch starts from ClickPreventionOff, and the two SoundTouch switches below can
            // only add AntiAliasOn or ClickPreventionOn to it.
            SoundTouchOptions = SoundTouchOptions.ClickPreventionOff;

            // Index 0 assigns the property to itself and so adds no flag; an index outside the
            // cases, such as -1, also adds nothing.
            switch(TransientsComboBox.SelectedIndex)
            {
                case 0:
                    RubberBandOptions = RubberBandOptions;
                    break;
                case 1:
                    RubberBandOptions |= Un4seen.Bass.AddOn.RubberBand.RubberBandOptions.OptionTransientsMixed;
                    break;
                case 2:
                    RubberBandOptions |= Un4seen.Bass.AddOn.RubberBand.RubberBandOptions.OptionTransientsSmooth;
                    break;
            }

            switch(DetectorComboBox.SelectedIndex)
            {
                case 0:
                    RubberBandOptions = RubberBandOptions;
                    break;
                case 1:
                    RubberBandOptions |= Un4seen.Bass.AddOn.RubberBand.RubberBandOptions.OptionDetectorPercussive;
                    break;
                case 2:
                    RubberBandOptions |= Un4seen.Bass.AddOn.RubberBand.RubberBandOptions.OptionDetectorSoft;
                    break;
            }

            switch (PhaseComboBox.SelectedIndex)
            {
                case 0:
                    RubberBandOptions = RubberBandOptions;
                    break;
                case 1:
                    RubberBandOptions |= Un4seen.Bass.AddOn.RubberBand.RubberBandOptions.OptionPhaseIndependent;
                    break;
            }

            switch (WindowComboBox.SelectedIndex)
            {
                case 0:
                    RubberBandOptions = RubberBandOptions;
                    break;
                case 1:
                    RubberBandOptions |= Un4seen.Bass.AddOn.RubberBand.RubberBandOptions.OptionWindowShort;
                    break;
                case 2:
                    RubberBandOptions |= Un4seen.Bass.AddOn.RubberBand.RubberBandOptions.OptionWindowLong;
                    break;
            }

            switch (SmoothingComboBox.SelectedIndex)
            {
                case 0:
                    RubberBandOptions = RubberBandOptions;
                    break;
                case 1:
                    RubberBandOptions |= Un4seen.Bass.AddOn.RubberBand.RubberBandOptions.OptionSmoothingOn;
                    break;
            }

            switch (FormantComboBox.SelectedIndex)
            {
                case 0:
                    RubberBandOptions = RubberBandOptions;
                    break;
                case 1:
                    RubberBandOptions |= Un4seen.Bass.AddOn.RubberBand.RubberBandOptions.OptionFormantPreserved;
                    break;
            }

            switch (PitchComboBox.SelectedIndex)
            {
                case 0:
                    RubberBandOptions = RubberBandOptions;
                    break;
                case 1:
                    RubberBandOptions |= Un4seen.Bass.AddOn.RubberBand.RubberBandOptions.OptionPitchHighQuality;
                    break;
                case 2:
                    RubberBandOptions |= Un4seen.Bass.AddOn.RubberBand.RubberBandOptions.OptionPitchHighConsistency;
                    break;
            }
            #endregion

            #region Dirac options
            // Dirac quality is replaced outright; if no item is selected (index -1), the value
            // loaded by the constructor or by Defaults stays.
            switch (DiracQualityComboBox.SelectedIndex)
            {
                case 0:
                    DiracQuality = DiracQuality.Preview;
                    break;
                case 1:
                    DiracQuality = DiracQuality.Good;
                    break;
                case 2:
                    DiracQuality = DiracQuality.Better;
                    break;
                case 3:
                    DiracQuality = DiracQuality.Best;
                    break;
            }
            #endregion

            #region SoundTouch options
            // Index 0 turns the option on by adding its flag; index 1 leaves the value as it is.
            switch (SoundTouchUseAAComboBox.SelectedIndex)
            {
                case 0:
                    SoundTouchOptions |= Un4seen.Bass.AddOn.Fx.SoundTouchOptions.AntiAliasOn;
                    break;
                case 1:
                    SoundTouchOptions = SoundTouchOptions;
                    break;
            }

            switch (SoundTouchClickPreventionComboBox.SelectedIndex)
            {
                case 0:
                    SoundTouchOptions |= Un4seen.Bass.AddOn.Fx.SoundTouchOptions.ClickPreventionOn;
                    break;
                case 1:
                    SoundTouchOptions = SoundTouchOptions;
                    break;
            }

            #endregion

            // OK is the only handler here that sets DialogResult.
            DialogResult = true;
            
            // save new settings
            userSettings.TimeStretcher = this.TimeStretcher;
            userSettings.RubberBandOptions = this.RubberBandOptions;
            userSettings.DiracOptions = this.DiracQuality;
            userSettings.SoundTouchOptions = this.SoundTouchOptions;

            this.Close();
        }

        /// <summary>
        /// Closes without writing the user settings; the properties may already hold values from
        /// Defaults, but only OK saves them.
        /// </summary>
        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Resets the engine to RubberBand and each option set to its library default, then reloads
        /// the controls; nothing is saved until OK.
        /// </summary>
        private void DefaultsButton_Click(object sender, RoutedEventArgs e)
        {
            this.RubberBandOptions = Un4seen.Bass.AddOn.RubberBand.BassRubberBand.DefaultOptions;
            this.DiracQuality = Un4seen.Bass.AddOn.Dirac.BassDirac.DefaultQuality;
            this.SoundTouchOptions = Un4seen.Bass.AddOn.Fx.BassSoundTouch.DefaultSoundTouchOptions;
            this.TimeStretcher = TimeStretchEngine.RubberBand;

            this.RefreshSettingsView();
        }

        /// <summary>
        /// The three Checked handlers each leave exactly one option grid enabled: the one for the
        /// engine whose radio was just checked.
        /// </summary>
        private void DiracRadio_Checked(object sender, RoutedEventArgs e)
        {
            DiracOptionsGrid.IsEnabled = true;
            RubberBandOptionsGrid.IsEnabled = false;
            SoundTouchOptionsGrid.IsEnabled = false;
        }

        private void RubberBandRadio_Checked(object sender, RoutedEventArgs e)
        {
            DiracOptionsGrid.IsEnabled = false;
            RubberBandOptionsGrid.IsEnabled = true;
            SoundTouchOptionsGrid.IsEnabled = false;
        }

        private void SoundTouchRadio_Checked(object sender, RoutedEventArgs e)
        {
            DiracOptionsGrid.IsEnabled = false;
            RubberBandOptionsGrid.IsEnabled = false;
            SoundTouchOptionsGrid.IsEnabled = true;
        }
    }
}
