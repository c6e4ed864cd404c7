/*
 * Code-behind of the ribbon control; it only loads its XAML.
 */
using System.Windows.Controls;

namespace FenviZo.Shell.View
{
    public partial class RibbonContent : UserControl
    {
        public RibbonContent()
        {
            InitializeComponent();
        }
    }
}
