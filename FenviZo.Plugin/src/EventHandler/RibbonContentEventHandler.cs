/*
 * Handles the save-profile and load-profile requests that arrive through the Prism event
 * aggregator, and reports each outcome as a status message or a message box. Saving writes the
 * slide view model's item names and durations, plus the current product description, to a JSON
 * file. The item images go into multi-frame TIFF files next to it, named with the suffixes
 * "_Sequence" and "_Overlapping". Loading reads these back, checks the HD/SE product family,
 * rebuilds the items at screen resolution, and restores the previous items if an exception occurs.
 * Both dialogs share a remembered folder kept in the personalization config. A Disconnect state
 * removes all three subscriptions.
 */
using Microsoft.Win32;
using Prism.Events;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Text.Json;
using System.Windows;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using FenviZo.Plugin.Helper;
using FenviZo.Plugin.Localization;
using FenviZo.Plugin.Model;
using FenviZo.Plugin.Service;
using FenviZo.Plugin.ViewModel;
using FenviZo.Shared;
using FenviZo.Shared.Event;

namespace FenviZo.Plugin.EventHandler
{
    public class RibbonContentEventHandler
    {
        private IEventAggregator eventAggregator;
        /// <summary>
        /// Its Sequence.Items and OverlappingItems are read on save and replaced on load.
        /// </summary>
        private SlideViewModel slideViewModel;
        private readonly ImageService imageService;
        private PluginLocalizationService localizationService = PluginLocalizationService.GetInstance();

        public RibbonContentEventHandler(IEventAggregator ea, SlideViewModel vm, ImageService service)
        {
            eventAggregator = ea;
            slideViewModel = vm;
            imageService = service;

            // Passing true keeps a strong reference, so these handlers stay alive until
            // OnDisconnectExecute unsubscribes them explicitly.
            eventAggregator.GetEvent<SaveProfileEvent>().Subscribe(OnSaveProfile, true);
            eventAggregator.GetEvent<LoadProfileEvent>().Subscribe(OnLoadProfile, true);
            eventAggregator.GetEvent<ConnectDeviceEvent>().Subscribe(OnDisconnectExecute, true);
        }

        private void OnDisconnectExecute(DeviceStatus status)
        {
            // Other connection states are ignored; the constructor is the only place that
            // subscribes, so a handler that has been disconnected stays silent from then on.
            if (status.State == ConnectState.Disconnect)
            {
                eventAggregator.GetEvent<SaveProfileEvent>().Unsubscribe(OnSaveProfile);
                eventAggregator.GetEvent<LoadProfileEvent>().Unsubscribe(OnLoadProfile);
                eventAggregator.GetEvent<ConnectDeviceEvent>().Unsubscribe(OnDisconnectExecute);
            }
        }

        public void OnSaveProfile()
        {
            // Only names, durations and the product description go into the JSON; the pixel data
            // is written separately, in the same item order, so that index i in each list matches
            // frame i of the TIFF.
            DeviceProfileModel profile = new DeviceProfileModel()
            {
                ProductName = ThorlabsProduct.ProductDescription,
                SequenceNames = slideViewModel.Sequence.Items.Select(item => item.Name).ToList(),
                SequenceDurations = slideViewModel.Sequence.Items.Select(item => item.Duration).ToList(),
                OverlappingNames = slideViewModel.OverlappingItems.Select(item => item.Name).ToList(),
            };

            // 0 updates the status bar, 1 shows a message box on the UI thread through the
            // Dispatcher, and -1 (cancel) clears the status text.
            int result = SaveProfile(profile);
            if(result == 0)
                eventAggregator.GetEvent<UpdateStatusEvent>().Publish(localizationService.GetLocalizationString(PluginLocalziationKey.SaveProfileSucceeded));
            else if (result == 1)
                Application.Current.Dispatcher.Invoke(() => MessageBox.Show(Application.Current.MainWindow, localizationService.GetLocalizationString(PluginLocalziationKey.SaveProfileFailed), ThorlabsProduct.ProductDescription));
            else
            {
                //User cancelled
                eventAggregator.GetEvent<UpdateStatusEvent>().Publish("");
            }
        }

