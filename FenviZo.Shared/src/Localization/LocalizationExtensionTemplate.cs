using System.Windows;
using System.Windows.Data;
using System.Windows.Markup;

namespace FenviZo.Shared.Localization
{
    /// <summary>
    /// XAML text of a key, e.g. {loc:LocalString Kind=SomeKey}: a binding to the service's indexer,
    /// so the text follows a language change.
    /// </summary>
    public class LocalizationExtensionTemplate<TKey> : MarkupExtension where TKey : struct, Enum
    {
        private readonly LocalizationServiceTemplate<TKey> _service;

        public LocalizationExtensionTemplate(LocalizationServiceTemplate<TKey> service)
        {
            _service = service;
        }

        public TKey Kind { get; set; }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            var target = serviceProvider.GetService(typeof(IProvideValueTarget)) as IProvideValueTarget;
            // Only a dependency property (also inside a template) or a style setter can take a binding.
            if (target?.TargetProperty is DependencyProperty || target?.TargetObject is Setter)
            {
                var binding = new Binding($"[{Kind}]") { Source = _service, Mode = BindingMode.OneWay };
                return binding.ProvideValue(serviceProvider);
            }
            return _service.GetLocalizationString(Kind);
        }
    }
}
