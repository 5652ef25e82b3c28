/*
 * Manages the document tab strip: each open document is a DocumentCompornent cloned from the
 * inactive _DocDefault template and tracked in _documentCompornents. Opening or adding a document
 * deselects every tab, selects the new one and raises OnDocumentOpen; tabs report selection and
 * close clicks back through Select and onCloseButtonClicked. Closing the selected tab moves
 * selection to a neighbour, or to the last tab, and raises OnSelectedDocument, showing the home
 * screen when no tabs remain. Update keeps the "+" button and the strip width aligned with the
 * editor canvas.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using BreakFast.IO;
using System;
using UnityEngine;
using UnityEngine.UI;
using System.Linq;

/// <summary>
/// Documentを管理するクラス
/// </summary>
public class DocumentController : MonoBehaviour
{
    //Member
    
    [Header("Binding")]
    [SerializeField] private GameObject _DocDefault;
    /// <summary>
    /// Kept as the last child of this transform, with the "+" button directly before it.
    /// </summary>
    [SerializeField] private Transform _Background;
    
    [SerializeField] private Button bfIconButton;
    [SerializeField] private Image bfIconImage;
    [SerializeField] private Sprite bfIconSprite;
    [SerializeField] private Sprite bfIconGraySprite;
    [SerializeField] private Button addDocumentButton;
    private LayoutElement addDocumentButtonLayoutElement;
    [SerializeField] private LayoutElement documentsLayoutElement;
    [SerializeField] private RectTransform editorCanvasTransform;

    private RectTransform rectTransform;

    //Events
    /// <summary>
    /// ドキュメント選択イベント
    /// </summary>
    public event OnSelectedDocumentEvent OnSelectedDocument;
    /// <summary>
    /// ドキュメントクローズイベント
    /// </summary>
    public event OnDocumentCloseRequestedButUnsavedEvent OnDocumentCloseRequestedButUnsaved;
    /// <summary>
    /// ドキュメントオープンイベント
    /// </summary>
    public event OnDocumentOpenEvent OnDocumentOpen = (DocumentContext context) => { }; 

    //Propaty
    /// <summary>
    /// 現在選択中のドキュメントコンポーネント
    /// </summary>
    public DocumentCompornent SelectedCompornent
    {
        // Returns the first selected tab in list order; with none selected it logs an error and
        // returns null, so callers must handle null.
        get
        {
            foreach (DocumentCompornent document in _documentCompornents)
            {
                if (document.Selected == true)
                {
                    return document;
                }
            }
            Debug.LogError("SelectedDocumentComponent is None.");
            return null;
        }
    }
    /// <summary>
    /// すべてのドキュメントコンポーネントを表すリードオンリーコレクション。
    /// </summary>
    public ReadOnlyCollection<DocumentCompornent> DocumentComponents { get { return _documentCompornents.AsReadOnly(); } }

    #region MonoBehaviour
    private void Start()
    {
        //当初は非選択状態にする
        FocusHistoryManager defaultFocusHistory = this._DocDefault.GetComponent<FocusHistoryManager>();
        // Requires an active GameObject named "MainController" to exist when Start runs.
        MainController mainController = GameObject.Find("MainController").GetComponent<MainController>();
        // Set on the template before it is deactivated and cloned.
        defaultFocusHistory.mainControllerRef = mainController;
        this.mainControllerRef = mainController;

        // Hidden so the template itself never appears as a tab; each clone is activated
        // explicitly.
        _DocDefault.SetActive(false);
        
        // 「+」ボタンのクリックメソッド登録
        this.addDocumentButton.onClick.AddListener(() => { onPlusButtonPressed(); });
        // HomeButton Icon のクリックメソッド登録
        this.bfIconButton.onClick.AddListener(onClickBfIconButton);

        rectTransform = GetComponent<RectTransform>();
        addDocumentButtonLayoutElement = addDocumentButton.GetComponent<LayoutElement>();

        OnDocumentOpen += onDocumentOpen;
    }

    private void Update()
    {
        #region Position update of addDocumentButton 
        //addDocumentButtonの位置を整数値で更新
        Vector2 addDocumentButtonAnchoredPos = addDocumentButton.image.rectTransform.anchoredPosition;
        // Snaps the button's anchored position to whole units each frame.
        addDocumentButtonAnchoredPos.x = Mathf.RoundToInt(addDocumentButtonAnchoredPos.x);
        addDocumentButtonAnchoredPos.y = Mathf.RoundToInt(addDocumentButtonAnchoredPos.y);
        addDocumentButton.image.rectTransform.anchoredPosition = addDocumentButtonAnchoredPos;

        //エディタキャンパスの幅に従って、documentsLayoutElement の幅を更新
        int width = Mathf.RoundToInt(editorCanvasTransform.sizeDelta.x);
        documentsLayoutElement.preferredWidth = width;

        //親の大きさに従って、ボタンを移動
        if (Mathf.RoundToInt(rectTransform.rect.width) > width)
        {
            var adjustedX = width - addDocumentButton.image.rectTransform.sizeDelta.x * 0.5f;
            addDocumentButtonLayoutElement.ignoreLayout = true;
            addDocumentButton.image.rectTransform.anchoredPosition =
                new Vector2(
                    Mathf.RoundToInt(adjustedX),
                    addDocumentButton.image.rectTransform.anchoredPosition.y);
        }
        else
        {
            addDocumentButtonLayoutElement.ignoreLayout = false;
        }
        #endregion

        // BF Icon の更新
        bfIconImage.sprite = HomeScreen.Instance.IsShowing ? this.bfIconSprite : this.bfIconGraySprite;

    }
    #endregion

    #region Button Callback
    /// <summary>
    /// bfIconButtonクリック時、ホーム画面を表示し、各ドキュメントの選択を解除する
    /// </summary>
    private void onClickBfIconButton()
    {
        // Clears selection without raising OnSelectedDocument.
        _documentCompornents.ForEach(c => c.Selected = false);
        HomeScreen.Instance.ShowScreen();
    }
    #endregion

    #region Callback

    private void onDocumentOpen(DocumentContext documentContext)
    {
        // DocumentItem（生成時、パスが未設定の為、サムネイルモードで複数行になってしまう）の
        // 再描画タイミングを調整するために、呼び出す
        LayoutRebuilder.ForceRebuildLayoutImmediate(rectTransform);
    }
    /// <summary>
    /// ドキュメントコンポーネントが閉じられる際のイベント処理
    /// </summary>
    /// <param name="selectedCompornent">閉じられたドキュメントコンポーネント。</param>
    private void onCloseButtonClicked(DocumentCompornent selectedCompornent)
    {
        // An unsaved edit routes the close to the unsaved-close event instead of removing the tab.
        var needsSaveConfirm = false;
        if (selectedCompornent.Context.IsEdit)
        {
            needsSaveConfirm = true;
        }
        // The removal steps run here directly only when no save confirmation is needed; ForceClose
        // repeats them for a given context without the edit check.
        Action action = () =>
        {
            var selected = selectedCompornent.Selected;
            DocumentContext nextSelectedDoc = null;
            // Count - 1 > 0 means at least one other tab remains; the neighbour is chosen before
            // Remove because GetNextDocumentComponent needs the closing tab's index.
            if (selected && _documentCompornents.Count - 1 > 0)
            {
                var next = this.GetNextDocumentComponent(selectedCompornent);
                next.Selected = true;
                nextSelectedDoc = next.Context;

            }
            _documentCompornents.Remove(selectedCompornent);
            // Unity defers Destroy to the end of the frame, but the list entry is already gone, so
            // later lookups skip the tab.
            Destroy(selectedCompornent.gameObject);

            if (selected == true) //選択していたタブを削除したとき
            {
                // Falls back to an already selected tab, or the last tab, when no neighbour was
                // picked.
                var nextSelectedDocument = nextSelectedDoc != null ? nextSelectedDoc : TryGetAndSelectNextDocumentContext();

                if (nextSelectedDocument != null)
                {
                    OnSelectedDocument?.Invoke(nextSelectedDocument);
                }
                else
                {
                    HomeScreen.Instance.ShowScreen();
                }
            }
        };

        if (needsSaveConfirm == true)
        {
            if (OnDocumentCloseRequestedButUnsaved != null)
            {
                // The tab stays open; the listener is only told which context has unsaved changes.
                OnDocumentCloseRequestedButUnsaved.Invoke(selectedCompornent.Context);
            }
        }
        else
        {
            action();
        }
    }

    #endregion


    private MainController mainControllerRef;
    
    /// <summary>
    /// このクラスが管理するドキュメントコンポーネントのリスト。
    /// このリストは、ドキュメントの追加、削除、選択状態の管理に使用されます。
    /// </summary>
    private List<DocumentCompornent> _documentCompornents = new List<DocumentCompornent>();

    /// <summary>
    /// Deselects every other tab, leaves the target's own flag as it is, then reports the target's
    /// context.
    /// </summary>
    public void Select(DocumentCompornent targetComponent)
    {
        foreach (DocumentCompornent c in _documentCompornents)
        {
            if (targetComponent != c)
            {
                c.Selected = false;
            }
        }

        if (OnSelectedDocument != null)
        {
            OnSelectedDocument.Invoke(targetComponent.Context);
        }
    }

    /// <summary>
    /// ドキュメントが全てセーブされているか
    /// </summary>
    /// <returns>ドキュメントが全て保存されていれば真</returns>
    public bool CanCloseAllSafety() => _documentCompornents.All(comp => comp.Context.IsEdit == false);
    /// <summary>
    /// ドキュメントを強制的に閉じる
    /// </summary>
    /// <param name="document"></param>
    public void ForceClose(DocumentContext document)
    {
        // Matches on Context and closes only the first match; nothing happens when none matches.
        for (int i = 0; i < _documentCompornents.Count; i++)
        {
            if (_documentCompornents[i].Context == document)
            {
                var selected = _documentCompornents[i].Selected;
                DocumentContext nextSelectedDoc = null;
                if (selected && _documentCompornents.Count - 1 > 0)
                {
                    var next = this.GetNextDocumentComponent(_documentCompornents[i]);
                    next.Selected = true;
                    nextSelectedDoc = next.Context;
                }
                Destroy(_documentCompornents[i].gameObject);
                _documentCompornents.RemoveAt(i);

                // Closing an unselected tab keeps the current selection and raises no event.
                if (selected == false)
                {
                    break;
                }
                //次のドキュメントを表示
                var nextSelectedDocument = nextSelectedDoc != null ? nextSelectedDoc : TryGetAndSelectNextDocumentContext();
                if (nextSelectedDocument != null)
                {
                    OnSelectedDocument.Invoke(nextSelectedDocument);
                }
                else
                {
                    HomeScreen.Instance.ShowScreen();
                }
                break;
            }

        }
    }

    #region Public API

    /// <summary>
    /// 指定されたドキュメントをヘッダーに表示する。
    /// </summary>
    /// <param name="document">ドキュメント</param>
    /// <param name="isReadOnly">リードオンリーかどうか</param>
    /// <returns></returns>
    public DocumentContext OpenDocumentAndSelect(Document document, string filePath, bool isReadOnly=false)
    {

        // Every tab is deselected first, whether an existing tab is reused or a new one is
        // created.
        foreach(DocumentCompornent c in _documentCompornents)
        {
            c.Selected = false;
        }

        //既にファイルパスが開かれている場合
        foreach (var c in _documentCompornents)
        {
            // An already open path is reselected instead of opened twice, and OnDocumentOpen still
            // fires for it.
            if (c.Context.FilePath == filePath)
            {
                c.Selected = true;
                this.OnDocumentOpen.Invoke(c.Context);
                return c.Context;
            }
        }

        //あたらしい ドキュメントを開く場合

        var newDocumentCompornent = GameObject.Instantiate(_DocDefault, this.transform).GetComponent<DocumentCompornent>();
        newDocumentCompornent.gameObject.SetActive(true);
        newDocumentCompornent.Selected = true;
        newDocumentCompornent.OnSelected += Select;
        newDocumentCompornent.OnCloseButtonClicked += onCloseButtonClicked;
        newDocumentCompornent.Context = new DocumentContext(document, isReadOnly);
        newDocumentCompornent.Context.FilePath = filePath;
        _documentCompornents.Add(newDocumentCompornent);

        // Instantiate appends the clone as the last child; e.g. [T1, +, Bg, T2] becomes [T1, +,
        // T2, Bg] and then [T1, T2, +, Bg], so tabs stay before the button and the background.
        this._Background.SetAsLastSibling();
        this.addDocumentButton.transform.SetSiblingIndex(this._Background.GetSiblingIndex() - 1);

        if (this.OnDocumentOpen != null)
        {
            this.OnDocumentOpen.Invoke(newDocumentCompornent.Context);
        }

        return newDocumentCompornent.Context;
    }

    public DocumentContext AddNewDocumentAndSelect()
    {

        foreach (DocumentCompornent selectedDocument in _documentCompornents)
        {
            selectedDocument.Selected = false;
        }

        var newDocumentCompornent = GameObject.Instantiate(_DocDefault, this.transform).GetComponent<DocumentCompornent>();
        newDocumentCompornent.gameObject.SetActive(true);
        newDocumentCompornent.Selected = true;
        newDocumentCompornent.OnSelected += Select;
        newDocumentCompornent.OnCloseButtonClicked += onCloseButtonClicked;


        // Checked before Add, so it is true only when no tab is open.
        var isFirstDoc = _documentCompornents.Count == 0;
        newDocumentCompornent.Context = DocumentContext.Create(isFirstDoc);
        _documentCompornents.Add(newDocumentCompornent);

        this._Background.SetAsLastSibling();
        this.addDocumentButton.transform.SetSiblingIndex(this._Background.GetSiblingIndex() - 1);

        if (this.OnDocumentOpen != null)
        {
            this.OnDocumentOpen.Invoke(newDocumentCompornent.Context);
        }

        return newDocumentCompornent.Context;
    }

    /// <summary>
    /// 現在のドキュメントリストから次に選択するドキュメントを取得する。
    /// ドキュメントが存在しない場合はnullを返し、存在する場合は選択状態のドキュメントまたはリストの末尾のドキュメントを選択状態にして返す。
    /// </summary>
    /// <returns>次に選択するドキュメントのDocumentContext。該当するドキュメントが存在しない場合はnullを返す。</returns>
    public DocumentContext TryGetAndSelectNextDocumentContext()
    {
        if (_documentCompornents.Count == 0)
        {
            Debug.LogWarning("[DocumentController] The open document does not exist.");
            return null;
        }

        // Prefers an already selected tab; otherwise the last tab in the list is selected and
        // returned.
        var targetComponent = _documentCompornents.FirstOrDefault(compornent => compornent.Selected);

        if (targetComponent == null)
        {
            _documentCompornents.LastOrDefault().Selected = true;
            targetComponent = _documentCompornents.LastOrDefault();
        }

        return targetComponent.Context;
    }
    #endregion

    #region Private API
    /// <summary>
    /// ドキュメントコンポーネントが閉じられた際に選択状態を移す対象のドキュメントコンポーネントを取得する。
    /// </summary>
    /// <param name="currentSelectedComponent">閉じられたドキュメントコンポーネント</param>
    /// <returns>次に選択されるべきドキュメントコンポーネント。該当するコンポーネントが存在しない場合はnullを返す。</returns>
    private DocumentCompornent GetNextDocumentComponent(DocumentCompornent currentSelectedComponent)
    {
        try
        {
            var compornents = _documentCompornents;
            // Picks the tab after the closing one, or the one before it if the closing tab is
            // last; e.g. closing index 2 of 3 gives candidate 3, which is past the end, so index 1
            // is used. Exceptions are logged and yield null.
            var index = compornents.ReferenceIndexOf(currentSelectedComponent);
            var candidateIndex = index + 1;
            if(candidateIndex > compornents.Count - 1)
            {
                candidateIndex = index - 1;
            }
            return compornents[candidateIndex];
        }
        catch (Exception ex)
        {
            Debug.LogException(ex);
            return null;
        }
    }
    #endregion
    /// <summary>
    /// + ボタンを押したときの処理
    /// </summary> 
    private void onPlusButtonPressed()
    {
        mainControllerRef.InvokeNew();
    }

    /// <summary>
    /// 現在選択中のドキュメントを閉じるリクエストを行う
    /// 強制的に閉じるのではなく、保存されていない場合はダイアログが出る
    /// </summary>
    public void RequestCloseSelectedDocument()
    {
        // Goes through onCloseButtonClicked so an unsaved document raises the unsaved-close event
        // rather than closing; with no tabs, or none selected, it does nothing.
        if (_documentCompornents.Count == 0)
        {
            return;
        }
        var targetComponent = _documentCompornents.FirstOrDefault(comp => comp.Selected);
        if (targetComponent == null)
        {
            return;
        }
        onCloseButtonClicked(targetComponent);
    }

    public delegate void OnDocumentCloseRequestedButUnsavedEvent(DocumentContext document);
    public delegate void OnDocumentOpenEvent(DocumentContext document);
    public delegate void OnSelectedDocumentEvent(DocumentContext document);
}
