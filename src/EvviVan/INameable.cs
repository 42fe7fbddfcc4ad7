/*
 * Minimal contract for any object exposing a readable and writable Name string.
 */
namespace EvviVan
{
    public interface INameable
    {
        string Name { get; set; }
    }
}
