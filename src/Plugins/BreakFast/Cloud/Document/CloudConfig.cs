/*
 * Fixed cloud endpoints: a site root that ends in a slash, a functions base without one, and page
 * URLs built by appending paths to the root.
 */
namespace BreakFast
{
	/////////////////////////////////////////////////////////////////
	// BF Cloud の接続先
	public static class CloudConfig
	{
		public static class Urls
		{
			// 閲覧サイトのトップ (末尾は "/")
			public static string Top => "https://bf-cloud.example/";

			// Cloud Functions (末尾の "/" なし)
			public static string Functions => "https://functions.bf-cloud.example";

			public static string SignUp => Top + "signup";

			public static string PasswordReminder => Top + "password-reminder";

			public static string Help => Top + "help";
		}
	}
}
