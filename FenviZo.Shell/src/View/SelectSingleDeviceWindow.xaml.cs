/*
 * The single-device picker; a true result makes MainWindowViewModel.Connect connect the chosen
 * serial number.
 */
using System.Windows;

namespace FenviZo.Shell.View
{
    public partial class SelectSingleDeviceWindow : Window
    {
        public SelectSingleDeviceWindow()
        {
            InitializeComponent();
        }

        private void OnOK(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}
