/*
 * Builds the text for a support dialog: a header with product name, serial number and software
 * version, then the product's log file if it exists. The constructor creates Copy and Save first,
 * because every LogMessage assignment re-evaluates both commands through a shared guard. It then
 * loads the header before the log, since the log is appended to LogMessage. Both commands stay
 * disabled while the text is empty.
 */
using System;
using System.IO;
using System.Text;
using System.Windows;
using Microsoft.Win32;
using Prism.Commands;
using Prism.Mvvm;
using FenviZo.Shared;
using FenviZo.Shared.Helper;

namespace FenviZo.Shell.ViewModel
{
    public class SupportWindowViewModel : BindableBase
    {
        /// <summary>
        /// These are plain fields, not properties, so they raise no change notifications.
        /// DeviceInfo keeps the header built by LoadDeviceInfo.
        /// </summary>
        public string DeviceInfo; //Record the device info
        public string FirmwareVersion = "Unavailable";
        public string BootLoaderVersion = "Unavailable";
        public string HardwareVersion = "Unavailable";

        private String logMessage = "";
        public String LogMessage
        {
            get => logMessage;
            set
            {
                SetProperty(ref logMessage, value);

                //调用DelegateCommand的RaisePrropertyChanged()方法通知更新. Update the can execute condition
                CopyCommand.RaiseCanExecuteChanged();
                SaveCommand.RaiseCanExecuteChanged();
            }
        }

        public DelegateCommand CopyCommand { get; private set; }

        public DelegateCommand SaveCommand { get; private set; }

        public SupportWindowViewModel()
        {
            // The commands must exist before the loads run, because the LogMessage setter calls
            // RaiseCanExecuteChanged on both.
            CopyCommand = new DelegateCommand(CopyCommandExecute, CommandCanExecute);
            SaveCommand = new DelegateCommand(SaveCommandExecute, CommandCanExecute);
            LoadDeviceInfo();
            LoadLogContent();
        }


        private void LoadDeviceInfo()
        {
            StringBuilder infosb = new StringBuilder();
            infosb.AppendLine("Product Name : " + ThorlabsProduct.ProductName);
            infosb.AppendLine("Serial Number : " + ThorlabsProduct.SerialNo);
            infosb.AppendLine("Software Version : " + ThorlabsProduct.Version);
            infosb.AppendLine("------------------------------------------------------------------------------------------------------------------------------");
            DeviceInfo = infosb.ToString();
            // This assigns rather than appends, so the header always begins the text.
            LogMessage = DeviceInfo;
        }

        /// <summary>
        /// Load the Local file contents.
        /// </summary>
        private void LoadLogContent()
        {
            // The file name is the product description and serial number joined by a dash, with
            // .txt added, inside the log directory.
            string logfile = Path.Combine(LogHelper.LogDirectory, 
                $"{ThorlabsProduct.ProductDescription}-{ThorlabsProduct.SerialNo}.txt");
            // Any read error leaves LogMessage holding only the header.
            try
            {
                if (File.Exists(logfile))
                {
                    string filecontents = string.Empty;
                    using (StreamReader sr = new StreamReader(logfile, Encoding.Default))
                    {
                        filecontents = sr.ReadToEnd();
                    }

                    // An empty file adds nothing to the header.
                    if (string.IsNullOrEmpty(filecontents))
                    {
                        return;
                    }

                    LogMessage += filecontents;
                }
            }
            catch (Exception)
            {
            }
        }

        private void CopyCommandExecute()
        {
            // Copies the backing field, which holds the header followed by the log.
            Clipboard.SetDataObject(logMessage);
        }

        private void SaveCommandExecute()
        {
            SaveFileDialog saveFile = new SaveFileDialog();
            saveFile.Filter = "Normal text file|*.txt";
            saveFile.FileName = "log";
            // ShowDialog returns a nullable bool, so only an explicit OK writes. File.Create
            // overwrites an existing file of that name.
            if (saveFile.ShowDialog() == true)
            {
                using (FileStream fs = File.Create(saveFile.FileName))
                {
                    using (StreamWriter sw = new StreamWriter(fs))
                    {
                        sw.Write(logMessage);
                    }
                }
            }
        }

        private bool CommandCanExecute()
        {
            return !String.IsNullOrEmpty(logMessage);
        }
    }
}
