/*
 * Runs a paged picker dialog where the user chooses an image, video thumbnail or sound from one of
 * several sources, and returns the choice through a callback. The caller opens it with show, which
 * sets the media type, the starting tab and the starting page. The tab index picks the source: 1
 * gathers images already in the open document, 2 reads a bundled JSON list and 3 downloads a JSON
 * list. The media type picks the title key and the list path. Each source fills _currentMediaList
 * once, and paging only rebuilds the current page's cells from that cached list. Selecting or
 * cancelling builds a MediaSelectorResult that holds the last tab and page, invokes the callback
 * and destroys the dialog.
 */
using System;
using System.Linq;
using static BreakFast.IO.File;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace BreakFast
{
    public class MediaSelectorDialog : MonoBehaviour
    {
        [SerializeField] TMP_Text titleText;
        [SerializeField] ToggleGroup tabGroup;
        /// <summary>
        /// Indexed by tab number, the same index the source switch in Load and Reload uses.
        /// </summary>
        [SerializeField] Toggle[] tabToggle;
        [SerializeField] Transform LoadingCover;

        [SerializeField] Transform GridContent;
        [SerializeField] GameObject GridItemPrefab;
        [SerializeField] Button CloseButton;
        [SerializeField] Button SelectButton;
        [SerializeField] MediaSelectorPager MediaSelectorPager;
        
        MainController _mainController;
        /// <summary>
        /// Set in show and used to index the title and path arrays below, whichever tab is active.
        /// </summary>
        MediaType _currentMediaType;
        /// <summary>
        /// Tab 1 loads from the document, 2 from presets and 3 from the web; any other value loads
        /// nothing.
        /// </summary>
        int _currentTabIndex = 0;
        /// <summary>
        /// Null means the next load must fetch data. Non-null means only the grid is rebuilt from
        /// it.
        /// </summary>
        MediaList _currentMediaList = null;
        
        /// <summary>
        /// Indexed by (int)MediaType, so the order must follow the enum.
        /// </summary>
        readonly string[] _languageKeyName = new[] { "TitleCover", "TitleImage", "TitleVideo", "TitleSound" };
        /// <summary>
        /// Also indexed by MediaType; CoverImage and Image read the same preset file.
        /// </summary>
        readonly string[] _PresetPath = new[] { "Preset/preset_image.json", "Preset/preset_image.json", "Preset/preset_video.json", "Preset/preset_sound.json" };
        /// <summary>
        /// Every entry is the same location, so each media type downloads one shared list.
        /// </summary>
        readonly string[] _WebPath = new[] {  "https://assets.example/breakfast/editor_assets/MediaSelector.json", "https://assets.example/breakfast/editor_assets/MediaSelector.json", "https://assets.example/breakfast/editor_assets/MediaSelector.json", "https://assets.example/breakfast/editor_assets/MediaSelector.json" };
        
        [Header("Colors")]
        [SerializeField] Color activeToggleColor = Color.white;
        [SerializeField] Color inactiveToggleColor = Color.white;

        /// <summary>
        /// Keeps the page last viewed on each tab so that switching back restores it.
        /// </summary>
        System.Collections.Generic.Dictionary<int, int> previousPageNumber = new System.Collections.Generic.Dictionary<int, int>();

        public bool IsShow;
        public bool IsLoading;
        /// <summary>
        /// Start deletes cache entries only when the count is above CacheThreshold, and then only
        /// down to CacheLimit. For example, 120 cached with a threshold of 100 and a limit of 80
        /// deletes 40.
        /// </summary>
        public int CacheThreshold;
        public int CacheLimit;
        /// <summary>
        /// Items per page, used for the first index of a page and for the page count.
        /// </summary>
        public int ItemCount = 16;

        /// <summary>
        /// Blocks selection while a grid is built and after one selection, so a result is sent only
        /// once.
        /// </summary>
        bool canSelect = false;
        /// <summary>
        /// Holds the enumerator last started by Load or Reload; stopping goes through
        /// StopAllCoroutines.
        /// </summary>
        System.Collections.IEnumerator LoadTask;
        
        /// <summary>
        /// Assigned by show and invoked on cancel or selection, just before the dialog destroys
        /// itself.
        /// </summary>
        private event System.Action<MediaSelectorResult> OnComplete;
        
        /// <summary>
        /// The declaration order matters because the values, cast to int, index the title and path
        /// arrays.
        /// </summary>
        public enum MediaType
        {
            CoverImage,
            Image,
            Video,
            Sound,
        }

        [Serializable]
        public class MediaList
        {
            public Media[] Media;
        }

        /// <summary>
        /// Entries parsed from JSON carry Path and Thumbnail. Document entries carry ImageByte
        /// instead, and ImageGuid is filled at load time.
        /// </summary>
        [Serializable]
        public class Media
        {
            public MediaTitle Title = new MediaTitle() { Japanese = "", English = "" };
            public string Path = "";
            public string Thumbnail = "";
            [HideInInspector] public string ImageGuid = "";
            [HideInInspector] public byte[] ImageByte = new byte[0];
        }

        [Serializable]
        public class MediaTitle
        {
            public string Japanese;
            public string English;
        }
        
        
        void Awake()
        {
            // The controller is found by object name; LoadNote repeats this lookup if the
            // reference is missing.
            _mainController = GameObject.Find("MainController").GetComponent<MainController>();
            IsShow = false;
            IsLoading = false;

            _currentTabIndex = 0;
        }

        void Start()
        {
            if (!IsShow) canSelect = false;
            LoadingCover.gameObject.SetActive(false);

            // Hides the template that all grid cells are cloned from.
            GridItemPrefab.SetActive(false);

            // Cache Check
            int cacheCount = ImageCacheManager.getCacheCount();
            // deleteOldCache receives how far the count is above CacheLimit. Nothing is deleted
            // unless the count is above the threshold and above the limit.
            if (cacheCount > CacheThreshold)
            {
                int deleteLimit = cacheCount - CacheLimit;
                if (deleteLimit > 0)
                {
                    ImageCacheManager.deleteOldCache(deleteLimit);
                }
            }

            // Page changes re-render through Reload, which keeps the cached list.
            MediaSelectorPager.OnSelected += OnPageSelected;

            previousPageNumber.Clear();
        }

        void Update()
        {
        }

        public void show(MediaSelectorDialog.MediaType mediaType, int tab, int page, Action<MediaSelectorResult> onComplete, Element element = null)
        {
            Debug.Log("MediaSelectorDialog:Show");
            IsShow = true;
            _currentMediaType = mediaType;
            // The title key comes from the media type, not from the tab.
            titleText.text = LanguageHelper.GetString(LanguageEnum.SectionType.MediaSelectorDialog, _languageKeyName[(int)mediaType]);
            OnComplete = onComplete;
            tabToggle[tab].isOn = true;
            MediaSelectorPager.Page = page;
            
            // Reload first rebuilds for the previously current tab. Load then stops that work,
            // clears the list and switches to the requested tab, so the requested source is what
            // finally shows.
            Reload();
            Load(tab);
        }

        public void OnTabValueChanged(int no)
        {
            // Ignores toggle events while the dialog is not shown.
            if (!IsShow)
            {
                return;
            }

            if (_currentTabIndex != no)
            {
                // Saves the outgoing tab's page. The incoming tab gets its saved page, or page 1
                // on its first visit.
                previousPageNumber[_currentTabIndex] = MediaSelectorPager.Page;

                if (previousPageNumber.ContainsKey(no))
                {
                    MediaSelectorPager.Page = previousPageNumber[no];
                    Debug.Log("ApplyPrevious");
                }
                else
                {
                    MediaSelectorPager.Page = 1;
                }
                
                // The toggle group also reports the tab that turns off; only the tab that turns on
                // loads.
                if (tabToggle[no].isOn)
                {
                    Load(no);
                }
            }
        }
       
        public void Load(int no)
        {
            // Stops any running load or grid build so that two loads never fill the grid at the
            // same time.
            StopAllCoroutines();
            _currentTabIndex = no;
            // Clearing the list makes the new tab fetch its own data instead of reusing the
            // previous tab's list.
            _currentMediaList = null;
            RemoveGridItem();

            // Tab 0 and any other unlisted number start nothing and leave the grid empty.
            switch (_currentTabIndex)
            {
                case 1:
                    LoadTask = LoadNote();
                    StartCoroutine(LoadTask);
                    break;

                case 2:
                    LoadTask = LoadPreset();
                    StartCoroutine(LoadTask);
                    break;

                case 3:
                    LoadTask = LoadWeb();
                    StartCoroutine(LoadTask);
                    break;
            }
        }
        
        
        /// <summary>
        /// Uses the same dispatch as Load but keeps _currentMediaList, so a page change only
        /// rebuilds cells from data already loaded.
        /// </summary>
        public void Reload()
        {
            StopAllCoroutines();
            RemoveGridItem();

            switch (_currentTabIndex)
            {
                case 1:
                    LoadTask = LoadNote();
                    StartCoroutine(LoadTask);
                    break;

                case 2:
                    LoadTask = LoadPreset();
                    StartCoroutine(LoadTask);
                    break;

                case 3:
                    LoadTask = LoadWeb();
                    StartCoroutine(LoadTask);
                    break;
            }
        }
        
        /// <summary>
        /// The first cell is a file-open entry; when it finishes, its path is recorded in the
        /// history for the media type and returned as the selection. The other cells come from the
        /// history list for that type.
        /// </summary>
        System.Collections.IEnumerator LoadFile()
        {
            ToggleGroup toggleGroup = this.GridContent.GetComponent<ToggleGroup>();

            GameObject gameObject = Instantiate(GridItemPrefab, this.GridContent);
            MediaSelectorGridItem item = gameObject.GetComponent<MediaSelectorGridItem>();
            StartCoroutine(item.MakeFileOpen(toggleGroup, _currentMediaType, () =>
            {
                MediaSelectorHistoryHelper.Add(_currentMediaType, item.GetFilePath());
                
                SelectFinish(item);
            }));
            if (_currentMediaList == null)
            {
                _currentMediaList = MediaSelectorHistoryHelper.GetMediaList(_currentMediaType);
            }
            
            yield return CreateGridCoroutine();
        }

        /// <summary>
        /// Collects every image in the open document: each notebook cover, each page cover, image
        /// elements and the background images of other elements. The walk runs on every call, but
        /// the result is stored only when no list is cached, so Reload keeps the first snapshot.
        /// </summary>
        System.Collections.IEnumerator LoadNote()
        {
            var mediaList = new System.Collections.Generic.List<Media>();

            if (_mainController == null)
            {
                _mainController = GameObject.Find("MainController").GetComponent<MainController>();
            }
            var currentDocumentContext = _mainController.CurrentDocumentContext;
            var currentDocument = currentDocumentContext.CurrentDocument;
            foreach (Notebook notebook in currentDocument.Notebooks)
            {
                AddImageByte(notebook.Content.guid, notebook.Content.coverImageData, ref mediaList);
                foreach (Page page in notebook.Content.pages)
                {
                    AddImageByte(page.Content.guid, page.Content.coverImageData, ref mediaList);
                    
                    foreach (Element element in page.Content.EditorContextRef.CurrentPresentation.Elements)
                    {
                        

                        if (element.GetElementType() == ElementType.Image)
                        {
                            ElementImage image = (ElementImage) element;

                            // Skips image elements with nothing to show: a still image without
                            // bytes, or a video without a thumbnail.
                            if ((image.Content.Type == ImageType.Image && image.Content.ImageBytes.Length == 0) || (image.Content.Type == ImageType.Video && image.Content.VideoThumbnailBytes.Length == 0))
                            {
                                continue;
                            }

                            // Gives the element a guid first so that the collected entry can be
                            // identified in the result.
                            if (String.IsNullOrEmpty(image.Content.ImageGuid))
                            {
                                image.SetElementGuid( ImageCacheManager.CreateGuid() );
                            }

                            // Image bytes take priority over the video thumbnail when both exist.
                            byte[] imageBytes = (image.Content.ImageBytes.Length != 0) ? image.Content.ImageBytes : image.Content.VideoThumbnailBytes;

                            AddImageByte(image.Content.ImageGuid, imageBytes, ref mediaList);
                        }else if (element.CommonContent.BackgroundImageBytes != null && element.CommonContent.BackgroundImageBytes.Length != 0)
                        {
                            // Only elements that are not image elements are checked for a
                            // background image.
                            AddImageByte(element.CommonContent.BackgroundImageGuid, element.CommonContent.BackgroundImageBytes, ref mediaList);
                        }
                    }
                }
            }

            if (_currentMediaList == null)
            {
                _currentMediaList = new MediaList();
                _currentMediaList.Media = mediaList.ToArray();
            }
            
            yield return CreateGridCoroutine();
        }

        void AddImageByte(string imageGuid, byte[] imageByte, ref System.Collections.Generic.List<Media> mediaRef)
        {
            // Null or empty arrays are skipped, so every collected entry has a picture.
            if (imageByte != null && imageByte.Length > 0)
            {
                Media media = new Media();
                media.ImageGuid = imageGuid;
                media.ImageByte = imageByte;
                mediaRef.Add(media);
            }
        }

        System.Collections.IEnumerator LoadPreset()
        {
            string path = Application.streamingAssetsPath + "/" + _PresetPath[(int)_currentMediaType];
            if (_currentMediaList == null)
            {
                yield return MakeMediaList(path);
            }

            // Passing streamingAssetsPath lets cells resolve preset paths against it; web entries
            // are built with no base path.
            CreateGrid(Application.streamingAssetsPath);
        }

        System.Collections.IEnumerator LoadWeb()
        {
            string path = _WebPath[(int)_currentMediaType] ?? string.Empty;
            if (_currentMediaList == null)
            {
                yield return MakeMediaList(path);
            }
            CreateGrid();
        }

        System.Collections.IEnumerator MakeMediaList(string path)
        {
            // The path goes through System.Uri, so an absolute file path becomes a file URI and
            // one request type serves both preset files and web lists.
            Uri uri = new System.Uri(path);
            UnityEngine.Networking.UnityWebRequest webRequest = UnityEngine.Networking.UnityWebRequest.Get(uri);
            yield return webRequest.SendWebRequest();

            // A failed request yields an empty list, which CreateGrid shows as one empty page.
            if (webRequest.isNetworkError || webRequest.isHttpError)
            {
                Debug.Log("WEB Error");
                _currentMediaList = new MediaList();
                _currentMediaList.Media = new Media[0];
            }
            else
            {
                try
                {
                    string json = webRequest.downloadHandler.text;
                    _currentMediaList = JsonUtility.FromJson<MediaList>(json);
                    // Each parsed entry gets a fresh guid, so the guids change every time the list
                    // is fetched.
                    _currentMediaList.Media = _currentMediaList.Media.Select(media =>
                    {
                        media.ImageGuid = ImageCacheManager.CreateGuid();
                        return media;
                    }).ToArray();
                }
                catch (Exception e)
                {
                    // Parse errors are only logged here; no fallback list is assigned in this
                    // branch.
                    Debug.Log("JsonError");
                    Debug.LogException(e);
                }
            }
        }

        void CreateGrid(string basePath = "")
        {
            canSelect = false;

            ToggleGroup toggleGroup = this.GridContent.GetComponent<ToggleGroup>();
            int itemNo = 0;
            int nowPage = this.MediaSelectorPager.Page;
            // Example: with ItemCount 16, page 2 and 20 items, startNo is 16, endNo is min(32, 20)
            // = 20 and TotalPage is ceil(20/16) = 2, so four cells show.
            int startNo = this.ItemCount * (nowPage - 1);
            int endNo = (startNo + ItemCount > _currentMediaList.Media.Length) ? _currentMediaList.Media.Length : startNo + ItemCount;
            int TotalPage = Mathf.CeilToInt((float)_currentMediaList.Media.Length / (float)ItemCount);
            // An empty list gives 0 pages, so it is raised to 1 for the pager.
            if (TotalPage == 0)
            {
                TotalPage = 1;
            }

            this.MediaSelectorPager.Initialize(TotalPage, nowPage);

            // Walks the whole list but clones only the indices in range. Each clone's Make
            // coroutine starts at once, so the cells load side by side.
            foreach (var media in _currentMediaList.Media)
            {
                if (startNo <= itemNo && itemNo < endNo)
                {
                    GameObject gameObject = Instantiate(GridItemPrefab, this.GridContent);
                    MediaSelectorGridItem item = gameObject.GetComponent<MediaSelectorGridItem>();
                    StartCoroutine(item.Make(toggleGroup, basePath, media, OnClickSelectedButton));
                }

                itemNo++;
            }
            // Selection is re-enabled as soon as the coroutines start, not when the cells finish.
            canSelect = true;
        }

        /// <summary>
        /// Uses the same paging as CreateGrid but builds the cells one at a time, waiting for each
        /// Make, and allows selection only after the last cell.
        /// </summary>
        System.Collections.IEnumerator CreateGridCoroutine(string basePath = "")
        {
            canSelect = false;

            ToggleGroup toggleGroup = this.GridContent.GetComponent<ToggleGroup>();
            int nowPage = this.MediaSelectorPager.Page;
            int startNo = ItemCount * (nowPage - 1);
            int endNo = (startNo + ItemCount > _currentMediaList.Media.Length) ? _currentMediaList.Media.Length : startNo + ItemCount;
            int TotalPage = Mathf.CeilToInt((float)_currentMediaList.Media.Length / (float)ItemCount);
            
            if (TotalPage == 0)
            {
                TotalPage = 1;
            }

            this.MediaSelectorPager.Initialize(TotalPage, nowPage);
            // Turned off while the cells build and turned back on after the loop.
            FpsSavingManager.Instance.IsActive = false;

            // A page past the end gives startNo above endNo, so no cells are made. For example,
            // page 3 of 20 items gives 32 and 20.
            for (int i = startNo; i < endNo; ++i)
            {
                var media = _currentMediaList.Media[i];
                yield return MakeItemGameObject().Make(toggleGroup, basePath, media, OnClickSelectedButton);
            }

            FpsSavingManager.Instance.IsActive = true;
            canSelect = true;
        }

        MediaSelectorGridItem MakeItemGameObject()
        {
            GameObject gameObject = Instantiate(GridItemPrefab, this.GridContent);
            return gameObject.GetComponent<MediaSelectorGridItem>();
        }

        /// <summary>
        /// Destroy takes effect at the end of the frame, so the old cells stay children until then.
        /// </summary>
        void RemoveGridItem()
        {
            foreach (Transform targetTransform in this.GridContent.transform)
            {
                Destroy(targetTransform.gameObject);
            }
        }

        public void OnClickCancelButton()
        {
            MediaSelectorResult result = new MediaSelectorResult();
            // Cancel still reports the tab and page so the caller can reopen at the same place;
            // IsSelected stays unset.
            result.LatestPage = MediaSelectorPager.Page;
            result.LatestTab = _currentTabIndex;

            OnComplete?.Invoke(result);
            Destroy(gameObject);
        }

        public void OnClickSelectedButton()
        {
            if (!canSelect)
            {
                return;
            }

            // Cleared before the search so that repeated clicks do nothing.
            canSelect = false;
            // Each cell whose toggle is on goes to SelectFinish; the toggle group usually keeps
            // only one on.
            foreach (Transform targetTransform in this.GridContent.transform)
            {
                bool isOn = targetTransform.gameObject.GetComponent<Toggle>().isOn;
                if (isOn)
                {
                    MediaSelectorGridItem item = targetTransform.gameObject.GetComponent<MediaSelectorGridItem>();
                    SelectFinish(item);
                }
            }
        }

        /// <summary>
        /// Shows a loading indicator while the cell fetches its bytes and guid. It then closes the
        /// indicator, sends a selected result and destroys the dialog.
        /// </summary>
        private void SelectFinish(MediaSelectorGridItem item)
        {
            var closeIndicator = AppDialog.ShowLoadingIndicator();
            
            StartCoroutine(item.GetImageByte((byteData, guid) =>
            {
                MediaSelectorResult result = new MediaSelectorResult();
                result.IsSelected = true;
                result.ImageByte = byteData;
                result.ImageGuID = guid;
                result.LatestPage = MediaSelectorPager.Page;
                result.LatestTab = _currentTabIndex;
                
                closeIndicator.Invoke();

                OnComplete?.Invoke(result);
                Destroy(gameObject);
            }));
        }

        void OnPageSelected(int pageNo)
        {
            Debug.Log(String.Format("pageNo{0}", pageNo));
            // Reload keeps the cached list and rebuilds the page now set on the pager.
            Reload();
        }
    }
}
