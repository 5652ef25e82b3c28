/*
 * Shows one page in the page list and turns user input on it into document edits. SetData fills
 * the title, cover sprite and 1-based number from a PageItem, and every handler afterwards reads
 * that stored item. Clicks select the row, a quick second left click opens title editing, and
 * finishing the edit renames the page through the item's DocumentContext when the title is unused.
 * Update polls each frame for the error icon, the Delete key, drag enabling and cover visibility.
 * The context menu offers page insertion, cover import, play, share, clipboard actions and
 * deletion, which only runs after a confirmation dialog.
 */
using System;
using System.Linq;
using DG.Tweening;
using UIWidgets;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using TMPro;
using Cysharp.Threading.Tasks;
using System.IO;
using BreakFast;
using BreakFast.IO;
using System.Collections.Generic;
using System.Collections.ObjectModel;

public class PageCompornent : ListViewItem, IViewData<PageItem>, IBfContextMenu
{
    public PageView PageViewRef;
    public CanvasScaler CanvasScalerRef;
    public TextMeshProUGUI NumberingLabelRef;
    public RectTransform TextInputRef;
    public NoteTextArea TextAreaRef;
    public Image BackgroundImageRef;
    public RectTransform CoverImageContainerRef;
    public Image CoverImageRef;
    public PageDragSupport DragSupportRef;
    public HttpServer HttpServerRef;
    public Image ErrorImageRef;
    public TextMeshProUGUI TextRef;

    /// <summary>
    /// Row width in pixels that must be exceeded for the cover image to show; at 200, a row 180
    /// wide hides the cover.
    /// </summary>
    public float TruncateImageWidthThresold = 200f;

    private bool isMouseEntered = false;

    /// <summary>
    /// Setting the colour applies it to both the title text area and the number label so the two
    /// stay matched.
    /// </summary>
    public Color LabelTextColor
    {
        get => TextAreaRef.LabelTextColor;
        set
        {
            TextAreaRef.LabelTextColor = value;
            NumberingLabelRef.color = value;
        }
    }

    public PageItem Item { get => _item; }

    public override Graphic[] GraphicsBackground => new Graphic[]{
        BackgroundImageRef,
    };

    /// <summary>
    /// TextInputRef and TextRef act as switches: only the title parts that exist on this row are
    /// filled.
    /// </summary>
    public void SetData(PageItem item)
    {
        if (TextInputRef != null)
        {
            TextAreaRef.EdittingText = item.PageRef.Content.title;
        }

        if (TextRef != null)
        {
            TextRef.text = item.PageRef.Content.title;
            // The layout rebuild is deferred past a UniTask yield so it runs after the new text
            // has been applied.
            Algorithm.RunAfterUniTaskYield(() =>
            {
                LayoutRebuilder.ForceRebuildLayoutImmediate(RectTransform);
            });
        }

        CoverImageRef.sprite = item.PageRef.Content.coverImage;
        _item = item;

        // Index is the row's position in the list and the stored number is 1-based, so row 0 shows
        // 1; a negative Index keeps the item's existing number.
        if (this.Index >= 0)
        {
            _item.Number = this.Index + 1;
        }
        // The label is capped at two digits: a number of 120 displays as 99.
        NumberingLabelRef.text = Mathf.Min(_item.Number, 99).ToString();

        item.PageRef.Validate();
    }

    private PageItem _item;

    public bool IsEditting => TextAreaRef.HasEditFocus;

    public void BeginEdit()
    {
        TextAreaRef.BeginTextEdit();
    }

    private float _lastTimeClick = 0.0f;

    public override void OnPointerClick(PointerEventData eventData)
    {
        this.onPointerClick.Invoke(eventData);
        // Right clicks select the row as well as left clicks.
        if (eventData.button == PointerEventData.InputButton.Left ||
            eventData.button == PointerEventData.InputButton.Right)
        {
            this.onClick.Invoke();
            this.Select();
        }

        // Resetting clickCount makes the next click count from 1 again.
        if (eventData.clickCount == 2)
        {
            eventData.clickCount = 0;
            this.onDoubleClick.Invoke(this.Index);
        }

        // Left-click timing is tracked separately to open title editing when two left clicks land
        // under 0.5 s apart: clicks at 10.0 and 10.3 differ by 0.3, so editing begins.
        if (eventData.button == PointerEventData.InputButton.Left)
        {
            var time = eventData.clickTime;

            if (Mathf.Abs(time - _lastTimeClick) < 0.5f)
            {
                BeginEdit();
                // Pushing the stored time far into the past stops a third quick click, say at
                // 10.6, from counting as another pair; that click is simply recorded.
                _lastTimeClick = time - 1000000.0f;
            }
            else
            {
                _lastTimeClick = time;
            }
        }

    }

