/*
 * A preview window that shows the image it is given and closes on a mouse click or when a
 * ConnectDeviceEvent reports a disconnect. It resolves the event aggregator from the global
 * container and subscribes on the UI thread. The subscription is dropped when the window closes.
 */
using Prism.Events;
using Prism.Ioc;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using FenviZo.Shared.Event;

namespace FenviZo.Plugin.View
{
    /// <summary>
    /// CGHPreviewWindow.xaml 的交互逻辑
    /// </summary>
    public partial class CGHPreviewWindow : Window
    {
        private readonly IEventAggregator eventAggregator;
        public CGHPreviewWindow(ImageSource src)
        {
            InitializeComponent();

            image.Source = src;

            eventAggregator = ContainerLocator.Container.Resolve<IEventAggregator>();
            // The final true keeps a strong reference, so the aggregator holds this window until
            // it unsubscribes. UIThread lets Close run on the dispatcher even if the event is
            // published from another thread.
            eventAggregator.GetEvent<ConnectDeviceEvent>().Subscribe(OnDisconnectExecute, ThreadOption.UIThread, true);
            Closed += (s, e) => eventAggregator.GetEvent<ConnectDeviceEvent>().Unsubscribe(OnDisconnectExecute);
        }

        private void Border_MouseDown(object sender, MouseButtonEventArgs e)
        {
            Close();
        }

        private void OnDisconnectExecute(DeviceStatus status)
        {
            // Connect and other states are ignored; only a disconnect closes the preview.
            if (status.State == ConnectState.Disconnect)
            {
                Close();

                eventAggregator.GetEvent<ConnectDeviceEvent>().Unsubscribe(OnDisconnectExecute);
            }
        }
    }
}
