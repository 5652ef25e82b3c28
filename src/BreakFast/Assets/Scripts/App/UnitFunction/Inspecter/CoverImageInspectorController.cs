/*
 * Lets the user view, replace and export a cover image shown next to its title text. A new image
 * comes either from a file picked in an open panel or from the media selector dialog. In both
 * cases the bytes are decoded into a sprite, passed with the raw bytes to OnChangeImage listeners,
 * and then displayed. Export reads the stored cover bytes of the notebook or page that the main
 * controller currently focuses, detects JPEG or PNG from the leading bytes, and writes them to a
 * path chosen in a save panel.
 */
using System;
using BreakFast;
using BreakFast.IO;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class CoverImageInspectorController : MonoBehaviour {
    public Image        ImageRef;
    public ImageAspectFit AspectFitRef;

    /// <summary>
    /// Raised with the source bytes and the decoded sprite before the sprite is displayed, so
    /// listeners can store the image data.
    /// </summary>
    public Action<byte[], Sprite> OnChangeImage;

    /// <summary>
    /// Forwards to the title text area's focus callback, so TitleTextRef must be assigned before
    /// this property is read or set.
    /// </summary>
    public Action<bool> OnFocusChanged {
        get { return TitleTextRef.OnFocusChanged; }
        set { TitleTextRef.OnFocusChanged = value; }
    }

    public InspectorTextArea TitleTextRef;

    public Button Exportbutton;

    private MainController _mainControllerRef;

    void Start() {
        Exportbutton.onClick.AddListener(OnButtonPress_ExportImage);

        // Looked up by object name once in Start; the export handler reads the focus and selection
        // state from it.
        _mainControllerRef = GameObject.Find("MainController").GetComponent<MainController>();
    }

    void Update() {
        // Re-evaluated every frame, so the button enables as soon as a sprite is shown and
        // disables when it is cleared.
        Exportbutton.interactable = ImageRef.sprite != null;
    }

    public void SetImage(Sprite sprite) {
        ImageRef.sprite = sprite;
        // Refits the aspect and rebuilds the parent layout at once, so the new image's size takes
        // effect in the same frame.
        AspectFitRef.UpdateFitting();
        LayoutRebuilder.ForceRebuildLayoutImmediate(ImageRef.rectTransform.parent as RectTransform);
    }

    public void SetTitle(string title) {
        // A null title leaves the current text unchanged, while an empty string clears it.
        if (title != null) { TitleTextRef.text = title; }
    }

    public string Title {
        get { return TitleTextRef.text; }
    }

    public void OnSelectedImport() {
        FileBrowser.OpenFilePanel(
            "Open Image",
            null,
            File.ImageExts,
            null,
            (canceled, filePath) => {
                if (canceled) { return; }

                try {
                    var bytes = System.IO.File.ReadAllBytes(filePath);
                    // The loaded texture object is disposed at the end of this block, after the
                    // sprite has been made from it and assigned.
                    using (var texture = File.LoadImage(bytes)) {
                        var sprite = texture.ToSprite(true);

                        // Listeners run before the image is shown; if one of them throws, the
                        // catch below reports it and the sprite is not displayed.
                        OnChangeImage?.Invoke(bytes, sprite);

                        ImageRef.sprite = sprite;
                    }
                }
                catch (Exception e) {
                    Debug.LogException(e);
                    AppDialog.ShowGenericErrorDialog(LanguageHelper.GetLoadErrorString("ImageErrorFile"));
                    return;
                }
            });
    }

    public void OnSelectedMediaSelector() {
        AppDialog.ShowMediaSelectorDialog(MediaSelectorDialog.MediaType.CoverImage, result => {
                                              // A cancelled selection leaves the current image
                                              // untouched.
                                              if (result.IsSelected) {
                                                  using (var texture = File.LoadImage(result.ImageByte)) {
                                                      var sprite = texture.ToSprite(true);
                                                      OnChangeImage?.Invoke(result.ImageByte, sprite);

                                                      ImageRef.sprite = sprite;
                                                  }
                                              }
                                          }, null);
    }

    public void OnButtonPress_ExportImage() {
        byte[] bytes;
        // Both indices are read up front, but in the Notebook case only noteNum is used.
        var    noteNum = _mainControllerRef.NotebookViewRef.SelectedIndex;
        var    pageNum = _mainControllerRef.PageViewRef.SelectedIndex;
        var    doc     = _mainControllerRef.CurrentDocumentContext.CurrentDocument;

        string filename;

        // Only Notebook and Page focus have a cover image to export; any other focus logs and
        // returns without showing a dialog.
        switch (_mainControllerRef.FocusContext) {
            case MacroFocusState.Notebook:
                bytes    = doc.Notebooks[noteNum].Content.coverImageData;
                // For example, a notebook titled "Trip" gives "note_Trip_coverimage" before
                // invalid characters are stripped.
                filename = "note_" + doc.Notebooks[noteNum].Content.title + "_coverimage";
                break;
            case MacroFocusState.Page:
                bytes    = doc.Notebooks[noteNum].Content.pages[pageNum].Content.coverImageData;
                filename = "page_" + doc.Notebooks[noteNum].Content.pages[pageNum].Content.title + "_coverimage";
                break;
            default:
                Debug.Log("[CoverImageInspector] Cannot Invoke Export. Current: " + _mainControllerRef.FocusContext);
                return;
        }

        // Empty cover data means no image has been set, so no save panel is opened.
        if (bytes.Length == 0) {
            Debug.Log("[CoverImageInspector] CoverImage is empty.");
            return;
        }

        filename = ValidFileName(filename);

        string extension;

        // The extension comes from the file signature: FF D8 marks JPEG, and 89 followed by the
        // ASCII letters "PNG" marks PNG. Any other data is not exported.
        if (bytes[0] == 0xFF & bytes[1] == 0xD8) {
            Debug.Log("JPG File");
            extension = "jpg";
        }
        else if (bytes[0] == 0x89 & bytes[1] == 0x50 & bytes[2] == 0x4E & bytes[3] == 0x47) {
            Debug.Log("PNG File");
            extension = "png";
        }
        else {
            Debug.Log("Unknown File");
            return;
        }

        // The save panel offers only the extension that matches the detected format.
        FileBrowser.SaveFilePanel(
            "Save Image",
            null,
            filename,
            new[] {extension},
            null,
            (canceled, s) => {
                if (canceled) {
                    Debug.Log("File Browser canceled.");
                    return;
                }

                try {
                    // Writes the captured bytes unchanged, so the saved file is an exact copy of
                    // the stored cover data.
                    System.IO.File.WriteAllBytes(s, bytes);
                }
                catch (Exception exception) {
                    Debug.LogException(exception);
                    AppDialog.ShowGenericErrorDialog(LanguageHelper.GetDialogString("FailedSaveErrorMessage"));
                }
            });
    }

    /// <summary>
    /// Removes every character the platform rejects in file names. For example, where '/' and ':'
    /// are invalid, "page_A/B:C_coverimage" becomes "page_ABC_coverimage".
    /// </summary>
    private static string ValidFileName(string s) {
        var ret     = s;
        var invalid = System.IO.Path.GetInvalidFileNameChars();
        var str     = "";

        foreach (var c in invalid) {
            str = c.ToString();
            ret = ret.Replace(str, "");
        }

        return ret;
    }
}
