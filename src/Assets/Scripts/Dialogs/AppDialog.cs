/*
 * Opens the app's modal dialogs on the canvas named EditorCanvas. Each Show method dims the screen
 * with a UIWidgets modal background, instantiates a dialog prefab from Resources, wires button
 * actions through the prefab's manager component, and records the dialog in ModalDialogObject so
 * that key polling is suppressed while it is open. Close actions close the background by the index
 * returned when it was opened, and most of them also clear ModalDialogObject. Async variants wrap
 * the callback versions with UniTask and poll, each frame, a flag that the callback sets. Because
 * ModalDialogObject holds one reference, a dialog opened over another replaces it, and whichever
 * closes first clears it.
 */
using System;
using System.Threading;
using BreakFast;
using BreakFast.Cloud;
using Cysharp.Threading.Tasks;
using Paroxe.PdfRenderer;
using TMPro;
using UIWidgets;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// All dialog entry points are static, so the open-dialog state in the static fields below is
/// shared by every caller.
/// </summary>
public class AppDialog
{
    public readonly static string TermsUrl      = "https://vendor.example/breakfast/web/terms.php";
    public readonly static string PrivacyPolicyUrl = "https://vendor.example/breakfast/web/privacy.php";
    /// <summary>
    /// Built on every read from HttpServer.Instance.httpPort, so HttpServer.Instance must exist
    /// before this is read.
    /// </summary>
    public static string LicenseUrl
    { 
        get 
        {
            return $"http://localhost:{HttpServer.Instance.httpPort}/licenses/";
        }
    }

    /// <summary>
    /// Path.Combine joins the three parts, giving the streaming assets path followed by
    /// Licenses/index.html.
    /// </summary>
    public static string LicenseUrlLocal
    {
        get
        {
            return System.IO.Path.Combine(Application.streamingAssetsPath, "Licenses/", "index.html");
        }
    }

    /// <summary>
    /// Looked up in the current language on every read rather than cached.
    /// </summary>
    public static string CameraPermissionErrorMessage
    {
        get
        {
            return LanguageHelper.GetDialogString("WebCameraErrorWin");
        }
    }

    /// <summary>
    /// Dialog that IsShowingModalDialog treats as open. Each Show method sets it after the dialog
    /// is built, and the dialog's close action sets it back to null.
    /// </summary>
    static GameObject ModalDialogObject = null;
    /// <summary>
    /// Set by ShowLoadingIndicator and cleared by the action it returns.
    /// </summary>
    static GameObject LoadingIndicatorObject = null;
    /// <summary>
    /// Last page and tab of the media selector. Both start at 1, are overwritten from each
    /// MediaSelectorResult, and are passed to the next open so the selector reopens where it was
    /// left.
    /// </summary>
    public static int MediaSelectorPage = 1;
    public static int MediaSelectorTab = 1;

    /// <summary>
    /// Unity's == reports a destroyed object as null, so a destroyed dialog also counts as not
    /// showing, and so does an inactive one.
    /// </summary>
    public static bool IsShowingModalDialog()
    {
        return ModalDialogObject != null && ModalDialogObject.activeSelf;
    }

    /// <summary>
    /// Returns false while a dialog is open so that shortcuts do not act on the editor behind it.
    /// Input.GetKeyDown is true only in the frame the key goes down.
    /// </summary>
    public static bool GetKeyDownWhenDialogNotOpen(KeyCode keycode)
    {
        if (AppDialog.IsShowingModalDialog()) return false;
        return Input.GetKeyDown(keycode);
    }

    public static bool GetKeyUpWhenDialogNotOpen(KeyCode keycode)
    {
        if (AppDialog.IsShowingModalDialog()) return false;
        return Input.GetKeyUp(keycode);
    }

    /// <summary>
    /// Found by name on every access. GameObject.Find returns null when no active object has that
    /// name, so .transform then throws.
    /// </summary>
    private static Transform canvas
    {
        get
        {
            return GameObject.Find("EditorCanvas").transform;
        }
    }
    /// <summary>
    /// Black at 20% opacity.
    /// </summary>
    private readonly static Color modalBackgroundColor = new Color(0, 0, 0, 0.2f);

