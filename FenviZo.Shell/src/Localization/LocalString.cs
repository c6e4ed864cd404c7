/*
 * XAML markup extension for shell strings. Both constructors bind it to the single
 * LocalizationService instance, and the second also sets the key.
 */
using System.Windows;
using System.Windows.Markup;
using FenviZo.Shared.Localization;

namespace FenviZo.Shell.Localization
{
    public class LocalString : LocalizationExtensionTemplate<ShellLocalizationKey>
    {
        public LocalString() : base(LocalizationService.GetInstance())
        { }
        public LocalString(ShellLocalizationKey kind) : base(LocalizationService.GetInstance())
        {
            Kind = kind;
        }
    }
}
