namespace EvviVan
{
    // Marker interface: the app's data classes declare it; no caller uses members of it.
    public interface ISelectable
    {
    }
}
