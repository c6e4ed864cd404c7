/*
 * The main window, which App.CreateShell resolves from the container as the shell.
 */
using System.Windows;

namespace FenviZo.Shell.View
{
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
        }
    }
}
