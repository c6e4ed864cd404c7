/*
 * Prepares the process-wide environment before any plugin view exists. Init runs these steps in
 * order: culture (hosted only), the default font, theme resources, the localization listener, and
 * the work and install directories.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using Microsoft.Win32;
using FenviZo.Plugin.Localization;
using FenviZo.Shared;
using FenviZo.Shared.Localization;

namespace FenviZo.Plugin.Plugin
{
    public static class PluginExtension
    {
        public static void Init(bool isStandAlone)
        {
            if (!isStandAlone)
            {
                // In hosted mode, every current and future thread is switched to the invariant
                // culture, so parsing and formatting no longer follow the machine locale.
                CultureInfo culture = CultureInfo.InvariantCulture;
                CultureInfo.DefaultThreadCurrentUICulture = culture;
                CultureInfo.DefaultThreadCurrentCulture = culture;
                CultureInfo.CurrentUICulture = culture;
                CultureInfo.CurrentCulture = culture;
            }
            SetDefaultFont();
            PluginTheme.LoadTelerikResource(isStandAlone);
            LocalizationManager.GetInstance().AddListener(PluginLocalizationService.GetInstance());
            SetWorkDirectory(isStandAlone);
        }

        public static void SetWorkDirectory(bool isStandAlone)
        {
            // WorkDirectory is always the application base directory; only InstallDirectory
            // depends on the mode.
            ThorlabsProduct.WorkDirectory = AppContext.BaseDirectory;
            if (isStandAlone)
            {
                // Standalone, the install directory is the folder of the running executable.
                ThorlabsProduct.InstallDirectory = Path.GetDirectoryName(Process.GetCurrentProcess().MainModule.FileName);
                return;
            }

            using RegistryKey baseKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32);
            using RegistryKey key = baseKey.OpenSubKey("Software\\Thorlabs\\" + ThorlabsProduct.ProductName);
            // Hosted, the install directory comes from the AppPath value under the product's key
            // in the 32-bit view of HKEY_LOCAL_MACHINE; if the key or the folder is missing,
            // InstallDirectory keeps its previous value.
            if (key != null)
            {
                string appPath = Convert.ToString(key.GetValue("AppPath"));
                if (Directory.Exists(appPath))
                {
                    ThorlabsProduct.InstallDirectory = appPath;
                }
            }
        }

        public static void SetDefaultFont()
        {
            FontFamily font = new FontFamily("Segoe UI");
            // WPF rejects a second OverrideMetadata for the same type, so the current default is
            // compared first and a repeated Init leaves it as it is.
            if (!TextElement.FontFamilyProperty.GetMetadata(typeof(TextElement)).DefaultValue.Equals(font))
            {
                TextElement.FontFamilyProperty.OverrideMetadata(typeof(TextElement), new FrameworkPropertyMetadata(font));
            }
            if (!TextBlock.FontFamilyProperty.GetMetadata(typeof(TextBlock)).DefaultValue.Equals(font))
            {
                TextBlock.FontFamilyProperty.OverrideMetadata(typeof(TextBlock), new FrameworkPropertyMetadata(font));
            }
        }
    }
}
