using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace DrawingTool.Factory.Material
{
    /// <summary>
    /// The INotifyPropertyChanged is implemented here, so that the graphics can be bound to the view (xaml file) for rendering.
    /// </summary>
    public abstract class MaterialBindableBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual bool SetProperty<T>(ref T storage, T value,
            [CallerMemberName] string propertyName = null)
        {
            if (Equals(storage, value))
                return false;

            storage = value;

            OnPropertyChanged(propertyName);

            return true;
        }

        protected virtual void OnPropertyChanged(
            [CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this,
                new PropertyChangedEventArgs(propertyName));
        }
    }

}
