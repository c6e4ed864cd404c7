/*
 * The multi-device picker that MainWindowViewModel.Connect shows when multi-connection is allowed.
 */
using System.Windows;

namespace FenviZo.Shell.View
{
    public partial class SelectDeviceWindow : Window
    {
        public SelectDeviceWindow()
        {
            InitializeComponent();
        }

        private void OnOK(object sender, RoutedEventArgs e)
        {
            // Setting this closes the modal dialog.
            DialogResult = true;
        }
    }
}
