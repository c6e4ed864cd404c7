/*
 * The options dialog that MainWindowViewModel.OpenSettings opens modally with its view model.
 */
using System.Windows;

namespace FenviZo.Shell.View
{
    public partial class OptionWindow : Window
    {
        public OptionWindow()
        {
            InitializeComponent();
        }
    }
}
