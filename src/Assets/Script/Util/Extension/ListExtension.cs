/*
 * Helpers for IList: find an element by object identity, or build a new List copied from the
 * source with one change applied, leaving the source unchanged.
 */
using System;
using System.Collections.Generic;

public static class ListExtension
{
    /// <summary>
    /// ReferenceEqualsで重複チェック
    /// </summary>
    public static int ReferenceIndexOf<T>(this IList<T> src, T value) where T : class
    {
        if (null == value)
        {
            throw new ArgumentNullException("value is must not be null");
        }

        for (var i = 0; i < src.Count; i++)
        {
            // Only the same instance matches, so an equal but distinct object yields -1; with
            // duplicates the first index wins.
            if (ReferenceEquals(src[i], value))
            {
                return i;
            }
        }

        return -1;
    }

    public static IList<T> SetCopy<T>(this IList<T> src, int index, T newValue)
    {
        // The initializer assigns after copying, so index must lie within the source count; it
        // replaces and never appends.
        return new List<T>(src) { [index] = newValue };
    }

    public static IList<T> AddCopy<T>(this IList<T> src, T newValue)
    {
        return new List<T>(src) { newValue };
    }

    public static IList<T> RemoveCopy<T>(this IList<T> src, int index)
    {
        var ret = new List<T>(src);
        ret.RemoveAt(index);
        return ret;
    }

    public static IList<T> InsertCopy<T>(this IList<T> src, int index, T newValue)
    {
        var ret = new List<T>(src);
        ret.Insert(index, newValue);
        return ret;
    }

    public static IList<T> InsertRangeCopy<T>(this IList<T> src, int index, IEnumerable<T> collection)
    {
        var ret = new List<T>(src);
        ret.InsertRange(index, collection);
        return ret;
    }
}
