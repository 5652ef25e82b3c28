using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using BreakFast;
using BreakFast.Cloud;
using BreakFast.IO;
using Cysharp.Threading.Tasks;
using NanoPlist;
using TMPro;
using UIWidgets;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

#nullable enable

public class MainController : MonoBehaviour
{
	public DocumentContext? CurrentDocumentContext => _documentContext;
	public string FilePath => _documentContext.FilePath;
	public MacroFocusState FocusContext => _focusContext;
	private MacroFocusState _focusContext = MacroFocusState.Page;
	public DocumentController DocumentController => DocumentControllerRef;
	private FocusHistoryManager _focusHistoryManager => DocumentControllerRef.SelectedCompornent.FocusHistory;
	public static int PreviewSize = 2;
	private static readonly float FreqFileChangeCheck = 0.2f;
	private static readonly string HistoryKey = "History";
	[Header("Binding")]
	public Canvas EditorCanvasRef;
	public MenuBarControl MenuBarControlRef;
	public MenuBarCreator MenuBarCreatorRef;
	public DocumentController DocumentControllerRef;

	private bool _initialized;
	private DocumentContext? _documentContext;
	public NotebookView NotebookViewRef;
	public Splitter SplitterLeftRef;
	public PageView PageViewRef;
	public BreakFastEditor BreakFastEditorRef;
	public RectTransform InspectorRef;
	public Button Button_PlusPageRef;
	public SearchManager SearchManagerRef;
	public EventSystem EventSystemRef;
	[SerializeField]
	private PrepareAppIndicator PrepareAppIndicatorPrefab;
	[Header("EditorLayout")]
	public BreakFastEditorLayout EditorLayoutRef;
	[Header("Inspector")]
	public ThemeInspectorController ThemeInspectorControllerRef;
	public CoverImageInspectorController CoverImageInspectorControllerRef;
	public StatisticsInspectorController StatisticsInspectorControllerRef;
	public BFCloudInspectorController BFCloudInspectorControllerRef;
	public ScreenModeInspector ScreenModeInspectorRef;
	public TextMeshProUGUI TitleText = null!;
	[Header("Focus Color")]
	public Color StrongFocusColor;
	public Color WeakFocusColor;
	private object? _inspectObject;
	private CanvasScaler? _canvasScaler;
	private GameObject? _focus;
	private bool _restoredUserHistory;
	private FileDropRegion? _fileDropRegion;
	private float _updateFileStateWait;
	private bool _isQuitSequence;
	//
	// Native plugin
	//
	private void InitNativeFunctions()
	{
#if BREAKFAST_STEAM
#elif UNITY_STANDALONE_WIN
		// Check dependency.
		if (!VCRuntime.IsInstalled())
		{
			AppDialog.ShowRuntimeError();
			UnityEngine.Debug.LogError("[MainController.InitNativeFunctions] Visual C++ Runtime is not installed.");
			return;
		}
		// Initialize drag drop.
		DragDrop.SetActive(true);
		DragDrop.Install();
		_fileDropRegion = new FileDropRegion();
		_fileDropRegion.OnDrop = OnFileDropped;
		DragDrop.RegisterDropRegion(_fileDropRegion);
#endif
	}
	//
	// Delayed loading
	//
	private PrepareAppIndicator InstantiatePrepareAppIndicator()
	{
		// NOTE: StandaloneFileBrowser takes 3000ms to load when it first calls.
		// Create an object and preload it in advance.
		return Instantiate(PrepareAppIndicatorPrefab, EditorCanvasRef.transform);
	}
	//
	// MainController
	//
	private void OnAssociatedPathReceived(IEnumerable<string> paths)
	{
#if UNITY_STANDALONE_WIN
		NativePluginAPI.SetWindowForeground();
#endif
		OpenFrom(paths.ToList());
	}
	private void Awake()
	{
		NativePluginAPI.SetWindowTitle("Breakfast");
		UpdateCanvasScale(true);
		// Temporary measures.
		NotebookViewRef.ScrollRect.scrollSensitivity = BreakFast.PlatformPreference.ScrollSensiticity;
		PageViewRef.ScrollRect.scrollSensitivity = BreakFast.PlatformPreference.ScrollSensiticity;
		// Delayed loading prefab.
		PrepareAppIndicator? indicator = null;
		try
		{
			indicator = InstantiatePrepareAppIndicator();
		}
		catch (Exception ex)
		{
			UnityEngine.Debug.LogException(ex);
			if (indicator != null)
			{
				Destroy(indicator.gameObject);
			}
		}
		FileAssociation.OnFilePathReceived += OnAssociatedPathReceived;
	}
	private void Start()
	{
		InitNativeFunctions();
		QualitySettings.maxQueuedFrames = 0;
		FileBrowserDispatcher.Init();
		DocumentNode.Init();
		// Set delegates
		ThemeInspectorControllerRef.OnSelectedThemeAction = OnThemeSelected;
		StatisticsInspectorControllerRef.OnSelect.AddListener(SetContextForStatistics);
		ScreenModeInspectorRef.OnChangeScreenMode += OnScreenModeSelected;
		// Set layout
		DocumentControllerRef.transform.SetSiblingIndex(MenuBarCreatorRef.transform.GetSiblingIndex());
		DocumentControllerRef.OnSelectedDocument += SetCurrentDocumentContext;
		DocumentControllerRef.OnDocumentCloseRequestedButUnsaved += OnDocumentCloseRequestedButUnsaved;
		DocumentControllerRef.OnDocumentOpen += OnDocumentOpen;
		FileHistoryManager.OnHistoryChanged += OnHistoryChanged;
		// Initialize objects.
		EventSystemRef.sendNavigationEvents = false;
		_ = CheckForUpdate(this.GetCancellationTokenOnDestroy());
	}
	private void OnHistoryChanged(IReadOnlyList<FileHistoryManager.Record> records)
	{
		FileHistoryManager.StoreInDatabase();
	}
	private void OnFileDropped(string[] files)
	{
		var pathList = files.Where(f => f.EndsWith(".bf")).ToList();
		OpenFrom(pathList);
	}
	private MacroFocusState ClassifyFocusArea(Transform? leaf)
	{
		if (leaf == null)
		{
			return MacroFocusState.None;
		}
		if (leaf == NotebookViewRef.transform)
		{
			return MacroFocusState.Notebook;
		}
		if (leaf == PageViewRef.transform)
		{
			return MacroFocusState.Page;
		}
		if (leaf == BreakFastEditorRef.transform)
		{
			return MacroFocusState.Editor;
		}
		if (leaf == InspectorRef.transform)
		{
			return MacroFocusState.Inspector;
		}
		return ClassifyFocusArea(leaf.parent);
	}
	//
	// File State
	//
	private void UpdateFileState()
	{
		_updateFileStateWait -= Time.deltaTime;
		if (_updateFileStateWait > 0f)
		{
			return;
		}
		if (_documentContext == null) {
			return;
		}
		FileTracking? track = _documentContext.FileTrack;
		if (track != null) {
			FileTracking newTrack = new FileTracking(_documentContext.CurrentDocument);
			if (track.IsChanged(newTrack)) {
				_documentContext.IsEdit = true;
			}
		}
		_updateFileStateWait = FreqFileChangeCheck;
	}
	//
	// ListView
	//
	private void ApplyEventSystem<TComponent, TItem>(ListViewCustom<TComponent, TItem> listViewRef)
		where TComponent : ListViewItem
	{
		if (0 <= listViewRef.SelectedIndex)
		{
			var component = listViewRef.GetItemComponent(listViewRef.SelectedIndex);
			EventSystem.current.SetSelectedGameObject(component.gameObject);
		}
	}
	private void HandleKey<TComponent, TItem>(ListViewCustom<TComponent, TItem> listViewRef, bool upKeyPress, bool downKeyPress)
		where TComponent : ListViewItem
	{
		if (upKeyPress)
		{
			if (0 < listViewRef.GetItemsCount())
			{
				if (listViewRef.SelectedIndex < 0)
				{
					listViewRef.Select(0);
				}
				else
				{
					var nextIndex = Mathf.Max(listViewRef.SelectedIndex - 1, 0);
					listViewRef.Select(nextIndex);
					listViewRef.ScrollToAnimatedForVisibleSelectionIfNeeded();
				}
			}
			ApplyEventSystem(listViewRef);
		}
		if (downKeyPress)
		{
			if (0 < listViewRef.GetItemsCount())
			{
				if (listViewRef.SelectedIndex < 0)
				{
					listViewRef.Select(0);
				}
				else
				{
					var nextIndex = Mathf.Min(listViewRef.SelectedIndex + 1, listViewRef.GetItemsCount() - 1);
					listViewRef.Select(nextIndex);
					listViewRef.ScrollToAnimatedForVisibleSelectionIfNeeded();
				}
			}
			ApplyEventSystem(listViewRef);
		}
	}
	//
	// Select notebook/page
	//
	private void SetCurrentDocumentContext(DocumentContext newDocumentContext)
	{
		_documentContext = newDocumentContext;
		NotebookViewRef.DataSource = _documentContext.NotebookItemsObservable;
		PageViewRef.DataSource = _documentContext.PageItemsObservable;
		ValidateDocument();
		// Select notebook
		if (0 < _documentContext.CurrentDocument.Notebooks.Count)
		{
			_documentContext.SelectedNotebook = _documentContext.CurrentDocument.Notebooks.First();
			var focus = DocumentController.SelectedCompornent;
			if (focus.FocusHistory == null || focus.FocusHistory.IsEmpty)
			{
				NotebookViewRef.Select(0);
				if (0 < PageViewRef.DataSource.Count)
				{
					PageViewRef.Select(0);
				}
			}
			else
			{
				NotebookViewRef.Select(focus.LastNotebookViewIndex);
			}
			ApplyEventSystem(PageViewRef);
		}
	}
	//
	// Document open/close state
	//
	private void OnDocumentOpen(DocumentContext document)
	{
	}
	private void OnDocumentCloseRequestedButUnsaved(DocumentContext document)
	{
		string name = string.IsNullOrEmpty(document.FilePath) ? "Untitled.bf" : Path.GetFileName(document.FilePath);
		AppDialog.ShowSaveWarnDialog(
			string.Format(LanguageHelper.GetDialogString("ConformSaveMessage"), name),
			() => // Yes
			{
				if (_documentContext == null) {
					UnityEngine.Debug.LogError("[MainController] Document is not opened.");
					return;
				}
				Action<string> saveFile = delegate(string path)
				{
					string filePath = Algorithm.GetNFCNormalizedString(path);
					try
					{
						Document documentResolved = document.ResolveRelatedFiles(filePath);
						SaveTo(filePath, documentResolved);
					}
					catch (Exception exception)
					{
						UnityEngine.Debug.LogException(exception);
						UnityEngine.Debug.LogError(
							"[MainController] RequestButUnsaved: Failed to resolve related file paths. Save only absolute paths instead.");
						SaveTo(filePath, document.CurrentDocument);
					}
				};
				if (string.IsNullOrEmpty(document.FilePath) || document.IsReadOnly) {
					FileBrowser.SaveFilePanel(
						"Save Document",
						null,
						"Document",
						new []{"bf"},
						null,
						(canceled, filePath) =>
						{
							if (canceled) {
								return;
							}
							saveFile(filePath);
							DocumentControllerRef.ForceClose(document);
						});
				}
				else {
					saveFile(document.FilePath);
					DocumentControllerRef.ForceClose(document);
				}

				_isQuitSequence = false;
				return;
			},
			() =>
			{
				_isQuitSequence = false;
				return;
			},
			() =>
			{
				DocumentControllerRef.ForceClose(document);
				return;
			});
	}
	private void LateInitialize()
	{
		// Bind Item select
		NotebookViewRef.OnSelectObject.AddListener(Notebook_OnSelected);
		NotebookViewRef.OnDeselectObject.AddListener(Notebook_OnDeselected);
		PageViewRef.OnSelectObject.AddListener(Page_OnSelected);
		PageViewRef.OnDeselectObject.AddListener(Page_OnDeselected);
		NotebookViewRef.OnFocusItem.AddListener((int index) =>
		{
			var comp = NotebookViewRef.GetItemComponent(index);
			_documentContext.SelectedNotebook = comp.Item.NotebookRef;
			return;
		});
		// Show home screen.
		HomeScreen.Instance.ShowScreen();
	}
	private void Update()
	{
		bool inDialigShowing = AppDialog.IsShowingModalDialog() ||
			BfContextMenuManager.IsShowingContextMenu() ||
			BreakFastEditorRef.PresentationModeSwitcherRef.IsOpen ||
			BfTooltip.IsShowing ||
			BreakFastEditorRef.WidgetMenuControlRef.IsOpen ||
			TextStyleMenuControl.IsShowing ||
			MenuBarControlRef.isOn ||
			(SearchManagerRef.IsActive && SearchManagerRef.IsResultOpen) ||
			BreakFastEditorRef.ChartWidgetDropdownRef.IsOpen ||
			HomeScreen.Instance.IsShowing;
		InspectorTextArea.HideAllTextArea = inDialigShowing;
		InspectorScrollTextArea.HideAllTextArea = inDialigShowing;
		BFCloudInspectorControllerRef.UrlTextField.HideTextField = inDialigShowing;
		NativePluginAPI.DisableResizeButton();
		if (!_initialized)
		{
			LateInitialize();
			_initialized = true;
		}
		UpdateCanvasScale(false);
		bool handleEvents = !SearchManagerRef.IsActive
			&& !AppDialog.IsShowingModalDialog()
			&& !BfContextMenuManager.IsShowingContextMenu()
			&& !BreakFastEditorRef.IsDragging
			&& !HomeScreen.Instance.IsShowing;
		if (handleEvents)
		{
			if (_focusContext == MacroFocusState.Page)
			{
				if (AppDialog.GetKeyDownWhenDialogNotOpen(KeyCode.LeftArrow) && 0 < NotebookViewRef.GetItemsCount())
				{
					if (NotebookViewRef.SelectedIndex < 0)
					{
						NotebookViewRef.Select(0);
					}
					else
					{
						NotebookViewRef.SelectComponent();
					}
					ApplyEventSystem(NotebookViewRef);
				}
				if (AppDialog.GetKeyDownWhenDialogNotOpen(KeyCode.RightArrow))
				{
					BreakFastEditorRef.SetFocusByKey();
				}
				if (AppDialog.GetKeyUpWhenDialogNotOpen(KeyCode.Return))
				{
					Algorithm.DispatchAfter(this, 0.1f, () =>
					{
						if (0 <= PageViewRef.SelectedIndex)
						{
							var component = PageViewRef.GetItemComponent(PageViewRef.SelectedIndex);
							if (!component.IsEditting)
							{
								component.BeginEdit();
							}
						}
					});
				}
				HandleKey(PageViewRef,
					AppDialog.GetKeyDownWhenDialogNotOpen(KeyCode.UpArrow),
					AppDialog.GetKeyDownWhenDialogNotOpen(KeyCode.DownArrow));
			}
			else if (_focusContext == MacroFocusState.Notebook)
			{
				if (NotebookViewRef.SelectedIndex < 0)
				{
					if (AppDialog.GetKeyDownWhenDialogNotOpen(KeyCode.RightArrow) ||
						AppDialog.GetKeyDownWhenDialogNotOpen(KeyCode.LeftArrow) ||
						AppDialog.GetKeyDownWhenDialogNotOpen(KeyCode.UpArrow) ||
						AppDialog.GetKeyDownWhenDialogNotOpen(KeyCode.DownArrow)
						)
					{
						if (0 < PageViewRef.GetItemsCount())
						{
							PageViewRef.Select(0);
							ApplyEventSystem(PageViewRef);
						}
					}
				}
				else
				{
					if (AppDialog.GetKeyDownWhenDialogNotOpen(KeyCode.RightArrow) && 0 < PageViewRef.GetItemsCount())
					{
						if (PageViewRef.SelectedIndex < 0)
						{
							PageViewRef.Select(0);
						}
						ApplyEventSystem(PageViewRef);
					}
				}
				if (AppDialog.GetKeyUpWhenDialogNotOpen(KeyCode.Return))
				{
					Algorithm.DispatchAfter(this, 0.1f, () =>
					{
						if (0 <= NotebookViewRef.SelectedIndex)
						{
							var component = NotebookViewRef.GetItemComponent(NotebookViewRef.SelectedIndex);
							if (!component.IsEditting)
							{
								component.BeginEdit();
							}
						}
					});
				}
				HandleKey(NotebookViewRef,
					AppDialog.GetKeyDownWhenDialogNotOpen(KeyCode.UpArrow),
					AppDialog.GetKeyDownWhenDialogNotOpen(KeyCode.DownArrow));
			}
			else if (_focusContext == MacroFocusState.Editor)
			{
				if (AppDialog.GetKeyDownWhenDialogNotOpen(KeyCode.LeftArrow))
				{
					if (PageViewRef.SelectedIndex < 0)
					{
						PageViewRef.Select(0);
					}
					ApplyEventSystem(PageViewRef);
				}
			}
		}
		UpdateFileState();
		UpdateMacroFocus();
		// Update macro focus color
		PageViewRef.SelectedBackgroundColor = _focusContext == MacroFocusState.Page ? StrongFocusColor : WeakFocusColor;
		NotebookViewRef.SelectedBackgroundColor = _focusContext == MacroFocusState.Notebook ?
			StrongFocusColor :
			WeakFocusColor;
		bool isActivePage = _focusContext == MacroFocusState.Page
			&& PageViewRef.SelectedIndex >= 0;
		bool isActiveNotebook = _focusContext == MacroFocusState.Notebook
			&& NotebookViewRef.SelectedIndex >= 0;
		ThemeInspectorControllerRef.gameObject.SetActive(isActivePage);
		CoverImageInspectorControllerRef.gameObject.SetActive(isActivePage | isActiveNotebook);
		StatisticsInspectorControllerRef.gameObject.SetActive(isActivePage | isActiveNotebook);
		BFCloudInspectorControllerRef.gameObject.SetActive(isActivePage);
		ScreenModeInspectorRef.gameObject.SetActive(isActivePage);
		// Update inspector state
		EditorContext currentEditorContext;
		if (isActivePage)
		{
			PageCompornent? selectedCompornent = PageViewRef.GetItemComponent(PageViewRef.SelectedIndex);
			if (selectedCompornent != null)
			{
				Page pageRef = selectedCompornent.Item.PageRef;
				EditorContext? presentationContext = pageRef.Content.EditorContextRef;
				ThemeInspectorControllerRef.SetTheme(presentationContext.CurrentPresentation.Theme);
				if (pageRef != _inspectObject)
				{
					_inspectObject = pageRef;
					CoverImageInspectorControllerRef.SetTitle(pageRef.Content.title);
					CoverImageInspectorControllerRef.OnFocusChanged = (focus) =>
					{
						OnPageTitleFocusChanged(focus, selectedCompornent.Item);
					};
					CoverImageInspectorControllerRef.SetImage(pageRef.Content.coverImage);
					CoverImageInspectorControllerRef.OnChangeImage = OnChangeImage_Page;
				}
				CloudHistoryManager.Record? record = CloudHistoryManager.GetCachedRecord(pageRef.Content.guid);
				if (record == null)
				{
					BFCloudInspectorControllerRef.gameObject.SetActive(false);
				}
				else
				{
					BFCloudInspectorControllerRef.SetRecord(record);
				}
				ScreenModeInspectorRef.Select((pageRef.Content.screenMode, pageRef.Content.screenWidth));
			}
			TitleText.text = BreakFast.SettingsManager.Instance.GetText(BreakFast.LanguageEnum.SectionType.InspectorTitle, "Page", TitleText.text);
		}
		if (isActiveNotebook)
		{
			NotebookCompornent? selectedCompornent = NotebookViewRef.GetItemComponent(NotebookViewRef.SelectedIndex);
			if (selectedCompornent != null)
			{
				Notebook notebookRef = selectedCompornent.Item.NotebookRef;
				if (notebookRef != _inspectObject)
				{
					_inspectObject = notebookRef;
					CoverImageInspectorControllerRef.SetTitle(notebookRef.Content.title);
					CoverImageInspectorControllerRef.OnFocusChanged = (focus) =>
					{
						OnNotebookTitleFocusChanged(focus, selectedCompornent.Item);
					};
					CoverImageInspectorControllerRef.SetImage(notebookRef.Content.coverImage);
					CoverImageInspectorControllerRef.OnChangeImage = OnChangeImage_Notebook;
				}
			}
			TitleText.text = BreakFast.SettingsManager.Instance.GetText(BreakFast.LanguageEnum.SectionType.InspectorTitle, "Note", TitleText.text);
		}
		if (handleEvents)
		{
			if (_focusContext == MacroFocusState.Page || _focusContext == MacroFocusState.Notebook)
			{
				if (KeyboardShortcut.GetKeyUndo())
				{
					BlinkMenubar(MenuBarCreatorRef.UndoMenu, CanUndo());
					InvokeUndo();
				}
				if (KeyboardShortcut.GetKeyRedo())
				{
					BlinkMenubar(MenuBarCreatorRef.RedoMenu, CanRedo());
					InvokeRedo();
				}
			}
			if (KeyboardShortcut.GetKeyCopy())
			{
				BlinkMenubar(MenuBarCreatorRef.CopyMenu, CanCopy());
				Copy();
			}
			if (KeyboardShortcut.GetKeyPaste())
			{
				BlinkMenubar(MenuBarCreatorRef.PasteMenu, CanPaste());
				Paste();
			}
			if (KeyboardShortcut.GetKeyDuplicate())
			{
				BlinkMenubar(MenuBarCreatorRef.DuplicateMenu, CanDuplicate());
				Duplicate();
			}
			if (KeyboardShortcut.GetKeyCut())
			{
				BlinkMenubar(MenuBarCreatorRef.CutMenu, CanCut());
				Cut();
			}
			if (KeyboardShortcut.GetKeyInvokeSave())
			{
				BlinkMenubar(MenuBarCreatorRef.SaveMenu, !AppDialog.IsShowingModalDialog());
				InvokeSave();
			}
			if (KeyboardShortcut.GetKeyInvokeSaveAs())
			{
				BlinkMenubar(MenuBarCreatorRef.SaveAsMenu, !AppDialog.IsShowingModalDialog());
				// NOTE: There is an issue with SaveFilePanel displaying at the location of the mouse cursor. 
				//       Calling with a delay will make it display in the center of the Windows.
				Algorithm.DispatchNFrame(this, 5, () =>
				{
					InvokeSaveAs();
					return;
				});
			}
			if (KeyboardShortcut.GetKeyInvokeOpen())
			{
				BlinkMenubar(MenuBarCreatorRef.OpenMenu, !AppDialog.IsShowingModalDialog());
				InvokeOpen();
			}
			if (KeyboardShortcut.GetKeyInvokeNew())
			{
				BlinkMenubar(MenuBarCreatorRef.NewMenu, !AppDialog.IsShowingModalDialog());
				InvokeNew();
			}
			if (KeyboardShortcut.GetKeyInvokeClose())
			{
				BlinkMenubar(MenuBarCreatorRef.CloseMenu, DocumentControllerRef.SelectedCompornent != null);
				DocumentControllerRef.RequestCloseSelectedDocument();
			}
			if (KeyboardShortcut.GetKeyInvokeQuit())
			{
				BlinkMenubar(MenuBarCreatorRef.QuitMenu, true);
				// NOTE: It automatically calls OnApplicationQuit.
				Application.Quit();
				Debug.Log("Invoke: Application.Quit");
			}
		}
		if (PageViewRef.SelectedItem != null && 0 < DocumentControllerRef.DocumentComponents.Count)
		{
			currentEditorContext = PageViewRef.SelectedItem.PageRef.Content.EditorContextRef;
		}
		else
		{
			currentEditorContext = EditorContext.Nil;
		}
		if (BreakFastEditorRef.CurrentEditorContext != currentEditorContext)
		{
			BreakFastEditorRef.SetEditorContext(currentEditorContext);
		}
		//
		// Exit
		//
		if (_isQuitSequence && !AppDialog.IsShowingModalDialog())
		{
			Application.Quit();
		}
		if (_fileDropRegion != null) {
			_fileDropRegion.ScreenRegion = new Rect(0, 0, Screen.width, Screen.height);
		}
		else {
			UnityEngine.Debug.LogError("[MainController] DragDropRegion is not installed.");
		}
		if (_documentContext != null) {
			//
			// Update undo/redo
			if (_focusContext != MacroFocusState.Page &&
				_focusContext != MacroFocusState.Notebook) {
				_documentContext.ClearUndoRedo();
			}
			//
			// Update data source
			if (NotebookViewRef.SelectedItem == null) {
				if (PageViewRef.DataSource.Count != 0) {
					PageViewRef.DataSource = new();
				}
				_documentContext.SelectedNotebook = null;
			}
			else if (PageViewRef.DataSource != _documentContext.PageItemsObservable) {
				PageViewRef.DataSource = _documentContext.PageItemsObservable;
			}
			//
			// Update actions
			Button_PlusPageRef.interactable =
				_documentContext.SelectedNotebook != null;
		}
	}
	//
	// File data
	//
	public void ValidateDocument()
	{
		for (int i = 0; i < NotebookViewRef.GetItemsCount(); i++)
		{
			try
			{
				NotebookCompornent? notebookComponent = NotebookViewRef.GetItemComponent(i);
				if (notebookComponent != null)
					notebookComponent.Item.NotebookRef.Validate();
			}
			catch (Exception exception)
			{
				UnityEngine.Debug.LogException(exception);
			}
		}
	}
	public void ValidateSelectedNotebook()
	{
		_documentContext.SelectedNotebook.Validate();
	}
	public void UpdateMacroFocus()
	{
		if (_focus != EventSystem.current.currentSelectedGameObject)
		{
			_focus = EventSystem.current.currentSelectedGameObject;

			if (_focus != null)
			{
				var focusState = ClassifyFocusArea(_focus.transform);
				bool enableMacroFocus = focusState==MacroFocusState.Editor ||
					focusState==MacroFocusState.Page ||
					focusState==MacroFocusState.Notebook;
				if (((_focusContext == MacroFocusState.None) ||
					_focusContext == MacroFocusState.Inspector) |
					enableMacroFocus)
				{
					_focusContext = focusState;
					StatisticsInspectorControllerRef.SetMacroFocus(_focusContext);
				}
			}
		}
		BreakFastEditorRef.HasMacroFocus = _focusContext == MacroFocusState.Editor &&
			!HomeScreen.Instance.IsShowing;
	}
	public void Copy()
	{
		if (!CanCopy())
		{
			return;
		}

		if (_focusContext == MacroFocusState.Page &&
			PageViewRef.SelectedItem != null
			)
		{
			var data = new ClipboardDataPage(FilePath, PageViewRef.SelectedItem.PageRef);
			AppClipboard.Data = data;
		}
		if (_focusContext == MacroFocusState.Notebook &&
			NotebookViewRef.SelectedItem != null
			)
		{
			var data = new ClipboardDataNotebook(FilePath, NotebookViewRef.SelectedItem.NotebookRef);
			AppClipboard.Data = data;
		}
	}
	public void Paste()
	{
		if (!CanPaste())
		{
			return;
		}
		if (_focusContext == MacroFocusState.Page)
		{
			if (AppClipboard.Data is ClipboardDataElements data)
			{
				EventSystem.current.SetSelectedGameObject(BreakFastEditorRef.gameObject);
				UnityEngine.Input.ResetInputAxes();
				Algorithm.DispatchNFrame(this, 2, BreakFastEditorRef.Paste);
			}
		}
		if (_focusContext == MacroFocusState.Notebook ||
			_focusContext == MacroFocusState.Page)
		{
			if (AppClipboard.Data is ClipboardDataPage page)
			{
				Page pageToInsert;
				if (page.DocumentFilePath != FilePath)
				{
					// Export to new document.
					pageToInsert = page.Export();
				}
				else
				{
					// AvoidDuplication
					pageToInsert = page.Clone();
				}
				PageViewRef.RenameTitleAvoidDuplication(ref pageToInsert);
				if (0 <= PageViewRef.SelectedIndex)
				{
					InsertPage(PageViewRef.SelectedIndex + 1, pageToInsert, true);
				}
				else
				{
					AddPage(pageToInsert);
				}
			}
			else if (AppClipboard.Data is ClipboardDataNotebook notebook)
			{
				Notebook notebookToInsert;
				if (notebook.DocumentFilePath != FilePath)
				{
					// Export
					notebookToInsert = notebook.Export();
				}
				else
				{
					// Avoid Duplication
					notebookToInsert = notebook.Clone();
				}
				NotebookViewRef.RenameTitleAvoidDuplication(ref notebookToInsert);
				if (0 <= NotebookViewRef.SelectedIndex)
				{
					InsertNotebook(NotebookViewRef.SelectedIndex + 1, notebookToInsert, true);
				}
				else
				{
					AddNotebook(notebookToInsert);
				}
			}
		}
	}
	public void Duplicate()
	{
		if (!CanDuplicate())
		{
			return;
		}

		if (_focusContext == MacroFocusState.Page &&
			PageViewRef.SelectedItem != null
			)
		{
			var index = _documentContext.PageItemsObservable
				.ReferenceIndexOf(PageViewRef.SelectedItem);
			var page = PageViewRef.SelectedItem.PageRef.Clone();
			PageViewRef.RenameTitleAvoidDuplication(ref page);
			InsertPage(index + 1, page, true);
		}
		if (_focusContext == MacroFocusState.Notebook &&
			NotebookViewRef.SelectedItem != null
			)
		{
			var index = _documentContext.NotebookItemsObservable
				.ReferenceIndexOf(NotebookViewRef.SelectedItem);
			var notebook = NotebookViewRef.SelectedItem.NotebookRef.Clone();
			NotebookViewRef.RenameTitleAvoidDuplication(ref notebook);
			InsertNotebook(index + 1, notebook, true);
		}
	}
	public void Cut()
	{
		if (!CanCut())
		{
			return;
		}
		switch (_focusContext) {
			case MacroFocusState.Notebook:
				if (NotebookViewRef.SelectedItem != null) {
					Notebook item = NotebookViewRef.SelectedItem.NotebookRef;
					AppClipboard.Data = new ClipboardDataNotebook(FilePath, item);
					var notebookList = NotebookViewRef.DataSource.Select(i => i.NotebookRef).ToList();
					var notebookIndex = notebookList.ReferenceIndexOf(item);
					CurrentDocumentContext?.Remove(item);
					if (notebookIndex >= 0) {
						if (NotebookViewRef.IsSelectable(notebookIndex)) {
							NotebookViewRef.Select(notebookIndex);
						}
						else if (NotebookViewRef.IsSelectable(notebookIndex - 1)) {
							NotebookViewRef.Select(notebookIndex - 1);
						}
					}
				}
				break;
			case MacroFocusState.Page:
				if (PageViewRef.SelectedItem != null) {
					Page item = PageViewRef.SelectedItem.PageRef;
					AppClipboard.Data = new ClipboardDataPage(FilePath, item);
					var pageList = PageViewRef.DataSource.Select(i => i.PageRef).ToList();
					var pageIndex = pageList.ReferenceIndexOf(item);
					CurrentDocumentContext?.Remove(item);
					if (pageIndex >= 0) {
						if (PageViewRef.IsSelectable(pageIndex)) {
							PageViewRef.Select(pageIndex);
						}
						else if (PageViewRef.IsSelectable(pageIndex - 1)) {
							PageViewRef.Select(pageIndex - 1);
						}
					}
				}
				break;
		}
	}
	/// <summary>
	/// Invokes when dropdown menu selected.
	/// </summary>
	public void OnScreenModeSelected((ScreenMode ScreenMode, int FullWidth) screenMode)
	{
		if (PageViewRef.SelectedIndex < 0) {
			UnityEngine.Debug.LogWarning("[MainController] OnScreenModeSelected, PageViewRef.SelectedIndex < 0.");
			return;
		}
		var component = PageViewRef.GetItemComponent(PageViewRef.SelectedIndex);
		var pageBefore = component.Item.PageRef;
		var content = pageBefore.Content;
		content.screenMode = screenMode.ScreenMode;
		content.screenWidth= screenMode.FullWidth;
		var pageAfter = new Page(content);
		component.Item.DocumentContextRef.Edit(pageBefore, pageAfter);
		HttpServer.Instance.BroadcastReload();
	}
	public void OnThemeSelected(BreakFast.ThemeType themeType)
	{
		if (PageViewRef.SelectedIndex < 0) {
			UnityEngine.Debug.LogWarning("[MainController] Page_OnSelected, PageViewRef.SelectedIndex < 0");
			return;
		}
		PageViewRef.GetItemComponent(PageViewRef.SelectedIndex).Item.PageRef.Content.EditorContextRef.
			CommitTheme(themeType);
	}
	public void UpdateCanvasScale(bool forceUpdate)
	{
		if (_canvasScaler == null)
		{
			var canvas = GameObject.Find("EditorCanvas");
			if (canvas != null)
				_canvasScaler = canvas.GetComponent<CanvasScaler>();
		}
		if (_canvasScaler == null)
			return;
		if (forceUpdate || Time.frameCount % 10 == 0)
		{
			double k = NativePluginAPI.HighDPIScale();
			if (k > 0.0)
				_canvasScaler.scaleFactor = (float) k;
		}
	}
	private void OnPageTitleFocusChanged(bool focus, PageItem item)
	{
		if (!focus)
		{
			var page = item.PageRef;
			string title = page.Content.title;
			if (title != CoverImageInspectorControllerRef.Title)
			{
				if (PageViewRef.IsTitleUnique(CoverImageInspectorControllerRef.Title))
				{
					title = CoverImageInspectorControllerRef.Title;
					var docContext = item.DocumentContextRef;
					docContext.Edit(page, page.Rename(CoverImageInspectorControllerRef.Title));
				}
				else
				{
					AppDialog.ShowDuplicatedPageErrorDialog(CoverImageInspectorControllerRef.Title);
				}
			}
			CoverImageInspectorControllerRef.SetTitle(title);
		}
	}
	private void OnNotebookTitleFocusChanged(bool focus, NotebookItem item)
	{
		if (!focus)
		{
			var notebook = item.NotebookRef;
			string title = notebook.Content.title;
			if (title != CoverImageInspectorControllerRef.Title)
			{
				if (NotebookViewRef.IsTitleUnique(CoverImageInspectorControllerRef.Title))
				{
					title = CoverImageInspectorControllerRef.Title;
					var docContext = item.DocumentContextRef;
					docContext.Edit(notebook, notebook.Rename(CoverImageInspectorControllerRef.Title));
				}
				else
				{
					AppDialog.ShowDuplicatedNotebookErrorDialog(CoverImageInspectorControllerRef.Title);
				}
			}
			CoverImageInspectorControllerRef.SetTitle(title);
		}
	}
	public void OnChangeImage_Page(byte[] bytes, Sprite? sprite)
	{
		var component = PageViewRef.GetItemComponent(PageViewRef.SelectedIndex);
		var page = component.Item.PageRef;
		var newPage = page.SetCoverImage(bytes, sprite);
		component.Item.DocumentContextRef.Edit(page, newPage);
	}
	public void OnChangeImage_Notebook(byte[] bytes, Sprite? sprite)
	{
		var component = NotebookViewRef.GetItemComponent(NotebookViewRef.SelectedIndex);
		var notebook = component.Item.NotebookRef;
		var newNotebook = notebook.SetCoverImage(bytes, sprite);
		component.Item.DocumentContextRef.Edit(notebook, newNotebook);
	}
	//
	// Note: Transition to delegated processing if larger callback functions are anticipated.
	public void Notebook_OnSelected(int index)
	{
		if (_documentContext == null) {
			UnityEngine.Debug.LogError("[MainController] Document is not opened.");
			return;
		}
		if (_focusHistoryManager != null) {
			Algorithm.DispatchNFrame(this, 1, () =>
			{
				_focusHistoryManager.PullAndSelect<Notebook>(index);
				return;
			});
		}
		var item = NotebookViewRef.SelectedItem.NotebookRef;
		_documentContext.SelectedNotebook = item;
		CustomEvent.Send("notebook_view", CustomEvent.Notebook.Title(item.Content.title));
		// Update statistics
		if (_focusContext == MacroFocusState.Notebook)
		{
			var statics = StatisticsInspectorController.Statistics.CalculateNotebookContent(item);
			StatisticsInspectorControllerRef.SetStatistics(statics);
		}
	}
	public void Notebook_OnDeselected(int index) // selected -> deselected
	{
		try {
			NotebookViewRef.GetItemComponent(index).Item.NotebookRef?.Validate();
		}
		catch (Exception exception)
		{
			UnityEngine.Debug.LogException(exception);
		}
		// Push to history.
		var pageHistoryIndex = PageViewRef.SelectedIndex;
		if (pageHistoryIndex < 0) // -1
		{
			pageHistoryIndex = 0;
		}
		_focusHistoryManager.Commit<Page>(pageHistoryIndex);
		_focusHistoryManager.Commit<Notebook>(index);
	}
	public void Page_OnSelected(int index)
	{
		if (_focusHistoryManager != null)
		{
			// Perform delayed initialization.
			Algorithm.DispatchNFrame(this, 1, () =>
			{
				_focusHistoryManager.PullAndSelect<Page>(index);
				return;
			});
		}
		if (_focusContext == MacroFocusState.Page) {
			var page = PageViewRef.GetItemComponent(index).Item.PageRef;
			page?.Validate();
			//
			var ec = page.Content.EditorContextRef;
			var elements = ec.CurrentPresentation.Content;
			//
			var statics = new StatisticsInspectorController.Statistics(ec.CurrentPresentation.Elements);
			CustomEvent.Send("page_view", CustomEvent.Page.Title(page.Content.title));
			StatisticsInspectorControllerRef.SetStatistics(statics);
		}
	}
	public void Page_OnDeselected(int index)
	{
		try
		{
			var pageComponent = PageViewRef.GetItemComponent(index);
			pageComponent.Item.PageRef?.Validate();
		}
		catch (Exception exception)
		{
			UnityEngine.Debug.LogException(exception);
		}
		//
		_focusHistoryManager.Commit<Page>(index);
	}
	public void Button_Plus()
	{
		var notebook = Notebook.NewNotebook("New Folder", PresetAsset.GetPresetColorImageBytesRandom());
		NotebookViewRef.RenameTitleAvoidDuplication(ref notebook);
		AddNotebook(notebook);
	}
	public void AddNotebook(Notebook notebook)
	{
		if (_documentContext == null) {
			UnityEngine.Debug.LogError("[MainController] Document is not opened.");
			return;
		}
		int index = _documentContext.NotebookItemsObservable.Count;
		InsertNotebook(index, notebook);
		CustomEvent.Send("notebook_add");
	}
	public void InsertNotebook(int insertIndex, Notebook notebook, bool select = true)
	{
		if (_documentContext == null) {
			UnityEngine.Debug.LogError("[MainController] Document is not opened.");
			return;
		}
		if (insertIndex > _documentContext.NotebookItemsObservable.Count ||
			insertIndex < 0)
		{
			UnityEngine.Debug.LogError("Index is out of range.");
			insertIndex = _documentContext.NotebookItemsObservable.Count;
		}
		_documentContext.Insert(insertIndex, notebook);
		if (select)
		{
			NotebookViewRef.SelectedIndex = insertIndex;
			NotebookViewRef.ScrollToAnimatedForVisibleSelectionIfNeeded();
			_documentContext.SelectedNotebook = notebook;
			Algorithm.DispatchAfter(this, 0.1f, () =>
			{
				var component = NotebookViewRef.GetItemComponent(NotebookViewRef.SelectedIndex);
				if (component != null)
					EventSystem.current.SetSelectedGameObject(component.gameObject);
				return;
			});
		}
	}
	public void Button_AddPage()
	{
		if (_documentContext == null) {
			UnityEngine.Debug.LogError("[MainController] Document is not opened.");
			return;
		}
		if (_documentContext.SelectedNotebook == null) {
			UnityEngine.Debug.LogError("[MainController] Notebook is not selected.");
			return;
		}
		var page = Page.NewPage("New Slide", PresetAsset.GetPresetColorImageBytesRandom());
		PageViewRef.RenameTitleAvoidDuplication(ref page);
		AddPage(page);
	}
	public void AddPage(Page page)
	{
		if (_documentContext == null) {
			UnityEngine.Debug.LogError("[MainController] Document is not opened.");
			return;
		}
		int index = _documentContext.SelectedNotebook.Content.pages.Count;
		InsertPage(index, page, select: true);
		CustomEvent.Send("page_add");
	}
	public void InsertPage(int insertIndex, Page page, bool select = true)
	{
		if (_documentContext == null) {
			UnityEngine.Debug.LogError("[MainController] Document is not opened.");
			return;
		}
		if (insertIndex > _documentContext.SelectedNotebook.Content.pages.Count ||
			insertIndex < 0)
		{
			UnityEngine.Debug.LogError("Index is out of range.");
			insertIndex = _documentContext.SelectedNotebook.Content.pages.Count;
		}
		_documentContext.AddPageToSelectedNotebook(page, insertIndex);
		if (select)
		{
			PageViewRef.SelectedIndex = insertIndex;
			PageViewRef.ScrollToAnimatedForVisibleSelectionIfNeeded();
			Algorithm.DispatchAfter(this, 0.1f, () =>
			{
				var component = PageViewRef.GetItemComponent(PageViewRef.SelectedIndex);
				if (component != null)
					EventSystem.current.SetSelectedGameObject(component.gameObject);
				return;
			});
		}
	}
	/// <summary>
	/// Hold the selection state as much as possible.
	/// </summary>
	private void DocumentChange_KeepSelectionAsPossible(Action documentChange)
	{
		if (_documentContext == null) {
			UnityEngine.Debug.LogError("[MainController] Document is not opened.");
			return;
		}
		Document csDocumentBefore = _documentContext.CurrentDocument;
		documentChange();
		Document csDocumentAfter = _documentContext.CurrentDocument;
		DocumentNotebookDiff diff = DocumentNotebookDiff.Diff(
			csDocumentBefore, csDocumentAfter);
		if (0 < diff.addNotebooks.Count)
		{
			Notebook notebook = diff.addNotebooks[0];
			int notebookIndex = _documentContext.CurrentDocument.Content.notebooks
				.ReferenceIndexOf(notebook);
			_documentContext.SelectedNotebook = notebook;
			NotebookViewRef.SelectedIndex = notebookIndex;
			NotebookViewRef.ScrollToAnimatedForVisibleSelectionIfNeeded();
		}
		else
		{
			NotebookViewRef.SelectedIndex = -1;
			_documentContext.SelectedNotebook = null;
		}
	}
	//
	// Command validation
	//
	public bool CanCopy()
	{
		UpdateMacroFocus();
		if (HomeScreen.Instance.IsShowing) {
			return false;
		}
		if (_focusContext == MacroFocusState.Page &&
			PageViewRef.SelectedItem != null
			)
		{
			return true;
		}
		if (_focusContext == MacroFocusState.Notebook &&
			NotebookViewRef.SelectedItem != null
			)
		{
			return true;
		}
		return false;
	}
	public bool CanPaste()
	{
		UpdateMacroFocus();
		if (HomeScreen.Instance.IsShowing) {
			return false;
		}
		if (_focusContext == MacroFocusState.Page)
		{
			if (AppClipboard.Data is ClipboardDataElements)
			{
				return true;
			}
			if (AppClipboard.Data is ClipboardDataPage)
			{
				return true;
			}
		}
		else if (
			_focusContext == MacroFocusState.Notebook)
		{
			if (AppClipboard.Data is ClipboardDataPage)
			{
				return true;
			}
			if (AppClipboard.Data is ClipboardDataNotebook)
			{
				return true;
			}
		}
		return false;
	}
	public bool CanDuplicate()
	{
		UpdateMacroFocus();
		if (HomeScreen.Instance.IsShowing) {
			return false;
		}
		if (_focusContext == MacroFocusState.Page && 
			PageViewRef.SelectedItem != null
			)
		{
			return true;
		}
		if (_focusContext == MacroFocusState.Notebook &&
			NotebookViewRef.SelectedItem != null
			)
		{
			return true;
		}
		return false;
	}
	public bool CanCut()
	{
		UpdateMacroFocus();
		if (HomeScreen.Instance.IsShowing) {
			return false;
		}
		if (_focusContext == MacroFocusState.Page && 
			PageViewRef.SelectedItem != null
			)
		{
			return true;
		}
		if (_focusContext == MacroFocusState.Notebook &&
			NotebookViewRef.SelectedItem != null
			)
		{
			return true;
		}
		return false;
	}
	public bool HasFocusPageOrNotebook() =>
		_focusContext == MacroFocusState.Page ||
		_focusContext == MacroFocusState.Notebook;
	public bool CanUndo()
	{
		if (_documentContext == null) {
			return false;
		}
		if (HomeScreen.Instance.IsShowing) {
			return false;
		}
		return _documentContext.CanUndo;
	}
	public bool CanRedo()
	{
		if (_documentContext == null) {
			return false;
		}
		if (HomeScreen.Instance.IsShowing) {
			return false;
		}
		return _documentContext.CanRedo;
	}
	public void InvokeUndo()
	{
		if (!CanUndo())
			return;
		DocumentChange_KeepSelectionAsPossible(() =>
		{
			_documentContext.Undo();
			return;
		});
	}
	public void InvokeRedo()
	{
		if (!CanRedo())
			return;

		DocumentChange_KeepSelectionAsPossible(() =>
		{
			_documentContext.Redo();
			return;
		});
	}
	public void InvokeNew()
	{
		if (AppDialog.IsShowingModalDialog()) {
			return;
		}
		DocumentContext newDocument = DocumentControllerRef.AddNewDocumentAndSelect();
		SetCurrentDocumentContext(newDocument);
	}
	private void SaveTo(string filePath, Document document, bool touchHistory = true)
	{
		var serial = DocumentSerialization.PackDocument(document);
		byte[] data = Plist.WriteObjectBinary(serial);
		try {
			System.IO.File.WriteAllBytes(filePath, data);
		}
		catch (Exception ex) {
			UnityEngine.Debug.LogError("[MainController] Error Occurred. SaveTo: " + filePath);
			UnityEngine.Debug.LogException(ex);
			AppDialog.ShowGenericErrorDialog(LanguageHelper.GetDialogString("FailedSaveErrorMessage"));
			throw ex;
		}
		if (touchHistory) {
			FileHistoryManager.Touch(filePath, DateTime.Now, document.ThumbnailBytes);
		}
	}
	public void OpenFrom(string filePath, bool isReadOnly = false)
	{
		OpenFromAsync(new List<string>{filePath}, isReadOnly)
			.Forget(e => UnityEngine.Debug.LogException(e));
	}
	public void OpenFrom(IEnumerable<string> filePaths,
		bool isReadOnly = false)
	{
		OpenFromAsync(filePaths, isReadOnly)
			.Forget(e => UnityEngine.Debug.LogException(e));
	}
	private async UniTask OpenFromAsync(IEnumerable<string> filePaths,
		bool isReadOnly = false,
		CancellationToken token = default)
	{
		Action closeIndicator = AppDialog.ShowLoadingIndicator();
		try
		{
			FpsSavingManager.Instance.IsActive = false;
		}
		catch (Exception ex)
		{
			UnityEngine.Debug.LogException(ex);
		}
		// NOTE: Releases focus on UIComponent in editing.
		await UniTask.Yield();

		Exception? exception = null;
		foreach (var filePath in filePaths)
		{
			UnityEngine.Debug.Log($"[MainController.OpenFromAsync] Start LoadingAsync: {filePath}");
			try
			{
				// Loading document.
				var loadedDocument = await BreakFast.IO.File.ReadDocumentAsync(filePath, this.GetCancellationTokenOnDestroy());
				var documentContext = DocumentControllerRef.OpenDocumentAndSelect(loadedDocument, filePath, isReadOnly);
				SetCurrentDocumentContext(documentContext);

				var document = documentContext.CurrentDocument;
				var elementImages = BreakFast.IO.File.GetElementsRequiredUpdate(document);
				if (0 < elementImages.Count())
				{
					// NOTE: Depends on the environment in which the hosting Application are running 
					//       and may be slower than the rendering of the Unity.
					await UniTask.Yield();
					closeIndicator.Invoke();
					var progress = AppDialog.ShowProgressIndicator(
						LanguageHelper.GetDialogString("UpdateFileMessage"),
						ProgressIndicatorController.ProgressIndicatorType.Percentage);
					closeIndicator = progress.CloseIndicator;
					int loadCount = 0;
					foreach (var elementImage in elementImages)
					{
						try
						{
							await BreakFast.IO.File.UpdateElementImageAsync(elementImage, token);
						}
						catch (Exception exception1)
						{
							UnityEngine.Debug.LogException(exception1);
						}
						finally
						{
							++loadCount;
							progress.UpdateProgress?.Invoke((float) loadCount / elementImages.Count());
						}
					}
					progress.UpdateProgress?.Invoke(1.0f);
					await UniTask.Yield();
				}
				EventSystem.current.SetSelectedGameObject(NotebookViewRef.gameObject);
				FileHistoryManager.Touch(filePath, DateTime.Now, document.ThumbnailBytes);
			}
			catch (Exception ex)
			{
				UnityEngine.Debug.LogException(ex);
				exception = ex;
			}
		}
		// NOTE: Depends on the environment in which the hosting Application are running 
		//       and may be slower than the rendering of the Unity.
		await UniTask.Yield();
		closeIndicator.Invoke();
		FpsSavingManager.Instance.IsActive = true;
		// NOTE: Depends on the environment in which the hosting Application are running 
		//       and may be slower than the rendering of the Unity.
		await UniTask.Yield();
		if (exception != null)
		{
			if (exception is InvalidDocumentException)
			{
				AppDialog.ShowGenericErrorDialog(
					LanguageHelper.GetLoadErrorString("InvalidDocumentError"));
			}
			else if (exception is UndefinedVersionException)
			{
				AppDialog.ShowGenericErrorDialog(
					LanguageHelper.GetLoadErrorString("UndefinedVersionDocumentError"));
			}
			else
			{
				AppDialog.ShowGenericErrorDialog(
					LanguageHelper.GetLoadErrorString("DocumentErrorFile"));
			}
		}
	}
	public void InvokeOpen()
	{
		if (AppDialog.IsShowingModalDialog())
			return;
		FileBrowser.OpenFilePanel(
			"Open Document",
			null,
			new []{"bf"},
			null,
			(canceled, filePath) =>
			{
				if (canceled) {
					return;
				}
				try
				{
					filePath = Algorithm.GetNFCNormalizedString(filePath);
					OpenFrom(filePath, isReadOnly:false);
				}
				catch (Exception e)
				{
					UnityEngine.Debug.LogException(e);
				}
				return;
			});
	}
	public async UniTask<string> InvokeOpenAsync()
	{
		await UniTask.SwitchToMainThread();
		if (AppDialog.IsShowingModalDialog()) {
			throw new Exception("AppDialog is already shown.");
		}
		bool isCompleted = false;
		string? filePath = null;
		FileBrowser.OpenFilePanel(
			"Open Document",
			null,
			new []{"bf"},
			null,
			(canceled, path) =>
			{
				if (canceled)
				{
					isCompleted = true;
					return;
				}
				try
				{
					filePath = Algorithm.GetNFCNormalizedString(path);
					return;
				}
				catch (Exception exception)
				{
					UnityEngine.Debug.LogException(exception);
					return;
				}
				finally
				{
					isCompleted = true;
				}
			} );
		await UniTask.WaitUntil(() => isCompleted);
		if (!string.IsNullOrEmpty(filePath))
		{
			OpenFrom(new[]{filePath}, isReadOnly:false);
		}
		else
		{
			UnityEngine.Debug.Log("[MainController.InvokeOpenAsync] Cancelled.");
		}
		return filePath;
	}
	public void InvokeSave()
	{
		InvokeSaveAsync().Forget(exception => UnityEngine.Debug.LogException(exception));
	}
	public async UniTask<string> InvokeSaveAsync()
	{
		await UniTask.SwitchToMainThread();
		if (AppDialog.IsShowingModalDialog())
		{
			UnityEngine.Debug.LogError("[MainController] ModalDialog is already shown.");
			return string.Empty;
		}
		if (_documentContext == null) {
			UnityEngine.Debug.LogError("[MainController] Document is not opened.");
			return string.Empty;
		}
		if (_documentContext.IsReadOnly) {
			UnityEngine.Debug.Log($"[MainController:InvokeSave] {Path.GetFileName(_documentContext.FilePath)} is ReadOnly document.");
			return await InvokeSaveAsAsync();
		}
		if (_documentContext.FilePath.Length == 0)
		{
			return await InvokeSaveAsAsync();
		}
		string filePath = Algorithm.GetNFCNormalizedString(_documentContext.FilePath);
		try
		{
			Document destination = _documentContext.ResolveRelatedFiles(filePath);
			SaveTo(filePath, destination);
		}
		catch (Exception ex)
		{
			UnityEngine.Debug.LogException(ex);
			UnityEngine.Debug.LogError("[MainController:InvokeSaveAs] Failed to resolve related file paths. Save only absolute paths instead.");
			SaveTo(filePath, _documentContext.CurrentDocument);
		}
		_documentContext.IsEdit = false;
		_documentContext.FileTrack = new FileTracking(_documentContext.CurrentDocument);

		Notification.Show(LanguageHelper.GetNotificationString("SaveDocument"), "SaveDocument");

		return filePath;
	}
	public async UniTask<string> InvokeSaveAsAsync()
	{
		await UniTask.SwitchToMainThread();
		if (AppDialog.IsShowingModalDialog())
		{
			UnityEngine.Debug.LogError("[MainController] ModalDialog is already shown.");
			return string.Empty;
		}
		string filePath = "";
		bool isCompleted = false;
		bool isCanceled = false;
		FileBrowser.SaveFilePanel(
			"Save Document",
			null,
			"Document",
			new []{"bf"},
			null,
			(canceled, path) =>
			{
				Input.ResetInputAxes();
				if (canceled)
				{
					isCompleted = true;
					isCanceled = true;
					return;
				}
				if (_documentContext == null) {
					UnityEngine.Debug.LogError("[MainController] Document is not opened.");
					return;
				}
				filePath = Algorithm.GetNFCNormalizedString(path);
				isCompleted = true;
				return;
			});
		await UniTask.WaitUntil(() => isCompleted);
		if (isCanceled)
		{
			UnityEngine.Debug.Log("[MainController] SaveAs is cancelled.");
			return string.Empty;
		}
		try
		{
			Document docu = _documentContext.ResolveRelatedFiles(filePath);
			SaveTo(filePath, docu);
		}
		catch (Exception ex)
		{
			UnityEngine.Debug.LogException(ex);
			UnityEngine.Debug.LogError("[MainController] InvokeSaveAs: Failed to resolve related file paths. Save only absolute paths instead.");
			SaveTo(filePath, _documentContext.CurrentDocument);
		}
		string oldFilePath = _documentContext.FilePath;
		//
		_documentContext.FilePath = filePath;
		_documentContext.IsEdit = false;
		_documentContext.FileTrack = new FileTracking(_documentContext.CurrentDocument);
		if (oldFilePath != _documentContext.FilePath && _documentContext.IsReadOnly)
		{
			_documentContext.IsReadOnly = false;
		}
		Notification.Show(LanguageHelper.GetNotificationString("SaveDocument"), "SaveDocument");
		return filePath;
	}
	public void InvokeSaveAs()
	{
		InvokeSaveAsAsync().Forget(exception => UnityEngine.Debug.LogException(exception));
	}
	public void InvokeTmpSavePath(string path)
	{
		if (path.Length == 0)
		{
			return;
		}
		SaveTo(path, _documentContext.CurrentDocument, touchHistory: false);
	}
	public void InvokeExport()
	{
		if (_documentContext == null) {
			UnityEngine.Debug.LogError("[MainController] Document is not opened.");
			return;
		}
		string defaultName = Path.GetFileNameWithoutExtension(_documentContext.FilePath);
		FileBrowser.SaveFilePanel(
			"Export Document",
			null,
			defaultName,
			new string[]{},
			null,
			async (canceled, filePath) =>
			{
				UnityEngine.Debug.Log($"[MainController:InvokeExport] Export callback. canceled: {canceled}, filePath: {filePath}");
				if (canceled)
				{
					return;
				}
				try
				{
					await exportDocumentAsync(filePath);
					_documentContext.IsEdit = false;
					_documentContext.FileTrack = new FileTracking(_documentContext.CurrentDocument);
					Notification.Show(LanguageHelper.GetNotificationString("SaveDocument"), "SaveDocument");
					BreakFast.IO.File.RevealInFinderOrExplorer(filePath);
				}
				catch (Exception exception)
				{
					UnityEngine.Debug.LogException(exception);
					AppDialog.ShowGenericErrorDialog(LanguageHelper.GetDialogString("FailedSaveErrorMessage"));
				}
			}
		);
	}
	public async void InvokeExportHtml()
	{
		if (_documentContext == null) {
			UnityEngine.Debug.LogError("[MainController] Document is not opened");
			return;
		}
		System.Action? closeAction = null;
		try
		{
			string defaultName = PageViewRef.SelectedItem.PageRef.Content.title;
			string filePath = await FileBrowser.SaveFilePanelAsync(
				"Export HTML",
				null,
				defaultName,
				new[] {"html"},
				null);
			// NOTE: Experiencing issues where the display stops at the white screen 
			//       when completed at the location of the mouse cursor.
			//       File browser is finished, but an invisible object takes control to prevent mouse clicks.
			await UniTask.Yield();
			closeAction = AppDialog.ShowLoadingIndicator();
			string text = WriteHtml();
			System.IO.File.WriteAllText(filePath, text);
			Notification.Show(LanguageHelper.GetNotificationString("ExportHTML"), "ExportHTML");
			BreakFast.IO.File.RevealInFinderOrExplorer(filePath);
		}
		catch (OperationCanceledException)
		{
			return;
		}
		catch (Exception exception)
		{
			UnityEngine.Debug.LogException(exception);
			AppDialog.ShowGenericErrorDialog(LanguageHelper.GetDialogString("FailedSaveErrorMessage"));
		}
		finally
		{
			closeAction?.Invoke();
		}
	}
	private string WriteHtml(string templateResource = "Export/Single")
	{
		string templateText = Resources.Load<TextAsset>(templateResource).text;
		Notebook notebook = NotebookViewRef.SelectedItem.NotebookRef;
		Page page = PageViewRef.SelectedItem.PageRef;

		BreakFast.Presentation presentation = page.Content.EditorContextRef.CurrentPresentation;

		BreakFast.ThemeType theme = presentation.Theme;

		string notebookTitle = notebook.Content.title;
		string pageTitle = page.Content.title;
		ScreenMode screenMode = page.Content.screenMode;
		int screenWidth = page.Content.screenWidth;
		var elements = presentation.Elements;

		var assetPath = "";
		var serializer = new BreakFast.JsonSerializer(assetPath, theme, notebookTitle, pageTitle, screenMode, screenWidth, elements);
		string data = serializer.Serialize(BreakFast.JsonSerializationOptions.EmbedImage);
		return templateText
			.Replace("{{JSON_DATA}}", data)
			.Replace("{{TITLE}}", page.Content.title + " | " + notebook.Content.title + " | Breakfast");
	}
	private void exportToDocument(string exportDirPath, Document document)
	{
		var filename = Path.GetFileNameWithoutExtension(exportDirPath);
		var docPath = Path.Combine(exportDirPath, $"{filename}.bf");
		SaveTo(docPath, document);
	}
	private async UniTask exportDocumentAsync(string filePath)
	{
		Action closeIndicator = AppDialog.ShowLoadingIndicator();
		try
		{
			await UniTask.Yield();
			string pathDataDirectoryName = "data";
			string filename = Path.GetFileNameWithoutExtension(filePath);
			string exportDirPath = Path.Combine(Path.GetDirectoryName(filePath), filename);
			string exportDataDirPath = Path.Combine(exportDirPath, pathDataDirectoryName);
			if (!Directory.Exists(exportDirPath))
			{
				Directory.CreateDirectory(exportDirPath);
				Directory.CreateDirectory(exportDataDirPath);
			}
			else
			{
				UnityEngine.Debug.LogFormat("{0} exists.", exportDirPath);
			}
			await UniTask.Yield();
			List<string> exportFullPathList = new List<string>();
			List<string> srcFilepathList = new List<string>();
			Document replacedDocument = _documentContext.ResolveRelatedFiles(exportDirPath, ref srcFilepathList, ref exportFullPathList);
			await UniTask.Yield();
			for (int i = 0; i < exportFullPathList.Count; i++)
			{
				BreakFast.IO.File.ExportVideo(srcFilepathList[i], exportFullPathList[i]);
			}
			await UniTask.Yield();
			string path;
			if (filePath.Substring(filePath.Length - 1, 1) == ".")
			{
				path = filePath.Substring(0, filePath.Length - 1);
			}
			else
			{
				path = filePath;
			}
			exportToDocument(path, replacedDocument);
			_documentContext.IsEdit = false;
		}
		finally
		{
			closeIndicator.Invoke();
		}
		await UniTask.Yield();
	}
	//
	// Evaluation
	//
	public bool CanSaveHTML()
	{
		if(_documentContext == null || HomeScreen.Instance.IsShowing) {
			return false;
		}
		int notebookSelectedIndex = NotebookViewRef.SelectedIndex;
		int pageSelectedIndex = PageViewRef.SelectedIndex;
		if(notebookSelectedIndex < 0 || pageSelectedIndex < 0) {
			return false;
		}
		return true;
	}
	public void SetContextForStatistics(MacroFocusState state)
	{
		if(state == MacroFocusState.Notebook)
		{
			var notebookComponent = NotebookViewRef.GetItemComponent(NotebookViewRef.SelectedIndex);
			if(notebookComponent != null)
			{
				var statics = StatisticsInspectorController.Statistics.CalculateNotebookContent(notebookComponent.Item.NotebookRef);
				StatisticsInspectorControllerRef.SetStatistics(statics);
				return;
			}
		}
		else if(state == MacroFocusState.Page)
		{
			var pageComponent = PageViewRef.GetItemComponent(PageViewRef.SelectedIndex);
			if(pageComponent != null)
			{
				var statics = new StatisticsInspectorController.Statistics(pageComponent.Item.PageRef.Content.EditorContextRef.CurrentPresentation.Elements);
				StatisticsInspectorControllerRef.SetStatistics(statics);
			}
		}
	}

