/*
 * Stores application settings as name/value strings in one XML file. Reading and saving each
 * reload the whole file first. A save merges the collection's serialized values into the stored
 * ones and writes everything back, so stored settings missing from the collection survive.
 */
using System.Collections.Specialized;
using System.Configuration;
using System.IO;
using System.Xml.Linq;

namespace FenviZo.Shared.Common
{
    /// <summary>
    /// Keeps the user settings in an XML file of the user's product folder,
    /// one &lt;setting name="..."&gt;value&lt;/setting&gt; element per setting.
    /// </summary>
    public class CustomSettingsProvider : SettingsProvider
    {
        /// <summary>
        /// Recomputed on each access from the product's user directory.
        /// </summary>
        private static string SettingsFile => Path.Combine(ThorlabsProduct.UserDirectory, "UserSettings.xml");

        public override string ApplicationName { get; set; } = ThorlabsProduct.ProductName;

        public override void Initialize(string name, NameValueCollection config)
        {
            // ApplicationSettingsBase passes no name, and the base class refuses an empty one.
            base.Initialize(string.IsNullOrEmpty(name) ? nameof(CustomSettingsProvider) : name, config);
        }

        public override SettingsPropertyValueCollection GetPropertyValues(SettingsContext context, SettingsPropertyCollection collection)
        {
            Dictionary<string, string> stored = Load();
            var values = new SettingsPropertyValueCollection();
            foreach (SettingsProperty property in collection)
            {
                var value = new SettingsPropertyValue(property);
                // A setting not stored yet keeps its default value.
                if (stored.TryGetValue(property.Name, out string? serialized))
                {
                    value.SerializedValue = serialized;
                }
                // Marked clean because the value was just loaded, not changed.
                value.IsDirty = false;
                values.Add(value);
            }
            return values;
        }

        public override void SetPropertyValues(SettingsContext context, SettingsPropertyValueCollection collection)
        {
            Dictionary<string, string> stored = Load();
            foreach (SettingsPropertyValue value in collection)
            {
                // A value whose serialized form is not a string, such as null, is skipped, so its
                // earlier stored text stays.
                if (value.SerializedValue is string serialized)
                {
                    stored[value.Name] = serialized;
                }
            }
            // The folder may not exist before the first save; CreateDirectory does nothing if it
            // already does.
            Directory.CreateDirectory(ThorlabsProduct.UserDirectory);
            new XElement("settings", stored.Select(s => new XElement("setting", new XAttribute("name", s.Key), s.Value)))
                .Save(SettingsFile);
        }

        private static Dictionary<string, string> Load()
        {
            // With no file, nothing is stored, so every setting keeps its default.
            if (!File.Exists(SettingsFile))
            {
                return new Dictionary<string, string>();
            }
            // ToDictionary throws if two elements share a name. It also throws if an element has
            // no name attribute, because the cast then yields a null key.
            return XElement.Load(SettingsFile).Elements("setting")
                .ToDictionary(e => (string)e.Attribute("name")!, e => e.Value);
        }
    }
}
