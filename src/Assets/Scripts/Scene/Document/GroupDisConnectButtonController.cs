/*
 * Button that reports hover after a delay. Entering starts a coroutine that waits 0.15 s and calls
 * OnEnter only if the pointer is still over the button; leaving stops that coroutine and calls
 * OnExit at once. It exposes two arrow images, whose colors are reset on Start and whenever
 * ResetImages is called.
 */
using BreakFast;
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class GroupDisConnectButtonController : Button, IPointerEnterHandler, IPointerExitHandler
{
    [SerializeField] Image _UpperArrowImageRef;
    [SerializeField] Image _LowerArrowImageRef;

    public Image UpperArrowImageRef {
        get {
            return _UpperArrowImageRef;
        }
    }
    public Image LowerArrowImageRef {
        get {
            return _LowerArrowImageRef;
        }
    }

    private bool _IsMouseOver;

    private const float _ArrowImageDisplayTime=0.15f;

    private Coroutine _DisplayCoroutine;

    /// <summary>
    /// Both start as empty delegates, so invoking them with no subscriber does nothing.
    /// </summary>
    public Action OnEnter = () => { };
    public Action OnExit = () => { };

    protected override void Start()
    {
        base.Start();
        ResetImages();
    }

    /// <summary>
    /// If the pointer left during the wait, OnEnter is skipped.
    /// </summary>
    public IEnumerator DisplayUpperArrow()
    {
        yield return new WaitForSeconds(_ArrowImageDisplayTime);
        if (!_IsMouseOver) { yield break; }

        OnEnter();
    }

    public void StartDisplayCoroutine()
    {
        _DisplayCoroutine = StartCoroutine(DisplayUpperArrow());
    }
    /// <summary>
    /// Does nothing before the first pointer enter, because no coroutine has been started yet.
    /// </summary>
    public void StopDisplayCoroutine()
    {
        if(!ReferenceEquals(_DisplayCoroutine,null)){
            StopCoroutine(_DisplayCoroutine);
        }
    }

    public void ResetImages()
    {
        UpperArrowImageRef.color = Algorithm.GetClearColor(UpperArrowImageRef.color);
        LowerArrowImageRef.color = Algorithm.GetTransparentColor(LowerArrowImageRef.color, 1f);
    }

    public override void OnPointerEnter(PointerEventData eventData)
    {
        base.OnPointerEnter(eventData);
        _IsMouseOver = true;
        StartDisplayCoroutine();
    }
    /// <summary>
    /// Clearing the flag also stops a coroutine that is still waiting. OnExit is called whether or
    /// not OnEnter ran.
    /// </summary>
    public override void OnPointerExit(PointerEventData eventData)
    {
        base.OnPointerExit(eventData);
        _IsMouseOver = false;
        StopDisplayCoroutine();
        OnExit();
    }
}
