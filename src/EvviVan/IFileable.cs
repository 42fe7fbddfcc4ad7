namespace EvviVan
{
    /// <summary>
    /// Combines IRevisable, IDirtyable and ISelectable with two version counters.
    /// </summary>
    public interface IFileable : IRevisable, IDirtyable, ISelectable
    {
        int FileVersion { get; set; } // major, last save index
        int BakedFileVersion { get; set; } // minor, save revision
    }
}
