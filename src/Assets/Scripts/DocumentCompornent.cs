/*
 * Drives one document tab from its DocumentContext: the file name or a default title, a read-only
 * suffix and an editing marker. It colors the tab by hover and selection and keeps its width
 * within a fixed range. Releasing the pointer selects the tab, raises OnSelected, and reselects
 * this document's remembered notebook through the shared main controller. Deselecting records the
 * current page and notebook indices in the FocusHistoryManager. Update refreshes the visuals every
 * frame, and the close button raises OnCloseButtonClicked.
 */
using BreakFast;
using System;
using System.IO;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

[RequireComponent (typeof(LayoutElement))]
public class DocumentCompornent : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerEnterHandler, IPointerExitHandler
{
	private const string DEFAULT_TITLE = "Untitled.bf";
	public DocumentContext Context { get; set; }

	private bool _mouseOver;
	[SerializeField]
	private bool _selected;
	public event OnSelectedEvent OnSelected;
	public event OnCloseButtonClockEvent OnCloseButtonClicked;

	/// <summary>
	/// Only a change from selected to unselected snapshots the page and notebook selection, and it
	/// does so before the flag clears. Setting true, or setting false while already false, records
	/// nothing.
	/// </summary>
	public bool Selected {
		get {
			return _selected;
		}
		set {

			if (_selected && !value)
			{
				CheckOutHistory (); // reselect PageView/Notebook View
			}

			_selected = value;
			UpdateGraphic();
		}
	}

    #region IPointerHandler
    public void OnPointerDown(PointerEventData eventData)
	{

	}

	/// <summary>
	/// Selected becomes true even with no subscriber, but everything after it needs one. The
	/// current context is read before OnSelected runs, so the later comparison detects a click on
	/// the tab that was already current, and only then is Notebook_OnSelected called directly.
	/// </summary>
	public void OnPointerUp(PointerEventData eventData)
	{
		Selected = true;
		if(OnSelected != null)
		{
            var main = DocumentNode.mainControllerRef;
            DocumentContext current = main.CurrentDocumentContext;
            OnSelected(this);
            main.NotebookViewRef.Select(LastNotebookViewIndex);

            if (current == Context)
            {
                main.Notebook_OnSelected(LastNotebookViewIndex);
            }

            // Focus moves to the notebook child at the remembered index, which is 0 until
            // CheckOutHistory has run.
            var notebooks = main.NotebookViewRef.Container.GetComponentsInChildren<NotebookCompornent>();

            UnityEngine.EventSystems.EventSystem.current.SetSelectedGameObject(notebooks[LastNotebookViewIndex].gameObject);
		}
	}

	public void OnPointerEnter(PointerEventData eventData)
	{
		// Hover is recomputed from the real mouse position against the screen rectangle, so enter
		// and exit share the same test.
		_mouseOver = Algorithm.GetScreenRectangle(_RectTransform).Contains(Input.mousePosition);
		UpdateGraphic();
	}
		
	public void OnPointerExit(PointerEventData eventData)
	{
		_mouseOver = Algorithm.GetScreenRectangle(_RectTransform).Contains(Input.mousePosition);
		UpdateGraphic();
	}
    #endregion

	[Header("Bindings")]
	[SerializeField]
	private Graphic _BackgroundGraphic;
	[SerializeField]
	private UnityEngine.UI.Button _CloseButton;
	[SerializeField]
	private TextMeshProUGUI _Label;
	[SerializeField]
	private TextMeshProUGUI _EditingSymbol;
	[SerializeField]
	private LayoutElement _LayoutElement;
	[SerializeField]
	private RectTransform _RectTransform;
	[SerializeField]
	private BfTooltip tooltip;


	[Header("Colors - Background")]
	[SerializeField]
	private Color _NormalColor;
	[SerializeField]
	private Color _SelectedColor;
	[SerializeField]
	private Color _MouseOverColor;

	[Header("Colors - Label")]
	[SerializeField]
	private Color _NormalLabelColor;
	[SerializeField]
	private Color _SelectedLabelColor;
	[SerializeField]
	private Color _MouseOverLabelColor;

