/*
 * Places three side-by-side panes (a list pane, an editor pane and an inspector pane) inside a
 * uGUI layout group, and slides them with a DOTween sequence when a preview is shown or hidden.
 * Unity's layout callbacks, OnValidate, the editor pane's resize listener and LateUpdate all go
 * through InvokeLayout. InvokeLayout refreshes the EasyLayout child, then places the list, then
 * the editor, then the inspector. ShowPreview only tweens two offset fields, and the layout
 * methods read those offsets on their next pass.
 */
using UnityEngine.UI;
using UnityEngine;
using DG.Tweening;
using UIWidgets;
using Unity.Profiling;

/// <summary>
/// 「ListView」、「EditorView」、「InspectorView」のLayoutGroupクラス
/// </summary>
public class BreakFastEditorLayout : LayoutGroup {

    [Header("Canvas")]
    [SerializeField]
    private RectTransform CanvasRtf;

    [Header("Layout")]
    [SerializeField]
    private EasyLayout.EasyLayout EasyLayoutRef;
    
    [Header("RectTransforms")]
    [SerializeField]
    private RectTransform RectTransform;
    [SerializeField]
    private RectTransform ListViewRtf;
    [SerializeField]
    private RectTransform NotebookListViewRtf;
    [SerializeField]
    private RectTransform PageListViewRtf;
    [SerializeField]
    private RectTransform EditorRtf;
    [SerializeField]
    private RectTransform InspectorRtf;

    [Header("LayoutElements")]
    [SerializeField]
    private LayoutElement ListViewLayoutElementRef;
    [SerializeField]
    private LayoutElement EditorLayoutElementRef;

    [SerializeField]
    private float ListViewRatio = 0.3f; // ListViewの幅の割合

    [SerializeField]
    private float HideNotebookThreshold = 230f; // 「ノートブック」リストを非表示にする最低幅

    [SerializeField]
    private float InspectorWidth = 300f; // InspectorViewの幅

    private int _FrameCount;

    private bool markResize;

    // 描画サイズ
    private Vector2 _PreviousScreenSize = Vector2.one;
    private Vector2 CanvasSize
    {
        get
        {
            return GetSize(ref CanvasRtf);
        }
    }

    /// <summary>
    /// ListViewの幅
    /// </summary>
    public float ListWidth
    {
        get
        {
            // With the defaults, a 1920-wide canvas and a ratio of 0.3 give a 576-wide list.
            return CanvasSize.x * ListViewRatio;
        }
    }

    /// <summary>
    /// スライドアニメーションを再生中
    /// </summary>
    public bool IsTweenPlaying
    {
        get
        {
            // Awake creates an empty sequence, so this is normally non-null; IsPlaying turns false
            // once the sequence completes.
            if(_ShowAnimationTween == null)
            {
                return false;
            }
            else
            {
                return _ShowAnimationTween.IsPlaying();
            }
        }
    }

    /// <summary>
    /// 「ノートブック」リストを表示するかどうか
    /// </summary>
    public bool ShowNotebookList
    {
        get
        {
            // Half the list width must exceed the threshold. With the defaults, 576 / 2 = 288 >
            // 230 keeps the notebook list, while a 1280-wide canvas gives 384 / 2 = 192 and hides
            // it.
            return (ListWidth / 2f) > HideNotebookThreshold;
        }
    }

    /// <summary>アニメーションで利用するSequenceクラス</summary>
    Sequence _ShowAnimationTween;
    
    // アニメーション中のEditorViewの偏差
    private float _DeductEditorWidth = 0f;
    
    // アニメーション中のListViewの偏差
    private float _DeductListViewWidth = 0f;
    
    // 初期化処理を実行したかどうかのマークフラグ
    private bool _Initialized;

    /// <summary>
    /// 編集ページのレイアウトを更新する
    /// </summary>
    public void UpdateListViewLayout()
    {
        ListViewLayoutElementRef.preferredWidth = ListWidth;
        // Starts from the unshifted position, which is the final result when no tween runs and no
        // preview is shown.
        ListViewRtf.anchoredPosition = Vector2.zero;
        
        if (IsTweenPlaying)
        {
            // アニメーション中はTweenで上書きする
            ListViewRtf.anchoredPosition = new Vector2(_DeductListViewWidth, 0);
            return;
        }

        if (IsShowingPreview)
        {
            if(ShowNotebookList)
            {
                ListViewRtf.anchoredPosition = Vector2.zero;
                _DeductListViewWidth = 0f;
            }
            else
            {
                // SectionList Pane is hide
                ListViewRtf.anchoredPosition = new Vector2(-PageListViewRtf.anchoredPosition.x, 0);
                // Keeps the offset field equal to the applied shift, so the next ShowPreview tween
                // starts from where the list actually sits.
                _DeductListViewWidth = -PageListViewRtf.anchoredPosition.x;
            }
        }
    }

    /// <summary>
    /// 作成物を編集するページのレイアウトを更新する
    /// </summary>
    public void UpdateEditorLayout()
    {
        // The editor starts at the list's right edge, so this must run after UpdateListViewLayout.
        // Example: a list at 0 and 576 wide on a 1920 canvas gives x = 576 and width 1920 - 576 -
        // 300 = 1044. Midway through a show tween, with the offset at -150, the width is 894.
        float editorSpaceWidth = ListViewRtf.anchoredPosition.x + ListViewRtf.sizeDelta.x;
        EditorRtf.anchoredPosition = new Vector2(editorSpaceWidth, 0);
        if (IsTweenPlaying)
        {
            // アニメーション中はplayerWorldを引き伸ばす
            EditorLayoutElementRef.preferredWidth = (CanvasSize.x - editorSpaceWidth - InspectorWidth) + _DeductEditorWidth;
        }
        else
        {
            EditorLayoutElementRef.preferredWidth = (CanvasSize.x - editorSpaceWidth - InspectorWidth);
        }
    }

