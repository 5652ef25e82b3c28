/*
 * Singleton home screen that lists recent documents and bundled sample documents in two tabs, and
 * hides itself when a document is opened, selected or focused. Awake wires the tab toggles, scans
 * StreamingAssets for samples, builds the recent list from FileHistoryManager and subscribes to
 * later history changes. Item clicks go to MainController.OpenFrom or InvokeNew, and each action
 * sends an event through CustomEvent. The recent and sample lists are rebuilt by destroying their
 * items and instantiating new ones.
 */
using BreakFast;
using NanoPlist;
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using System.Collections.ObjectModel;

public class HomeScreen : MonoBehaviour
{
    #region Inspector
    [SerializeField]
    List<Toggle> tabToggles = new List<Toggle>();
    [SerializeField]
    MainController mainController;
    [SerializeField]
    Button cloudLinkButton;
    [SerializeField]
    UpdateMessage updateMessage;
    [SerializeField]
    Image figureImage;
    [SerializeField]
    ScrollRect documentsScrollRect;

    [Header("Document")]
    [SerializeField]
    DocumentItem createNewDocument;
    [SerializeField]
    DocumentItem documentPrefab;
    [SerializeField]
    DocumentItem galleryDocumentPrefab;

    [Header("Tabs")]
    [SerializeField]
    RectTransform recentTabTransform;
    [SerializeField]
    RectTransform sampleGalleryTabTransform;
    #endregion
    ToggleManager<Tab> tabToggleManager;
    List<DocumentItem> documents = new List<DocumentItem>();
    List<DocumentItem> sampleDocuments = new List<DocumentItem>();

    /// <summary>
    /// Set by the first instance in Awake; the static accessors assume that Awake has already run.
    /// </summary>
    static HomeScreen instance;
    public static HomeScreen Instance { get { return instance; } }

    public static UpdateMessage UpdateMessage
    {
        get
        {
            return instance.updateMessage;
        }
    }

    public bool IsShowing
    {
        get
        {
            return gameObject.activeSelf;
        }
    }

    /// <summary>
    /// After this call, exactly one of the two tab containers is active.
    /// </summary>
    public void ShowTab(Tab tab)
    {
        recentTabTransform.gameObject.SetActive(tab == Tab.RecentFiles);
        sampleGalleryTabTransform.gameObject.SetActive(tab == Tab.SampleGallery);
    }

    /// <summary>
    /// Sends the view event on every show; Start sends it once more for a screen that begins
    /// active.
    /// </summary>
    public void ShowScreen()
    {
        gameObject.SetActive(true);
        CustomEvent.Send("home_view");
    }

    public void HideScreen()
    {
        gameObject.SetActive(false);
    }

    void onClickNewButton()
    {
        var documents = mainController.DocumentController.DocumentComponents;
        mainController.InvokeNew();
        CustomEvent.Send("home_recent_new");
    }

    void onClickCloudLinkButton()
    {
        Algorithm.SafeOpen(CloudConfig.Urls.Top);
        CustomEvent.Send("home_cloud_open");
    }

    /// <summary>
    /// Both click handlers open the path with the item's read-only flag; only the event name
    /// differs.
    /// </summary>
    void onClickRecentFiles(string path,bool isReadOnly)
    {
        mainController.OpenFrom(path,isReadOnly);
        CustomEvent.Send("home_recent_open",CustomEvent.FileName(path));
    }

    void onClickSampleFiles(string path,bool isReadOnly)
    {
        mainController.OpenFrom(path, isReadOnly);
        CustomEvent.Send("home_samples_open",CustomEvent.FileName(path));
    }

