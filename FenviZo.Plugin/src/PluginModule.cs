/*
 * A Prism module, loaded at startup, that registers the plugin's services and shared styles and
 * then places its three views into named regions. Prism calls RegisterTypes before OnInitialized,
 * so the singletons and the merged theme dictionary exist before any view is created.
 */
using Microsoft.Win32;
using Prism.Ioc;
using Prism.Modularity;
using Prism.Regions;
using System;
using System.Windows;
using FenviZo.Plugin.Controls;
using FenviZo.Plugin.EventHandler;
using FenviZo.Plugin.Model;
using FenviZo.Plugin.ViewModel;
using FenviZo.Shared.Interfaces;
using FenviZo.Plugin.Service;
using FenviZo.Plugin.View;
using Thorlabs.PluginInterfaces;

namespace FenviZo.Plugin
{
    [Module(ModuleName = "plugin", OnDemand = false)]
    public class PluginModule : IModule
    {
        public PluginModule()
        { 
        }

        public void OnInitialized(IContainerProvider containerProvider)
        {
            var regionManager = containerProvider.Resolve<IRegionManager>();

            // RegisterViewWithRegion creates each view when its region appears, resolving it from
            // the container so constructor parameters such as SlideView's IEventAggregator are
            // injected.
            regionManager.RegisterViewWithRegion("SlideRegion", typeof(SlideView));
            regionManager.RegisterViewWithRegion("ViewRegion", typeof(ContentView));
            regionManager.RegisterViewWithRegion("StatusBarRegion", typeof(StatusBarView));
        }

        public void RegisterTypes(IContainerRegistry containerRegistry)
        {
            // This is a named registration, so resolving PluginEntry needs
            // nameof(Plugin.EXULUSPluginEntry); as a singleton, every resolution returns one
            // shared instance.
            containerRegistry.RegisterSingleton(typeof(PluginEntry), typeof(Plugin.EXULUSPluginEntry), nameof(Plugin.EXULUSPluginEntry));

            containerRegistry.RegisterSingleton<ILK220ConnectService, LK220ConnectService>();

            // Merging into application-wide resources makes the styles in Generic.xaml available
            // to every view this module later creates.
            Application.Current.Resources.MergedDictionaries.Add(
                   new ResourceDictionary
                   {
                       Source = new Uri("pack://application:,,,/FenviZo.Plugin;component/Themes/Generic.xaml"),
                   }
            );
        }
    }

}
