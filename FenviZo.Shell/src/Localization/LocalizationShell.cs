/*
 * Puts the shell's localization service into the shared static slot of the template base class.
 */
using FenviZo.Shared.Localization;

namespace FenviZo.Shell.Localization
{
    public class LocalizationShell : LocalizationClassTemplate<ShellLocalizationKey>
    {
        public static void ResiterService(ILocalizationService service)
        {
            LocalizationClassTemplate<ShellLocalizationKey>.serviceInstance = service;
        }

    }
}