    public FocusHistoryManager FocusHistory;
	/// <summary>
	/// Written only by CheckOutHistory, so it stays 0 until this tab has been deselected once.
	/// </summary>
	private int _lastNotebookViewIndex;
	public int LastNotebookViewIndex
	{
		get
		{
			return _lastNotebookViewIndex;
		}
	}

	public void CheckOutHistory()
	{
		var main = DocumentNode.mainControllerRef;

		// Commit to history
		FocusHistory.Commit<Page>(main.PageViewRef.SelectedIndex);
		FocusHistory.Commit<Notebook>(main.NotebookViewRef.SelectedIndex);
		_lastNotebookViewIndex = main.NotebookViewRef.SelectedIndex;
	}

	private void UpdateGraphic()
	{
        UpdateLabel();

		// If the home screen cannot be queried, the error is logged and the tab is styled as if
		// home were closed.
		bool isOpeningHome = false;
		try
		{
			isOpeningHome = HomeScreen.Instance.IsShowing;
		}
		catch (Exception e) {
			Debug.LogException (e);
		}


		// The hover color is the base, and selection overrides it unless the home screen is
		// showing, so a selected tab then looks unselected.
		_BackgroundGraphic.color = _mouseOver ? _MouseOverColor : _NormalColor;
		_BackgroundGraphic.color = _selected && !isOpeningHome ? _SelectedColor : _BackgroundGraphic.color;

		_Label.color = _mouseOver ? _MouseOverLabelColor : _NormalLabelColor;
		_Label.color = _selected && !isOpeningHome ? _SelectedLabelColor : _Label.color;

		_EditingSymbol.color = _Label.color;

		if(_LayoutElement != null)
		{
			// The measured width is clamped to 120–240. For example, 300 becomes 240 and 80
			// becomes 120.
			float preferredWidth = LayoutUtility.GetPreferredWidth (_RectTransform);
			_LayoutElement.preferredWidth = Mathf.Clamp (preferredWidth, 120.0f, 240.0f);
		}
		// The close button shows only while the tab is hovered or selected.
		_CloseButton.gameObject.SetActive (_mouseOver || _selected);
	}

    private void UpdateLabel() {
        var title=DEFAULT_TITLE;
        if(Context!=null){
            // An empty file path keeps the Untitled.bf default. Without a context, the label text
            // is left untouched.
            if(!String.IsNullOrEmpty(Context.FilePath)){
                title=Path.GetFileName(Context.FilePath);
            }
            
            // 編集中の記号を含めて、再度レイアウトを更新するか
            bool doUpdateLayout = _Label.text!=title || (_EditingSymbol.gameObject.activeSelf != Context.IsEdit);
            
            string labelText=title;
            if(Context.IsReadOnly){
                labelText=$"{title} ({LanguageHelper.GetMenuCaption("ReadOnly")})";
            }
            _Label.text=labelText;
            tooltip.ContentText = labelText;
            _EditingSymbol.gameObject.SetActive(Context.IsEdit);
            if(doUpdateLayout){
                // Resetting the preferred width to -1 lets the rebuild measure the new text before
                // UpdateGraphic clamps it again.
                _LayoutElement.preferredWidth = -1;
                LayoutRebuilder.ForceRebuildLayoutImmediate (_RectTransform);
            }
        }else
        {
            _EditingSymbol.gameObject.SetActive(false);
        }
    }

	// Use this for initialization
	void Awake()
	{
		LayoutRebuilder.ForceRebuildLayoutImmediate (_RectTransform);
	}
	void Start ()
	{
		UpdateGraphic();
		// UI focus is cleared only when some listener handles the close event.
		_CloseButton.onClick.AddListener(()=>{
			if(OnCloseButtonClicked != null)
			{
				OnCloseButtonClicked(this);
                UnityEngine.EventSystems.EventSystem.current.SetSelectedGameObject(null);
			}
		});

        // Fetched from the same GameObject. CheckOutHistory commits to it.
        FocusHistory = GetComponent<FocusHistoryManager>();
	}
	
	// Update is called once per frame
	void Update ()
	{
		UpdateGraphic();

        // The tooltip carrying the full label is enabled only while the label text is truncated.
        tooltip.enabled = _Label.isTextTruncated;
	}

    public delegate void OnCloseButtonClockEvent(DocumentCompornent compornent);
    public delegate void OnSelectedEvent(DocumentCompornent compornent);
}
