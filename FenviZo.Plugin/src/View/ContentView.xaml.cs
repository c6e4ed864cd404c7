/*
 * Code-behind for the content view. A click on the CGH image opens at most one preview window.
 * Both file pickers have their built-in dialogs replaced by an OpenFileDialog that filters for
 * image files, and the chosen path is written back to the sending picker.
 */
using DrawingTool;
using Microsoft.Win32;
using System.Windows;
using System.Windows.Controls;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.FileDialogs;
using FenviZo.Plugin.ViewModel;

namespace FenviZo.Plugin.View
{
    /// <summary>
    /// ContentView.xaml 的交互逻辑
    /// </summary>
    public partial class ContentView : UserControl
    {
        public ContentView()
        {
            InitializeComponent();
        }

        private void cghImage_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Only one preview may exist: if any open application window is already a
            // CGHPreviewWindow, the click does nothing.
            foreach (Window w in Application.Current.Windows)
            {
                if (w is CGHPreviewWindow)
                { 
                    return;
                }
            }

            var image = cghImage.Source;
            Window window = new CGHPreviewWindow(image);

            // An owned window stays above the main window and closes with it, and Show keeps it
            // modeless.
            window.Owner = Application.Current.MainWindow;
            window.Show();
        }

        private void filePicker_DialogOpening(object sender, DialogOpeningEventArgs e)
        {
            // Cancelling stops the picker's own dialog. FilePath changes only when the user
            // confirms, so dismissing the dialog keeps the previous path.
            e.Cancel = true;

            OpenFileDialog openFileDialog = new OpenFileDialog();
            openFileDialog.Filter = "Image files (*.png;*.jpeg;*.jpg;*.bmp)|*.png;*.jpeg;*.jpg;*.bmp";
            if (openFileDialog.ShowDialog() == true)
            {
                var picker = sender as RadFilePathPicker;
                if (picker is not null)
                {
                    picker.FilePath = openFileDialog.FileName;
                }
            }
        }

        private void cghPicker_DialogOpening(object sender, DialogOpeningEventArgs e)
        {
            e.Cancel = true;

            OpenFileDialog openFileDialog = new OpenFileDialog();
            // Unlike the filePicker filter, bmp files are not offered for the CGH image.
            openFileDialog.Filter = "Image files (*.png;*.jpeg;*.jpg)|*.png;*.jpeg;*.jpg";
            if (openFileDialog.ShowDialog() == true)
            {
                var picker = sender as RadFilePathPicker;
                if (picker is not null)
                {
                    picker.FilePath = openFileDialog.FileName;
                }
            }
        }
    }
}
