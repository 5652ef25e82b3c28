/*
 * Extension that runs an action on a reference only when it is non-null.
 */
using System;

public static class NullSafeExtension
{
    public static void IfNotNull<T>(this T obj, Action<T> action) where T : class
    {
        if (obj != null)
        {
            action(obj);
        }
    }
}