        /***
         * This will gather the json file as well as the sequence and the overlapping state.
         * It will provide a optional destination for the json to save the personalization.
         * @param profile The device profile with personalization name.
         * @return 0 Success, 1 Write Permission deny , -1 User cancel
         ***/
        private int SaveProfile(DeviceProfileModel profile)
        {
            string saveDirectory = GetCurrentDirectory();

            SaveFileDialog sfd = new SaveFileDialog();
            sfd.InitialDirectory = saveDirectory;
            sfd.Filter = "Json files (*.json)|*.json;";

            Nullable<bool> result = sfd.ShowDialog();
            if (result == true)
            {
                // The directory is the text before the last backslash, for example
                // "C:\data\p.json" gives "C:\data"; if that folder has no usable Write permission,
                // the method returns before any file is written.
                string currentDirectory = sfd.FileName.Substring(0, sfd.FileName.LastIndexOf('\\'));

                if (!HasWritePrivilege(currentDirectory))
                {
                    return 1;
                }
            }
            else
            {
                return -1;
            }

            // FileMode.Create overwrites an existing file of the same name.
            using (var fs = new FileStream(sfd.FileName, FileMode.Create))
            {
                JsonSerializer.Serialize(fs, profile);
            }

            // When the list is empty, no TIFF is written; LoadProfile only asks for the TIFF when
            // the matching name list is non-empty.
            if (slideViewModel.Sequence.Items.Count > 0)
            {
                BitmapEncoder encoder = new TiffBitmapEncoder();
                foreach (var sequenceItem in slideViewModel.Sequence.Items)
                {
                    // Every frame is Bgra32 at 96 DPI with a stride of 4 bytes per pixel, so a
                    // 1920-pixel-wide image gives a stride of 7680 and needs at least 7680 * YSize
                    // bytes of MultiChannelsData.
                    encoder.Frames.Add(BitmapFrame.Create(BitmapSource.Create(sequenceItem.Data.XSize, sequenceItem.Data.YSize, 96, 96, System.Windows.Media.PixelFormats.Bgra32, null, sequenceItem.Data.MultiChannelsData, sequenceItem.Data.XSize * 4)));
                }

                // "C:\data\p.json" becomes "C:\data\p_Sequence.tif".
                using (var stream = File.Create(sfd.FileName.Substring(0, sfd.FileName.LastIndexOf('.')) + "_Sequence.tif"))
                {
                    encoder.Save(stream);
                }
            }

            if (slideViewModel.OverlappingItems.Count > 0)
            {
                BitmapEncoder encoder = new TiffBitmapEncoder();
                foreach (var overlappingItem in slideViewModel.OverlappingItems)
                {
                    encoder.Frames.Add(BitmapFrame.Create(BitmapSource.Create(overlappingItem.Data.XSize, overlappingItem.Data.YSize, 96, 96, System.Windows.Media.PixelFormats.Bgra32, null, overlappingItem.Data.MultiChannelsData, overlappingItem.Data.XSize * 4)));
                }

                using (var stream = File.Create(sfd.FileName.Substring(0, sfd.FileName.LastIndexOf('.')) + "_Overlapping.tif"))
                {
                    encoder.Save(stream);
                }
            }

            // The folder is remembered only after every write has succeeded; exceptions from the
            // writes are not caught in this method.
            string newSaveDirectory = sfd.FileName.Substring(0, sfd.FileName.LastIndexOf('\\'));
            SetCurrentDirectory(newSaveDirectory);

            return 0;
        }