    /// <summary>
    /// Returns the action that removes the indicator, and the caller must invoke it.
    /// ModalDialogObject is not set here, so IsShowingModalDialog and the key helpers are not
    /// affected by this indicator.
    /// </summary>
    public static System.Action ShowLoadingIndicator()
    {
        var go = EventSystem.current.currentSelectedGameObject;

        // The background is opened before the prefab is instantiated. Instantiate with a parent
        // appends the dialog as the canvas's last child, and UI draws a later sibling over earlier
        // ones.
        int index = openModalBackground(canvas, modalBackgroundColor);
        var indicator = Resources.Load("Dialogs/LoadingIndicator") as GameObject;
        var dialog = GameObject.Instantiate(indicator, canvas);


        AppDialog.LoadingIndicatorObject = dialog;
        return () =>
        {
            // index identifies this particular background to ModalHelper.Close.
            ModalHelper.Close(index);
            GameObject.Destroy(dialog);
            AppDialog.LoadingIndicatorObject = null;
        };
    }

    public static void ShowAboutDialog()
    {
        var go = EventSystem.current.currentSelectedGameObject;

        int index = openModalBackground(canvas, modalBackgroundColor);
        var about = Resources.Load("Dialogs/AboutDialog") as GameObject;
        var aboutDialog = GameObject.Instantiate(about, canvas);

        // AddActionAll is called twice. One action closes this dialog's background by index, and
        // the other clears ModalDialogObject.
        var manager = aboutDialog.GetComponent<DialogManager>();
        manager.AddActionAll(
            () =>
            {
                UIWidgets.ModalHelper.Close(index);
            });

        manager.AddActionAll(() =>
        {
            ModalDialogObject = null;
        });

        // Assigned only after the actions are wired.
        ModalDialogObject = aboutDialog;
    }



    public static void ShowGenericErrorDialog(string message)
    {
        var go = EventSystem.current.currentSelectedGameObject;

        int index = openModalBackground(canvas, modalBackgroundColor);
        var error = Resources.Load("Dialogs/GenericErrorDialog") as GameObject;
        var errorDialog = GameObject.Instantiate(error, canvas);

        var manager = errorDialog.GetComponent<DialogManager>();
        manager.AddActionAll(
            () =>
            {
                UIWidgets.ModalHelper.Close(index);
            });

        manager.AddActionAll(() =>
        {
            ModalDialogObject = null;
        });
        // Label 0 is the message body. The layout is rebuilt at once so the new text's size is
        // applied in this frame before UpdateLabelAlignment runs.
        manager.SetLabel(0, message);
        LayoutRebuilder.ForceRebuildLayoutImmediate(errorDialog.GetComponent<RectTransform>());
        manager.UpdateLabelAlignment(0);
        ModalDialogObject = errorDialog;
    }

    public static void ShowDuplicatedNotebookErrorDialog(string title)
    {
        // The localized text is a format string with the title as {0}. If that text has no {0},
        // the title does not appear.
        ShowGenericErrorDialog(string.Format(LanguageHelper.GetDialogString("DuplicatedNotebook"), title));
    }

    public static void ShowDuplicatedPageErrorDialog(string title)
    {
        ShowGenericErrorDialog(string.Format(LanguageHelper.GetDialogString("DuplicatedPage"), title));
    }

    /// <summary>
    /// Label 0 holds the message, so button labels are shifted by one: action 0 goes with label 1
    /// (Cancel) and action 1 with label 2 (Delete). Only the cancel action restores the previously
    /// selected object.
    /// </summary>
    public static void ShowDeleteWarnDialog(string label, Action onDelete)
    {
        // Captured before the dialog can take the selection, so that cancelling can return focus
        // to it.
        var currentSelected = EventSystem.current.currentSelectedGameObject;

        int index = openModalBackground(canvas, modalBackgroundColor);
        var warn = Resources.Load("Dialogs/DeleteWarnDialog") as GameObject;
        var warnDialog = GameObject.Instantiate(warn, canvas);

        var manager = warnDialog.GetComponent<DialogManager>();
        manager.AddActionAll(
            () =>
            {
                UIWidgets.ModalHelper.Close(index);
            });

        manager.AddActionAll(() =>
        {
            ModalDialogObject = null;
        });

        manager.AddAction(0, () =>
        {
            EventSystem.current.SetSelectedGameObject(currentSelected);
        });

        manager.AddAction(1, onDelete);

        manager.SetLabel(0, label);
        manager.SetLabel(1, LanguageHelper.GetDialogString("CancelButton"));
        manager.SetLabel(2, LanguageHelper.GetDialogString("DeleteButton"));
        LayoutRebuilder.ForceRebuildLayoutImmediate(warnDialog.GetComponent<RectTransform>());
        manager.UpdateLabelAlignment(0);
        ModalDialogObject = warnDialog;
    }

