/*
 * Provides an empty Prism bindable view model for the top view, without state or commands.
 */
using Prism.Commands;
using Prism.Ioc;
using Prism.Mvvm;
using Prism.Regions;
using System.Windows.Controls;

namespace FenviZo.Plugin.ViewModel
{
    public class TopViewModel : BindableBase
    {
        public TopViewModel()
        {
        }
    }
}
