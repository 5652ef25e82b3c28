/*
 * Switches search mode on and off and drives the result view from the text field. Start wires the
 * field's change, focus and submit events, the document-change events and the view's callbacks,
 * and sets the mode to off. The mode toggle fires the static open and close events, which show or
 * hide the field and the results. An empty field shows the submitted-text history instead of
 * results. That history is static and shared. A mouse click outside this object hides and clears
 * the results.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BreakFast;
using UnityEngine;
using UnityEngine.UI;


[RequireComponent(typeof(ElementSearcher))]
public class SearchManager : MonoBehaviour
{
  [SerializeField] MainController mainController;

  [Header("Binding")]
  [SerializeField] ElementSearcher elementSearcherRef;
  [SerializeField] InspectorTextField textFieldRef;
  [SerializeField] RectTransform textFieldBoundRtf;
  [SerializeField] SearchResultView resultViewRef;
  [Header("Button")]
  [SerializeField] private Button buttonRef;
  [SerializeField] private Image buttonImageRef;
  [SerializeField] private Sprite isOffIcon;
  [SerializeField] private Sprite isOnIcon;

  private bool _isActive;
  /// <summary>
  /// The button sprite and the open or close handlers run before _isActive is written, so code
  /// reached from those handlers still reads the old value.
  /// </summary>
  public bool IsActive
  {
    get { return _isActive; }
    set
    {
      if (value)
      {
        buttonImageRef.sprite = isOnIcon;
        OnSearchModeOpen();
      }
      else
      {
        buttonImageRef.sprite = isOffIcon;
        OnSearchModeClose();
      }
      _isActive = value;
    }
  }

  public bool IsResultOpen { get { return resultViewRef.gameObject.activeSelf; } }
  /// <summary>
  /// Start from empty delegates, so invoking them never hits null. Instances add their handlers in
  /// Start and remove them in OnDestroy.
  /// </summary>
  public static SearchEvent OnSearchModeOpen = () => { };
  public static SearchEvent OnSearchModeClose = () => { };
  public delegate void SearchEvent();
  /// <summary>
  /// Each distinct submitted text is kept, oldest first, up to five entries.
  /// </summary>
  public static Queue<string> SearchStringHistory = new Queue<string>();

  void Start()
  {
    OnSearchModeOpen += onSearchModeOpen;
    OnSearchModeClose += onSearchModeClose;
    mainController.DocumentController.OnDocumentOpen += OnChangedDocument;
    mainController.DocumentController.OnSelectedDocument += OnChangedDocument;
    textFieldRef.OnChanged.AddListener(OnChangedInputText);
    textFieldRef.OnFocusChanged.AddListener(OnFocusTextField);
    textFieldRef.OnSubmit.AddListener(OnSubmitTextField);
    // A clicked history entry runs that search and puts its text back in the field.
    resultViewRef.SearchAction = text =>
    {
      Search(text);
      textFieldRef.Text = text;
    };
    resultViewRef.OnDisplayHistoryAction = () =>
    {
      resultViewRef.UpdateLayout();
    };
    // Runs the close path at startup, so the field and results begin hidden.
    IsActive = false;
  }
  private void OnDestroy()
  {
    OnSearchModeOpen -= onSearchModeOpen;
    OnSearchModeClose -= onSearchModeClose;
    if (mainController != null && mainController.DocumentController != null)
    {
      mainController.DocumentController.OnDocumentOpen -= OnChangedDocument;
      mainController.DocumentController.OnSelectedDocument -= OnChangedDocument;
    }
  }
  private void Update()
  {
    if (Input.GetMouseButtonDown(0))
    {
      var result = Algorithm.GetRaycastResults();
      if (result.Count > 0)
      {
        var topGameObject = result.First().gameObject;
        // GetComponentsInParent covers the hit object and its ancestors, so any hit inside this
        // object's hierarchy counts as inside.
        var isContain = topGameObject.GetComponentsInParent<MonoBehaviour>().Any(g => g.gameObject == gameObject);
        if (!isContain)// Searchから製品されているか．つまり検索領域内で操作しているかどうかの判定
        {
          resultViewRef.gameObject.SetActive(false);
          resultViewRef.Initialize();
        }
      }
    }
  }

  public void Search(string text)
  {
    var nodes = elementSearcherRef.Search(text);
    resultViewRef.gameObject.SetActive(true);
    resultViewRef.DisplaySearchResult(nodes, mainController.FilePath);
  }

  private void onSearchModeOpen()
  {
    textFieldBoundRtf.gameObject.SetActive(true);
    resultViewRef.gameObject.SetActive(true);
    // With an empty field and no result rows, it shows the history, or hides the view if the
    // history is empty. Otherwise it runs the field's text.
    if (string.IsNullOrEmpty(textFieldRef.Text) && resultViewRef.CurrentItems.Count < 1)
    {
      if (SearchStringHistory.Count > 0)
      {
        resultViewRef.DisplaySearchHistory(SearchStringHistory);
      }
      else
      {
        resultViewRef.gameObject.SetActive(false);
      }
    }
    else
    {
      Search(textFieldRef.Text);
    }
    textFieldRef.ForceFocus();
  }

  private void onSearchModeClose()
  {
    textFieldBoundRtf.gameObject.SetActive(false);
    resultViewRef.gameObject.SetActive(false);
    resultViewRef.Initialize();
  }


  public void OnButtonPush_SwitchSearchMode()
  {
    IsActive = !IsActive;
  }

  /// <summary>
  /// New text is queued only if it is not already present. The queue drops its oldest entry when it
  /// goes past five, so submitting a sixth distinct text removes the first.
  /// </summary>
  public void OnSubmitTextField(string text)
  {
    if (!SearchStringHistory.Contains(text))
    {
      SearchStringHistory.Enqueue(text);
    }
    if (SearchStringHistory.Count > 5)
    {
      SearchStringHistory.Dequeue();
    }
    Search(text);
  }

  public void OnChangedInputText(string text)
  {
    // Shows the history whenever the text becomes empty or whitespace-only. It does not run a
    // search while typing.
    if (string.IsNullOrEmpty(text) || string.IsNullOrWhiteSpace(text))
    {
      resultViewRef.DisplaySearchHistory(SearchStringHistory);
    }
  }

  public void OnFocusTextField(bool focus)
  {
    // Runs only when focus is gained while search mode is on. Blank text with no history does
    // nothing.
    if (focus && _isActive)
    {
      if (string.IsNullOrEmpty(textFieldRef.Text) || string.IsNullOrWhiteSpace(textFieldRef.Text))
      {
        if (SearchStringHistory.Count > 0)
        {
          resultViewRef.gameObject.SetActive(true);
          resultViewRef.DisplaySearchHistory(SearchStringHistory);
          return;
        }
      }
      else
      {
        Search(textFieldRef.Text);
      }
    }
  }

  public void OnChangedDocument(DocumentContext document)
  {
    resultViewRef.Initialize();
    // After a document change, results are always cleared. The search runs again only while the
    // mode is on, the field has text and the view is visible.
    if (IsActive && !string.IsNullOrEmpty(textFieldRef.Text) && resultViewRef.gameObject.activeSelf)
    {
      Search(textFieldRef.Text);
    }
  }
}
