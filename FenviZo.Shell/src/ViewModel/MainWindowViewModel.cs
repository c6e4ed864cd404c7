/*
 * Drives the main window's ribbon. Connect opens the device picker (one device, or all devices when
 * multi-connection is allowed), Disconnect closes the connected device, Settings and Support open
 * their dialogs. The plug-in reports each connect and disconnect through ConnectDeviceEvent: on a
 * connect the plug-in's main and top views are shown, on a disconnect they are removed; either way
 * the main view shown before is destroyed.
 */
using System;
using System.Windows;
using Prism.Commands;
using Prism.Events;
using Prism.Ioc;
using Prism.Mvvm;
using Prism.Navigation;
using FenviZo.Plugin.Model;
using FenviZo.Shared;
using FenviZo.Shared.Event;
using FenviZo.Shared.Interfaces;
using FenviZo.Shell.Infrastructure;
using FenviZo.Shell.View;
using Thorlabs.PluginInterfaces;

namespace FenviZo.Shell.ViewModel
{
    public class MainWindowViewModel : BindableBase
    {
        private readonly CommonServices _commonServices;
        private readonly IEventAggregator _eventAggregator;
        private readonly IContainerProvider _container;

        private FrameworkElement? _mainView;
        public FrameworkElement? MainView
        {
            get { return _mainView; }
            set { SetProperty(ref _mainView, value); }
        }

        private FrameworkElement? _topView;
        public FrameworkElement? TopView
        {
            get { return _topView; }
            set { SetProperty(ref _topView, value); }
        }

        public bool IsConnected
        {
            get { return MainView != null; }
        }

        public DelegateCommand ConnectCommand { get; }
        public DelegateCommand DisconnectCommand { get; }
        public DelegateCommand SettingCommand { get; }
        public DelegateCommand SupportCommand { get; }

        public MainWindowViewModel(ICommonServices commonServices, IEventAggregator ea, IContainerProvider container)
        {
            _commonServices = (CommonServices)commonServices;
            _eventAggregator = ea;
            _container = container;
            // With multi-connection the device picker also adds, unticks and renames devices, so it stays open to use.
            ConnectCommand = new DelegateCommand(Connect, () => ThorlabsProduct.IsAllowMultiConnection || !IsConnected);
            DisconnectCommand = new DelegateCommand(Disconnect, () => IsConnected);
            SettingCommand = new DelegateCommand(OpenSettings, () => IsConnected);
            SupportCommand = new DelegateCommand(() => ShowDialog(new SupportWindow(), new SupportWindowViewModel()));
            // The plug-in may report a lost device from its polling thread.
            ea.GetEvent<ConnectDeviceEvent>().Subscribe(OnConnectDevice, ThreadOption.UIThread);
        }

        private void Connect()
        {
            if (ThorlabsProduct.IsAllowMultiConnection)
            {
                ShowDialog(new SelectDeviceWindow(), new SelectDeviceWindowViewModel(_commonServices));
                return;
            }
            var viewModel = new SelectSingleDeviceWindowViewModel(_commonServices);
            var window = new SelectSingleDeviceWindow();
            window.Loaded += (s, e) => viewModel.StartPolling();
            window.Closed += (s, e) => viewModel.StopPolling();
            viewModel.AutoConnectRequested += (s, e) => window.DialogResult = true;
            if (ShowDialog(window, viewModel) == true)
            {
                _commonServices.ConnectDevice(viewModel.SerialNumber);
            }
        }

        private void Disconnect()
        {
            try
            {
                _commonServices.DisconnectDevice(ThorlabsProduct.SerialNo);
            }
            catch (Exception excp)
            {
                MessageBox.Show(Application.Current.MainWindow, excp.Message, ThorlabsProduct.ProductName);
            }
        }

        private void OpenSettings()
        {
            ShowDialog(new OptionWindow(), new OptionWindowViewModel(_container.Resolve<EXULUSDataService>(),
                _eventAggregator, _container.Resolve<ILK220ConnectService>()));
        }

        private static bool? ShowDialog(Window window, object viewModel)
        {
            window.DataContext = viewModel;
            window.Owner = Application.Current.MainWindow;
            return window.ShowDialog();
        }

        private void OnConnectDevice(DeviceStatus status)
        {
            // The plug-in drops its cached views on a disconnect, so the next connect builds new
            // ones; the old main view must give up its region names first.
            (MainView as IDestructible)?.Destroy();
            if (status.State == ConnectState.Connected)
            {
                IPluginUI pluginUI = _commonServices.GetDeviceDetail(status.DeviceDetailNo)!.Plugin.GetPluginUI();
                MainView = pluginUI.GetMainView();
                TopView = pluginUI.GetTopView();
            }
            else
            {
                MainView = null;
                TopView = null;
            }
            RaisePropertyChanged(nameof(IsConnected));
            ConnectCommand.RaiseCanExecuteChanged();
            DisconnectCommand.RaiseCanExecuteChanged();
            SettingCommand.RaiseCanExecuteChanged();
        }
    }
}
