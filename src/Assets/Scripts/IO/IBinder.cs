/*
 * Bind takes a member by ref, a key and a default, so one call serves either direction, which
 * IsUnpackMode reports.
 */
using System.Collections.Generic;

namespace BreakFast
{
    /// <summary>
    /// plist の辞書とメンバーを相互に変換する (PackBinder / UnPackBinder)
    /// </summary>
    public interface IBinder
    {
        bool IsUnpackMode();

        void Bind<T>(ref T member, string key, IDictionary<string, object> members, T orDefault = default(T));
    }
}
