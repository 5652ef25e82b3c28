// Stand-in for the UnityEngine.Assertions namespace. src/ only imports it (no Assert method is called), so it
// holds just the Assert class.
namespace UnityEngine.Assertions
{
    public static class Assert
    {
    }
}
