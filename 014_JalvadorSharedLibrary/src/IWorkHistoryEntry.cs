/*
 * A recent-work entry with path, title and two connection descriptions.
 */
namespace Jalvador.SharedLibrary
{
    public interface IWorkHistoryEntry
    {
        string Path { get; }
        string Title { get; }
        string ConnectionDescription { get; }
        string ConnectionUserDescription { get; }
    }
}