    public static void ShowSaveWarnDialog(string label, Action onSave, Action onCancel, Action onDontSave)
    {
        var currentSelected = EventSystem.current.currentSelectedGameObject;

        int index = openModalBackground(canvas, modalBackgroundColor);
        var warn = Resources.Load("Dialogs/SaveWarnDialog") as GameObject;
        var warnDialog = GameObject.Instantiate(warn, canvas);

        var manager = warnDialog.GetComponent<DialogManager>();
        manager.AddActionAll(
            () =>
            {
                UIWidgets.ModalHelper.Close(index);
            });

        manager.AddActionAll(() =>
        {
            ModalDialogObject = null;
        });

        // The mapping is shifted by one as well: action 0 is Don't Save (label 1), action 1 is
        // Cancel (label 2) and action 2 is Save (label 3).
        manager.AddAction(0, onDontSave);
        manager.AddAction(1, onCancel);
        manager.AddAction(2, onSave);

        // Registered after onCancel on the same index, so cancelling runs the caller's action and
        // also restores the selection.
        manager.AddAction(1, () =>
        {
            EventSystem.current.SetSelectedGameObject(currentSelected);
        });

        manager.SetLabel(0, label);
        manager.SetLabel(1, LanguageHelper.GetDialogString("NotSaveButton"));
        manager.SetLabel(2, LanguageHelper.GetDialogString("CancelButton"));
        manager.SetLabel(3, LanguageHelper.GetDialogString("SaveButton"));
        LayoutRebuilder.ForceRebuildLayoutImmediate(warnDialog.GetComponent<RectTransform>());
        manager.UpdateLabelAlignment(0);
        ModalDialogObject = warnDialog;
    }

    public static void ShowHTMLExportDialog(Action onCancel, Action onBase64, Action onStandard)
    {
        var currentSelected = EventSystem.current.currentSelectedGameObject;

        int index = openModalBackground(canvas, modalBackgroundColor);
        var export = Resources.Load("Dialogs/HTMLExport") as GameObject;
        var exportDialog = GameObject.Instantiate(export, canvas);

        var manager = exportDialog.GetComponent<HTMLExportDialogManager>();
        manager.AddActionAll(
            () =>
            {
                UIWidgets.ModalHelper.Close(index);
            });

        manager.AddActionAll(() =>
        {
            ModalDialogObject = null;
        });

        // Action i goes with label i+1: Cancel, Base64 and Standard. Label 4 is the text of the
        // element-number toggle, not a button.
        manager.AddAction(0, onCancel);
        manager.AddAction(1, onBase64);
        manager.AddAction(2, onStandard);

        // This selection restore is attached to action 1, the Base64 export choice.
        manager.AddAction(1, () =>
        {
            EventSystem.current.SetSelectedGameObject(currentSelected);
        });

        manager.SetLabel(0, LanguageHelper.GetDialogString("ExportHtmlMessage"));
        manager.SetLabel(1, LanguageHelper.GetDialogString("CancelButton"));
        manager.SetLabel(2, LanguageHelper.GetDialogString("ExportHtmlBase64Button"));
        manager.SetLabel(3, LanguageHelper.GetDialogString("ExportHtmlStandardButton"));
        manager.SetLabel(4, LanguageHelper.GetDialogString("ExportHtmlElementNumberToggle"));
        LayoutRebuilder.ForceRebuildLayoutImmediate(exportDialog.GetComponent<RectTransform>());
        manager.UpdateLabelAlignment(0);
        ModalDialogObject = exportDialog;
    }

    public static void ShowCloudLoginDialog(Action<CloudLoginResult> onComplete)
    {
        var canvas = GameObject.Find("EditorCanvas").transform;

        // Opens the same kind of background as openModalBackground, calling ModalHelper directly.
        int index = ModalHelper.Open(canvas, null, modalBackgroundColor, null);
        var go = Resources.Load("Dialogs/CloudLoginDialog") as GameObject;
        var godialog = GameObject.Instantiate(go, canvas);

        // The background is closed and ModalDialogObject cleared before the caller sees the
        // result. This method does not destroy the dialog object.
        godialog.GetComponent<CloudLoginDialog>().OnComplete += (CloudLoginResult result) =>
        {
            ModalHelper.Close(index);
            ModalDialogObject = null;
            onComplete(result);
        };

        LayoutRebuilder.ForceRebuildLayoutImmediate(godialog.GetComponent<RectTransform>());
        ModalDialogObject = godialog;
    }

