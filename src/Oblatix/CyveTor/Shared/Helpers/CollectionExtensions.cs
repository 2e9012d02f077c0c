/*
 * Removes each given item from the list, only its first match each time; items not in the list are
 * ignored.
 */
namespace Oblatix.CyveTor.Shared.Helpers;

public static class CollectionExtensions
{
    public static void RemoveRange<T>(this List<T> list, IEnumerable<T> items)
    {
        foreach (var item in items)
        {
            list.Remove(item);
        }
    }
}
