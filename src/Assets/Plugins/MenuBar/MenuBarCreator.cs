/*
 * Builds the application's menu bar once in Start and keeps its items' enabled state in step with
 * the editor every frame. Start nests scopes on a MenuBuilder, one per top-level menu, and adds
 * items with localized captions, shortcut text and actions. It keeps the returned handles in
 * properties, then passes the built tree to the MenuBarControl on the same GameObject. Update
 * polls the document controller, the macro editor and the home screen to set each handle's
 * IsEnable. Edit commands go to the macro editor when it has focus, otherwise to the main
 * controller when a page or notebook has focus, and otherwise do nothing. The Open Recent submenu
 * is refilled from FileHistoryManager at start and on every history change.
 */
using BreakFast;
using BreakFast.Cloud;
using Cysharp.Threading.Tasks;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using UnityEngine;
using Debug = UnityEngine.Debug;
using IO = System.IO;

/// <summary>
/// Needs a MenuBarControl on the same GameObject and both serialized references assigned, since
/// Start dereferences all of them before building anything.
/// </summary>
public class MenuBarCreator : MonoBehaviour {
    #region private
    /// <summary>
    /// Fetched with GetComponent in Start rather than serialized; if the component is absent, Start
    /// fails when it reaches SetupMenuResources.
    /// </summary>
    private MenuBarControl MenuBarCtl;
    [SerializeField]
    private MainController MainControllerRef;
    [SerializeField]
    private HttpServer HttpServerRef;
    #endregion

    #region public
    /// <summary>
    /// These handles are assigned in Start as each item is built, and Update writes their IsEnable
    /// every frame. For Export, Print and Add Element the handle is the submenu's own item, so
    /// disabling it covers the whole submenu.
    /// </summary>
    public IItemElement NewMenu { get; private set; }
    public IItemElement OpenMenu { get; private set; }
    public IItemElement CloseMenu { get; private set; }
    public IItemElement SaveMenu { get; private set; }
    public IItemElement SaveAsMenu { get; private set; }
    public IItemElement ExportHTMLMenu { get; private set; }
    public IItemElement PrintMenu { get; private set; }
    public IItemElement PreferencesMenu { get; private set; }
    public IItemElement QuitMenu { get; private set; }
    public IItemElement UndoMenu { get; private set; }
    public IItemElement RedoMenu { get; private set; }
    public IItemElement AddElementMenu { get; private set; }
    public IItemElement ExpandMenu { get; private set; }
    public IItemElement CollapseMenu { get; private set; }
    public IItemElement GroupMenu { get; private set; }
    public IItemElement UngroupMenu { get; private set; }
    public IItemElement CopyMenu { get; private set; }
    public IItemElement PasteMenu { get; private set; }
    public IItemElement DuplicateMenu { get; private set; }
    public IItemElement CutMenu { get; private set; }
    public IItemElement AddNotebookMenu { get; private set; }
    public IItemElement AddPageMenu { get; private set; }
    public IItemElement RunMenu { get; private set; }
    public IItemElement CloudOpenPageMenu { get; private set; }
    public IItemElement CloudSharePageMenu { get; private set; }
    public IItemElement CloudAccountNameMenu { get; private set; }
    public IItemElement CloudOpenAccountSettingsMenu { get; private set; }
    public IItemElement CloudLoginOut { get; private set; }

    /// <summary>
    /// Within this class it is only ever set, to false, at the start of Start.
    /// </summary>
    public static bool IsWindowMode { get; private set; }
    /// <summary>
    /// Static so the history callback and StoreHistory reach the Open Recent submenu element;
    /// StoreHistory clears and refills its Items list.
    /// </summary>
    public static IMenuElement FileHistories;
    #endregion

    #region Funcion Test
    [Header("Functions Test")]
    private BreakFastEditor bfEditor;
    #endregion

    #region Sprites
    [Header("Sprites")]
    [SerializeField] private Sprite openBrowserIconSprite;
    #endregion