    public static async UniTask<CloudLoginResult> ShowCloudLoginDialogAsync()
    {
        CloudLoginResult result = null;
        bool isCompleted = false;

        ShowCloudLoginDialog((CloudLoginResult loginResult) =>
        {
            result = loginResult;
            isCompleted = true;
        });

        // No token is passed, so the wait ends only when the dialog's OnComplete fires.
        await UniTask.WaitUntil(() => isCompleted);

        return result;
    }

    /// <summary>
    /// Pairs the two closures made by ShowProgressIndicator. The private setters mean only the
    /// constructor assigns them.
    /// </summary>
    public class ProgressIndicator
    {
        public Action<float> UpdateProgress { get; private set; }
        public Action CloseIndicator { get; private set; }

        public ProgressIndicator(Action<float> updateProgress, Action closeIndicator)
        {
            UpdateProgress = updateProgress;
            CloseIndicator = closeIndicator;
        }
    }

    /// <summary>
    /// The type defaults to Percentage. UpdateProgress writes straight to the slider, so the range
    /// of useful values is whatever that slider's minimum and maximum are.
    /// </summary>
    public static ProgressIndicator ShowProgressIndicator(string message, ProgressIndicatorController.ProgressIndicatorType type = ProgressIndicatorController.ProgressIndicatorType.Percentage)
    {
        Debug.Log("Show progress.");
        var go = EventSystem.current.currentSelectedGameObject;

        int index = openModalBackground(canvas, modalBackgroundColor);
        var indicator = Resources.Load("Dialogs/ProgressIndicator") as GameObject;
        var indicatorObject = GameObject.Instantiate(indicator, canvas);

        var controller = indicatorObject.GetComponent<ProgressIndicatorController>();
        controller.SetIndicatorType(type);
        controller.TextRef.text = message;

        // Rebuilt after the message text is set, so the layout fits the new text.
        controller.RebuildLayout();

        ModalDialogObject = indicatorObject;
        return new ProgressIndicator(
            (float value) =>
            {
                controller.SliderRef.value = value;
            },
            () =>
            {
                UIWidgets.ModalHelper.Close(index);
                ModalDialogObject = null;
                GameObject.Destroy(indicatorObject);
            }
        );
    }

    static void ShowPDFImportDialog(PDFDocument document, Action onCancel, Action<PDFImportSettings> onSelectPage, PDFDialogManager.Mode mode = PDFDialogManager.Mode.Full)
    {
        // When document is null nothing opens and neither callback ever runs.
        if (document == null)
        {
            Debug.LogError("[AppDialog] PDFDocument is null.");
            return;
        }

        var currentSelected = EventSystem.current.currentSelectedGameObject;

        int index = openModalBackground(canvas, modalBackgroundColor);
        var pdfImport = Resources.Load("Dialogs/PDFImport") as GameObject;
        var pdfImportDialog = GameObject.Instantiate(pdfImport, canvas);

        var dialogManager = pdfImportDialog.GetComponent<PDFDialogManager>();

        // Shared by the cancel action and by the manager through CloseDialog. It is the only path
        // that destroys this dialog.
        Action close = () =>
        {
            ModalHelper.Close(index);
            ModalDialogObject = null;
            GameObject.Destroy(dialogManager.gameObject);
        };

        dialogManager.AddAction(0, () =>
        {
            onCancel();
            close();
        });

        dialogManager.CloseDialog = close;

        // Action 1 only forwards the settings and does not close the dialog. Closing after a page
        // is chosen depends on CloseDialog being called.
        dialogManager.AddAction(1, (PDFImportSettings settings) =>
        {
            onSelectPage(settings);
        });

        dialogManager.AddAction(1, () =>
        {
            EventSystem.current.SetSelectedGameObject(currentSelected);
        });

        dialogManager.SetDocument(document, mode: mode);
        LayoutRebuilder.ForceRebuildLayoutImmediate(pdfImportDialog.GetComponent<RectTransform>());
        dialogManager.UpdateLabelAlignment(0);
        ModalDialogObject = pdfImportDialog;
    }

