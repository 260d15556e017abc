using System.Windows.Controls;
using System.Windows.Media;

namespace BPMinus {
    /// <summary>
    /// Interaction logic for ChangelogItem.xaml: one feature, change or fix of a release, shown as
    /// a coloured dot, the kind of change and its description.
    /// </summary>
    public partial class ChangelogItem : UserControl {
        public ChangelogItem() {
            this.InitializeComponent();
        }

        public string ChangeTypeText {
            get { return ChangeTypeTextBlock.Text; }
            set { ChangeTypeTextBlock.Text = value; }
        }

        /// <summary>
        /// A null brush (no such theme resource) leaves the text in the control's own foreground.
        /// </summary>
        public Brush ChangeTypeTextBrush {
            get { return ChangeTypeTextBlock.Foreground; }
            set { ChangeTypeTextBlock.Foreground = value ?? Foreground; }
        }

        public Brush DotBrush {
            get { return Dot.Fill; }
            set { Dot.Fill = value; }
        }

        public string DescriptionText {
            get { return DescriptionTextBlock.Text; }
            set { DescriptionTextBlock.Text = value; }
        }
    }
}
