/*
 * A top view whose code-behind only loads its XAML, with no logic.
 */
using System.Windows.Controls;

namespace FenviZo.Plugin.View
{
    /// <summary>
    /// TopView.xaml 的交互逻辑
    /// </summary>
    public partial class TopView : UserControl
    {
        public TopView()
        {
            InitializeComponent();
        }
    }
}