        /// <summary>
        /// Codes 2 and 3 both show the same mismatch warning; any other code, which is -1 for
        /// cancel, clears the status text.
        /// </summary>
        public void OnLoadProfile()
        {
            var result = LoadProfile(out DeviceProfileModel profile);
            if (result == 0)
            {
                eventAggregator.GetEvent<UpdateStatusEvent>().Publish(localizationService.GetLocalizationString(PluginLocalziationKey.LoadProfileSucceeded));
            }
            else if(result == 1)
            {
                Application.Current.Dispatcher.Invoke(() => MessageBox.Show(Application.Current.MainWindow, localizationService.GetLocalizationString(PluginLocalziationKey.LoadProfileFailed), ThorlabsProduct.ProductDescription));
            }
            else if(result == 2)
            {
                Application.Current.Dispatcher.Invoke(() => MessageBox.Show(Application.Current.MainWindow, localizationService.GetLocalizationString(PluginLocalziationKey.ProfileDeviceMismatch), ThorlabsProduct.ProductDescription, MessageBoxButton.OK, MessageBoxImage.Warning));
            }
            else if(result == 3)
            {
                Application.Current.Dispatcher.Invoke(() => MessageBox.Show(Application.Current.MainWindow, localizationService.GetLocalizationString(PluginLocalziationKey.ProfileDeviceMismatch), ThorlabsProduct.ProductDescription, MessageBoxButton.OK, MessageBoxImage.Warning));
            }
            else
            {
                //User cancelled
                eventAggregator.GetEvent<UpdateStatusEvent>().Publish("");
            }
        }
        /***
         * This will open a file explorer to select json file that previously generated.
         * To load a new profile, the old sequence and the overlapping image will be replaced.
         * @return 0: Found profile  1: Not Found or Wrong Profile -1: User Cancel  2: Device Product Mismatch 3: Profile Product Mismatch
         ***/
        private int LoadProfile(out DeviceProfileModel profile)
        {
            profile = null;

            string loadDirectory = GetCurrentDirectory();

            OpenFileDialog ofd = new OpenFileDialog();
            ofd.InitialDirectory = loadDirectory;
            ofd.Filter = "Json files (*.json)|*.json;";
            // ShowDialog returns bool?, and anything other than true counts as a cancel, with
            // profile left null.
            if (ofd.ShowDialog().Value != true)
            {
                return -1;
            }
            else
            {
                // The folder is remembered before the file is parsed, so a load that fails still
                // updates the start folder for the next dialog.
                string newLoadDirectory = ofd.FileName.Substring(0, ofd.FileName.LastIndexOf('\\'));
                SetCurrentDirectory(newLoadDirectory);
            }

            using (var fs = new FileStream(ofd.FileName, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                //Record all the current sequence and overlapping images
                List<SequenceItem> lastSequenceItems = slideViewModel.Sequence.Items.ToList();
                List<ItemModel> lastOverlappingItems = slideViewModel.OverlappingItems.ToList();

                try
                {
                    // Malformed JSON throws and ends up as code 1 through the catch block; a
                    // literal null document returns 1 directly.
                    profile = JsonSerializer.Deserialize<DeviceProfileModel>(fs);
                    if (profile == null)
                    {
                        return 1;
                    }

                    // Example: a profile named "X SE" loaded while the current product is "X HD"
                    // passes this check (it contains SE) but fails the next one, because false
                    // differs from true, so it returns 2; a name that contains neither HD nor SE
                    // returns 3.
                    bool isHDProduct = IsHDProduct(profile.ProductName);
                    bool isSEProduct = IsSEProduct(profile.ProductName);
                    if (!isHDProduct && !isSEProduct)
                    {
                        return 3;
                    }

                    if (IsHDProduct(ThorlabsProduct.ProductDescription) != isHDProduct)
                    {
                        return 2;
                    }

                    if (profile.SequenceNames.Count > 0)
                    {
                        var sequnceImagePath = ofd.FileName.Substring(0, ofd.FileName.LastIndexOf('.')) + "_Sequence.tif";
                        // When this file is missing, 1 is returned before anything has been
                        // cleared, so no revert is needed.
                        if (File.Exists(sequnceImagePath))
                        {
                            slideViewModel.Sequence.Items.Clear();
                            using (var stream = new FileStream(sequnceImagePath, FileMode.Open, FileAccess.Read, FileShare.Read))
                            {
                                var decoder = new TiffBitmapDecoder(stream, BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.Default);
                                // Names and durations are indexed by frame; if the TIFF has more
                                // frames than the JSON lists, the index exception is caught, the
                                // old items are reverted and 1 is returned.
                                for (int i = 0; i < decoder.Frames.Count; i++)
                                {
                                    SequenceItem item = new SequenceItem();
                                    item.Index = i;
                                    item.Name = profile.SequenceNames[i];
                                    item.Duration = profile.SequenceDurations[i];
                                    // Frames are converted to Bgra32 and scaled to the
                                    // ImageService screen size, so a profile saved at another
                                    // resolution still fits the current screen.
                                    item.Data = ImageHelper.ConvertToBgra32(decoder.Frames[i]);
                                    if (item.Data.XSize != imageService.ScreenWidth || item.Data.YSize != imageService.ScreenHeight)
                                    {
                                        item.Data.Resize(imageService.ScreenWidth, imageService.ScreenHeight);
                                    }
                                    slideViewModel.Sequence.Items.Add(item);
                                }
                            }
                        }
                        else
                        {
                            return 1;
                        }
                    }

                    if (profile.OverlappingNames.Count > 0)
                    {
                        var overlappingImagePath = ofd.FileName.Substring(0, ofd.FileName.LastIndexOf('.')) + "_Overlapping.tif";
                        if (File.Exists(overlappingImagePath))
                        {
                            slideViewModel.OverlappingItems.Clear();
                            using (var stream = new FileStream(overlappingImagePath, FileMode.Open, FileAccess.Read, FileShare.Read))
                            {
                                var decoder = new TiffBitmapDecoder(stream, BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.Default);
                                for (int i = 0; i < decoder.Frames.Count; i++)
                                {
                                    ItemModel item = new ItemModel();
                                    item.Index = i;
                                    item.Name = profile.OverlappingNames[i];
                                    item.Data = ImageHelper.ConvertToBgra32(decoder.Frames[i]);
                                    if (item.Data.XSize != imageService.ScreenWidth || item.Data.YSize != imageService.ScreenHeight)
                                    {
                                        item.Data.Resize(imageService.ScreenWidth, imageService.ScreenHeight);
                                    }
                                    slideViewModel.OverlappingItems.Add(item);
                                }
                            }
                        }
                        else
                        {
                            // This case throws instead of returning, so that the catch block also
                            // reverts a sequence that may already have been replaced above.
                            throw new FileNotFoundException(overlappingImagePath);
                        }
                    }

                    // These refresh calls run only after both lists have been rebuilt
                    // successfully.
                    slideViewModel.Sequence.UpdateAddDeleteStatus();
                    slideViewModel.UpdateAfterItemsChanged();
                }
                catch (Exception)
                {
                    //Revert the sequence and overlapping
                    slideViewModel.Sequence.Items.Clear();
                    // The items are restored from the snapshots taken before the try block.
                    slideViewModel.Sequence.Items.AddRange(lastSequenceItems);
                    slideViewModel.OverlappingItems.Clear();
                    slideViewModel.OverlappingItems.AddRange(lastOverlappingItems);
                    return 1;
                }
            }
            return 0;
        }

        /***
         * Read the recently saved or loaded directory.
         ***/
        private string GetCurrentDirectory()
        {
            // A saved folder is used only when it still exists and passes HasWritePrivilege;
            // otherwise the user's Documents folder is used, both for saving and for loading.
            string result;
            if (ThorlabsProduct.PersonalizationConfig.AppSettings.Settings.AllKeys.Contains("currentDirectory"))
            {
                string savedPath = ThorlabsProduct.PersonalizationConfig.AppSettings.Settings["currentDirectory"].Value;
                if (HasWritePrivilege(savedPath))
                {
                    result = savedPath;
                }
                else
                {
                    result = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
                }
            }
            else
            {
                result = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
            }
            return result;
        }

        /// <summary>
        /// Allows writing only when at least one Allow rule and no Deny rule, explicit or
        /// inherited, grants every Write bit to the current user's SID or one of its groups; for
        /// example, an inherited Allow Modify rule for a group the user belongs to counts, because
        /// Modify includes Write.
        /// </summary>
        private bool HasWritePrivilege(String dirpath)
        {
            bool bFoundAllow = false;
            bool bFoundDeny = false;

            // A null or non-existent path returns false, which also makes GetCurrentDirectory fall
            // back to Documents.
            if ((dirpath == null) || (!Directory.Exists(dirpath)))
            {
                return false;
            }

            DirectorySecurity fsec = new DirectoryInfo(dirpath).GetAccessControl();
            if (fsec == null)
            {
                return false;
            }
            AuthorizationRuleCollection acl = fsec.GetAccessRules(true, true, typeof(SecurityIdentifier));
            using var user = WindowsIdentity.GetCurrent();
            //enumerate the current user's and its groups' rules for Write bit to be set
            var rules = acl.Cast<FileSystemAccessRule>().Where(rule => (rule.IdentityReference.Equals(user.User) || user.Groups.Contains(rule.IdentityReference))
                && (int)FileSystemRights.Write == ((int)FileSystemRights.Write & (int)rule.FileSystemRights));
            // A rule that grants only some Write bits, such as WriteData alone, was filtered out
            // above and is not counted.
            foreach (FileSystemAccessRule rule in rules)
            {
                if (rule.AccessControlType == AccessControlType.Allow)
                {
                    bFoundAllow = true;
                }
                else if (rule.AccessControlType == AccessControlType.Deny)
                {
                    bFoundDeny = true;
                }
            }

            // Any matching Deny rule outweighs all Allow rules.
            return bFoundAllow && !bFoundDeny;
        }

        /***
         * Update the recently saved or loaded directory.
         ***/
        private void SetCurrentDirectory(string currentDirectory)
        {
            Configuration config = ThorlabsProduct.PersonalizationConfig;
            // The key is updated in place when it exists and added otherwise, so that it is never
            // added twice.
            if (config.AppSettings.Settings.AllKeys.Contains("currentDirectory"))
            {
                config.AppSettings.Settings["currentDirectory"].Value = currentDirectory;
            }
            else
            {
                config.AppSettings.Settings.Add("currentDirectory", currentDirectory);
            }

            try
            {
                // Exceptions while saving are swallowed, so a failed save only loses the
                // remembered folder; the save or load itself is not affected.
                config.Save(ConfigurationSaveMode.Modified);
            }
            catch (Exception)
            { }
        }

        private static bool IsHDProduct(string productName)
        {
            // The check is a case-sensitive substring match, and null gives false; "ABC-HD"
            // matches, but "abc-hd" does not.
            return productName?.Contains("HD") ?? false;
        }

        private static bool IsSEProduct(string productName)
        {
            return productName?.Contains("SE") ?? false;
        }
    }
}