    // Use this for initialization
    void Start() {
        IsWindowMode = false;
        // The editor is read from MainControllerRef, so that reference must be set before Start
        // runs; the Edit routing and most Update checks use it.
        bfEditor = MainControllerRef.BreakFastEditorRef;
        MenuBarCtl = GetComponent<MenuBarControl>();
        var builder = new MenuBuilder();

        // ScopedPush opens a menu level, and every AddItem or AddSeparator made before the scope
        // is disposed lands inside it. Nesting these using blocks gives nested submenus, such as
        // File > Export > Collect Files.
        using (builder.ScopedPush(LanguageHelper.GetMenuCaption("File"))) {
            NewMenu = builder.AddItem(LanguageHelper.GetMenuCaption("FileNew"), CTRL_("N"), () => {
                MainControllerRef.InvokeNew();
                CustomEvent.Send("menubar_file_new");
            });
            OpenMenu = builder.AddItem(LanguageHelper.GetMenuCaption("FileOpen"), CTRL_("O"), async () => {
                var f = await MainControllerRef.InvokeOpenAsync();
                CustomEvent.Send("menubar_file_open", CustomEvent.FileName(f));
            });
            // Nothing is added inside this scope, so Open Recent is created empty. Only its
            // element is kept, and StoreHistory fills it after the bar is built.
            using (var sf = builder.ScopedPush(LanguageHelper.GetMenuCaption("FileOpenRecent"))) {
                FileHistories = sf.Element;
            }
            builder.AddSeparator();
            CloseMenu = builder.AddItem(LanguageHelper.GetMenuCaption("FileClose"), CTRL_("W"), () => {
                // The selected document's path is read and the event sent before the close is
                // requested. The Unity bool test on c is false when no document is selected.
                var c = MainControllerRef.DocumentController.DocumentComponents.FirstOrDefault(d => d.Selected);
                if (c)
                    CustomEvent.Send("menubar_file_close", CustomEvent.FileName(c.Context.FilePath));
                MainControllerRef.DocumentController.RequestCloseSelectedDocument();
            });
            SaveMenu = builder.AddItem(LanguageHelper.GetMenuCaption("FileSave"), CTRL_("S"), async () => {
                var savePath = await MainControllerRef.InvokeSaveAsync();
                // The save event is sent only when a non-empty path comes back; a null or empty
                // result sends nothing.
                if (!string.IsNullOrEmpty(savePath))
                    CustomEvent.Send("menubar_file_save", CustomEvent.FileName(savePath));
            });
            SaveAsMenu = builder.AddItem(LanguageHelper.GetMenuCaption("FileSaveAs"), CTRL_SHIFT_("S"), async () => {
                var savePath = await MainControllerRef.InvokeSaveAsAsync();
                if (!string.IsNullOrEmpty(savePath))
                    CustomEvent.Send("menubar_file_saveas", CustomEvent.FileName(savePath));
            });
            using (var sf = builder.ScopedPush(LanguageHelper.GetMenuCaption("FileExport"))) {
                // The submenu's parent item becomes ExportHTMLMenu, so the enable checks in Update
                // apply to both export entries together.
                ExportHTMLMenu = sf.Item;
                builder.AddItem(LanguageHelper.GetMenuCaption("FileExportCollectFiles"), "", () => {
                    MainControllerRef.InvokeExport();
                    CustomEvent.Send("menubar_file_export_collect");
                });

                builder.AddItem(LanguageHelper.AppendExperimental(LanguageHelper.GetMenuCaption("FileExportHtml")), "", () => {
                    MainControllerRef.InvokeExportHtml();
                });
            }
            using (var sf = builder.ScopedPush(LanguageHelper.GetMenuCaption("FilePrint"))) {
                PrintMenu = sf.Item;
                builder.AddItem(LanguageHelper.GetMenuCaption("FilePrintFull"), "", () => {
                    // The string passed, "full" or "page", selects the print scope the HTTP server
                    // shows in the external browser.
                    HttpServerRef.ShowExternalPrintBrowser("full");
                });
                builder.AddItem(LanguageHelper.GetMenuCaption("FilePrintPage"), "", () => {
                    HttpServerRef.ShowExternalPrintBrowser("page");
                });
            }
            builder.AddSeparator();
            PreferencesMenu = builder.AddItem(LanguageHelper.GetMenuCaption("FilePreferences"), "", () => {
                // The dialog's result callback is empty, so nothing here reacts to the settings
                // that were chosen.
                AppDialog.ShowSettingDialog(result => {
                });
            });
            builder.AddSeparator();
            QuitMenu = builder.AddItem(LanguageHelper.GetMenuCaption("FileQuit"), CTRL_("Q"), () => {
                Application.Quit();
            });
        }
        using (builder.ScopedPush(LanguageHelper.GetMenuCaption("Edit"))) {
            UndoMenu = builder.AddItem(LanguageHelper.GetMenuCaption("EditUndo"), CTRL_("Z"), () => {
                // Routing order matters here: macro editor focus wins over page or notebook focus.
                // Update uses the same order for the enabled state, so an item is enabled only
                // when the target that would run it allows the action.
                if (bfEditor.HasMacroFocus) {
                    bfEditor.InvokeUndo();
                }
                else if (MainControllerRef.HasFocusPageOrNotebook()) {
                    MainControllerRef.InvokeUndo();
                }
            });
            RedoMenu = builder.AddItem(LanguageHelper.GetMenuCaption("EditRedo"), CTRL_SHIFT_("Z"), () => {
                if (bfEditor.HasMacroFocus) {
                    bfEditor.InvokeRedo();
                }
                else if (MainControllerRef.HasFocusPageOrNotebook()) {
                    MainControllerRef.InvokeRedo();
                }
            });
            builder.AddSeparator();
            CutMenu = builder.AddItem(LanguageHelper.GetMenuCaption("EditCut"), CTRL_("X"), () => {
                if (bfEditor.HasMacroFocus) {
                    bfEditor.Cut();
                }
                else if (MainControllerRef.HasFocusPageOrNotebook()) {
                    MainControllerRef.Cut();
                }
            });
            CopyMenu = builder.AddItem(LanguageHelper.GetMenuCaption("EditCopy"), CTRL_("C"), () => {
                if (bfEditor.HasMacroFocus) {
                    bfEditor.Copy();
                }
                else if (MainControllerRef.HasFocusPageOrNotebook()) {
                    MainControllerRef.Copy();
                }
            });
            PasteMenu = builder.AddItem(LanguageHelper.GetMenuCaption("EditPaste"), CTRL_("V"), () => {
                if (bfEditor.HasMacroFocus) {
                    bfEditor.Paste();
                }
                else if (MainControllerRef.HasFocusPageOrNotebook()) {
                    MainControllerRef.Paste();
                }
            });
            DuplicateMenu = builder.AddItem(LanguageHelper.GetMenuCaption("EditDuplicate"), CTRL_("D"), () => {
                if (bfEditor.HasMacroFocus) {
                    bfEditor.Duplicate();
                }
                else if (MainControllerRef.HasFocusPageOrNotebook()) {
                    MainControllerRef.Duplicate();
                }
            });
        }
        using (builder.ScopedPush(LanguageHelper.GetMenuCaption("Layout"))) {
            AddNotebookMenu = builder.AddItem(LanguageHelper.GetMenuCaption("LayoutAddNote"), "", () => {
                MainControllerRef.Button_Plus();
            });
            AddPageMenu = builder.AddItem(LanguageHelper.GetMenuCaption("LayoutAddPage"), "", () => {
                MainControllerRef.Button_AddPage();
            });
            builder.AddSeparator();
            using (var sf = builder.ScopedPush(LanguageHelper.GetMenuCaption("LayoutAddElement"))) {
                AddElementMenu = sf.Item;
                builder.AddItem(LanguageHelper.GetMenuCaption("LayoutAddElementText"), "", () => {
                    bfEditor.ButtonPush_AddText();
                });
                builder.AddItem(LanguageHelper.GetMenuCaption("LayoutAddElementImage"), "", () => {
                    bfEditor.ButtonPush_AddImage();
                });
                builder.AddItem(LanguageHelper.GetMenuCaption("LayoutAddElementVideo"), "", () => {
                    bfEditor.ButtonPush_AddVideo();
                });
                builder.AddSeparator();
                builder.AddItem(LanguageHelper.GetMenuCaption("LayoutAddElementTimerWidget"), "", () => {
                    bfEditor.AddWidget(WidgetType.Timer);
                });
                builder.AddItem(LanguageHelper.GetMenuCaption("LayoutAddElementDiceWidget"), "", () => {
                    bfEditor.AddWidget(WidgetType.Dice);
                });
                builder.AddItem(LanguageHelper.GetMenuCaption("LayoutAddElementWebCameraWidget"), "", () => {
                    bfEditor.AddWidget(WidgetType.WebCamera);
                });
                builder.AddItem(LanguageHelper.GetMenuCaption("LayoutAddElementUniverseWidget"), "", () => {
                    bfEditor.AddWidget(WidgetType.Universe);
                });
                builder.AddItem(LanguageHelper.GetMenuCaption("LayoutAddElementWebVideoWidget"), "", () => {
                    bfEditor.AddNewElement(ElementImage.Default(ImageType.WebVideo), true, false);
                });
                builder.AddItem(LanguageHelper.GetMenuCaption("LayoutAddElementChartWidget"), "", () => {
                    bfEditor.AddWidget(WidgetType.Chart);
                });
                builder.AddItem(LanguageHelper.GetMenuCaption("LayoutAddElementPictogramWidget"), "", () => {
                    bfEditor.AddWidget(WidgetType.Pictogram);
                });
                builder.AddSeparator();
                builder.AddItem(LanguageHelper.AppendExperimental(LanguageHelper.GetMenuCaption("LayoutAddElementEmbed")), "", () => {
                    bfEditor.ButtonPush_AddEmbed();
                });
            }
            builder.AddSeparator();
            GroupMenu = builder.AddItem(LanguageHelper.GetMenuCaption("LayoutGroup"), CTRL_("G"), () => {
                bfEditor.InvokeGroup();
            });
            UngroupMenu = builder.AddItem(LanguageHelper.GetMenuCaption("LayoutUnGroup"), CTRL_SHIFT_("G"), () => {
                bfEditor.InvokeUnGroup();
            });
            builder.AddSeparator();
            CollapseMenu = builder.AddItem(LanguageHelper.GetMenuCaption("LayoutCollapseAll"), "", () => {
                bfEditor.OnSelectedCollapse();
            });
            ExpandMenu = builder.AddItem(LanguageHelper.GetMenuCaption("LayoutExpandAll"), "", () => {
                bfEditor.OnSelectedExpand();
            });
        }
        using (builder.ScopedPush(LanguageHelper.GetMenuCaption("View"))) {
            RunMenu = builder.AddItem(LanguageHelper.GetMenuCaption("ViewPlayPresentation"), "", () => {
                HttpServerRef.ShowExternalBrowser();
                CustomEvent.Send("menubar_view_play");
            });
        }
        // The Share menu is built from CloudMenuElement.Instance with no items added here. Update
        // still reaches into it through CloudMenuElement.UploadItem.
        using (builder.ScopedPush(LanguageHelper.GetMenuCaption("Share"), CloudMenuElement.Instance)) {
        }
        using (builder.ScopedPush(LanguageHelper.GetMenuCaption("Help"))) {
            builder.AddItem(LanguageHelper.GetMenuCaption("HelpAbout"), "", () => {
                OpenAbout();
            });
            builder.AddItem(LanguageHelper.GetMenuCaption("HelpCheckForUpdates"), "", () => {
                // Started without awaiting; CheckForUpdates catches its own exceptions, so a
                // failed check still ends in a dialog instead of escaping.
                CheckForUpdates().Forget();
            });
            builder.AddSeparator();
            builder.AddItem(LanguageHelper.GetMenuCaption("HelpTerms"), "", () => {
                Algorithm.SafeOpen(AppDialog.TermsUrl);
            });
            builder.AddItem(LanguageHelper.GetMenuCaption("HelpPrivacyPolicy"), "", () => {
                Algorithm.SafeOpen(AppDialog.PrivacyPolicyUrl);
            });
            builder.AddItem(LanguageHelper.GetMenuCaption("HelpLicense"), "", async () => {
                await Algorithm.TryOpenUrlAsync(AppDialog.LicenseUrl, AppDialog.LicenseUrlLocal);
            });
            builder.AddSeparator();
            builder.AddItem(LanguageHelper.GetMenuCaption("HelpUserReport"), "", () => {
                CloudDiagnostics.StartUserReportSequence().Forget();
            });
        }

        // Resources are set up before CreateMenuBar gets the tree. Build runs only after every
        // scope has been disposed, so the tree is complete.
        MenuBarCtl.SetupMenuResources();
        MenuBarCtl.CreateMenuBar(builder.Build());

        // Shows the ten most recent records right away. The change handler ignores its argument
        // and asks FileHistoryManager for the latest ten again.
        StoreHistory(FileHistoryManager.GetRecentRecords(10));
        FileHistoryManager.OnHistoryChanged += (histories) => {
            StoreHistory(FileHistoryManager.GetRecentRecords(10));
        };
    }