    /// <summary>
    /// Called once from Awake and again on each history change. Records whose file is gone are
    /// logged and skipped, so the illustration shows whenever no record exists on disk, even when
    /// the history is not empty.
    /// </summary>
    void onHistoryChanged(ReadOnlyCollection<FileHistoryManager.Record> records)
    {
        foreach (var doc in documents)
        {
            GameObject.Destroy(doc.gameObject);
        }
        documents.Clear();
        foreach (var record in records)
        {
            if (!File.Exists(record.filePath))
            {
                Debug.LogError($"[HomeScreen] Not Exist: {record.filePath}");
                continue;
            }
            DocumentItem newItem = GameObject.Instantiate(documentPrefab, recentTabTransform);
            newItem.SetDocumentPath(record.filePath);
            newItem.SetThumbnailImage(record.thumbnail);
            newItem.OnClickDocument += onClickRecentFiles;
            documents.Add(newItem);
        }

        figureImage.gameObject.SetActive(documents.Count < 1);
    }

    /// <summary>
    /// Looks for .bf files in StreamingAssets/SampleDocuments. A file whose thumbnail cannot be
    /// read still gets an item, just without a thumbnail. If listing the folder throws, the error
    /// is logged and the earlier items stay in place.
    /// </summary>
    void createSampleDocuments()
    {
        try
        {
            var files = Directory.GetFiles(Path.Combine(Application.streamingAssetsPath, "SampleDocuments/"),"*.bf");
            Debug.Log($"[HomeScreen] Find {files.Length} sample documents.");

            foreach (var doc in sampleDocuments)
            {
                GameObject.Destroy(doc.gameObject);
            }
            sampleDocuments.Clear();

            foreach (var path in files)
            {
                DocumentItem newItem = GameObject.Instantiate(galleryDocumentPrefab, sampleGalleryTabTransform);
                newItem.SetDocumentPath(path);
                try
                {
                    var data = File.ReadAllBytes(path);
                    // Reads the file as a binary plist and takes the thumbnail from it.
                    var document = Plist.ReadObjectBinary(data);
                    var thumbnail = DocumentSerialization.UnPackDocumentThumbnail(document);
                    newItem.SetThumbnailImage(thumbnail);
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
                newItem.OnClickDocument += onClickSampleFiles;
                // Sample documents always open read-only.
                newItem.IsReadOnly = true;
                sampleDocuments.Add(newItem);
            }
        }
        catch(Exception e)
        {
            Debug.LogException(e);
        }
    }


    /// <summary>
    /// A duplicate instance destroys itself and returns before any wiring, so subscriptions are
    /// made only once. The kept instance survives scene loads.
    /// </summary>
    private void Awake()
    {
        if (instance == null)
        {
            instance = this;
            DontDestroyOnLoad(gameObject);
        }
        else {
            Destroy(gameObject);
            return;
        }
        tabToggleManager = new ToggleManager<Tab>(tabToggles, new Tab[] { Tab.RecentFiles, Tab.SampleGallery });
        tabToggleManager.OnToggleSelected += ShowTab;
        tabToggleManager.Select(Tab.RecentFiles);
        createSampleDocuments();
        // Called after the samples are built so that the Recent Files tab shows, whether or not
        // Select raised the toggle event.
        ShowTab(Tab.RecentFiles);
        cloudLinkButton.onClick.AddListener(onClickCloudLinkButton);
        mainController.DocumentController.OnDocumentOpen += context => HideScreen();
        mainController.DocumentController.OnSelectedDocument += context => HideScreen();
        documentsScrollRect.scrollSensitivity = PlatformPreference.ScrollSensiticity;
        DocumentNode.OnFocus += HideScreen;

        createNewDocument.OnClickDocument += (path,_) => onClickNewButton();
        // Builds the current list before subscribing, so later changes reach the same handler.
        onHistoryChanged(FileHistoryManager.GetRecentRecords(FileHistoryManager.MaxHistoryCount));
        FileHistoryManager.OnHistoryChanged += onHistoryChanged;
    }

    void Start()
    {
        if (gameObject.activeSelf)
        {
            CustomEvent.Send("home_view");
        }
    }
    void Update()
    {
    }

    public enum Tab
    {
        RecentFiles,
        SampleGallery,
    }
}
