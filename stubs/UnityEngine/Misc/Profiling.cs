// Stand-in for the Unity.Profiling namespace. src/ only imports it (no marker is made), so it holds just the
// ProfilerMarker type; there is no profiler.
namespace Unity.Profiling
{
    public struct ProfilerMarker
    {
    }
}