    private void Update() {
        // A document that is open and not read-only makes Save possible; with no document, Save
        // stays disabled.
        if (MainControllerRef.CurrentDocumentContext != null)
            SaveMenu.IsEnable = !MainControllerRef.CurrentDocumentContext.IsReadOnly;
        else
            SaveMenu.IsEnable = false;
        CloseMenu.IsEnable = !HomeScreen.Instance.IsShowing;
        // Combines the read-only result with the home screen check. For example, an editable
        // document with the home screen showing gives true && false, so Save is disabled.
        SaveMenu.IsEnable = SaveMenu.IsEnable && !HomeScreen.Instance.IsShowing;
        SaveAsMenu.IsEnable = !HomeScreen.Instance.IsShowing;
        // This value is replaced later in the same frame by the CanSaveHTML assignment below, so
        // that later line decides the Export submenu's state.
        ExportHTMLMenu.IsEnable = !HomeScreen.Instance.IsShowing;
        PrintMenu.IsEnable = !HomeScreen.Instance.IsShowing;

        // Same focus order as the Edit actions. With neither the macro editor nor a page or
        // notebook focused, Undo and Redo are both disabled.
        if (bfEditor.HasMacroFocus) {
            UndoMenu.IsEnable = bfEditor.CanUndo();
            RedoMenu.IsEnable = bfEditor.CanRedo();
        }
        else if (MainControllerRef.HasFocusPageOrNotebook()) {
            UndoMenu.IsEnable = MainControllerRef.CanUndo();
            RedoMenu.IsEnable = MainControllerRef.CanRedo();
        }
        else {
            UndoMenu.IsEnable = false;
            RedoMenu.IsEnable = false;
        }

        AddNotebookMenu.IsEnable = !HomeScreen.Instance.IsShowing;
        AddPageMenu.IsEnable = !HomeScreen.Instance.IsShowing;
        // Add Element depends only on the editor having a context, not on the home screen.
        AddElementMenu.IsEnable = bfEditor.HasContext();
        ExportHTMLMenu.IsEnable = MainControllerRef.CanSaveHTML();

        if (bfEditor.HasMacroFocus) {
            CopyMenu.IsEnable = bfEditor.CanCopy();
            PasteMenu.IsEnable = bfEditor.CanPaste();
            DuplicateMenu.IsEnable = bfEditor.CanDuplicate();
            CutMenu.IsEnable = bfEditor.CanCut();
        }
        else if (MainControllerRef.HasFocusPageOrNotebook()) {
            CopyMenu.IsEnable = MainControllerRef.CanCopy();
            PasteMenu.IsEnable = MainControllerRef.CanPaste();
            DuplicateMenu.IsEnable = MainControllerRef.CanDuplicate();
            CutMenu.IsEnable = MainControllerRef.CanCut();
        }
        else {
            CopyMenu.IsEnable = false;
            PasteMenu.IsEnable = false;
            DuplicateMenu.IsEnable = false;
            CutMenu.IsEnable = false;
        }

        CollapseMenu.IsEnable = bfEditor.CanCollapse();
        ExpandMenu.IsEnable = bfEditor.CanExpand();
        // Play needs an editor context and a hidden home screen; either check failing disables it.
        RunMenu.IsEnable = bfEditor.HasContext() && !HomeScreen.Instance.IsShowing;
        // Group and Ungroup act only on the macro editor, so they are disabled whenever it lacks
        // focus, even if a page has focus.
        if (bfEditor.HasMacroFocus) {
            GroupMenu.IsEnable = bfEditor.CanGroup();
            UngroupMenu.IsEnable = bfEditor.CanUnGroup();
        }
        else {
            GroupMenu.IsEnable = false;
            UngroupMenu.IsEnable = false;
        }

        // Upload requires a signed-in cloud user and the same CanSaveHTML condition as HTML
        // export.
        CloudMenuElement.UploadItem.IsEnable = CloudAuth.IsUserAuthenticated
            && MainControllerRef.CanSaveHTML();
    }

