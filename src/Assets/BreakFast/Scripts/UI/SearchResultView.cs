/*
 * Fills a scrolling list with either search-history entries or search-result items, then sizes
 * itself to fit. Both display methods clear earlier items through Initialize, instantiate prefabs
 * under the scroll content and call RegisterUpdate. The canvas later calls Rebuild, which rebuilds
 * layout and runs UpdateLayout to set the preferred height, capped so long lists scroll. Clicks on
 * history entries are passed on through SearchAction.
 */
using BreakFast;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

/// <summary>
/// 検索結果のUIを管理するクラス
/// 引数で渡されたRedctNodeを元に検索結果を生成する
/// </summary>
[ExecuteAlways]
public class SearchResultView : MonoBehaviour, ICanvasElement
{
    /// <summary>
    /// 検索アクションをMainControllerに渡す
    /// </summary>
    public Action<string> SearchAction = null;
    public Action OnDisplayHistoryAction = null;

    /// <summary>
    /// スクロール位置などのレイアウトを調整する為にRectTransformを使用する
    /// </summary>
    [SerializeField] RectTransform RectTransform = null;

    [SerializeField] RectTransform ViewContentRtf = null;

    // プレハブ群
    [Header("Prefab")]
    [SerializeField] GameObject ItemPrefab = null;
    [SerializeField] GameObject HistoryPrefab = null;

    // ノード生成に必要なオブジェクト
    [Header("Bindings")]
    [SerializeField] TextMeshProUGUI ResultAbstractTextRef = null;
    [SerializeField] LayoutElement SelfLayoutElementRef = null;
    [SerializeField] ScrollRect ScrollRectRef = null;
    [SerializeField] RectTransform _ScrollRectRtf = null;
    [SerializeField] Scrollbar ScrollbarRef = null;
    [SerializeField] RectTransform _ScrollbarRtf = null;

    /// <summary>
    /// ビューが生成したアイテムの配列
    /// </summary>
    List<GameObject> _items = new();
    /// <summary>
    /// Builds a new read-only list on every access by fetching DocumentNodeItem from each generated
    /// object.
    /// </summary>
    public ReadOnlyCollection<DocumentNodeItem> CurrentItems => new(_items.Select(item => item.GetComponent<DocumentNodeItem>()).ToList());

    [Header("Layout")]
    [SerializeField] float PaddingTop = 5;
    [SerializeField] float PaddingBottom = 5;
    [SerializeField] float HeaderTextHeight = 30;
    [SerializeField] float MaxScrollRecHeight = 250;

    [Header("Icons")]
    [SerializeField] Sprite NotebookSprite = null;
    [SerializeField] Sprite PageSprite = null;
    [SerializeField] Sprite ElementTextSprite = null;
    [SerializeField] Sprite ElementImageSprite = null;
    [SerializeField] Sprite ElementVideoSprite = null;
    [SerializeField] Sprite ElementWidgetSprite = null;

    private void Start() { }

    private void Update() { }

    /// <summary>
    /// レイアウトの更新を行う
    /// </summary>
    public void UpdateLayout()
    {
        // ビューの全体高さを計算する
        var paddingTop = Mathf.Abs(ViewContentRtf.offsetMax.y);
        // offsetMax.y is negative for a rect inset from its parent's top edge, so only its
        // magnitude is used.
        var headerHeight = Mathf.Abs(_ScrollRectRtf.offsetMax.y);
        var contentHeight = ScrollRectRef.content.rect.height;
        // スクロールバーの表示を調整する
        var viewHeight = headerHeight + paddingTop + contentHeight;

        // Example: a header offset of 30, top padding of 5 and content of 400 give 435. That is
        // above the default cap of 250, so the height becomes 250, the scrollbar turns
        // interactable and white, and the preferred height is 255 with the default bottom padding.
        bool interactable = viewHeight > MaxScrollRecHeight;
        if (interactable)
            viewHeight = MaxScrollRecHeight;
        ScrollbarRef.interactable = interactable;
        ScrollbarRef.image.color = interactable ? Color.white : Color.clear;

        SelfLayoutElementRef.preferredHeight = viewHeight + PaddingBottom;
    }

    /// <summary>
    /// ビューを初期化する
    /// </summary>
    public void Initialize()
    {
        // Resets to the history layout: the summary text and scrollbar are hidden, and the scroll
        // area is moved down by PaddingTop.
        ResultAbstractTextRef.gameObject.SetActive(false);
        ScrollbarRef.gameObject.SetActive(false);

        // RectTransformの位置を初期化する
        _ScrollRectRtf.anchoredPosition = new(_ScrollRectRtf.anchoredPosition.x, -PaddingTop);
        // Setting anchoredPosition also shifts offsetMin, so the bottom offset is reset to 0
        // afterwards to keep the scroll area stretched to the bottom.
        _ScrollRectRtf.offsetMin = new(_ScrollRectRtf.offsetMin.x, 0);

        // 以前生成したアイテムを削除する
        foreach (var item in _items)
            Destroy(item);
        // Destroy is deferred to the end of the frame, so clearing the list is what keeps the old
        // objects out of CurrentItems right away.
        _items.Clear();
    }

