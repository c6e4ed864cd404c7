/*
 * Merges the plugin's resource dictionaries into the application resources: optional theme files,
 * the plugin control styles, then two color files. Dictionaries merged later win for keys they
 * share with earlier ones, so this order decides which style applies. Color files are skipped when
 * a dictionary with the same Source is already merged.
 */
using System.Collections.Generic;
using System.Windows;
using System;

namespace FenviZo.Plugin.Plugin
{
    public static class PluginTheme
    {
        public static void LoadTelerikResource(bool isStandAlone)
        {
            //Material File First, If file contains same style ,will be override by later
            List<string> materialFiles = new List<string>();
            // The list is empty, so this loop currently merges nothing.
            foreach (string file in materialFiles)
            {
                string source = string.Format("/Telerik.Windows.Themes.Material;component/Themes/" + file);
                ResourceDictionary resourceDictionary = new ResourceDictionary { Source = new Uri(source, UriKind.RelativeOrAbsolute) };
                if (IsNewResourceDictionary(resourceDictionary))
                {
                    Application.Current.Resources.MergedDictionaries.Add(resourceDictionary);
                }
            }
            //Custom Style For Contol
            ResourceDictionary controlsDic = new ResourceDictionary { Source = new Uri($"/FenviZo.Plugin;component/Styles/PluginStyles.xaml", UriKind.RelativeOrAbsolute) };
            // The style dictionary is added without the Source check used for the other files, so
            // each call adds it once more.
            Application.Current.Resources.MergedDictionaries.Add(controlsDic);

            //Color File For Contol
            List<string> colorFiles = new List<string>()
            {
                "DigitalOne_Solid.xaml",
                "DigitalTwo_Solid.xaml"
            };
            foreach (string file in colorFiles)
            {
                string source = string.Format("/FenviZo.Plugin;component/Resources/" + file);
                ResourceDictionary resourceDictionary = new ResourceDictionary { Source = new Uri(source, UriKind.RelativeOrAbsolute) };
                if (IsNewResourceDictionary(resourceDictionary))
                {
                    Application.Current.Resources.MergedDictionaries.Add(resourceDictionary);
                }
            }

            // Only the hosted mode calls SetColorStyle.
            if (!isStandAlone)
                SetColorStyle();
        }

        private static bool IsNewResourceDictionary(ResourceDictionary dict)
        {
            for (int i = 0; i < Application.Current.Resources.MergedDictionaries.Count; i++)
            {
                // Uri equality compares values, so two dictionaries built from the same path
                // string count as the same.
                if (Application.Current.Resources.MergedDictionaries[i].Source == dict.Source)
                {
                    return false;
                }
            }

            return true;
        }

        public static void SetColorStyle()
        {
        }
    }
}
