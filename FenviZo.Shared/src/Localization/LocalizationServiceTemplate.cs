using System.ComponentModel;
using System.IO;

namespace FenviZo.Shared.Localization
{
    /// <summary>
    /// The texts of one key enum in the current language. Each language's table is the resource
    /// "Localization/&lt;key enum name&gt;.&lt;language&gt;.txt" embedded in the enum's assembly (with
    /// WithCulture="false"): lines "Key=Text", where "\n" in the text stands for a new line; blank
    /// lines and lines starting with '#' are skipped. A language without a table, or a key missing
    /// from it, takes the English text; a key in no table shows its own name.
    /// </summary>
    public class LocalizationServiceTemplate<TKey> : ILocalizationService, INotifyPropertyChanged where TKey : struct, Enum
    {
        private readonly Dictionary<string, Dictionary<string, string>> _tables = new Dictionary<string, Dictionary<string, string>>();

        protected LocalizationServiceTemplate()
        {
        }

        public event PropertyChangedEventHandler? PropertyChanged;

        /// <summary>The text of the key named; bindings use the path "[KeyName]".</summary>
        public string this[string key] => Enum.TryParse(key, out TKey kind) ? GetLocalizationString(kind) : key;

        public string GetLocalizationString(TKey key)
        {
            string name = key.ToString();
            return GetTable(LocalizationManager.GetInstance().CurrentLanguage).TryGetValue(name, out string? text)
                || GetTable(LocalizationManager.DefaultLanguage).TryGetValue(name, out text)
                ? text
                : name;
        }

        /// <summary>Refreshes every binding to the indexer.</summary>
        public void OnLanguageChanged()
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Item[]"));
        }

        private Dictionary<string, string> GetTable(string language)
        {
            lock (_tables)
            {
                if (!_tables.TryGetValue(language, out Dictionary<string, string>? table))
                {
                    table = ReadTable(language);
                    _tables.Add(language, table);
                }
                return table;
            }
        }

        private static Dictionary<string, string> ReadTable(string language)
        {
            var table = new Dictionary<string, string>();
            var assembly = typeof(TKey).Assembly;
            string suffix = $".{typeof(TKey).Name}.{language}.txt";
            string? resource = assembly.GetManifestResourceNames()
                .FirstOrDefault(n => n.EndsWith(suffix, StringComparison.OrdinalIgnoreCase));
            if (resource == null)
            {
                return table;
            }
            using var reader = new StreamReader(assembly.GetManifestResourceStream(resource)!);
            while (reader.ReadLine() is string line)
            {
                int separator = line.IndexOf('=');
                if (line.TrimStart().StartsWith('#') || separator <= 0)
                {
                    continue;
                }
                table[line.Substring(0, separator).Trim()] = line.Substring(separator + 1).Replace("\\n", "\n");
            }
            return table;
        }
    }
}
