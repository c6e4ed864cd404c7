using System.Configuration;
using System.IO;
using System.Reflection;

namespace FenviZo.Shared
{
    /// <summary>
    /// The state of the running product that the shell and the plug-in share.
    /// </summary>
    public static class ThorlabsProduct
    {
        private static Configuration? _personalizationConfig;

        /// <summary>The product name of the running program (its AssemblyProduct attribute).</summary>
        public static string ProductName { get; } =
            Assembly.GetEntryAssembly()?.GetCustomAttribute<AssemblyProductAttribute>()?.Product
            ?? Assembly.GetEntryAssembly()?.GetName().Name
            ?? "FenviZo";

        /// <summary>The version of the running program, without the source revision the build appends after '+'.</summary>
        public static string Version { get; } =
            Assembly.GetEntryAssembly()?.GetCustomAttribute<AssemblyInformationalVersionAttribute>()?.InformationalVersion.Split('+')[0]
            ?? Assembly.GetEntryAssembly()?.GetName().Version?.ToString()
            ?? "1.0.0";

        /// <summary>The serial number of the connected device; empty while none is connected.</summary>
        public static string SerialNo { get; set; } = string.Empty;

        /// <summary>The model name of the connected device.</summary>
        public static string ProductDescription { get; set; } = string.Empty;

        /// <summary>"Light" or "Dark".</summary>
        public static string ColorStyle { get; set; } = "Dark";

        /// <summary>Read from the appSetting "IsAllowMultiConnection" of the program's configuration file; false when absent.</summary>
        public static bool IsAllowMultiConnection { get; set; } =
            bool.TryParse(ConfigurationManager.AppSettings["IsAllowMultiConnection"], out bool allow) && allow;

        public static string WorkDirectory { get; set; } = AppContext.BaseDirectory;

        public static string InstallDirectory { get; set; } = AppContext.BaseDirectory;

        /// <summary>The folder of this user's files of the product (settings, personalization, logs).</summary>
        internal static string UserDirectory =>
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), ProductName);

        /// <summary>
        /// This user's personalization file (e.g. the last used directory); Save writes it back.
        /// </summary>
        public static Configuration PersonalizationConfig
        {
            get
            {
                if (_personalizationConfig == null)
                {
                    Directory.CreateDirectory(UserDirectory);
                    var map = new ExeConfigurationFileMap { ExeConfigFilename = Path.Combine(UserDirectory, "Personalization.config") };
                    _personalizationConfig = ConfigurationManager.OpenMappedExeConfiguration(map, ConfigurationUserLevel.None);
                }
                return _personalizationConfig;
            }
        }
    }

    public enum ColorStyle
    {
        LightStyle,
        DarkStyle,
    }
}
