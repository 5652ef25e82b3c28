/*
 * Carries the login dialog's outcome, set once in the constructor.
 */
namespace BreakFast.Cloud
{
    public class CloudLoginResult
    {
        public bool IsSucceeded { get; private set; }

        public CloudLoginResult(bool isSucceeded)
        {
            IsSucceeded = isSucceeded;
        }
    }
}
