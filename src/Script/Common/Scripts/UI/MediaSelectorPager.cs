/*
 * Drives a numbered page selector built from a fixed set of toggles plus first, back, next and
 * last buttons. Initialize sets the page count and the current page. Each button or toggle handler
 * clamps the new page through Page, raises OnSelected with it, then calls _UpdateUi. _UpdateUi
 * dims the buttons at either end and, when there are more pages than toggles, slides a window of
 * page numbers so the current page stays visible. IsNowUpdate stays true while _UpdateUi writes
 * toggle states, so the toggle changes this causes are not taken as user picks.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class MediaSelectorPager : MonoBehaviour
{
    /// <summary>
    /// Toggles in display order; toggle i shows page firstPageNumber + i, and each must hold its
    /// label TextMeshProUGUI at child index 1.
    /// </summary>
    [SerializeField] Toggle[] PageToggle;
    private TextMeshProUGUI[] PageToggleText;

    [Header("Pager Buttons")]
    [SerializeField] Button
        NextButton  = null, BackButton  = null,
        FirstButton = null, LastButton = null;

    private int maxPageCount = 1;
    private int currentPage  = 1;
    
    /// <summary>
    /// Page numbers shown by the first and last toggles; they persist between _UpdateUi calls, so
    /// the window only moves when the current page leaves it.
    /// </summary>
    private int firstPageNumber = 1;
    private int lastPageNumber  = 1;

    const int MIN_PAGE_COUNT = 1;

    private bool IsNowUpdate;

    public event System.Action<int> OnSelected;

    private void Awake()
    {
        IsNowUpdate = false;
        PageToggleText = new TextMeshProUGUI[PageToggle.Length];
        for (int i = 0; i < PageToggle.Length; i++)
            PageToggleText[i] = PageToggle[i].transform.GetChild(1).GetComponent<TextMeshProUGUI>();
        // maxPageCount is still 1 here, so the setter clamps this to 1 until Initialize runs.
        Page = 1;
    }

    private void Start()
    {
        FirstButton.onClick.AddListener(OnFirstButtonClick);
        BackButton.onClick.AddListener(OnBackButtonClick);
        NextButton.onClick.AddListener(OnNextButtonClick);
        LastButton.onClick.AddListener(OnLastButtonClick);
    }

    private void Update()
    {
    }

    private void OnDestroy()
    {
        // RemoveAllListeners clears every non-persistent listener on these buttons, not only the
        // ones added in Start.
        FirstButton.onClick.RemoveAllListeners();
        BackButton.onClick.RemoveAllListeners();
        NextButton.onClick.RemoveAllListeners();
        LastButton.onClick.RemoveAllListeners();
    }

    public void Initialize(int pageCount, int currentPageNo)
    {
        // Below one page all toggles are hidden, and by the checks below so are the four pager
        // buttons.
        if (pageCount < MIN_PAGE_COUNT)
        {
            foreach (Toggle page_toggle in PageToggle)
                page_toggle.gameObject.SetActive(false);
        }

        BackButton.gameObject.SetActive(pageCount > 0);
        FirstButton.gameObject.SetActive(pageCount > 0);
        NextButton.gameObject.SetActive(pageCount > 0);
        LastButton.gameObject.SetActive(pageCount > 0);

        maxPageCount = pageCount;
        // Set after maxPageCount so the setter clamps against the new count; for example pageCount
        // 0 with any page n gives Min(0, n), then Max(1, that) = 1.
        Page = currentPageNo;

        for (int i = 0; i < PageToggle.Length; i++)
            PageToggle[i].gameObject.SetActive(i < maxPageCount);

        _UpdateUi();
    }

    /// <summary>
    /// The button must carry a CanvasGroup; an inactive button stays visible at quarter alpha but
    /// cannot be clicked.
    /// </summary>
    private void SetPagerButtonActive(ref Button button, bool active)
    {
        CanvasGroup cg = button.GetComponent<CanvasGroup>();
        button.interactable = (active);
        cg.alpha = (active ? 1.0f : 0.25f);
    }

    private void _UpdateUi()
    {
        IsNowUpdate = true;
        SetPagerButtonActive(ref BackButton,  Page != MIN_PAGE_COUNT);
        SetPagerButtonActive(ref FirstButton, Page != MIN_PAGE_COUNT);
        SetPagerButtonActive(ref NextButton,  Page != maxPageCount);
        SetPagerButtonActive(ref LastButton,  Page != maxPageCount);

        // Window example with 5 active toggles and 20 pages, showing 1..5: moving to page 6 sets
        // last to 6 and first to Max(6-4, 1) = 2, giving 2..6. Jumping back to page 1 then sets
        // first to 1 and last to Min(1+4, 20) = 5.
        if (maxPageCount > PageToggle.Length)
        {
            int display_pager_count = PageToggle.Where(p => p.gameObject.activeSelf).Count();
            if (Page > lastPageNumber)
            {
                lastPageNumber  = Page;
                firstPageNumber = Math.Max(lastPageNumber - (display_pager_count-1), MIN_PAGE_COUNT);
            }
            else if (Page < firstPageNumber)
            {
                firstPageNumber = Page;
                lastPageNumber  = Math.Min(firstPageNumber + (display_pager_count-1), maxPageCount);
            }
            else
            {
                lastPageNumber  = Math.Min(firstPageNumber + (display_pager_count-1), maxPageCount);
            }
        }
        else
        {
            // With no more pages than toggles every page fits, so the window is fixed at
            // 1..maxPageCount.
            firstPageNumber = MIN_PAGE_COUNT;
            lastPageNumber  = maxPageCount;
        }

        for (int i = 0; i < PageToggle.Length; i++)
        {
            int page_no = (firstPageNumber+i);
            PageToggle[i].isOn = (Page == page_no);
            // Labels are written for every toggle, including ones hidden by Initialize.
            PageToggleText[i].text = $"{page_no}";
        }
        IsNowUpdate = false;
    }

    public void OnNextButtonClick()
    {
        if (Page < maxPageCount)
        {
            Page++;
            // Subscribers are notified before _UpdateUi, so they see the new Page while the
            // toggles still show the old selection.
            OnSelected?.Invoke(Page);
            _UpdateUi();
        }
    }

    public void OnBackButtonClick()
    {
        if (Page > MIN_PAGE_COUNT)
        {
            Page--;
            OnSelected?.Invoke(Page);
            _UpdateUi();
        }
    }
    
    /// <summary>
    /// No is the 1-based position of the toggle in PageToggle; a change naming the page already
    /// selected is ignored.
    /// </summary>
    public void OnPageToggleChange(int No)
    {
        if (firstPageNumber + No - 1 != Page && !IsNowUpdate)
        {
            Page = firstPageNumber + No - 1;
            OnSelected?.Invoke(Page);
            _UpdateUi();
        }
    }

    public void OnFirstButtonClick()
    {
        if (Page != MIN_PAGE_COUNT)
        {
            Page = MIN_PAGE_COUNT;
            OnSelected?.Invoke(Page);
            _UpdateUi();
        }
    }

    public void OnLastButtonClick()
    {
        if (Page < maxPageCount)
        {
            Page = maxPageCount;
            OnSelected?.Invoke(Page);
            _UpdateUi();
        }
    }

    /// <summary>
    /// Values are clamped to 1..maxPageCount, with the lower bound applied last, so it wins when
    /// maxPageCount is below 1.
    /// </summary>
    public int Page
    {
        get => currentPage;
        set
        {
            currentPage = Mathf.Min(maxPageCount, value);
            currentPage = Mathf.Max(MIN_PAGE_COUNT, currentPage);
        }
    }
}
