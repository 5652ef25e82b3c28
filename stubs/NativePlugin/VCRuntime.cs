// Stand-in for the product's VCRuntime check (is the Visual C++ runtime installed, which the native
// plugin needs): there is nothing to install here, so it reports true and file drops stay on.
public static class VCRuntime
{
    public static bool IsInstalled()
    {
        return true;
    }
}
