/*
 * Drives the update-announcement dialog and holds the version set by SetVersion. Whichever button
 * is pressed, the dialog records through UpdateNotification whether to skip that version: false
 * for remind-later (index 0), the skip toggle for download (index 1) and for close. Start keeps
 * the dialog transparent until the button layout has been rebuilt.
 */
using BreakFast;
using Cysharp.Threading.Tasks;
using TMPro;
using UnityEngine;
using UnityEngine.UI;


/// <summary>
/// ソフトウェアのアップデート告知用のダイアログ制御
/// </summary>
public class UpdateNotificationDialogManager : DialogManager
{
    #region View
    /// <summary>
    /// アップデートについての詳細の文章を返す。
    /// </summary>
    public static string DetailsOfUpdateText => LanguageHelper.GetDialogString("UpdateNotificationDetails");

    /// <summary>
    /// 本文のテキスト
    /// </summary>
    [SerializeField]
    private TextMeshProUGUI contentTextRef;

    /// <summary>
    /// ボタンのRootTransformのRectTransform
    /// ボタンは左詰にしているが、内部では右詰に配置して、内容物のサイズを確定させる。
    /// </summary>
    [SerializeField]
    private RectTransform buttonsRootRtf;

    /// <summary>
    /// 閉じるボタンの参照
    /// TutorialManagerから参照される。
    /// </summary>
    [SerializeField]
    private Button closeButtonRef;
    /// <summary>
    /// 閉じるボタンの参照
    /// TutorialManagerから参照される。
    /// </summary>
    public Button CloseButtonRef => closeButtonRef;

    /// <summary>
    /// この確認ダイアログを、次回のソフトウェア起動時に再度開くかどうかのチェックボタン
    /// </summary>
    [SerializeField]
    private Toggle skipToggle;

    /// <summary>
    /// この確認ダイアログを、次回のソフトウェア起動時に再度開くかどうかのチェックボタンが、チェックされているかどうかの状態を取得する。
    /// </summary>
    public bool IsCheckedSkip => skipToggle.isOn;

    /// <summary>
    ///  表示するバージョンを設定する
    /// </summary>
    public void SetVersion(string version)
    {
        // Must be called before any button is pressed; otherwise the empty default version is what
        // gets recorded.
        this.version = version;
    }

    /// <summary>
    ///  表示する文章を設定する
    /// </summary>
    public void SetContentText(string content)
    {
        contentTextRef.text = content;
    }
    #endregion



    /// <summary>
    /// 告知を次回のソフトウェア起動時に再度表示し、再度表示するかどうかは設定に従う。
    /// </summary>
    private void onPressedRemindMeLater()
    {
        UpdateNotification.RegisterSkipHistory(version, false);
    }

    /// <summary>
    /// 告知を次回のソフトウェアを起動時に再度表示するかどうかを設定する
    /// </summary>
    private void onPressedGoToDownload()
    {
        UpdateNotification.RegisterSkipHistory(version, IsCheckedSkip);
    }

    private void onPressedCloseButton()
    {
        UpdateNotification.RegisterSkipHistory(version, IsCheckedSkip);
    }

    protected override async void Start()
    {
        base.Start();

        closeButtonRef.onClick.AddListener(onPressedCloseButton);

        AddAction(0, onPressedRemindMeLater);
        AddAction(1, onPressedGoToDownload);

        // キャンバスグループを追加する	
        var group = gameObject.AddComponent<CanvasGroup>();

        // Alpha 0 keeps the dialog invisible until the rebuild below has run.
        group.alpha = 0f; // 完全に非表示にする

        // Start is async void, so Unity does not wait here; the dialog stays transparent and the
        // code below runs only after the delay ends.
        await UniTask.Delay(1);

        // Each button is rebuilt before the root, so the root's layout group measures the buttons'
        // final sizes.
        foreach (var button in _Buttons)
        {
            LayoutRebuilder.ForceRebuildLayoutImmediate(button.GetComponent<RectTransform>());
        }
        LayoutRebuilder.ForceRebuildLayoutImmediate(buttonsRootRtf);
        // Removing the group restores normal visibility now that the sizes are settled.
        Destroy(group);

    }

    private string version = string.Empty;
}
