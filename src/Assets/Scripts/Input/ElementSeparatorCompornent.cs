/*
 * Separator placed between elements in the editor. It never reports itself as selected, tracks a
 * delayed hover state, and builds a right-click menu for inserting content just below itself.
 * Hover turns true only after the pointer has stayed over it for more than 0.25 seconds, counted
 * in Update. The menu finds this separator's index in the editor's component list and targets
 * index + 1 for every insert and paste. Each new element is followed by a new separator, so the
 * alternating pattern is kept. Paste checks clipboard text first, then a clipboard image, then
 * copied elements.
 */
using BreakFast;
using BreakFast.IO;
using NanoPlist;
using System.Collections.Generic;
using System.Threading;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class ElementSeparatorCompornent
	: ElementCompornent
	, IBeginDragHandler
	, IDragHandler
	, IEndDragHandler
	, IBfContextMenu
	, IPointerEnterHandler
	, IPointerExitHandler
{
	/// <summary>
	/// Holds the element only if it is an ElementSeparator; assigning another type through
	/// ElementRef stores null.
	/// </summary>
	private ElementSeparator _elementRef;
	public UnityEngine.UI.Button ConnectButtonRef;
	public UnityEngine.UI.Image SeparatorImageRef;

	/// <summary>
	/// Raw pointer-over flag; IsHovered is its delayed form.
	/// </summary>
	private bool _isHovered;
	/// <summary>
	/// Seconds since the pointer entered; reset on both enter and exit.
	/// </summary>
	private float hoveredDeltaTime;

	private void Start()
	{
		IsHovered = false;
	}

	override public Element ElementRef
	{
		get
		{
			return _elementRef;
		}
		set
		{
			_elementRef = value as ElementSeparator;
		}
	}

	/// <summary>
	/// Always false, and the setter ignores its value, so separators never count as selected.
	/// </summary>
	override public bool Selected
	{
		get
		{
			return false;
		}
		set
		{
		}
	}

	public bool IsHovered { get; private set; }

	/// <summary>
	/// These empty handlers still make this object the drag target, so the event system does not
	/// pass drags on to handlers in its parents.
	/// </summary>
	public void OnBeginDrag(PointerEventData eventData)
	{
	}

	public void OnDrag(PointerEventData eventData)
	{
	}

	public void OnEndDrag(PointerEventData eventData)
	{
	}

	public void OnPointerEnter(PointerEventData eventData)
	{
		this._isHovered = true;
		this.hoveredDeltaTime = 0f;
	}

	public void OnPointerExit(PointerEventData eventData)
	{
		this._isHovered = false;
		// Clears IsHovered at once instead of waiting for the next Update.
		this.IsHovered = false;

		this.hoveredDeltaTime = 0f;
	}

	private void Update()
	{
		if(this._isHovered)
		{
			this.hoveredDeltaTime += Time.deltaTime;
		}

		// At 60 fps the count passes 0.25 on the 16th frame after entering, and only then does
		// IsHovered turn true.
		if(this.hoveredDeltaTime > 0.25f)
		{
			IsHovered = true;
		}
		else
		{
			IsHovered = false;
		}
	}

	public System.Collections.ObjectModel.ReadOnlyCollection<BfContextMenu> BuildContextMenu(object sender, List<RaycastResult> raycastResults)
	{
		var bfContextMenuManager = sender as BfContextMenuManager;
		var mc = bfContextMenuManager.MainControllerRef;
		var editor = bfContextMenuManager.BreakFastEditorRef;
		// Selects the element under the click before the menu is built, so the Can* checks below
		// reflect that selection.
		editor.SelectElementForContextMenu(raycastResults);

		// Index of this separator, found by reference; new content goes to index + 1, directly
		// below it.
		var index = editor.CurrentEditorContext.Components.ReferenceIndexOf(this);
		var contextMenuBuilder = new BfContextMenuBuilder();
		using(contextMenuBuilder.ScopedPush("Separator", true))
		{
			using(contextMenuBuilder.ScopedPush(LanguageHelper.GetMenuCaption("LayoutAddElement"), true))
			{
				// Each factory call runs only when its item is chosen, so every click creates a
				// fresh default element.
				contextMenuBuilder.AddItem(LanguageHelper.GetMenuCaption("LayoutAddElementText"), "", () => insertNewElement(editor, ElementText.Default(), index + 1), true);
				contextMenuBuilder.AddItem(LanguageHelper.GetMenuCaption("LayoutAddElementImage"), "", () => insertNewElement(editor, ElementImage.Default(ImageType.SingleImage, true), index + 1), true);
				contextMenuBuilder.AddItem(LanguageHelper.GetMenuCaption("LayoutAddElementVideo"), "", () => insertNewElement(editor, ElementImage.Default(ImageType.Video, false), index + 1), true);

				contextMenuBuilder.AddSeparator();
				contextMenuBuilder.AddItem(LanguageHelper.GetMenuCaption("LayoutAddElementTimerWidget"), "", () => insertNewElement(editor, ElementWidget.Default(WidgetType.Timer), index + 1), true);
				contextMenuBuilder.AddItem(LanguageHelper.GetMenuCaption("LayoutAddElementDiceWidget"), "", () => insertNewElement(editor, ElementWidget.Default(WidgetType.Dice), index + 1), true);
				contextMenuBuilder.AddItem(LanguageHelper.GetMenuCaption("LayoutAddElementWebCameraWidget"), "", () => insertNewElement(editor, ElementWidget.Default(WidgetType.WebCamera), index + 1), true);
				contextMenuBuilder.AddItem(LanguageHelper.GetMenuCaption("LayoutAddElementUniverseWidget"), "", () => insertNewElement(editor, ElementWidget.Default(WidgetType.Universe), index + 1), true);
				contextMenuBuilder.AddItem(LanguageHelper.GetMenuCaption("LayoutAddElementWebVideoWidget"), "", () => insertNewElement(editor, ElementImage.Default(ImageType.WebVideo, false), index + 1), true);
				contextMenuBuilder.AddItem(LanguageHelper.GetMenuCaption("LayoutAddElementChartWidget"), "", () => insertNewElement(editor, ElementWidget.Default(WidgetType.Chart), index + 1), true);
				contextMenuBuilder.AddItem(LanguageHelper.GetMenuCaption("LayoutAddElementPictogramWidget"), "", () => insertNewElement(editor, ElementWidget.Default(WidgetType.Pictogram), index + 1), true);
			}

			contextMenuBuilder.AddSeparator();
			// Enabled flags are computed now, when the menu is built; the actions themselves run
			// only while the editor has macro focus.
			contextMenuBuilder.AddItem(LanguageHelper.GetMenuCaption("EditCut"), KeyboardShortcut.CTRL_("X"), ()=>{ if(editor.HasMacroFocus) editor.Cut(); }, editor.CanCut());
			contextMenuBuilder.AddItem(LanguageHelper.GetMenuCaption("EditCopy"), KeyboardShortcut.CTRL_("C"), ()=>{ if(editor.HasMacroFocus) editor.Copy(); }, editor.CanCopy());
			contextMenuBuilder.AddItem(LanguageHelper.GetMenuCaption("EditPaste"), KeyboardShortcut.CTRL_("V"), ()=>{ if(editor.HasMacroFocus) this.paste(mc, editor, index + 1); }, editor.CanPaste());
			contextMenuBuilder.AddItem(LanguageHelper.GetMenuCaption("EditDuplicate"), KeyboardShortcut.CTRL_("D"), ()=>{ if(editor.HasMacroFocus) editor.Duplicate(); }, editor.CanDuplicate());
			contextMenuBuilder.AddItem(editor.DeleteMenuItem);
		}
		return contextMenuBuilder.Build();
	}

	private void insertNewElement(BreakFastEditor editorRef, Element element, int index)
	{		
		var list = new List<Element>() { element, new ElementSeparator() };
		// The element and a new separator are inserted together at the same index, keeping the
		// element/separator alternation.
		editorRef.InsertNewElements(list, index, select:true);
	}

	private void paste(MainController mcRef, BreakFastEditor editorRef, int index)
	{
		// Re-checks paste availability, since the clipboard may have changed after the menu was
		// built.
		if(!editorRef.CanPaste()) return;
		
		if(AppClipboard.HasOutsideTextData)
		{
			var lines = AppClipboard.GetString().GetLineCompornents();
			foreach(var line in lines)
			{
				var content = ElementText.Default().Content;
				content.ContentText = line.GetNFCNormalizedString();
				var newElements = new List<Element>() {
					new ElementText(content),
					new ElementSeparator(),
				}; 
				editorRef.InsertNewElements(newElements, index, select:true);
				// Advances past the pair just inserted so lines keep their order; e.g. two lines
				// at index 5 land at 5-6 and 7-8.
				index += newElements.Count;
			}
		}
		else if(AppClipboard.HasOutsideImageData)
		{
			var texture = AppClipboard.GetImageAsTexture2D();
			if(texture != null)
			{
				// The clipboard image is re-encoded to PNG bytes and then loaded as a standard
				// image element.
				var elem = ElementImage.LoadAsStandardImageFromBytes(texture.EncodeToPNG());
				var newElements = new List<Element>() {
					elem,
					new ElementSeparator(),
				}; 
				editorRef.InsertNewElements(newElements, index, select:true);
			}
		}
		else
		{
			var d = AppClipboard.Data as ClipboardDataElements;

			if(!d.IsEmpty)
			{
				// Elements copied from the same document are cloned; elements from another
				// document go through Export instead.
				if(mcRef.FilePath == d.DocumentFilePath)
				{
					editorRef.InsertNewElements(d.Clone(), index, select:true);
				}
				else
				{
					editorRef.InsertNewElements(d.Export(), index, select:true);
				}
			}
		}
	}
}
