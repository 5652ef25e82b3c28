// Stand-in for UIWidgets.Extensions: the ForEach extension over any sequence.
using System;
using System.Collections.Generic;

namespace UIWidgets
{
    public static class Extensions
    {
        // Calls action on each element of source, in order.
        public static void ForEach<T>(this IEnumerable<T> source, Action<T> action)
        {
            foreach (var item in source)
            {
                action(item);
            }
        }
    }
}