    #region util
    /// <summary>
    /// Rebuilds the recent-files submenu from scratch, keeping the records' order. Clearing first
    /// keeps repeated calls from piling up duplicate entries.
    /// </summary>
    private void StoreHistory(IReadOnlyList<FileHistoryManager.Record> records) {
        FileHistories.Items.Clear();
        foreach (var record in records) {
            var fullPath = record.filePath;
            // Existence is checked once, when the list is built. A file that is missing then gets
            // an entry with an empty action and a different boolean argument. A file deleted later
            // is handled by the catch below.
            if (IO.File.Exists(fullPath)) {
                FileHistories.Items.Add(new ItemElement(fullPath, null, () => {
                    // A FileNotFoundException is logged and reported as "not found". Any other
                    // exception shows the generic load error without logging. The open-recent
                    // event is sent only if OpenFrom returns normally.
                    try {
                        MainControllerRef.OpenFrom(fullPath, false);
                        CustomEvent.Send("menubar_file_openrecent", CustomEvent.FileName(fullPath));
                    }
                    catch (IO.FileNotFoundException ex) {
                        Debug.LogException(ex);
                        AppDialog.ShowGenericErrorDialog(LanguageHelper.GetLoadErrorString("DocumentNotFoundFile"));
                    }
                    catch {
                        AppDialog.ShowGenericErrorDialog(LanguageHelper.GetLoadErrorString("DocumentErrorFile"));
                    }
                }, false, null, true, null));
            }
            else {
                // item for missing file
                FileHistories.Items.Add(new ItemElement(fullPath, null, () => { }, false, null, false, null));
            }
        }
    }
    /// <summary>
    /// Returns TextMeshPro rich text for the shortcut column. CTRL_("N") gives "Ctrl +
    /// &lt;mspace=0.5em&gt;N"; the unclosed mspace tag sets fixed 0.5em spacing for the key.
    /// </summary>
    public string CTRL_(string Key) {
        return "Ctrl + <mspace=0.5em>" + Key;
    }

