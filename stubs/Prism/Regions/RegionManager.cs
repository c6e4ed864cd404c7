// Stand-in for Prism (not served here): named regions in ContentControls and the views registered for them.
using System.Windows;
using System.Windows.Controls;
using Prism.Ioc;

namespace Prism.Regions
{
    public interface IRegion
    {
        void Add(object view);

        void RemoveAll();
    }

    public interface IRegionCollection
    {
        /// <summary>The region of that name, or null when there is none.</summary>
        IRegion? this[string regionName] { get; }

        bool Remove(string regionName);
    }

    public interface IRegionManager
    {
        IRegionCollection Regions { get; }

        /// <summary>Puts a view of viewType, resolved from the container, in the region now or when it appears.</summary>
        IRegionManager RegisterViewWithRegion(string regionName, Type viewType);
    }

    /// <summary>A region shown by a ContentControl: the last view added is its content.</summary>
    internal sealed class Region : IRegion
    {
        private readonly ContentControl _host;

        public Region(ContentControl host)
        {
            _host = host;
        }

        public void Add(object view)
        {
            _host.Content = view;
        }

        public void RemoveAll()
        {
            _host.Content = null;
        }
    }

    public class RegionManager : IRegionManager, IRegionCollection
    {
        public static readonly DependencyProperty RegionNameProperty = DependencyProperty.RegisterAttached(
            "RegionName", typeof(string), typeof(RegionManager), new PropertyMetadata(null, OnRegionNameChanged));

        private readonly Dictionary<string, IRegion> _regions = new Dictionary<string, IRegion>();
        private readonly Dictionary<string, List<Type>> _viewTypes = new Dictionary<string, List<Type>>();

        public IRegionCollection Regions => this;

        public IRegion? this[string regionName] => _regions.TryGetValue(regionName, out IRegion? region) ? region : null;

        public static string GetRegionName(DependencyObject obj)
        {
            return (string)obj.GetValue(RegionNameProperty);
        }

        public static void SetRegionName(DependencyObject obj, string value)
        {
            obj.SetValue(RegionNameProperty, value);
        }

        public bool Remove(string regionName)
        {
            return _regions.Remove(regionName);
        }

        public IRegionManager RegisterViewWithRegion(string regionName, Type viewType)
        {
            if (!_viewTypes.TryGetValue(regionName, out List<Type>? viewTypes))
            {
                viewTypes = new List<Type>();
                _viewTypes.Add(regionName, viewTypes);
            }
            viewTypes.Add(viewType);
            this[regionName]?.Add(ContainerLocator.Container.Resolve(viewType));
            return this;
        }

        /// <summary>Makes host the region of that name (replacing an earlier one) and fills it with its registered views.</summary>
        private void AddRegion(string regionName, ContentControl host)
        {
            var region = new Region(host);
            _regions[regionName] = region;
            if (_viewTypes.TryGetValue(regionName, out List<Type>? viewTypes))
            {
                foreach (Type viewType in viewTypes)
                {
                    region.Add(ContainerLocator.Container.Resolve(viewType));
                }
            }
        }

        // The region goes to the program's region manager, taken from its container.
        private static void OnRegionNameChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is ContentControl host && e.NewValue is string regionName
                && ContainerLocator.Container?.Resolve<IRegionManager>() is RegionManager regionManager)
            {
                regionManager.AddRegion(regionName, host);
            }
        }
    }
}
