/*
 * Keeps one shell localization service. The static constructor creates it and registers it with
 * LocalizationShell, so registration is done before GetInstance hands it out.
 */
using FenviZo.Shared.Localization;

namespace FenviZo.Shell.Localization
{
    public class LocalizationService : LocalizationServiceTemplate<ShellLocalizationKey>
    {
        private static LocalizationService instance = null;

        private LocalizationService() { }

        static LocalizationService()
        {
            instance = new LocalizationService();
            LocalizationShell.ResiterService(instance);
        }

        public static LocalizationService GetInstance() 
        { 
            return instance;
        }


    }
}
