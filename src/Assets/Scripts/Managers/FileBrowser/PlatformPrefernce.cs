/*
 * Supplies scroll sensitivity; GetPlatformValue returns its first argument, so ScrollSensiticity
 * is 40.
 */
using UnityEngine;

namespace BreakFast
{
    public static class PlatformPreference
    {
        static T GetPlatformValue<T>(T windows, T macOS)
        {
            return windows;
        }

        public static float ScrollSensiticity => GetPlatformValue(40f, 20f);
    }
}
