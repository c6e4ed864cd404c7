namespace FenviZo.Shared.Localization
{
    /// <summary>Holds the localization service of one key enum.</summary>
    public class LocalizationClassTemplate<TKey> where TKey : struct, Enum
    {
        protected static ILocalizationService? serviceInstance;
    }
}
