// Stand-in for the Telerik controls (not served here): a path box with a button that opens a file dialog.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Microsoft.Win32;
using Telerik.Windows.Controls.FileDialogs;

namespace Telerik.Windows.Controls
{
    /// <summary>
    /// The button always opens the Windows open-file dialog unless a DialogOpening handler cancels;
    /// Telerik's picker opens its own dialog of the set DialogType instead.
    /// </summary>
    public class RadFilePathPicker : UserControl
    {
        public static readonly DependencyProperty FilePathProperty = DependencyProperty.Register(
            nameof(FilePath), typeof(string), typeof(RadFilePathPicker),
            new FrameworkPropertyMetadata(string.Empty, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public RadFilePathPicker()
        {
            var textBox = new TextBox { VerticalContentAlignment = VerticalAlignment.Center };
            textBox.SetBinding(TextBox.TextProperty, new Binding(nameof(FilePath)) { Source = this, Mode = BindingMode.TwoWay });
            var button = new Button { Content = "...", Padding = new Thickness(6, 0, 6, 0) };
            button.Click += (sender, e) => OpenDialog();
            DockPanel.SetDock(button, Dock.Right);
            var panel = new DockPanel();
            panel.Children.Add(button);
            panel.Children.Add(textBox);
            Content = panel;
        }

        /// <summary>Raised when the button is clicked; setting Cancel keeps the picker from showing its own dialog.</summary>
        public event EventHandler<DialogOpeningEventArgs>? DialogOpening;

        public string FilePath
        {
            get => (string)GetValue(FilePathProperty);
            set => SetValue(FilePathProperty, value);
        }

        private void OpenDialog()
        {
            var args = new DialogOpeningEventArgs();
            DialogOpening?.Invoke(this, args);
            if (args.Cancel)
            {
                return;
            }
            var dialog = new OpenFileDialog();
            if (dialog.ShowDialog() == true)
            {
                FilePath = dialog.FileName;
            }
        }
    }
}
