/*
 * Lets the user choose which devices to connect and rename them. The editable list holds clones of
 * the service's device details and a second list holds the service's originals; Confirm compares
 * them position by position, connecting, disconnecting or renaming only where they differ. A
 * tri-state select-all value is recomputed from the clones' IsConnected flags whenever any clone
 * raises PropertyChanged.
 */
using Prism.Commands;
using Prism.Mvvm;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows.Input;
using FenviZo.Shared.Common;
using FenviZo.Shared.Interfaces;
using FenviZo.Shell.Infrastructure;

namespace FenviZo.Shell.ViewModel
{
    public class SelectDeviceWindowViewModel : BindableBase
    {
        #region Properties
        ICommonServices commonServices;
        public ICommand RefreshCommand { get; set; }
        public ICommand ConfirmCommand { get; set; }

        ObservableCollection<DeviceDetail> deviceDetailList;
        ObservableCollection<DeviceDetail> tempDeviceDetailList;
        bool? isAllSelected;
        public bool? IsAllSelected
        {
            get { return isAllSelected; }
            set
            {
                SetProperty(ref isAllSelected, value);
                // Null stands for a mixed selection and changes no devices; true or false is
                // copied onto every device in the list.
                if (value!=null)
                {
                    foreach (DeviceDetail device in deviceDetailList)
                    {
                        device.IsConnected = value.Value;
                    }
                }               
            }
        }
        public ObservableCollection<DeviceDetail> DeviceDetailList
        {
            get { return deviceDetailList; }
            set { SetProperty(ref deviceDetailList, value); }
        }
        #endregion

        public SelectDeviceWindowViewModel(ICommonServices services)
        {
            commonServices = services;
            RefreshCommand = new DelegateCommand(RefreshCommandExecute);
            ConfirmCommand = new DelegateCommand(ConfirmCommandExecute);

            RefreshCommandExecute();
        }

        private void RefreshCommandExecute()
        {
            // The view edits the clones, so the service's entries stay unchanged until Confirm;
            // each clone's change handler keeps IsAllSelected in step.
            deviceDetailList = new ObservableCollection<DeviceDetail>(commonServices.GetAllDevicesDetailList().Select(divice => divice.Clone()));
            foreach (DeviceDetail item in deviceDetailList)
            {
                item.PropertyChanged += DiviceDetailPropertyChanged;
            }
            // The originals come from a second call and are compared by index in
            // ConfirmCommandExecute, which relies on both calls returning the devices in the same
            // order.
            tempDeviceDetailList = new ObservableCollection<DeviceDetail>(commonServices.GetAllDevicesDetailList());

            RaisePropertyChanged(nameof(DeviceDetailList));
            // Called once directly to set the select-all state for the new list.
            DiviceDetailPropertyChanged(null, null);
        }

        private void DiviceDetailPropertyChanged(object? sender, PropertyChangedEventArgs? e)
        {
            // Example: 3 devices with 1 connected gives null; an empty list counts as none
            // connected and gives false, because the zero check comes first.
            int selectedCount = deviceDetailList.Where(di => di.IsConnected).Count();
            if (selectedCount == 0)
            {
                IsAllSelected = false;
            }
            else if (selectedCount == deviceDetailList.Count)
            {
                IsAllSelected = true;
            }
            else
            {
                IsAllSelected = null;
            }
        }

        private void ConfirmCommandExecute()
        {
            int count = deviceDetailList.Count;
            for (int i = 0; i < count; i++)
            {
                if (deviceDetailList[i].IsConnected != tempDeviceDetailList[i].IsConnected)
                {
                    if (deviceDetailList[i].IsConnected)
                    {
                        commonServices.ConnectDevice(deviceDetailList[i].SerialNumber);
                    }
                    else
                    {
                        commonServices.DisconnectDevice(deviceDetailList[i].SerialNumber);
                    }
                }
                // Renaming casts to the concrete CommonServices type, so the injected service must
                // be that type; the original's name is then updated so confirming again doesn't
                // repeat the rename.
                if (deviceDetailList[i].FriendlyName != tempDeviceDetailList[i].FriendlyName)
                {
                    ((CommonServices)commonServices).UpdateFriendlyName(deviceDetailList[i].SerialNumber, deviceDetailList[i].FriendlyName);
                    tempDeviceDetailList[i].FriendlyName = deviceDetailList[i].FriendlyName;
                }
            }
        }
    }
}
