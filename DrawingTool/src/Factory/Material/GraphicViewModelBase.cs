using System;

namespace DrawingTool.Factory.Material
{
    /// <summary>
    /// The base graphics that are rendered onto the BitmapSource.
    /// </summary>
    public abstract class GraphicViewModelBase: MaterialBindableBase, ICloneable
    {
        public virtual object Clone()
        {
            return this.MemberwiseClone();
        }
    }
}
