// Stand-in for the Telerik controls (not served here): the XAML namespace the views use for them.
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.telerik.com/2008/xaml/presentation", "Telerik.Windows.Controls")]
