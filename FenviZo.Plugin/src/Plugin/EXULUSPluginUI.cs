/*
 * Gives the host the plug-in's main and top views. Each is resolved from the Prism container on
 * its first request and then reused. A Disconnect event drops both, so the next request resolves
 * new views.
 */
using System;
using FenviZo.Plugin.Model;
using FenviZo.Shared.Common;
using FenviZo.Shared.Event;
using FenviZo.Shared.Interfaces;
using Thorlabs.PluginInterfaces;
using Prism.Events;
using Prism.Ioc;

namespace FenviZo.Plugin.Plugin
{
    public class EXULUSPluginUI : IPluginUI
    {
        private View.TopView topContent;
        private View.MainContent mainContent;
        private Prism.Ioc.IContainerExtension container;

        public EXULUSPluginUI(Prism.Ioc.IContainerExtension container, IEventAggregator ea)
        {
            this.container = container;
            // This reacts to any device's Disconnect, whatever its serial number. Connected events
            // leave the cached views as they are.
            ea.GetEvent<ConnectDeviceEvent>().Subscribe((i) =>
            {
                if (i.State == ConnectState.Disconnect)
                {
                    mainContent = null;
                    topContent = null;
                }
                return;
            });
        }

        public System.Windows.FrameworkElement GetMainView()
        {
            // After a disconnect the field is null again, so this resolves a new view rather than
            // returning the old one.
            if (mainContent == null)
            {
                mainContent = container.Resolve<View.MainContent>();
            }
            return mainContent;
        }

        public System.Windows.FrameworkElement GetTopView()
        {
            if (topContent == null)
            {
                topContent = container.Resolve<View.TopView>();
            }
            return topContent;
        }
    }
}