    public static async UniTask<PDFImportSettings> ShowPDFImportDialogAsync(PDFDocument document, PDFDialogManager.Mode mode = PDFDialogManager.Mode.Full, CancellationToken token = default)
    {
        // Cancel sets both flags, and a page choice sets only isCompleted.
        bool isCompleted = false;
        bool isCanceled = false;
        PDFImportSettings settings = null;

        Action onCancel = () =>
        {
            isCanceled = true;
            isCompleted = true;
        };

        Action<PDFImportSettings> onSelectPage = (PDFImportSettings s) =>
        {
            settings = s;
            isCompleted = true;
        };

        ShowPDFImportDialog(document, onCancel, onSelectPage, mode);

        // If the token is cancelled, WaitUntil throws OperationCanceledException out of this
        // method.
        await UniTask.WaitUntil(() => isCompleted, cancellationToken: token);

        if (isCanceled) throw new OperationCanceledException();

        // Reached when the selection action was given null settings.
        if (settings == null) throw new Exception("[AppDialog] Failed to import PDF.");

        return settings;
    }

    public static void ShowMediaSelectorDialog(MediaSelectorDialog.MediaType mediaType, Action<MediaSelectorResult> onComplete, Element element = null)
    {
        int index = openModalBackground(canvas, modalBackgroundColor);
        var mediaSelector = Resources.Load("Dialogs/MediaSelectorDialog") as GameObject;
        var godialog = GameObject.Instantiate(mediaSelector, canvas);

        // The static page and tab are updated before onComplete runs, so a caller that reopens the
        // selector from its callback already gets the new position.
        Action<MediaSelectorResult> onCompleteWrapper = (MediaSelectorResult result) =>
        {
            ModalHelper.Close(index);
            ModalDialogObject = null;
            MediaSelectorPage = result.LatestPage;
            MediaSelectorTab = result.LatestTab;
            onComplete(result);
        };

        // The tab is passed before the page, which is the reverse of the field order above.
        godialog.GetComponent<MediaSelectorDialog>().show(mediaType, MediaSelectorTab, MediaSelectorPage, onCompleteWrapper, element);
        LayoutRebuilder.ForceRebuildLayoutImmediate(godialog.GetComponent<RectTransform>());
        ModalDialogObject = godialog;
    }

    public static async UniTask<MediaSelectorResult> ShowMediaSelectorDialogAsync(MediaSelectorDialog.MediaType mediaType, Element element = null)
    {
        // Unity objects can only be created on the main thread, and this method may be awaited
        // from elsewhere.
        await UniTask.SwitchToMainThread();

        MediaSelectorResult result = null;
        bool isCompleted = false;

        Action<MediaSelectorResult> onCompleteWrapper = (MediaSelectorResult r) =>
        {
            result = r;
            isCompleted = true;
        };

        ShowMediaSelectorDialog(mediaType, onCompleteWrapper, element);

        await UniTask.WaitUntil(() => isCompleted);

        return result;
    }

    public static void ShowSettingDialog(Action<SettingResult> onComplete)
    {
        var canvas = GameObject.Find("EditorCanvas").transform;

        int index = ModalHelper.Open(canvas, null, modalBackgroundColor, null);
        var settingDialog = Resources.Load("Dialogs/SettingDialog") as GameObject;
        var settingDialogObject = GameObject.Instantiate(settingDialog, canvas);

        LayoutRebuilder.ForceRebuildLayoutImmediate(settingDialogObject.GetComponent<RectTransform>());

        // Assigned before show is called, unlike the other dialogs.
        ModalDialogObject = settingDialogObject;
        settingDialogObject.GetComponent<SettingsDialog>().show((result) =>
        {
            ModalHelper.Close(index);
            ModalDialogObject = null;

            // FpsSavingManager is touched only when the energy-save setting changed. Otherwise the
            // callback just closes the background.
            if (result.IsEnergySaveChanged)
            {
                FpsSavingManager.Instance.IsActive = true;
            }
        });
    }

