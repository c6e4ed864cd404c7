// Stand-in for Prism (not served here): modules and the catalog of those loaded at start.
using Prism.Ioc;

namespace Prism.Modularity
{
    public interface IModule
    {
        void RegisterTypes(IContainerRegistry containerRegistry);

        void OnInitialized(IContainerProvider containerProvider);
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ModuleAttribute : Attribute
    {
        public string ModuleName { get; set; } = string.Empty;

        public bool OnDemand { get; set; }
    }

    public interface IModuleCatalog
    {
        IEnumerable<Type> Modules { get; }

        IModuleCatalog AddModule(Type moduleType);

        IModuleCatalog AddModule<T>() where T : IModule
        {
            return AddModule(typeof(T));
        }
    }

    public class ModuleCatalog : IModuleCatalog
    {
        private readonly List<Type> _modules = new List<Type>();

        public IEnumerable<Type> Modules => _modules;

        /// <summary>
        /// A module type added twice is kept twice; Prism's catalog validation throws
        /// DuplicateModuleException instead.
        /// </summary>
        public IModuleCatalog AddModule(Type moduleType)
        {
            _modules.Add(moduleType);
            return this;
        }
    }
}
