/*
 * A list-view row that shows one notebook's title and cover image and lets the user rename,
 * re-cover, delete or insert notebooks. SetData copies the title and cover from the item's
 * Notebook into the widgets and records which Notebook instance is shown. Edits never change that
 * Notebook in place: Rename and SetCoverImage produce a new Notebook that is handed to
 * DocumentContext.Edit. Update polls each frame, calls SetData again when Item.NotebookRef no
 * longer matches the recorded instance, and also refreshes the error icon, handles the Delete key
 * and toggles the cover by width.
 */
using System;
using System.Linq;
using UIWidgets;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using TMPro;
using BreakFast;
using System.Collections.Generic;
using System.Collections.ObjectModel;

public class NotebookCompornent : ListViewItem, IViewData<NotebookItem>, IBfContextMenu
{
    public NotebookView NotebookViewRef;
    public RectTransform TextInputRef;
    public NoteTextArea TextAreaRef;
    public Image BackgroundImageRef;
    public RectTransform CoverImageContainerRef;
    public Image CoverImageRef;
    public Image ErrorImageRef;
    public TextMeshProUGUI TextRef;

    /// <summary>
    /// The cover container is shown only when the row is strictly wider than this; at the default,
    /// a width of 200 hides it and 201 shows it.
    /// </summary>
    public float TruncateImageWidthThresold = 200f;

    public NotebookItem Item { get => _item; }

    public override Graphic[] GraphicsBackground => new Graphic[]{
        BackgroundImageRef,
    };

    /// <summary>
    /// The edit-area text is set only when TextInputRef is assigned, and the label only when
    /// TextRef is. The label's layout rebuild is queued through Algorithm.RunAfterUniTaskYield
    /// rather than run inline.
    /// </summary>
    public void SetData(NotebookItem item)
    {
        if (TextInputRef != null)
        {
            TextAreaRef.EdittingText = item.NotebookRef.Content.title;
        }

        if (TextRef != null)
        {
            TextRef.text = item.NotebookRef.Content.title;
            Algorithm.RunAfterUniTaskYield(() =>
            {
                LayoutRebuilder.ForceRebuildLayoutImmediate(RectTransform);
            });
        }

        CoverImageRef.sprite = item.NotebookRef.Content.coverImage;
        _item = item;
        // Update compares against this to tell when the context has put a new Notebook into
        // Item.NotebookRef.
        _shownNotebook = item.NotebookRef;

        item.NotebookRef.Validate();
    }

    private NotebookItem _item;

    // 表示中のノート (DocumentContext が Item.NotebookRef を差し替えたら表示し直す)
    private Notebook _shownNotebook;

    public bool IsEditting => TextAreaRef.HasEditFocus;

    public void BeginEdit()
    {
        TextAreaRef.BeginTextEdit();
    }

    private float _lastTimeClick = 0.0f;

    /// <summary>
    /// A left or right click raises onClick and selects the row, and a click count of 2 raises
    /// onDoubleClick and clears the count. Two left clicks less than 0.5 s apart start title
    /// editing. After a match the stored time is pushed back by 1,000,000 s so a third quick click
    /// cannot pair again. For example, clicks at 10.0 and 10.3 start an edit, and a click at 10.5
    /// then only records 10.5.
    /// </summary>
    public override void OnPointerClick(PointerEventData eventData)
    {
        this.onPointerClick.Invoke(eventData);
        if (eventData.button == PointerEventData.InputButton.Left ||
            eventData.button == PointerEventData.InputButton.Right)
        {
            this.onClick.Invoke();
            this.Select();
        }

        if (eventData.clickCount == 2)
        {
            eventData.clickCount = 0;
            this.onDoubleClick.Invoke(this.Index);
        }

        if (eventData.button == PointerEventData.InputButton.Left)
        {
            var time = eventData.clickTime;

            if (Mathf.Abs(time - _lastTimeClick) < 0.5f)
            {
                BeginEdit();
                _lastTimeClick = time - 1000000.0f;
            }
            else
            {
                _lastTimeClick = time;
            }
        }
    }

    /// <summary>
    /// An unchanged title does nothing. A new title that the view reports as unique is applied
    /// through DocumentContext.Edit. A duplicate shows an error dialog instead.
    /// </summary>
    public void TextArea_OnEditDone(string newText)
    {
        var text = _item.NotebookRef.Content.title;
        if (text != newText)
        {
            if (NotebookViewRef.IsTitleUnique(newText))
            {
                text = newText;
                _item.DocumentContextRef.Edit(_item.NotebookRef, _item.NotebookRef.Rename(newText));
            }
            else
            {
                AppDialog.ShowDuplicatedNotebookErrorDialog(newText);
            }
        }
        // This writes the accepted new title back to the edit area, or the old title when the
        // change was rejected or absent.
        TextAreaRef.EdittingText = text;
    }

