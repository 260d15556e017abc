using System.Reflection;
using System.Windows;

namespace BPMinus
{
    /// <summary>
    /// Interaction logic for AboutView.xaml
    /// </summary>
    public partial class AboutView : ViewBase
    {
        /// <summary>
        /// The name and version are those of the program's assembly.
        /// </summary>
        public AboutView()
        {
            InitializeComponent();

            AssemblyName assemblyName = Assembly.GetExecutingAssembly().GetName();
            NameText.Text = assemblyName.Name;
            VersionText.Text = string.Format("Version {0}", assemblyName.Version);
        }

        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
