using System.Windows;

namespace FenviZo.Shell.View
{
    public partial class SelectDeviceWindow : Window
    {
        public SelectDeviceWindow()
        {
            InitializeComponent();
        }
    }
}
