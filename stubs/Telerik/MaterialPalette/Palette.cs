// Stand-in for the Telerik controls (not served here): the Material palette values the program sets.
using System.Windows.Media;

namespace Telerik.Windows.Controls.MaterialPalette
{
    /// <summary>
    /// Only stores the values the program sets, starting from defaults; Telerik's Material palette
    /// starts from its theme's values and styles its controls by them.
    /// </summary>
    public static class Palette
    {
        public static double FontSizeS { get; set; }
        public static double FontSize { get; set; }
        public static double FontSizeL { get; set; }
        public static FontFamily? FontFamily { get; set; }

        public static Color AccentNormalColor { get; set; }
        public static Color AccentHoverColor { get; set; }
        public static Color AccentPressedColor { get; set; }
        public static Color DividerColor { get; set; }
        public static Color IconColor { get; set; }
        public static Color MainColor { get; set; }
        public static Color MarkerColor { get; set; }
        public static Color ValidationColor { get; set; }
        public static Color ComplementaryColor { get; set; }
        public static Color AlternativeColor { get; set; }
        public static Color MarkerInvertedColor { get; set; }
        public static Color PrimaryColor { get; set; }
        public static Color PrimaryNormalColor { get; set; }
        public static Color PrimaryFocusColor { get; set; }
        public static Color PrimaryHoverColor { get; set; }
        public static Color PrimaryPressedColor { get; set; }
        public static Color RippleColor { get; set; }
        public static Color ReadOnlyBackgroundColor { get; set; }
        public static Color ReadOnlyBorderColor { get; set; }

        public static double PrimaryOpacity { get; set; }
        public static double SecondaryOpacity { get; set; }
        public static double DisabledOpacity { get; set; }
        public static double DividerOpacity { get; set; }
    }
}