    /// <summary>
    /// Runs when title editing ends. An unchanged title does nothing, a duplicate shows an error
    /// and keeps the old title, and otherwise the page is replaced by its renamed copy through
    /// DocumentContext.Edit. The text area is then reset to whichever title is in effect.
    /// </summary>
    public void TextArea_OnEditDone(string newText)
    {
        var text = _item.PageRef.Content.title;
        if (text != newText)
        {
            if (PageViewRef.IsTitleUnique(newText))
            {
                text = newText;
                _item.DocumentContextRef.Edit(_item.PageRef, _item.PageRef.Rename(newText));
            }
            else
            {
                AppDialog.ShowDuplicatedPageErrorDialog(newText);
            }
        }
        TextAreaRef.EdittingText = text;
    }

    /// <summary>
    /// Entry state comes from the pointer's actual screen position rather than from which event
    /// fired; Update also refreshes it on each mouse press.
    /// </summary>
    public override void OnPointerEnter(PointerEventData eventData)
    {
        base.OnPointerEnter(eventData);
        isMouseEntered = Algorithm.GetScreenRectangle(this.RectTransform).Contains(Input.mousePosition);
    }
    public override void OnPointerExit(PointerEventData eventData)
    {
        base.OnPointerExit(eventData);
        isMouseEntered = Algorithm.GetScreenRectangle(this.RectTransform).Contains(Input.mousePosition);
    }

    /// <summary>
    /// Removes this row's page, then selects the page's old position if it is still selectable,
    /// else the position before it, and gives that row's GameObject UI focus; with nothing
    /// selectable, UI focus is cleared.
    /// </summary>
    private void deleteItem()
    {
        // The position is found by reference in a snapshot taken before removal, so it is where
        // the page was.
        var pages = PageViewRef.DataSource.Select((p) => p.PageRef).ToList();

        int index = -1;
        index = ListExtension.ReferenceIndexOf(pages, _item.PageRef);

        _item.DocumentContextRef.Remove(_item.PageRef);

        bool isSelected = false;
        if (this.PageViewRef.IsSelectable(index))
        {
            this.PageViewRef.Select(index);
            isSelected = true;
        }
        else if (this.PageViewRef.IsSelectable(index - 1))
        {
            this.PageViewRef.Select(index - 1);
            isSelected = true;
        }

        if (isSelected)
        {
            var itemComponent = PageViewRef.GetItemComponent(PageViewRef.SelectedIndex);
            EventSystem.current.SetSelectedGameObject(itemComponent.gameObject);
        }
        else
        {
            EventSystem.current.SetSelectedGameObject(null);
        }
    }

    /// <summary>
    /// Shows the error icon whenever the page's Error is anything but None; nothing happens before
    /// SetData has supplied an item.
    /// </summary>
    private void UpdateErrorIcon()
    {
        if (_item != null)
        {
            ErrorImageRef?.gameObject.SetActive(_item.PageRef.Error != DocumentErrorType.None);
        }
    }

    protected override void Awake()
    {
        base.Awake();

        UpdateErrorIcon();
    }

    private void Start()
    {
    }

    private void Update()
    {
        UpdateErrorIcon();

        // Delete only acts while this row is the EventSystem's selected object.
        if (EventSystem.current.currentSelectedGameObject == this.gameObject &&
            KeyboardShortcut.GetKeyDelete())
        {
            invokeDeleteWithDialog();
        }

        // Drag support is switched off while the title has edit focus, so dragging inside the text
        // does not move the page.
        bool enabled = true;
        if (TextInputRef != null && TextAreaRef != null && TextAreaRef.HasEditFocus)
        {
            enabled = false;
        }
        if (DragSupportRef != null)
        {
            DragSupportRef.enabled = enabled;
        }

        if (Input.GetMouseButtonDown(0) || Input.GetMouseButtonDown(1))
        {
            isMouseEntered = Algorithm.GetScreenRectangle(RectTransform).Contains(Input.mousePosition);
        }

        if (CoverImageContainerRef != null)
        {
            CoverImageContainerRef.gameObject.SetActive(TruncateImageWidthThresold < RectTransform.rect.width);
        }
    }

    /// <summary>
    /// Lets the user pick an image file, turns it into a sprite and records the page's replacement,
    /// carrying the new cover bytes and sprite, as one Edit. A cancelled picker does nothing; an
    /// exception while reading, decoding or editing shows a generic load error.
    /// </summary>
    private void importCoverImage()
    {
        FileBrowser.OpenFilePanel("Open Image", null, BreakFast.IO.File.ImageExts, null, (bool canceled, string filePath) =>
        {
            if (canceled)
            {
                return;
            }

            try
            {
                var bytes = System.IO.File.ReadAllBytes(filePath);
                var disposableImage = BreakFast.IO.File.LoadImage(bytes);
                var sprite = disposableImage.ToSprite(true);

                var lastPage = Item.PageRef;
                var nextPage = lastPage.SetCoverImage(bytes, sprite);
                Item.DocumentContextRef.Edit(lastPage, nextPage);

                disposableImage.Dispose();
            }
            catch
            {
                AppDialog.ShowGenericErrorDialog(LanguageHelper.GetLoadErrorString("ImageErrorFile"));
            }
        });
    }