    /// <summary>
    /// 検索履歴を表示するためのメソッド
    /// </summary>
    /// <param name="histories">検索履歴の文字列</param>
    public void DisplaySearchHistory(IEnumerable<string> histories)
    {
        Initialize();
        foreach (var history in histories)
        {
            var instance = Instantiate(HistoryPrefab, ScrollRectRef.content);
            var actionHistory = instance.GetComponent<DocumentNodeHistory>();
            actionHistory.Text = history;
            // The lambda calls SearchAction on click, so SearchAction must be assigned by then or
            // the call throws.
            actionHistory.OnClickHistory.AddListener(text =>
            {
                SearchAction(text);
            });
            _items.Add(instance);
        }
        RegisterUpdate();
    }

    /// <summary>
    /// 検索結果を表示するためのメソッド
    /// </summary>
    /// <param name="nodes">検索の結果</param>
    public void DisplaySearchResult(ReadOnlyCollection<DocumentNode> nodes, string documentPath)
    {
        Initialize();
        // Result mode places the scroll area below HeaderTextHeight instead of PaddingTop, leaving
        // room for the summary line shown at the end.
        _ScrollRectRtf.anchoredPosition = new(_ScrollRectRtf.anchoredPosition.x, -HeaderTextHeight);
        _ScrollRectRtf.offsetMin = new(_ScrollRectRtf.offsetMin.x, 0);

        // 結果をテキストで表示する
        var path = string.IsNullOrEmpty(documentPath) ? "Untitled.bf" : documentPath;
        // The summary is the file name, or "Untitled.bf" when no path is given, followed by the
        // localized hit message formatted with the result count.
        ResultAbstractTextRef.text = $"{Path.GetFileName(path)} / {string.Format(LanguageHelper.GetDialogString("SearchHitMessage"), nodes.Count)}";

        for (int i = 0; i < nodes.Count; i++)
        {
            // ノードから名前を取り出し、設定する
            var node = nodes[i];

            // DocumentNodeItemが目的のオブジェクト
            var instance = Instantiate(ItemPrefab, ScrollRectRef.content).GetComponent<DocumentNodeItem>();
            instance.Data = node;
            instance.Text = node.GetTitle();

            // Notebook and page nodes get their own icons. An element node is typed by its first
            // element index, and image elements are further split into still image or video. Other
            // cases get no sprite here.
            switch (node.Target.isTarget)
            {
                case DocumentNode.NodeTarget.Notebook:
                    instance.IconSprite = NotebookSprite;
                    break;
                case DocumentNode.NodeTarget.Page:
                    instance.IconSprite = PageSprite;
                    break;
                case DocumentNode.NodeTarget.Element:
                    // DocumentNodeから対象のElementRefを取得する。
                    // そして、Elementの種類に応じたアイコンを表示する。
                    var index = node.Target.ElementIndices.First();
                    switch (index.ElementRef.GetElementType())
                    {
                        case ElementType.Text:
                            instance.IconSprite = ElementTextSprite;
                            break;
                        case ElementType.Image:
                            // さらにimageの場合は画像かビデオかで分ける
                            var image = index.ElementRef as ElementImage;
                            switch (image.Content.Type)
                            {
                                case ImageType.Image:
                                    instance.IconSprite = ElementImageSprite;
                                    break;
                                case ImageType.Video:
                                    instance.IconSprite = ElementVideoSprite;
                                    break;
                            }
                            break;
                        case ElementType.Widget:
                            instance.IconSprite = ElementWidgetSprite;
                            break;
                    }
                    break;
            }
            _items.Add(instance.gameObject);
        }
        RegisterUpdate();

        ResultAbstractTextRef.gameObject.SetActive(true);
    }

    /// <summary>
    /// Queues this view, the scroll rect and the scrollbar for the canvas's next layout pass
    /// instead of rebuilding immediately; Rebuild below is this view's callback for that pass.
    /// </summary>
    public void RegisterUpdate()
    {
        // 描画更新の登録依頼
        CanvasUpdateRegistry.RegisterCanvasElementForLayoutRebuild(this);
        CanvasUpdateRegistry.RegisterCanvasElementForLayoutRebuild(ScrollRectRef);
        CanvasUpdateRegistry.RegisterCanvasElementForLayoutRebuild(ScrollbarRef);
    }

    #region ICanvasElementの実装
    Transform ICanvasElement.transform => base.transform;

    /// <summary>
    /// The content is rebuilt before the view's own rect, so UpdateLayout reads the new content
    /// height.
    /// </summary>
    public void Rebuild(CanvasUpdate executing)
    {
        // UIの描画更新
        LayoutRebuilder.ForceRebuildLayoutImmediate(ScrollRectRef.content);
        LayoutRebuilder.ForceRebuildLayoutImmediate(RectTransform);
        UpdateLayout();
    }

    public void LayoutComplete() { }

    public void GraphicUpdateComplete() { }

    /// <summary>
    /// Always reports itself as alive, so the registry never skips this element as destroyed.
    /// </summary>
    public bool IsDestroyed() => false;
    #endregion
}
