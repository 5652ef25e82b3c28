/*
 * Builds the rows of a search result list under one content object, either as plain history
 * entries or as hits with icons. Each display call first clears the old rows, then instantiates
 * one prefab per entry and colours the rows alternately. Both row types get a back-reference to
 * this holder. History rows send their text back out through SearchAction, so the owner can run a
 * new search. After result rows are built, the layout is rebuilt and then OnDisplayHistoryAction
 * is raised.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using System.IO;
using TMPro;

public class DocumentNodeHolder : MonoBehaviour
{
  [Header("Prefab")]
  [SerializeField] private DocumentNodeHeadItem resultHead;
  [SerializeField] private GameObject itemPrefab;
  [SerializeField] private GameObject historyPrefab;
  [Header("Content")]
  [SerializeField] private GameObject contentObject;
  public GameObject Content
  {
    get { return contentObject; }
  }
  /// <summary>
  /// Cached in Start, because DisplaySearchResult needs it to force an immediate layout rebuild.
  /// </summary>
  private RectTransform contentRtf;
  [Header("ItemColors")]
  [SerializeField] private Color oddColor;
  public Color OddColor
  {
    get { return oddColor; }
  }
  [SerializeField] private Color evenColor;
  public Color EvenColor
  {
    get { return evenColor; }
  }
  [SerializeField] private Color focusColor;
  public Color FocusColor
  {
    get { return focusColor; }
  }
  [SerializeField] private Color submitColor;
  public Color SubmitColor
  {
    get { return submitColor; }
  }
  [SerializeField] private Color normalTextColor;
  public Color NormalTextColor
  {
    get { return normalTextColor; }
  }

  [SerializeField] private Color submitTextColor;
  public Color SubmitTextColor
  {
    get { return submitTextColor; }
  }
  [Header("Binding")]
  public ElementSearcher ElementSearcherRef;
  public ElementSearchInputField InputFieldRef;
  public MainController MainControllerRef;
  public bool isActive
  {
    get { return gameObject.activeSelf; }
    set { gameObject.SetActive(value); }
  }
  /// <summary>
  /// Searched fresh on every read. Rows passed to Destroy are only removed at the end of the frame,
  /// so they still show up here until then.
  /// </summary>
  public DocumentNodeItem[] CurrentItems { get { return contentObject.transform.GetComponentsInChildren<DocumentNodeItem>(); } }
  private void Start()
  {
    contentRtf = contentObject.GetComponent<RectTransform>();
  }
  private void Update()
  {

  }

  /// <summary>
  /// Unity's Destroy is deferred, so the old rows stay under the content object until the end of
  /// the current frame.
  /// </summary>
  public void InitializeList()
  {
    foreach (Transform child in contentObject.transform)
    {
      Destroy(child.gameObject);
    }
  }
  [SerializeField] private int allocateNum = 12;
  /// <summary>
  /// Rows follow the order the enumerable yields. A click on a row raises OnClickHistory, which
  /// goes through search to SearchAction with that row's text.
  /// </summary>
  public void DisplaySearchHistory(IEnumerable<string> histories)
  {
    InitializeList();
    int count = 0;
    foreach (string historyString in histories)
    {
      var item = Instantiate(historyPrefab, contentObject.transform).GetComponent<DocumentNodeHistory>();
      item.DocumentNodeHolderRef = this;
      item.Text = historyString;
      item.OnClickHistory.AddListener(search);
      // Zero-based counter: the first row (0) gets evenColor, the second gets oddColor, and so on.
      item.BackgroundColor = (count % 2 == 0) ? evenColor : oddColor;
      count++;
    }
  }
  [Header("IconImages")]
  [SerializeField] private Sprite notebookSprite;
  [SerializeField] private Sprite pageSprite;
  [SerializeField] private Sprite elementTextSprite;
  [SerializeField] private Sprite elementImageSprite;
  [SerializeField] private Sprite elementVideoSprite;
  [SerializeField] private Sprite elementWidgetSprite;
  /// <summary>
  /// With a null or empty path, the header shows "Untitled.bf". Path.GetFileName strips
  /// directories, so "docs/notes.bf" with 3 nodes gives "notes.bf / 3 hits.".
  /// </summary>
  public void DisplaySearchResult(ReadOnlyCollection<DocumentNode> nodes, string documentPath = null)
  {
    InitializeList();
    var openDocumentFileName = string.IsNullOrEmpty(documentPath) ? "Untitled.bf" : documentPath;
    resultHead.Text = $"{Path.GetFileName(openDocumentFileName)} / {nodes.Count} {"hits."}";
    for (var i = 0; i < nodes.Count; i++)
    {
      var node = nodes[i];
      var item = Instantiate(itemPrefab, contentObject.transform).GetComponent<DocumentNodeItem>();
      item.DocumentNodeHolderRef = this;
      item.Data = node;
      item.Text = node.GetTitle();
      // Same striping rule as the history list: an even index gets evenColor.
      item.BackgroundColor = (i % 2 == 0) ? evenColor : oddColor;

      switch (node.Target.isTarget)
      {
        case DocumentNode.NodeTarget.Notebook:
          {
            item.IconSprite = notebookSprite;
            break;
          }
        case DocumentNode.NodeTarget.Page:
          {
            item.IconSprite = pageSprite;
            break;
          }
        case DocumentNode.NodeTarget.Element:
          {
            // For an element hit, the icon comes from the element type. An image element with a
            // content type other than Default or Video keeps the prefab's own sprite.
            var element = DocumentNodeExtention.SingleOrDefault(node.Target.ElementIndices);
            switch (element.ElementRef.GetElementType())
            {
              case BreakFast.ElementType.Text:
                item.IconSprite = elementTextSprite;
                break;
              case BreakFast.ElementType.Image:
                var eImage = element.ElementRef as BreakFast.ElementImage;
                switch (eImage.Content.Type)
                {
                  case BreakFast.ImageType.Default:
                    item.IconSprite = elementImageSprite;
                    break;
                  case BreakFast.ImageType.Video:
                    item.IconSprite = elementVideoSprite;
                    break;
                  default:
                    break;
                }
                break;
              case BreakFast.ElementType.Widget:
                item.IconSprite = elementWidgetSprite;
                break;
              default:
                break;
            }
            break;
          }
      }
    }
    // Rebuilds the layout now, so row sizes are up to date when OnDisplayHistoryAction listeners
    // run.
    LayoutRebuilder.ForceRebuildLayoutImmediate(contentRtf);

    OnDisplayHistoryAction?.Invoke();
  }

  /// <summary>
  /// Set by the owner. It is raised with the text of a clicked history row.
  /// </summary>
  public System.Action<string> SearchAction;
  public System.Action OnDisplayHistoryAction;
  void search(string text)
  {
    SearchAction?.Invoke(text);
  }
}
