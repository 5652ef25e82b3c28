/*
 * Startup overlay. On Awake it starts fading its canvas group to transparent, and the object is
 * destroyed when the fade ends. It also hides the spinner and the message, then runs a coroutine
 * that reveals the spinner after one second and the message after the given total delay. An
 * exception from the fade task is logged and destroys the object, and OnDestroy stops the
 * coroutine.
 */
using System.Collections;
using System.Threading;
using Cysharp.Threading.Tasks;
using DG.Tweening;
using TMPro;
using UnityEngine;

public class PrepareAppIndicator : MonoBehaviour
{
    [SerializeField] private CanvasGroup canvasGroup;
    [SerializeField] private TextMeshProUGUI startupMessageText;
    [SerializeField] private Transform indicatorTransform;
    
    private Coroutine messageCoroutine;

    private void Awake()
    {
        WaitForPreparingApp(this.GetCancellationTokenOnDestroy()).
            Forget(OnException);

        indicatorTransform.gameObject.SetActive(false);
        startupMessageText.gameObject.SetActive(false);
        messageCoroutine = StartCoroutine(ShowStartUpMessageCoroutine(5.0f));
    }

    private void OnException(System.Exception e)
    {
        Debug.LogException(e);
        Destroy(gameObject);
    }
    
    private async UniTask WaitForPreparingApp(CancellationToken token = default)
    {
        canvasGroup.DOFade(0, 0.25f).OnComplete(() =>
        {
            Destroy(gameObject);
        });
    }

    private IEnumerator ShowStartUpMessageCoroutine(float delaySeconds)
    {
        yield return new WaitForSeconds(1f);
        indicatorTransform.gameObject.SetActive(true);
        // With delaySeconds 5 this second wait is 4 s, so the message appears 5 s after Awake; Max
        // keeps a delay under 1 s from giving a negative wait.
        yield return new WaitForSeconds(Mathf.Max(delaySeconds - 1f, 0f));
        startupMessageText.gameObject.SetActive(true);
    }

    private void OnDestroy()
    {
        if (messageCoroutine != null)
        {
            StopCoroutine(messageCoroutine);
            messageCoroutine = null;
        }
    }
}
