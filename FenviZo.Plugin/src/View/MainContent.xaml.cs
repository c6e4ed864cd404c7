/*
 * Code-behind for the view that hosts the slide, view and status bar regions. It runs the view
 * model's load command once the control has loaded. Destroy empties those three regions and
 * unregisters their names, so another instance can register the same names again.
 */
using Prism.Navigation;
using Prism.Regions;
using System.Windows.Controls;

namespace FenviZo.Plugin.View
{
    /// <summary>
    /// MainContent.xaml 的交互逻辑
    /// </summary>
    public partial class MainContent : UserControl, IDestructible
    {
        private readonly IRegionManager _regionManager;

        public MainContent(IRegionManager regionManager)
        {
            InitializeComponent();
            _regionManager = regionManager;
        }

        /// <summary>
        /// If DataContext is not a MainContentViewModel, or is null, the null-conditional turns
        /// loading into a no-op.
        /// </summary>
        private void MainContent_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            (DataContext as ViewModel.MainContentViewModel)?.LoadCommand.Execute(null);
        }

        /// <summary>
        /// 拆除资源的方法.
        /// </summary>
        public void Destroy()
        {
            // Each region's views are removed before its name is unregistered, and the three
            // regions are handled in the same way.
            _regionManager.Regions["SlideRegion"]?.RemoveAll();

            _regionManager.Regions.Remove("SlideRegion");

            _regionManager.Regions["ViewRegion"]?.RemoveAll();

            _regionManager.Regions.Remove("ViewRegion");

            _regionManager.Regions["StatusBarRegion"]?.RemoveAll();

            _regionManager.Regions.Remove("StatusBarRegion");
        }
    }
}
