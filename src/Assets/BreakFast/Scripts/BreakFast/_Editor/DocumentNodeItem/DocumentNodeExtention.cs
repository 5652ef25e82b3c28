/*
 * Helpers for ReadOnlyCollection. The emptiness check also accepts null through extension syntax,
 * and one helper wraps a single ElementIndex in a collection. SingleOrDefault returns default
 * rather than throwing when more than one item exists.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;

public static class DocumentNodeExtention
{
    public static bool IsNullOrEmpty(this ReadOnlyCollection<ElementIndex> elementIndices)
    {
        if (elementIndices == null) return true;
        if (elementIndices.Count < 1) return true;
        return false;
    }
    public static ReadOnlyCollection<ElementIndex> ToReadOnlyCollection(this ElementIndex elementIndex)
    {
        return new ReadOnlyCollection<ElementIndex>(new List<ElementIndex>() { elementIndex });
    }

    public static T SingleOrDefault<T>(this ReadOnlyCollection<T> collection)
    {
        if (collection.Count < 1 || collection.Count > 1)
        {
            return default;
        }
        return collection[0];
    }
}
