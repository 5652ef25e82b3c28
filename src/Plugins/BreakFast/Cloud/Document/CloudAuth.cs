/*
 * Wraps the Firebase Auth default instance for email/password sign-in, sign-out and queries about
 * the signed-in user. The property getters and SignOut log exceptions to the Unity console and
 * return a fallback instead of throwing, while SignIn lets failures reach its caller.
 */
using Cysharp.Threading.Tasks;
using Firebase.Auth;
using System;

namespace BreakFast.Cloud
{
	public static class CloudAuth
	{
		/// <summary>
		/// Length bounds for document names and passwords are only declared here; nothing in this
		/// class enforces them.
		/// </summary>
		public readonly static int DocumentNameLengthMin = 1;
		public readonly static int DocumentNameLengthMax = 30;
		public readonly static int PasswordLengthMin = 4;
		public readonly static int PasswordLengthMax = 64;

		public static bool IsUserAuthenticated
		{
			get
			{
				try
				{
					return FirebaseAuth.DefaultInstance.CurrentUser != null;
				}
				catch (Exception ex)
				{
					UnityEngine.Debug.LogException(ex);
					return false;
				}
			}
		}

		public static string UserName
		{
			get
			{
				// Checked first so a signed-out user yields an empty string instead of a
				// dereference of a null CurrentUser.
				if (!IsUserAuthenticated)
				{
					return "";
				}
				try
				{
					return FirebaseAuth.DefaultInstance.CurrentUser.DisplayName;
				}
				catch (Exception ex)
				{
					UnityEngine.Debug.LogException(ex);
					return "";
				}
			}
		}

		public static void SignOut()
		{
			if (!IsUserAuthenticated)
			{
				UnityEngine.Debug.LogError("[BFCloud] CurrentUser is Empty. Please login.");
				return;
			}
			try
			{
				FirebaseAuth.DefaultInstance.SignOut();
			}
			catch (Exception ex)
			{
				UnityEngine.Debug.LogException(ex);
			}
		}

		public async static UniTask<FirebaseUser> SignIn(string email, string password)
		{
			// Unlike the other members, nothing is caught here: any failure of the awaited sign-in
			// task propagates to the caller.
			return await FirebaseAuth.DefaultInstance.SignInWithEmailAndPasswordAsync(email, password);
		}
	}
}
