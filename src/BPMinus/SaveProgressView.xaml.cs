/*
 * Shows save progress: it follows the playback manager's SavePercent to move the progress bar and
 * closes itself once the manager reports IsSaving as false. Cancel asks the manager to stop and
 * then waits for that same IsSaving change to close.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace BPMinus
{
    /// <summary>
    /// Interaction logic for SaveProgressView.xaml
    /// </summary>
    public partial class SaveProgressView : ViewBase
    {
        private readonly PlaybackManager playbackManager;

        public SaveProgressView()
        {
            InitializeComponent();

            playbackManager = ApplicationManager.PlaybackManager;
            playbackManager.PropertyChanged += playbackManager_PropertyChanged;
            // The manager outlives the dialog, so a closed dialog stops following later saves.
            CloseRequested += delegate { playbackManager.PropertyChanged -= playbackManager_PropertyChanged; };
        }

        void playbackManager_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "IsSaving":
                    {
                        if (this.playbackManager.IsSaving == false)
                            this.Close();
                    }
                    break;
                case "SavePercent":
                    {
                        this.SaveProgressBar.Value = this.playbackManager.SavePercent;
                    }
                    break;
            }

        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            // Disabled so that CancelSave runs only once; the dialog stays open until the manager
            // reports IsSaving as false.
            CancelButton.IsEnabled = false;
            playbackManager.CancelSave();
        }
    }
}
