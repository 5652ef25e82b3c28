/*
 * Two IBinder implementations share one Bind signature, so the same binding code can either write
 * fields into a string-keyed dictionary or read them back, and Binder holds one shared instance of
 * each. Packing stores enums as int, bool, int, string and byte[] as they are, and long as its
 * eight BitConverter bytes; unpacking reverses each case. Types outside these cases are left
 * untouched in both directions.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace BreakFast
{
    public class Binder
    {
        public static readonly UnPackBinder UnPackBinderObject = new UnPackBinder();
        public static readonly PackBinder PackBinderObject = new PackBinder();
    }

    public class UnPackBinder : IBinder
    {
        public bool IsUnpackMode()
        {
            return true;
        }

        public void Bind<T>(ref T member, string key, IDictionary<string, object> members, T orDefault = default(T))
        {
            var type = typeof(T);
            try {
                if (type.IsEnum) {
                    member = (T)members[key];
                }
                else if (type == typeof(bool) || type == typeof(int) || type == typeof(string) || type == typeof(byte[])) {
                    member = (T)members[key];
                }
                else if (type == typeof(long)) {
                    var val = (byte[])members[key];
                    member = (T)Convert.ChangeType(BitConverter.ToInt64(val, 0), typeof(long));
                }
            } catch(Exception) {
                // A missing key, a stored value of the wrong type or a byte array too short for
                // ToInt64 all end up here, and the member gets orDefault.
                member = orDefault;
            }
        }
    }

    public class PackBinder : IBinder
    {
        public bool IsUnpackMode()
        {
            return false;
        }

        public void Bind<T>(ref T member, string key, IDictionary<string, object> members, T orDefault = default(T))
        {
            var type = typeof(T);
            if (type.IsEnum) {
                members[key] = (int)(object)member;
            }
            else if (type == typeof(bool) || type == typeof(int) || type == typeof(string) || type == typeof(byte[])) {
                members[key] = member;
            }
            else if (type == typeof(long)) {
                members[key] = BitConverter.GetBytes((long)(object)member);
            }
        }
    }
}