    /// <summary>
    /// Inspectorのレイアウトを更新
    /// </summary>
    public override void SetLayoutHorizontal()
    {
        // Order matters: the editor reads the list's position and size, and the inspector reads
        // the editor's position and preferred width.
        UpdateListViewLayout();
        UpdateEditorLayout();
        // inspector
        var offsetPos = EditorRtf.anchoredPosition;
        offsetPos += new Vector2(EditorLayoutElementRef.preferredWidth, 0);
        InspectorRtf.anchoredPosition = offsetPos;
    }

    /// <summary>
    ///　Inspectorのレイアウトを更新
    /// </summary>
    public override void SetLayoutVertical()
    {
        return;
    }   

    protected override void Awake()
    {
        base.Awake();
        _ShowAnimationTween = DOTween.Sequence();
    }

    void Start()
    {
        base.Start();
        // Forces the EasyLayout child into a grid with no spacing on every Start, before the
        // one-time forced rebuild below uses it.
        EasyLayoutRef.LayoutType = EasyLayout.LayoutTypes.Grid;
        EasyLayoutRef.Spacing = Vector2.zero;
        if (!_Initialized) // 起動したタイミングのみ実行する
        {
            EasyLayoutRef.UpdateLayout();
            UpdateListViewLayout();
            UpdateEditorLayout();
            LayoutRebuilder.ForceRebuildLayoutImmediate(RectTransform);
            Canvas.ForceUpdateCanvases();

            //Player World向けのサイズ更新イベントを、InspectorLayout更新に置き換える
            if (EditorRtf.gameObject.GetComponent<ResizeListener>() == null)
            {
                // Added only when absent, so the editor pane carries at most one listener, and it
                // reruns the full layout whenever the pane resizes.
                var listener = EditorRtf.gameObject.AddComponent<ResizeListener>();
                listener.OnResize.AddListener(() =>
                {
                    InvokeLayout();
                });

            }
            _Initialized = true;
        }
    }

    private void Update()
    {
    }

    /// <summary>
    /// 指定RectTransformのサイズを取得する
    /// </summary>
    /// <param name="rtfRef">サイズを取得したいコンポーネント</param>
    private static Vector2 GetSize(ref RectTransform rtfRef)
    {
        var layoutElement = rtfRef.GetComponent<LayoutElement>();
        // A LayoutElement's preferred size takes priority over sizeDelta; the ref parameter is
        // only read.
        return layoutElement == null ? rtfRef.sizeDelta : new Vector2(layoutElement.preferredWidth, layoutElement.preferredHeight);
    }

    /// <summary>
    /// プレゼンターを表示する
    /// </summary>
    public bool IsShowingPreview { get; private set; }
    public void ShowPreview(bool show, TweenCallback onCompleteSlide = null)
    {
        // Builds a new sequence on each call. The list offset is tweened only when the notebook
        // list is hidden, and the editor offset is joined so that both run together over 0.45 s.
        _ShowAnimationTween = DOTween.Sequence();
        if(!ShowNotebookList)
        {
            // ノートブック一覧を表示する幅がない場合のみ
            _ShowAnimationTween.Append(
                DOTween.To(
                    () => _DeductListViewWidth,
                    (float w) => _DeductListViewWidth = w,
                    show ? -PageListViewRtf.anchoredPosition.x : 0f,
                    0.45f)
            );
        }

        _ShowAnimationTween.Join(
            DOTween.To(
                () => _DeductEditorWidth,
                (float w) => _DeductEditorWidth = w,
                show ? (InspectorWidth * -1f) : 0f,
                0.45f));
        _ShowAnimationTween.onComplete = onCompleteSlide;
        _ShowAnimationTween.SetEase(Ease.OutQuart);
        _ShowAnimationTween.Play();
        // The flag changes at once, not on completion, so the preview branch of
        // UpdateListViewLayout applies as soon as the tween stops playing.
        IsShowingPreview = show;
    }

    private void OnValidate()
    {
        InvokeLayout();
    }

    public override void CalculateLayoutInputVertical()
    {
        InvokeLayout();
    }

    public override void CalculateLayoutInputHorizontal()
    {
        InvokeLayout();
    }

    void LateUpdate()
    {
        // Runs the layout every frame and marks the EasyLayout root, the list and the editor for
        // rebuild, so size changes are picked up even without a layout callback.
        InvokeLayout();
        EasyLayoutRef.UpdateLayout();
        LayoutRebuilder.MarkLayoutForRebuild(
            EasyLayoutRef
                .GetComponent<RectTransform>());
        LayoutRebuilder.MarkLayoutForRebuild(ListViewRtf);
        LayoutRebuilder.MarkLayoutForRebuild(EditorRtf);
    }

    private void InvokeLayout()
    {
        EasyLayoutRef.UpdateLayout();
        SetLayoutHorizontal();
        SetLayoutVertical();
    }

}
