namespace FenviZo.Plugin.Service
{
    /// <summary>
    /// The list a name must be unique in.
    /// </summary>
    public enum NameType
    {
        Sequence,
        Overlapping
    }
}
