// Stand-in for the name UIWidgets.Button. WidgetInspectorController has `using Button = UIWidgets.Button;`
// and never uses it, while files that import both UIWidgets and UnityEngine.UI use a bare `Button`
// meaning UnityEngine.UI.Button. A type named UIWidgets.Button would make those ambiguous, so the name is
// a namespace: the alias binds to it, and `using UIWidgets;` does not import namespaces.
namespace UIWidgets.Button
{
    public static class ButtonNamespace
    {
    }
}
