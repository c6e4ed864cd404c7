namespace FenviZo.Shared.Localization
{
    /// <summary>Told by LocalizationManager when the language changes.</summary>
    public interface ILocalizationService
    {
        void OnLanguageChanged();
    }

    /// <summary>Holds the current language and tells its listeners when it changes.</summary>
    public class LocalizationManager
    {
        /// <summary>The language whose string tables every assembly ships, used where no other fits.</summary>
        public const string DefaultLanguage = "en";

        private static readonly LocalizationManager _instance = new LocalizationManager();
        private readonly List<ILocalizationService> _listeners = new List<ILocalizationService>();

        private LocalizationManager()
        {
        }

        public static LocalizationManager GetInstance()
        {
            return _instance;
        }

        /// <summary>A language id such as "en"; never empty.</summary>
        public string CurrentLanguage { get; private set; } = DefaultLanguage;

        public void AddListener(ILocalizationService service)
        {
            lock (_listeners)
            {
                if (!_listeners.Contains(service))
                {
                    _listeners.Add(service);
                }
            }
        }

        /// <summary>Sets the language ("" means English) and tells every listener.</summary>
        public void SetLanguage(string lanId)
        {
            CurrentLanguage = string.IsNullOrEmpty(lanId) ? DefaultLanguage : lanId;
            ILocalizationService[] listeners;
            lock (_listeners)
            {
                listeners = _listeners.ToArray();
            }
            foreach (ILocalizationService listener in listeners)
            {
                listener.OnLanguageChanged();
            }
        }
    }
}
