using BreakFast;
using Cysharp.Threading.Tasks;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// ソフトウェアのバグ報告用のフォームの制御
/// </summary>
public class UserReportDialogManager : DialogManager
{
	#region View

	/// <summary>
	/// メッセージ本文のプレユーザコメントを入力するためののテキストフィールド
	/// </summary>
	[SerializeField]
	private InspectorScrollTextArea commentTextArea;

	/// <summary>
	/// プレイヤーのログファイルを開くボタン
	/// </summary>
	[SerializeField]
	private Button buttonPlayerLog;

	/// <summary>
	/// プレイヤーの前回のログファイルを開くボタン
	/// </summary>
	[SerializeField]
	private Button buttonPlayerPrevLog;

	/// <summary>
	/// プレイスホルダー
	/// </summary>
	[SerializeField]
	private TextMeshProUGUI placeholder;

	#endregion

	private void Awake()
	{
		// Wired in Awake, so the log buttons work before Start runs.
		buttonPlayerLog.onClick.AddListener(() =>
		{
			CloudDiagnostics.OpenLog();
		});
		buttonPlayerPrevLog.onClick.AddListener(() =>
		{
			CloudDiagnostics.OpenPrevLog();
		});
	}

	// Start is called before the first frame update
	void Start()
    {
        base.Start();

		commentTextArea.HideTextArea = false;

		// 1フレーム中に2回テキストを挿入されているバグの回避
		// 前回にToggleから入力フォームに遷移した時に、tabキーが保存され、1フレーム後
		// に保存されていたtabキーのイベントの発生とともに、別のフォームによる入力の
		// イベントが発生し、同一フレーム中に2回入力されているように動作した。
		// 根本的には別のコンポーネントや同一フレームの処理を確認しきれていない以上、
		// 次のフレームの更新で、FocusControlを初期化することによって回避している。
		Algorithm.RunAfterUniTaskYield(() => GUI.FocusControl(null));

	}

    // Update is called once per frame
	void Update()
    {
        base.Update();
		// プレースホルダー設定
		placeholder.gameObject.SetActive(commentTextArea.text.Length + Input.compositionString.Length < 1);

	}


	/// <summary>
	/// ボタンを押したときの動作の登録。
	/// 送信時は、コメントの入力は不要とし、入力欄が空文字のままで送信するとnullが使用される。
	/// </summary>
	/// <param name="index">設定するボタンのインデックス</param>
	/// <param name="action">ダイアログが返すコメント内容(本文)のstring</param>
	public void AddAction(int index, System.Action<string> action)
	{
		// index must be within _Buttons. Each call adds another listener, so two calls for the
		// same index invoke both actions.
		_Buttons[index].onClick.AddListener(() =>
		{
			string message = commentTextArea.text;

			action.Invoke(message);
		});
	}
}
