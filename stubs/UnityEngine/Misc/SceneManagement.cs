// Stand-in for the UnityEngine.SceneManagement namespace. src/ only imports it (no member is called), so it
// holds just the SceneManager class; the stand-in's scenes are built by EngineLoop.LoadScene.
namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
    }
}
