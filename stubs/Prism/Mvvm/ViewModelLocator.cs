// Stand-in for Prism (not served here): the XAML switch that gives a view its view model.
using System.Windows;

namespace Prism.Mvvm
{
    /// <summary>
    /// Wires the view model as soon as the flag turns true, even in a designer; Prism skips wiring
    /// in design mode.
    /// </summary>
    public static class ViewModelLocator
    {
        public static readonly DependencyProperty AutoWireViewModelProperty = DependencyProperty.RegisterAttached(
            "AutoWireViewModel", typeof(bool), typeof(ViewModelLocator), new PropertyMetadata(false, OnAutoWireViewModelChanged));

        public static bool GetAutoWireViewModel(DependencyObject obj)
        {
            return (bool)obj.GetValue(AutoWireViewModelProperty);
        }

        public static void SetAutoWireViewModel(DependencyObject obj, bool value)
        {
            obj.SetValue(AutoWireViewModelProperty, value);
        }

        private static void OnAutoWireViewModelChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if ((bool)e.NewValue && d is FrameworkElement view)
            {
                ViewModelLocationProvider.AutoWireViewModelChanged(view, (v, viewModel) => ((FrameworkElement)v).DataContext = viewModel);
            }
        }
    }
}