    /// <summary>
    /// The notebook's position is found by reference before removal. The row tries to select the
    /// same index first, then the one before it, and clears the EventSystem selection when neither
    /// is selectable. For example, deleting index 2 selects whatever index 2 now holds if
    /// selectable, else index 1.
    /// </summary>
    private void deleteItem()
    {
        var notebooks = NotebookViewRef.DataSource.Select((n) => n.NotebookRef).ToList();

        int index = -1;
        index = ListExtension.ReferenceIndexOf(notebooks, _item.NotebookRef);

        _item.DocumentContextRef.Remove(_item.NotebookRef);

        bool isSelected = false;
        if (this.NotebookViewRef.IsSelectable(index))
        {
            this.NotebookViewRef.Select(index);
            isSelected = true;
        }
        else if (this.NotebookViewRef.IsSelectable(index - 1))
        {
            this.NotebookViewRef.Select(index - 1);
            isSelected = true;
        }

        if (isSelected)
        {
            var itemComponent = NotebookViewRef.GetItemComponent(NotebookViewRef.SelectedIndex);
            EventSystem.current.SetSelectedGameObject(itemComponent.gameObject);
        }
        else
        {
            EventSystem.current.SetSelectedGameObject(null);
        }
    }

    private void UpdateErrorIcon()
    {
        if (_item != null)
        {
            // The icon is shown whenever the notebook's Error is anything but None. The
            // null-conditional allows rows without an error image.
            ErrorImageRef?.gameObject.SetActive(_item.NotebookRef.Error != DocumentErrorType.None);
        }
    }

    protected override void Awake()
    {
        base.Awake();

        UpdateErrorIcon();
    }

    /// <summary>
    /// Re-sync is skipped while the title has edit focus so typing isn't overwritten. A missing
    /// text area counts as not editing.
    /// </summary>
    private void Update()
    {
        if (_item != null && _item.NotebookRef != _shownNotebook && (TextAreaRef == null || !TextAreaRef.HasEditFocus))
        {
            SetData(_item);
        }

        UpdateErrorIcon();

        // The Delete key acts only when this row's GameObject is the EventSystem's current
        // selection.
        if (EventSystem.current.currentSelectedGameObject == this.gameObject &&
            KeyboardShortcut.GetKeyDelete())
        {
            invokeDeleteWithDialog();
        }

        if (CoverImageContainerRef != null)
        {
            CoverImageContainerRef.gameObject.SetActive(TruncateImageWidthThresold < RectTransform.rect.width);
        }
    }

    /// <summary>
    /// A canceled picker does nothing. Otherwise the file is read and decoded into a sprite, and a
    /// copy of the notebook carrying the bytes and sprite replaces it through DocumentContext.Edit.
    /// Any exception in reading, decoding or editing shows the generic image-load error.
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

                var lastNotebook = Item.NotebookRef;
                var nextNotebook = lastNotebook.SetCoverImage(bytes, sprite);
                Item.DocumentContextRef.Edit(lastNotebook, nextNotebook);

                disposableImage.Dispose();
            }
            catch
            {
                AppDialog.ShowGenericErrorDialog(LanguageHelper.GetLoadErrorString("ImageErrorFile"));
            }
        });
    }

    /// <summary>
    /// This returns early while any modal dialog is open, so repeated Delete presses don't stack
    /// confirmations. On confirm, input axes are reset, the row is deleted and a notebook_delete
    /// event is sent with the title.
    /// </summary>
    private void invokeDeleteWithDialog()
    {
        if (AppDialog.IsShowingModalDialog())
        {
            return;
        }

        AppDialog.ShowDeleteWarnDialog(
            string.Format(LanguageHelper.GetDialogString("ConformDeleteNotebookMessage"), _item.NotebookRef.Content.title),
            () =>
            {
                Input.ResetInputAxes();
                deleteItem();
                CustomEvent.Send("notebook_delete", CustomEvent.Notebook.Title(_item.NotebookRef.Content.title));
            });
    }

    /// <summary>
    /// The row becomes both the EventSystem selection and the view's selected index before the menu
    /// is built. Cut, Copy, Paste and Duplicate take their enabled state from MainController's Can
    /// methods at build time.
    /// </summary>
    public ReadOnlyCollection<BfContextMenu> BuildContextMenu(object sender, List<RaycastResult> raycastResults)
    {
        EventSystem.current.SetSelectedGameObject(this.gameObject);
        NotebookViewRef.SelectedIndex = Index;

        BfContextMenuBuilder builder = new BfContextMenuBuilder();
        MainController mc = GameObject.Find("MainController").GetComponent<MainController>();

        using (builder.ScopedPush("Notebook", true))
        {
            builder.AddItem(LanguageHelper.GetMenuCaption("LayoutAddNote"), null,
                () =>
                {
                    // The new notebook gets a preset colour cover, its title is adjusted to avoid
                    // duplicates, and it is inserted directly after this row.
                    var notebook = Notebook.NewNotebook("New Folder", PresetAsset.GetPresetColorImageBytesRandom());
                    NotebookViewRef.RenameTitleAvoidDuplication(ref notebook);
                    mc.InsertNotebook(this.Index + 1, notebook, true);
                });

            builder.AddSeparator();

            // Only the caption depends on whether a cover exists; both entries run the same
            // import.
            if (Item.NotebookRef.Content.coverImage == null)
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

            // This entry goes through the same confirmation as the Delete key.
            builder.AddItem(LanguageHelper.GetMenuCaption("EditDelete"), KeyboardShortcut.Delete,
                () =>
                {
                    invokeDeleteWithDialog();
                });
        }

        return new ReadOnlyCollection<BfContextMenu>(builder.Build());
    }
}