    /// <summary>
    /// 更新通知ダイアログを表示
    /// </summary>
    /// <param name="version">バージョン番号</param>
    /// <param name="description">更新内容の説明文</param>
    /// <param name="onComplete">閉じた際のアクション</param>
    /// <returns>ダイアログオブジェクトマネージャ</returns>
    public static UpdateNotificationDialogManager ShowUpdateNotificationDialog(string version, string description, Action onComplete = null)
    {
        int index = openModalBackground(canvas, modalBackgroundColor);
        var go = UnityEngine.Object.Instantiate(Resources.Load<GameObject>("Dialogs/UpdateNotificationDialog"), canvas);

        var manager = go.GetComponent<UpdateNotificationDialogManager>();
        manager.SetLabel(0, string.Format(UpdateNotificationDialogManager.DetailsOfUpdateText, version));
        manager.SetVersion(version);
        manager.SetContentText(description);

        // Used both for every manager action and for the close button. It closes the background,
        // destroys the dialog object, clears the open dialog and only then calls onComplete.
        Action closeAction = () =>
        {
            ModalHelper.Close(index);
            UnityEngine.Object.Destroy(manager.gameObject);
            ModalDialogObject = null;
            onComplete?.Invoke();
        };

        manager.AddActionAll(closeAction);

        manager.CloseButtonRef.onClick.AddListener(() =>
        {
            closeAction();
        });

        LayoutRebuilder.ForceRebuildLayoutImmediate(manager.GetComponent<RectTransform>());
        ModalDialogObject = go;

        return manager;
    }

    /// <summary>
    /// 最新版ダイアログを表示
    /// </summary>
    public static void ShowLatestVersionDialog(string version, Action onComplete = null)
    {
        int index = openModalBackground(canvas, modalBackgroundColor);
        var go = UnityEngine.Object.Instantiate(Resources.Load<GameObject>("Dialogs/VersionDialog"), canvas);

        var manager = go.GetComponent<DialogManager>();

        // Rich text for TextMeshPro. For example, version 2.1.0 becomes "Version :<size=150%>
        // <b>2.1.0</b>", so the number is shown bold at 150% size.
        string text = "Version :<size=150%> <b>{0}</b>";
        manager.SetLabel(0, string.Format(text, version));

        // Only action 0 is wired, and it is the only way this dialog closes.
        manager.AddAction(0, () =>
        {
            ModalHelper.Close(index);
            ModalDialogObject = null;
            UnityEngine.Object.Destroy(manager.gameObject);
            onComplete?.Invoke();
        });

        LayoutRebuilder.ForceRebuildLayoutImmediate(manager.GetComponent<RectTransform>());
        ModalDialogObject = go;
    }

    public static void ShowGenericDialog(string title, string message, string cancelLabel, string okLabel, Action onPressCancel, Action onPressOK, Action onComplete)
    {
        var go = EventSystem.current.currentSelectedGameObject;

        int index = openModalBackground(canvas, modalBackgroundColor);
        var dialog = Resources.Load("Dialogs/GenericDialog") as GameObject;
        var errorDialog = UnityEngine.Object.Instantiate(dialog, canvas);

        var manager = errorDialog.GetComponent<DialogManager>();
        // onComplete runs first, then the background is closed and the dialog destroyed. This
        // happens for either button.
        manager.AddActionAll(
            () =>
            {
                onComplete?.Invoke();
                UIWidgets.ModalHelper.Close(index);
                UnityEngine.Object.Destroy(errorDialog);
                ModalDialogObject = null;
            });

        // Action 0 is cancel and action 1 is OK. Labels 0 and 1 are the title and message, so the
        // button texts come from the prefab.
        manager.AddAction(0, onPressCancel);
        manager.AddAction(1, onPressOK);
        manager.SetLabel(0, title);
        manager.SetLabel(1, message);
        LayoutRebuilder.ForceRebuildLayoutImmediate(errorDialog.GetComponent<RectTransform>());
        manager.UpdateLabelAlignment(0);
        ModalDialogObject = errorDialog;
    }


    public static void ShowUserReportDialog(Action<string> onSubmit, Action onCancel, Action onComplete)
    {

        int index = openModalBackground(canvas, modalBackgroundColor);
        var dialog = Resources.Load("Dialogs/UserReportDialog") as GameObject;
        var errorDialog = UnityEngine.Object.Instantiate(dialog, canvas);

        // Labels 0 and 1 are the button texts here, because this dialog has no message label.
        var manager = errorDialog.GetComponent<UserReportDialogManager>();
        manager.AddActionAll(
            () =>
            {
                // This action closes the background and destroys the dialog, then calls onComplete
                // last.
                UIWidgets.ModalHelper.Close(index);
                UnityEngine.Object.Destroy(errorDialog);
                ModalDialogObject = null;
                onComplete?.Invoke();
            });

        manager.AddAction(0, onCancel);
        // onSubmit receives the entered text as a string.
        manager.AddAction(1, onSubmit);
        manager.SetLabel(0, LanguageHelper.GetDialogString("CancelButton"));
        manager.SetLabel(1, LanguageHelper.GetDialogString("SubmitButton"));
        LayoutRebuilder.ForceRebuildLayoutImmediate(errorDialog.GetComponent<RectTransform>());
        ModalDialogObject = errorDialog;

    }

