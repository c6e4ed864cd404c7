/*
 * The support dialog that SupportCommand opens modally with SupportWindowViewModel.
 */
using System.Windows;

namespace FenviZo.Shell.View
{
    public partial class SupportWindow : Window
    {
        public SupportWindow()
        {
            InitializeComponent();
        }
    }
}
