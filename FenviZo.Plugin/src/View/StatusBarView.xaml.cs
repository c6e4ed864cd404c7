/*
 * A status bar view whose code-behind only loads its XAML.
 */
using System.Windows.Controls;

namespace FenviZo.Plugin.View
{
    /// <summary>
    /// StatusBarView.xaml 的交互逻辑
    /// </summary>
    public partial class StatusBarView : UserControl
    {
        public StatusBarView()
        {
            InitializeComponent();
        }
    }
}
