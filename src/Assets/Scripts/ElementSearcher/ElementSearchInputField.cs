/*
 * Ties an InspectorTextField to ElementSearcher and DocumentNodeHolder. A submitted text is
 * searched, and the hits are shown through the holder. Setup must run first, because it finds the
 * text field, registers this object for its events and clears the list. Update hooks the
 * document-change events once a DocumentController exists. After that, every document switch or
 * open clears the list and, while search mode is on, runs the current text again.
 */
using System.Collections.ObjectModel;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class ElementSearchInputField : MonoBehaviour, ISearchTextField
{
  [Header("Close SearchInspector")]
  [SerializeField] public Button hiddenButton;

  [Header("Inspector Content")]
  public GameObject InspectorContentRef;

  [Header("Functions")]
  public ElementSearcher ElementSearcherRef;

  public DocumentNodeHolder DocumentNodeHolderRef;

  public MainController MainControllerRef;

  [Header("TextField")]
  public InspectorTextField TextFieldRef;
  private int compositionStringLength = 0;

  /// <summary>
  /// True only for null or empty text. Whitespace-only text is not blank.
  /// </summary>
  public bool isBlank
  {
    get
    {
      if (TextFieldRef.Text == "" || TextFieldRef.Text == null)
      {
        return true;
      }
      return false;
    }
  }
  public void Setup()
  {
    TextFieldRef = GetComponentInChildren<InspectorTextField>();
    TextFieldRef.AddEvent(this);
    DocumentNodeHolderRef.InitializeList();
  }
  /// <summary>
  /// Static, so only the first instance that sees a non-null DocumentController subscribes, and it
  /// does so once.
  /// </summary>
  public static bool preparedDocumentControl = false;
  void Start()
  {

  }
  /// <summary>
  /// Clears stale hits from the previous document. It searches again only if search mode is on and
  /// the text is non-empty.
  /// </summary>
  private void DocumentController_OnChange(DocumentContext document)
  {
    DocumentNodeHolderRef.InitializeList();
    if (MainControllerRef.SearchManagerRef.IsActive && TextFieldRef.Text != "" && TextFieldRef.Text != null)
    {
      search(TextFieldRef.Text);
    }
  }
  void Update()
  {
    if (!preparedDocumentControl && MainControllerRef.DocumentController != null)
    {
      MainControllerRef.DocumentController.OnSelectedDocument += DocumentController_OnChange;
      MainControllerRef.DocumentController.OnDocumentOpen += DocumentController_OnChange;
      preparedDocumentControl = true;
    }
  }
  public void OnFocusChanged(bool focus)
  {
    // Selects all text whenever focus changes, whether focus is gained or lost.
    TextFieldRef.SelectAll();
  }

  void search(string inputText)
  {
    // Passes null as the path, so the header shows "Untitled.bf". Every hit is also written to the
    // log.
    ReadOnlyCollection<DocumentNode> nodes = ElementSearcherRef.Search(inputText);
    DocumentNodeHolderRef.DisplaySearchResult(nodes, null);
    foreach (DocumentNode node in nodes)
    {
      Debug.Log(node.ToString());
    }
  }

  public void OnSubmit(string inputText)
  {
    search(inputText);
  }

  public void OnChanged(string inputText)
  {

  }
}
