namespace EvviVan
{
    /// <summary>
    /// Combines IRevisable, IDirtyable and ISelectable with two version counters.
    /// </summary>
    public interface IFileable : IRevisable, IDirtyable, ISelectable
    {
        int FileVersion { get; set; } // the latest version, from the app data
        int BakedFileVersion { get; set; } // the version of the copy shipped with the app
    }
}