    /// <summary>
    /// Asks for confirmation before deleting, and returns at once while another modal dialog is
    /// open so a Delete press cannot open a second dialog over it.
    /// </summary>
    private void invokeDeleteWithDialog()
    {
        if (AppDialog.IsShowingModalDialog())
        {
            return;
        }

        AppDialog.ShowDeleteWarnDialog(
            string.Format(LanguageHelper.GetDialogString("ConformDeletePageMessage"), _item.PageRef.Content.title),
            () =>
            {
                // Clears this frame's input so the key or button state from confirming the dialog
                // is not read again.
                Input.ResetInputAxes();
                deleteItem();
                CustomEvent.Send("page_delete", CustomEvent.Page.Title(_item.PageRef.Content.title));
            });
    }

    /// <summary>
    /// Marks this page as both the UI-selected object and the list's selected index before building
    /// the menu, so the Can* checks run against it and the Share action, which reads the selected
    /// page through MainController, gets this page.
    /// </summary>
    public ReadOnlyCollection<BfContextMenu> BuildContextMenu(object sender, List<RaycastResult> raycastResults)
    {
        EventSystem.current.SetSelectedGameObject(this.gameObject);
        PageViewRef.SelectedIndex = Index;

        BfContextMenuBuilder builder = new BfContextMenuBuilder();
        MainController mc = GameObject.Find("MainController").GetComponent<MainController>();
        BreakFastEditor editor = GameObject.Find("BreakFastEditor").GetComponent<BreakFastEditor>();

        using (builder.ScopedPush("Page", true))
        {
            builder.AddItem(LanguageHelper.GetMenuCaption("LayoutAddPage"), null,
                () =>
                {
                    // The new page is inserted right after this one, at Index + 1, with a random
                    // preset colour image.
                    mc.InsertPage(this.Index + 1, Page.NewPage("New Slide", PresetAsset.GetPresetColorImageBytesRandom()), true);
                });

            builder.AddSeparator();

            // Both branches run the same import; only the caption changes with whether a cover
            // already exists.
            if (Item.PageRef.Content.coverImage == null)
            {
                builder.AddItem(LanguageHelper.GetContextMenuCaption("MenuImportCoverImage"), null,
                () =>
                {
                    importCoverImage();
                });
            }
            else
            {
                builder.AddItem(LanguageHelper.GetContextMenuCaption("MenuChangeCoverImage"), null,
                () =>
                {
                    importCoverImage();
                });


            }

            builder.AddSeparator();

            builder.AddItem(LanguageHelper.GetContextMenuCaption("MenuPlayPresentation"), null, () =>
            {
                HttpServerRef.ShowExternalBrowser();
                CustomEvent.Send("page_context_play");
            });

            builder.AddItem(LanguageHelper.GetContextMenuCaption("MenuSharePage"), null, async () =>
            {
                var notebookFileName = Path.GetFileName(mc.FilePath);
                var notebook = mc.NotebookViewRef.SelectedItem.NotebookRef;
                var page = mc.PageViewRef.SelectedItem.PageRef;

                CustomEvent.Send("page_context_share");
                await AppDialog.ShowCloudUploadDialogAsync(notebookFileName, notebook, page);
            });

            builder.AddSeparator();

            // Each clipboard item passes MainController's matching Can* result, checked once when
            // the menu is built.
            builder.AddItem(LanguageHelper.GetMenuCaption("EditCut"), KeyboardShortcut.CTRL_("X"),
                () =>
                {
                    mc.Cut();
                }, mc.CanCut());

            builder.AddItem(LanguageHelper.GetMenuCaption("EditCopy"), KeyboardShortcut.CTRL_("C"),
                () =>
                {
                    mc.Copy();
                }, mc.CanCopy());

            builder.AddItem(LanguageHelper.GetMenuCaption("EditPaste"), KeyboardShortcut.CTRL_("V"),
                () =>
                {
                    mc.Paste();
                }, mc.CanPaste());

            builder.AddItem(LanguageHelper.GetMenuCaption("EditDuplicate"), KeyboardShortcut.CTRL_("D"),
                () =>
                {
                    mc.Duplicate();
                }, mc.CanDuplicate());

            builder.AddItem(LanguageHelper.GetMenuCaption("EditDelete"), KeyboardShortcut.Delete,
                () =>
                {
                    invokeDeleteWithDialog();
                });

        }

        return new ReadOnlyCollection<BfContextMenu>(builder.Build());
    }
}
