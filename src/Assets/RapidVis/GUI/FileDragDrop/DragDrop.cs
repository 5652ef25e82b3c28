/*
 * Bridges native file drag-and-drop into Unity through static state shared by one persistent
 * instance. SetActive and Update install or uninstall the native hook. While the hook is active,
 * Update pulls dropped files each frame and passes them to every registered region whose rectangle
 * contains the mouse. The latest dropped paths are kept for the status text built by GetLabelText.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class FileDropRegion
{
    /// <summary>
    /// Compared against Input.mousePosition, so the rectangle uses Unity's screen coordinates with
    /// the origin at the bottom left.
    /// </summary>
    public Rect ScreenRegion { get; set; }

    /// <summary>
    /// Starts as an empty handler so it can be called without a null check.
    /// </summary>
    public Action<string[]> OnDrop = (s) => { };
}

public class DragDrop : MonoBehaviour
{
    private static DragDrop instance = null;
    private static string _droppedFile = "";
    /// <summary>
    /// A set, so registering the same region instance twice has no effect; overlapping regions that
    /// contain the cursor each receive the same file array.
    /// </summary>
    private static HashSet<FileDropRegion> _regions = new HashSet<FileDropRegion>();
    private static bool _initializedFileDrop = false;
    private static bool _isActive = false;
    /// <summary>
    /// Limits the install-failure error to one log entry, even though Update retries the install
    /// every frame.
    /// </summary>
    private static bool _loggedfailure = false;

    public static void SetActive(bool active)
    {
        _isActive = active;
        if (_isActive == true)
        {
            Install();
        }
        else
        {
            Uninstall();
        }
    }

    public static void RegisterDropRegion(FileDropRegion dropRegion)
    {
        _regions.Add(dropRegion);
    }

    /// <summary>
    /// Runs the native install only until it first succeeds; after that it returns true at once. A
    /// failed or throwing install returns false and is tried again on the next call.
    /// </summary>
    public static bool Install()
    {
        if (_initializedFileDrop == false)
        {
            try
            {
                var code = NativePluginAPI.InstallFileDrop();
                if (code == true)
                {
                    _initializedFileDrop = true;
                }
                else
                {
                    if (_loggedfailure == false)
                    {
                        Debug.LogError($"[DragDrop] Failed to install DragDrop");
                        _loggedfailure = true;
                    }
                }
                return code;
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                return false;
            }
        }
        else
        {
            return true;
        }
    }

    public static void Uninstall()
    {
        if (_initializedFileDrop == true)
        {
            try
            {
                NativePluginAPI.UninstallFileDrop();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
            finally
            {
                // Cleared even when the native call throws, so a later Install always attempts a
                // fresh native install.
                _initializedFileDrop = false;
            }
        }
    }

    /// <summary>
    /// Builds a multi-line diagnostic text: the paths currently being dragged, or "no dragging",
    /// followed by the most recent dropped paths.
    /// </summary>
    public string GetLabelText()
    {
        var text = "";

        if (NativePluginAPI.HasFileDragging() == true)
        {
            var files = NativePluginAPI.GetFilesDragging();
            if (files.Length > 0)
            {
                text += $"-dragging-" + Environment.NewLine;
                foreach (var s in files)
                {
                    text += s + Environment.NewLine;
                }
            }
        }
        else
        {
            text += "no dragging" + Environment.NewLine;
        }

        text += $"-dropped file-" + Environment.NewLine;
        text += _droppedFile;
        return text;
    }

    private void ProcessDroppedFiles()
    {
        try
        {
            // Files dropped outside every region reach no handler, but they are still recorded in
            // _droppedFile below.
            var files = NativePluginAPI.PullFilesDropped();
            if (files.Length > 0)
            {
                foreach (var region in _regions)
                {
                    if (region.ScreenRegion.Contains(Input.mousePosition))
                    {
                        region.OnDrop(files);
                    }
                }
            }
            if (files.Length > 0)
            {
                _droppedFile = string.Join(Environment.NewLine, files);
            }
        }
        catch (Exception e)
        {
            // ドラッグ&ドロップで非テキストファイルを開いた際
            //  ArgumentException: Cannot Access "<Window Title>" (NULL). Please report a bug. FilePathsGetCurrentDragCount (type 0x10003)
            //  がスローされている模様
            Debug.LogException(e);
        }
    }

    /// <summary>
    /// Keeps a single instance across scene loads; a later duplicate destroys its own GameObject
    /// before it touches the shared state.
    /// </summary>
    private void Awake()
    {
        if (instance != null)
        {
            Destroy(this.gameObject);
            return;
        }
        instance = this;
        DontDestroyOnLoad(this.gameObject);

        _isActive = true;
    }

    // Start is called before the first frame update
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {
        if (_isActive == false)
        {
            Uninstall();
            return;
        }

        // Dropped files are only processed once the native hook is installed; a failed install
        // skips the rest of the frame.
        if (Install() == false)
        {
            return;
        }

        ProcessDroppedFiles();
    }

    private void OnEnable()
    {

    }

    private void OnDisable()
    {
        // Disabling the component removes the native hook; once the component is re-enabled while
        // active, Update reinstalls it on the next frame.
        Uninstall();
    }
}
