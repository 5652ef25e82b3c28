// Stand-in for Firebase.Auth.FirebaseAuth (the pre-v10 SDK, whose sign-in yields the FirebaseUser).
// Accounts are read from the local JSON file named by the environment variable
// BREAKFAST_FIREBASE_ACCOUNTS: an array of {email, password, uid, displayName}. Nothing else signs in;
// without the file every sign-in fails with UserNotFound. A failed sign-in faults the task as the SDK
// does: with an AggregateException whose InnerException is the FirebaseException (ErrorCode = AuthError).
// The signed-in user stays for the process.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace Firebase.Auth
{
    public sealed class FirebaseAuth
    {
        public const string AccountsVariable = "BREAKFAST_FIREBASE_ACCOUNTS";

        static readonly FirebaseAuth s_DefaultInstance = new FirebaseAuth();

        volatile FirebaseUser m_CurrentUser;

        FirebaseAuth()
        {
        }

        public static FirebaseAuth DefaultInstance => s_DefaultInstance;

        public FirebaseUser CurrentUser => m_CurrentUser;

        public void SignOut()
        {
            // The user is cleared without raising any StateChanged event.
            m_CurrentUser = null;
        }

        public Task<FirebaseUser> SignInWithEmailAndPasswordAsync(string email, string password)
        {
            var completion = new TaskCompletionSource<FirebaseUser>(TaskCreationOptions.RunContinuationsAsynchronously);
            ThreadPool.QueueUserWorkItem(_ =>
            {
                try
                {
                    FirebaseUser user = SignIn(email, password);
                    // The user is set without a StateChanged event, unlike the SDK's FirebaseAuth,
                    // whose StateChanged listeners are told of each sign-in and sign-out.
                    m_CurrentUser = user;
                    completion.SetResult(user);
                }
                catch (FirebaseException e)
                {
                    completion.SetException(new AggregateException(e));
                }
            });
            return completion.Task;
        }

        static FirebaseUser SignIn(string email, string password)
        {
            if (!IsWellFormedEmail(email))
                throw new FirebaseException((int)AuthError.InvalidEmail, "The email address is badly formatted.");

            foreach (Account account in ReadAccounts())
            {
                if (!string.Equals(account.email, email, StringComparison.OrdinalIgnoreCase))
                    continue;
                if (account.password != password)
                    throw new FirebaseException((int)AuthError.WrongPassword, "The password is invalid or the user does not have a password.");
                return new FirebaseUser(account.uid, account.email, account.displayName);
            }
            throw new FirebaseException((int)AuthError.UserNotFound, "There is no user record corresponding to this identifier. The user may have been deleted.");
        }

        static List<Account> ReadAccounts()
        {
            string path = Environment.GetEnvironmentVariable(AccountsVariable);
            if (string.IsNullOrEmpty(path) || !File.Exists(path))
                return new List<Account>();
            try
            {
                return JsonConvert.DeserializeObject<List<Account>>(File.ReadAllText(path)) ?? new List<Account>();
            }
            catch (Exception e) when (e is IOException || e is JsonException)
            {
                throw new FirebaseException((int)AuthError.Failure, "An internal error has occurred: " + e.Message);
            }
        }

        static bool IsWellFormedEmail(string email)
        {
            if (string.IsNullOrEmpty(email))
                return false;
            int at = email.IndexOf('@');
            if (at <= 0 || at != email.LastIndexOf('@') || at == email.Length - 1)
                return false;
            foreach (char c in email)
            {
                if (char.IsWhiteSpace(c))
                    return false;
            }
            return true;
        }

        sealed class Account
        {
            public string email;
            public string password;
            public string uid;
            public string displayName;
        }
    }
}
