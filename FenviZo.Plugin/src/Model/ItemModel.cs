/*
 * A bindable list item that holds a zero-based Index, a Name and an ImageData, and raises change
 * notifications through Prism's BindableBase.
 */
using System;
using Prism.Mvvm;

namespace FenviZo.Plugin.Model
{
    public class ItemModel : BindableBase
    {
        int index = 0;

        public int Index
        {
            get { return index; }
            set
            {
                if (this.index == value)
                    return;
                this.SetProperty(ref this.index, value);
                // DisplayIndex is derived from Index, so its change is raised here as well; for
                // example, Index 0 shows as 1.
                this.RaisePropertyChanged(nameof(DisplayIndex));
            }
        }

        public int DisplayIndex
        {
            get { return Index + 1; }
        }

        string name = string.Empty;

        public string Name
        {
            get { return name; }
            set
            {
                if (this.name == value)
                    return;
                this.SetProperty(ref this.name, value);
            }
        }

        private ImageData data = new ImageData();

        public ImageData Data
        {
            get { return data; }
            set
            {
                // The comparison is by reference: assigning a different ImageData with equal
                // content still notifies, while changes made inside the current instance raise
                // nothing.
                if (this.data == value)
                    return;
                this.SetProperty(ref this.data, value);
            }
        }
    }
}
