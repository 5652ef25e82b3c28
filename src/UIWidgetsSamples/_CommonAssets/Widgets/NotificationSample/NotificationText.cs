/*
 * Plays one toast: it fades and slides in, waits for the display time or a click, fades and slides
 * back, then destroys itself. A UniTaskCompletionSource created at the start of PlayRoutine backs
 * WaitForCompletionAsync and is completed just before the object is destroyed. OnPointerClick both
 * cuts the wait short and raises OnClicked once.
 */
using DG.Tweening;
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Cysharp.Threading.Tasks;

public class NotificationText : MonoBehaviour, IPointerClickHandler, INotification
{
    [SerializeField]
    private TMPro.TextMeshProUGUI messageText;
    [SerializeField]
    private CanvasGroup canvasGroup;
    [SerializeField]
    private float displayDuration = 2.0f;
    [SerializeField]
    private float fadeInDuration = 0.35f; // アニメーション時間を短縮
    [SerializeField]
    private float fadeOutDuration = 0.35f; // アニメーション時間を短縮
    [SerializeField]
    private Vector2 moveOffset = new Vector2(0f, 50f); // 相対的な移動量

    private bool isClicked;
    private RectTransform rtf;
    public event Action OnClicked;

    private UniTaskCompletionSource tcs;

    public string Message
    {
        get => messageText.text;
        set => messageText.text = value;
    }

    void Awake()
    {
        rtf = GetComponent<RectTransform>();
    }

    [ContextMenu("Test Notification")]
    public void TestNotification()
    {
        StartCoroutine(PlayRoutine("This is a test notification!", displayDuration));
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        if (isClicked)
        {
            return;
        }

        isClicked = true;
        OnClicked?.Invoke();
    }

    public void Show() {
        // StartCoroutine runs PlayRoutine up to its first yield right away, so tcs exists by the
        // time a caller asks for WaitForCompletionAsync.
        StartCoroutine(PlayRoutine(messageText.text, displayDuration));
    }

    IEnumerator PlayRoutine(string message, float duration)
    {
        tcs = new UniTaskCompletionSource();

        // The two frame waits and the forced layout rebuilds let the layout size itself to the new
        // text before the slide reads anchoredPosition.
        yield return null;
        this.Message = message;
        yield return null;
        UnityEngine.UI.LayoutRebuilder.ForceRebuildLayoutImmediate(messageText.rectTransform); // テキスト更新
        UnityEngine.UI.LayoutRebuilder.ForceRebuildLayoutImmediate(this.rtf);

        // フェードイン
        DOTween.To(
            () => 0f,
            x => canvasGroup.alpha = x,
            1f, fadeInDuration).SetEase(Ease.OutCubic);

        // スライドアニメーション（現在の位置を基準に移動）
        Vector2 originalPos = rtf.anchoredPosition;

        DOTween.To(
            () => originalPos,
            v => rtf.anchoredPosition = v,
            originalPos + moveOffset, fadeInDuration).SetEase(Ease.OutCubic);


        float startTime = Time.time;
        // The timer starts together with the fade-in. With the defaults, the toast is fully shown
        // for about 1.65 s and gone about 2.35 s after the layout frames.
        while (Time.time - startTime < duration && !this.isClicked)
        {
            yield return null; // クリックされたら即時フェードアウト
        }

        // フェードアウト
        DOTween.To(
            () => canvasGroup.alpha,
            x => canvasGroup.alpha = x,
            0f, fadeOutDuration).SetEase(Ease.InCubic);

        // 移動を元に戻す
        Vector2 from = rtf.anchoredPosition;
        DOTween.To(
            () => from,
            v => rtf.anchoredPosition = v,
            originalPos, fadeOutDuration).SetEase(Ease.InCubic);

        // The task completes only after the fade-out time has passed, just before the object is
        // destroyed.
        yield return new WaitForSeconds(fadeOutDuration);
        this.isClicked = false; // フラグリセット

        tcs.TrySetResult();

        Destroy(this.gameObject);
    }

    public UniTask WaitForCompletionAsync()
    {
        return tcs.Task;
    }
    void OnDestroy()
    {
        tcs = null;
    }
}
