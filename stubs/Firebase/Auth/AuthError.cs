// Stand-in for Firebase.Auth.AuthError: the error codes of Firebase Auth (FirebaseException.ErrorCode).
namespace Firebase.Auth
{
    public enum AuthError
    {
        None = 0,
        Failure = 1,
        InvalidEmail = 11,
        WrongPassword = 12,
        UserNotFound = 14
    }
}
