// Stand-in for Firebase.FirebaseException: an error of a Firebase call, with the SDK's error code.
using System;

namespace Firebase
{
    public class FirebaseException : Exception
    {
        public FirebaseException(int errorCode, string message)
            : base(message)
        {
            ErrorCode = errorCode;
        }

        public int ErrorCode { get; }
    }
}
