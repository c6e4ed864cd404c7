/*
 * Applies the app's typography and color palette to the Telerik Material palette, then announces
 * theme changes. SetFontFamily sets three font sizes and the Segoe UI family. SetColorStyle writes
 * a full set of palette colors and opacities for the chosen style. It then records the style name
 * in shared product state and publishes the same name through Prism's event aggregator, so other
 * parts of the app can react.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Media;
using Prism.Events;
using Prism.Ioc;
using Telerik.Windows.Controls.MaterialPalette;
using FenviZo.Shared;
using FenviZo.Shared.Event;
using ColorConverter = System.Windows.Media.ColorConverter;

namespace FenviZo.Shell.Infrastructure
{
    public static class ApplicationTheme
    {
        public const int RibbonHeight = 64;

        public static void SetFontFamily()
        {
            Palette.FontSizeS = 10;
            Palette.FontSize = 12;
            Palette.FontSizeL = 14;
            Palette.FontFamily = new FontFamily("Segoe UI");
        }

        /// <summary>
        /// Only LightStyle gets its own branch; every other value takes the default branch, so the
        /// dark palette is the fallback.
        /// </summary>
        public static void SetColorStyle(ColorStyle style)
        {
            switch (style)
            {
                case ColorStyle.LightStyle:
                    // The accent, validation, MarkerInverted, PrimaryNormal, focus, hover, pressed
                    // and read-only background values match the default branch, as do the
                    // opacities. Only the divider, icon, main, marker, complementary, alternative,
                    // primary, ripple and read-only border colors differ.
                    Palette.AccentNormalColor = (Color)ColorConverter.ConvertFromString("#FFD1EC3C");
                    Palette.AccentHoverColor = (Color)ColorConverter.ConvertFromString("#FFE4F577");
                    Palette.AccentPressedColor = (Color)ColorConverter.ConvertFromString("#FF8CBD18");
                    // Each string is ARGB hex, so the first pair is alpha. ConvertFromString
                    // returns object, hence the cast to Color.
                    Palette.DividerColor = (Color)ColorConverter.ConvertFromString("#1F000000");
                    Palette.IconColor = (Color)ColorConverter.ConvertFromString("#FF000000");
                    Palette.MainColor = (Color)ColorConverter.ConvertFromString("#FFFFFFFF");
                    Palette.MarkerColor = (Color)ColorConverter.ConvertFromString("#FF000000");
                    Palette.ValidationColor = (Color)ColorConverter.ConvertFromString("#FFD50000");
                    Palette.ComplementaryColor = (Color)ColorConverter.ConvertFromString("#FFE0E0E0");
                    Palette.AlternativeColor = (Color)ColorConverter.ConvertFromString("#FFF5F5F5");
                    Palette.MarkerInvertedColor = (Color)ColorConverter.ConvertFromString("#FFFFFFFF");
                    Palette.PrimaryColor = (Color)ColorConverter.ConvertFromString("#FFFAFAFA");
                    Palette.PrimaryNormalColor = (Color)ColorConverter.ConvertFromString("#FF0086AF");
                    Palette.PrimaryFocusColor = (Color)ColorConverter.ConvertFromString("#FF9FA8DA");
                    Palette.PrimaryHoverColor = (Color)ColorConverter.ConvertFromString("#FF006F94");
                    Palette.PrimaryPressedColor = (Color)ColorConverter.ConvertFromString("#FF005B70");
                    Palette.RippleColor = (Color)ColorConverter.ConvertFromString("#FFFFFFFF");
                    Palette.ReadOnlyBackgroundColor = (Color)ColorConverter.ConvertFromString("#00FFFFFF");
                    Palette.ReadOnlyBorderColor = (Color)ColorConverter.ConvertFromString("#FFABABAB");
                    // Opacities are fractions from 0 to 1 and are the same in both branches.
                    Palette.PrimaryOpacity = 0.87;
                    Palette.SecondaryOpacity = 0.54;
                    Palette.DisabledOpacity = 0.26;
                    Palette.DividerOpacity = 0.38;
                    break;
                default:
                    Palette.AccentNormalColor = (Color)ColorConverter.ConvertFromString("#FFD1EC3C");
                    Palette.AccentHoverColor = (Color)ColorConverter.ConvertFromString("#FFE4F577");
                    Palette.AccentPressedColor = (Color)ColorConverter.ConvertFromString("#FF8CBD18");
                    Palette.DividerColor = (Color)ColorConverter.ConvertFromString("#40FFFFFF");
                    Palette.IconColor = (Color)ColorConverter.ConvertFromString("#FFF2F2F2");
                    Palette.MainColor = (Color)ColorConverter.ConvertFromString("#FF252525");
                    Palette.MarkerColor = (Color)ColorConverter.ConvertFromString("#FFFFFFFF");
                    Palette.ValidationColor = (Color)ColorConverter.ConvertFromString("#FFD50000");
                    Palette.ComplementaryColor = (Color)ColorConverter.ConvertFromString("#FF5F5F5F");
                    Palette.AlternativeColor = (Color)ColorConverter.ConvertFromString("#FF3F3F3F");
                    Palette.MarkerInvertedColor = (Color)ColorConverter.ConvertFromString("#FFFFFFFF");
                    Palette.PrimaryColor = (Color)ColorConverter.ConvertFromString("#FF0D0D0D");
                    Palette.PrimaryNormalColor = (Color)ColorConverter.ConvertFromString("#FF0086AF");
                    Palette.PrimaryFocusColor = (Color)ColorConverter.ConvertFromString("#FF9FA8DA");
                    Palette.PrimaryHoverColor = (Color)ColorConverter.ConvertFromString("#FF006F94");
                    Palette.PrimaryPressedColor = (Color)ColorConverter.ConvertFromString("#FF005B70");
                    Palette.RippleColor = (Color)ColorConverter.ConvertFromString("#FF000000");
                    Palette.ReadOnlyBackgroundColor = (Color)ColorConverter.ConvertFromString("#00FFFFFF");
                    Palette.ReadOnlyBorderColor = (Color)ColorConverter.ConvertFromString("#FF7F7F7F");
                    Palette.PrimaryOpacity = 0.87;
                    Palette.SecondaryOpacity = 0.54;
                    Palette.DisabledOpacity = 0.26;
                    Palette.DividerOpacity = 0.38;
                    break;
            }

            // The stored name and the published payload are the same string, "Light" or "Dark", so
            // readers of the shared state and event subscribers agree. The state is written before
            // publishing, so handlers that read it see the new value.
            ThorlabsProduct.ColorStyle = style == ColorStyle.LightStyle ? "Light" : "Dark";
            // The aggregator is resolved from Prism's global container on each call, so the
            // container must already exist when this runs. The palette is set before the event, so
            // subscribers see the new colors.
            ContainerLocator.Container.Resolve<IEventAggregator>().GetEvent<ThemeChangedEvent>().Publish(style == ColorStyle.LightStyle ? "Light" : "Dark");
        }
    }
}