    public static async UniTask<string> ShowUserReportDialogAsync()
    {
        bool isComplete = false;
        bool isCancelled = false;
        // Stays empty when the submit action never runs.
        var contentText = string.Empty;

        Action<string> onSubmit = (text) =>
        {
            contentText = text;
        };

        Action onComplete = () =>
        {
            isComplete = true;
        };

        Action onCancel = () =>
        {
            isCancelled = true;
        };

        ShowUserReportDialog(onSubmit, onCancel, onComplete);

        // The flag is checked on a later frame. If onCancel runs in the same click as the
        // completion action, isCancelled is already set when the wait resumes.
        await UniTask.WaitUntil(() => isComplete);

        if (isCancelled) throw new OperationCanceledException();

        return contentText;
    }


    public static void ShowCloudUploadDialog(string bfFileName, Notebook notebook, Page page, Action onComplete = null)
    {
        int index = openModalBackground(canvas, modalBackgroundColor);
        var go = Resources.Load("Dialogs/UploadDialog") as GameObject;
        var cloudUploadDialogObject = GameObject.Instantiate(go, canvas);

        var cloudUploadDialogManager = cloudUploadDialogObject.GetComponent<CloudUploadDialogManager>();

        // The document info gets a new GUID on every open and a timestamp in local time. The
        // titles are taken from the notebook and page content, and the cover image from the page.
        CloudDocumentInfo documentInfo = new CloudDocumentInfo(
            Guid.NewGuid().ToString(),
            true,
            DateTime.Now,
            bfFileName,
            notebook.Content.title,
            page.Content.title,
            string.Empty,
            page.Content.coverImageData);

        cloudUploadDialogManager.SetDocumentInfo(documentInfo, page);

        Action closeAction = () =>
        {
            ModalHelper.Close(index);
            ModalDialogObject = null;
            onComplete?.Invoke();
        };

        // The background is closed only when the upload manager raises OnClose.
        cloudUploadDialogManager.OnClose += closeAction;

        LayoutRebuilder.ForceRebuildLayoutImmediate(cloudUploadDialogObject.GetComponent<RectTransform>());
        ModalDialogObject = cloudUploadDialogObject;
    }

    public static async UniTask ShowCloudUploadDialogAsync(string bfFileName, Notebook notebook, Page page)
    {
        // Login is shown first when no user is signed in. If login fails, the method returns
        // normally without opening the upload dialog and without throwing.
        if (!CloudAuth.IsUserAuthenticated)
        {
            CloudLoginResult result = await AppDialog.ShowCloudLoginDialogAsync();

            if (!result.IsSucceeded)
            {
                return;
            }
        }

        bool isComplete = false;

        Action onComplete = () =>
        {
            isComplete = true;
        };

        ShowCloudUploadDialog(bfFileName, notebook, page, onComplete);

        // Completes when the upload dialog raises OnClose.
        await UniTask.WaitUntil(() => isComplete);
    }

    /// <summary>
    /// Opens a background of the given color under transform and returns the index that
    /// ModalHelper.Close needs later.
    /// </summary>
    static int openModalBackground(Transform transform, Color color)
    {
        return ModalHelper.Open(
            transform,
            null,
            color,
            null);
    }



    public static void ShowRuntimeError()
    {

        var canvas = GameObject.Find("EditorCanvas").transform;
        // The returned index is not kept, and no close action is wired in this method.
        UIWidgets.ModalHelper.Open(
            canvas,
            null,
            modalBackgroundColor,
            null);
        var error = Resources.Load("Dialogs/RuntimeErrorDialog") as GameObject;
        var errorDialog = GameObject.Instantiate(error, canvas);
        LayoutRebuilder.ForceRebuildLayoutImmediate(errorDialog.GetComponent<RectTransform>());
        ModalDialogObject = errorDialog;
    }

    public static void _ShowRuntimeTest()
    {
        // Shows the runtime error dialog with no other setup.
        AppDialog.ShowRuntimeError();
    }

}