    /// <summary>
    /// Same format with Shift added. CTRL_SHIFT_("Z") gives "Ctrl + Shift + &lt;mspace=0.5em&gt;Z",
    /// used for Redo.
    /// </summary>
    public string CTRL_SHIFT_(string Key) {
        return "Ctrl + Shift + <mspace=0.5em>" + Key;
    }
    #endregion

    private void OpenAbout() {
        AppDialog.ShowAboutDialog();
    }

    private void OpenBFCloudPage() {
        Algorithm.SafeOpen(CloudConfig.Urls.Top);
    }

    /// <summary>
    /// Fetches update information and opens its link only when it is newer than the running version
    /// at the current time. Both "not newer" and any exception lead to the latest-version dialog,
    /// and exceptions are logged first.
    /// </summary>
    private async UniTaskVoid CheckForUpdates() {
        try {
            var result = await UpdateNotification.GetUpdateAsync();
            // Compares against Application.version and DateTimeOffset.Now, so the result can
            // depend on the current time as well as the version string.
            if (result.IsNewerThanCurrent(Application.version, DateTimeOffset.Now)) {
                result.OpenUrl();
            } else {
                AppDialog.ShowLatestVersionDialog(Application.version);
            }
        } catch (Exception ex) {
            Debug.LogException(ex);
            AppDialog.ShowLatestVersionDialog(Application.version);
        }
    }
}
