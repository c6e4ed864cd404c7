// Stand-in for the Telerik controls (not served here): lets a DialogOpening handler stop the picker's own dialog.
namespace Telerik.Windows.Controls.FileDialogs
{
    public class DialogOpeningEventArgs : EventArgs
    {
        public bool Cancel { get; set; }
    }
}
