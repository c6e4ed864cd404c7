/*
 * Ties the plugin's localization classes to one shared PluginLocalizationService. Its static
 * constructor creates that instance and registers it with PluginLocalization. LocalString passes
 * the same instance to its base through GetInstance. Registration therefore happens only when the
 * service class is first used, for example by constructing a LocalString.
 */
using System.Windows;
using System.Windows.Markup;
using FenviZo.Shared.Localization;

namespace FenviZo.Plugin.Localization
{

    public class LocalString : LocalizationExtensionTemplate<PluginLocalziationKey>
    {
        public LocalString() : base(PluginLocalizationService.GetInstance()) { }

        /// <summary>
        /// The positional form sets Kind directly; the parameterless form leaves Kind to be
        /// assigned as a property.
        /// </summary>
        public LocalString(PluginLocalziationKey kind) : base(PluginLocalizationService.GetInstance())
        {
            this.Kind = kind;
        }
    }
    public class PluginLocalization : LocalizationClassTemplate<PluginLocalziationKey>
    {
        public static void ResiterService(ILocalizationService service)
        {
            serviceInstance = service;
        }
    }
    public class PluginLocalizationService : LocalizationServiceTemplate<PluginLocalziationKey>
    {
        static PluginLocalizationService instance;

        /// <summary>
        /// Runs once per app domain, before the first GetInstance call, so the service is
        /// registered with PluginLocalization exactly once.
        /// </summary>
        static PluginLocalizationService()
        {
            instance = new PluginLocalizationService();
            PluginLocalization.ResiterService(instance);
        }

        /// <summary>
        /// The private constructor keeps the static field as the only instance.
        /// </summary>
        private PluginLocalizationService() { }

        public static PluginLocalizationService GetInstance() => instance;
    }
}
