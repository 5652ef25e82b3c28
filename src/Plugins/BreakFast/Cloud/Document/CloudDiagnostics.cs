/*
 * Gives access to the current and previous player logs under persistentDataPath and sends user bug
 * reports to Firebase Storage. StartUserReportSequence asks for a comment and returns quietly if
 * the dialog is canceled. It then uploads the comment with app version and OS, plus whichever logs
 * exist, into a new folder under reports/.
 */
using System;
using System.IO;
using System.Text;
using Cysharp.Threading.Tasks;
using Firebase.Storage;
using UnityEngine;

namespace BreakFast
{
	/////////////////////////////////////////////////////////////////
	// 不具合報告: プレイヤーのログを開く、コメントとログを BF Cloud の reports/ に送る
	public static class CloudDiagnostics
	{
		public static string LogPath => Path.Combine(Application.persistentDataPath, "Player.log");
		public static string PrevLogPath => Path.Combine(Application.persistentDataPath, "Player-prev.log");

		public static void OpenLog()
		{
			// The file path is converted to an absolute file URI so that OpenURL receives a URL.
			Application.OpenURL(new Uri(LogPath).AbsoluteUri);
		}

		public static void OpenPrevLog()
		{
			Application.OpenURL(new Uri(PrevLogPath).AbsoluteUri);
		}

		/////////////////////////////////////////////////////////////////
		// 報告ダイアログでコメントを書いてもらい、ログと一緒に送る
		public static async UniTask StartUserReportSequence()
		{
			string comment;
			try
			{
				comment = await AppDialog.ShowUserReportDialogAsync();
			}
			catch (OperationCanceledException)
			{
				return;
			}

			var closeIndicator = AppDialog.ShowLoadingIndicator();
			try
			{
				var folder = FirebaseStorage.DefaultInstance.RootReference.Child("reports")
					.Child(DateTime.UtcNow.ToString("yyyyMMddHHmmss") + "_" + Guid.NewGuid().ToString("N"));
				var text = comment + "\n\n" + "Version: " + Application.version + "\n" + "OS: " + Environment.OSVersion + "\n";
				await folder.Child("comment.txt").PutBytesAsync(Encoding.UTF8.GetBytes(text));
				foreach (var log in new[] { LogPath, PrevLogPath })
				{
					if (!System.IO.File.Exists(log))
					{
						continue;
					}
					// FileShare.ReadWrite allows reading the log while another handle still has it
					// open for writing.
					using (var stream = new FileStream(log, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
					using (var memory = new MemoryStream())
					{
						stream.CopyTo(memory);
						await folder.Child(Path.GetFileName(log)).PutBytesAsync(memory.ToArray());
					}
				}
				Notification.Show(LanguageHelper.GetNotificationString("UserReportSent"));
			}
			catch (Exception e)
			{
				Debug.LogException(e);
				AppDialog.ShowGenericErrorDialog(LanguageHelper.GetDialogString("UserReportFailed"));
			}
			finally
			{
				// The loading indicator closes after both success and failure.
				closeIndicator();
			}
		}
	}
}
