/*
 * Exposes ribbon Save and Load commands that carry no data themselves; each only publishes a
 * parameterless profile event through the Prism event aggregator, leaving the saving or loading to
 * whatever subscribes.
 */
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using System.Windows.Input;
using FenviZo.Shared.Event;

namespace FenviZo.Shell.ViewModel
{
    public class RibbonContentViewModel : BindableBase
    {
        public ICommand SaveConfigCommand { get; set; }
        public ICommand LoadConfigCommand { get; set; }

        IEventAggregator eventAggregator;
        public RibbonContentViewModel(IEventAggregator ea)
        {
            eventAggregator = ea;
            SaveConfigCommand = new DelegateCommand(SaveConfigCommandExecute);
            LoadConfigCommand = new DelegateCommand(LoadConfigCommandExecute);
        }

        private void SaveConfigCommandExecute()
        {
            eventAggregator.GetEvent<SaveProfileEvent>().Publish();
        }

        private void LoadConfigCommandExecute()
        {
            eventAggregator.GetEvent<LoadProfileEvent>().Publish();
        }
    }
}