	public async UniTaskVoid CheckForUpdate(CancellationToken cancellationToken)
	{
		if (BreakFast.SettingsManager.Instance.GetSetting(
			BreakFast.SettingEnum.SectionType.General,
			BreakFast.SettingEnum.KeyType.Update, "0") != "0") {
			UnityEngine.Debug.Log("[UpdateNotification] Disable.");
			return;
		}
		try
		{
			var updateContent = await UpdateNotification.GetUpdateAsync(cancellationToken);
			if (updateContent.IsNewerThanCurrent(Application.version, DateTimeOffset.UtcNow))
			{
				if (UpdateNotification.CheckForSkipHistory(updateContent.Version))
				{
					var timeLocal = updateContent.GetUpdateTime().ToLocalTime().DateTime;
					HomeScreen.UpdateMessage.SetMessage(timeLocal, null);
					HomeScreen.UpdateMessage.SetHyperLinkUrl(updateContent.Url);
					HomeScreen.UpdateMessage.Show();
				}
				else
				{
					await UniTask.Delay(TimeSpan.FromSeconds(5.0f), cancellationToken: cancellationToken);
					var notification = Notification.Show(string.Format(LanguageHelper.GetNotificationString("UpdateVersion"), updateContent.Version));
					notification.OnClicked += () =>
					{
						updateContent.OpenUrl();
						UpdateNotification.RegisterSkipHistory(updateContent.Version, true);
					};
				}
			}
		}
		catch (Exception exception)
		{
			UnityEngine.Debug.LogException(exception);
		}
	}
	private void BlinkMenubar(IItemElement itemElement, bool canBlink)
	{
		MenuBarControlRef.BlinkMenubar(itemElement, canBlink);
	}
	private void OnNumberingValueChanged(bool numbering)
	{
		Presentation prevPresentation = PageViewRef.SelectedItem.PageRef.Content.EditorContextRef.CurrentPresentation;
		Presentation newPresentation = prevPresentation.SetNumbering(numbering);
		PageViewRef.SelectedItem.PageRef.Content.EditorContextRef.CurrentPresentation = newPresentation;
	}
	private void OnApplicationQuit()
	{
		ScreenManager.SaveScreenResolution();
		if (!DocumentControllerRef.CanCloseAllSafety()) 
		{
			UnityEngine.Application.CancelQuit();
			if (AppDialog.IsShowingModalDialog())
				return;
			_isQuitSequence = true;
			DocumentControllerRef.RequestCloseSelectedDocument();
		}
	}
	public BfContextMenu EditMenu
	{
		get => new BfContextMenu(
			LanguageHelper.GetMenuCaption("Edit"),
			new List<BfContextMenuItem>
			{
				new BfContextMenuItem(
					LanguageHelper.GetMenuCaption("EditCut"),
					KeyboardShortcut.CTRL_("X"),
					() =>
					{
						if (HasFocusPageOrNotebook())
						{
							Cut();
						}
					},
					false,
					null,
					CanCut(),
					null),
				new BfContextMenuItem(
					LanguageHelper.GetMenuCaption("EditCopy"),
					KeyboardShortcut.CTRL_("C"),
					() =>
					{
						if (HasFocusPageOrNotebook())
						{
							Copy();
						}
					},
					false,
					null,
					CanCopy(),
					null),
				new BfContextMenuItem(
					LanguageHelper.GetMenuCaption("EditPaste"),
					KeyboardShortcut.CTRL_("V"),
					() =>
					{
						if (HasFocusPageOrNotebook())
						{
							Paste();
						}
					},
					false,
					null,
					CanPaste(),
					null),
				new BfContextMenuItem(
					LanguageHelper.GetMenuCaption("EditDuplicate"),
					KeyboardShortcut.CTRL_("D"),
					() =>
					{
						if (HasFocusPageOrNotebook())
						{
							Duplicate();
						}
					},
					false,
					null,
					CanDuplicate(),
					null)
			});
	}
}
