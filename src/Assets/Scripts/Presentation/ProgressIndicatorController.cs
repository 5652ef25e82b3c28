/*
 * Progress bar made of a left cap, a stretching centre and a right cap inside a container. Start
 * caches the components of the three fill images, and Update sets the centre's preferred width on
 * every frame from the slider value. SetIndicatorType switches between that fill and an animated
 * background material loaded from Resources, hiding the fills in the second mode.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ProgressIndicatorController : MonoBehaviour
{
    [Header("Bindings")] 
    [SerializeField] private Image BackgroundImageRef;
    public Slider SliderRef;
    public TextMeshProUGUI TextRef;

    public RectTransform ContainerRtf;
    public LayoutElement ContainerLayoutRef;
    
    private RectTransform _rtf;
    /// <summary>
    /// Fetched on first use and then cached, so RebuildLayout also works before Start has run.
    /// </summary>
    private RectTransform rectTransform
    {
        get
        {
            if (_rtf == null)
                _rtf = GetComponent<RectTransform>();
            return _rtf;
        }
    }

    [Header("Images")]
    public Image FillLeftImageRef, FillCenterImageRef, FillRightImageRef;
    
    [Header("RectTransforms")]
    private RectTransform FillLeftRtf, FillCenterRtf, FillRightRtf;

    [Header("LayoutElements")]
    private LayoutElement FillLeftLayoutRef, FillCenterLayoutRef, FillRightLayoutRef;

    private void Start()
    {
        FillLeftRtf = FillLeftImageRef.GetComponent<RectTransform>();
        FillCenterRtf = FillCenterImageRef.GetComponent<RectTransform>();
        FillRightRtf = FillRightImageRef.GetComponent<RectTransform>();

        FillLeftLayoutRef = FillLeftImageRef.GetComponent<LayoutElement>();
        FillCenterLayoutRef = FillCenterImageRef.GetComponent<LayoutElement>();
        FillRightLayoutRef = FillRightImageRef.GetComponent<LayoutElement>();
    }

    private void Update()
    {
        var min = FillLeftLayoutRef.preferredWidth + FillRightLayoutRef.preferredWidth;
        // The caps keep their width and only the remaining space scales: a container of 200, caps
        // of 10 each and a value of 0.5 give a centre width of 90.
        var preferredWidth = (ContainerLayoutRef.preferredWidth - min) * SliderRef.value; 
        FillCenterLayoutRef.preferredWidth = preferredWidth;
    }

    public void SetIndicatorType(ProgressIndicatorType type)
    {
        switch (type)
        {
            case ProgressIndicatorType.Percentage:
                BackgroundImageRef.material = null;
                FillLeftImageRef .gameObject.SetActive(true);
                FillCenterImageRef.gameObject.SetActive(true);
                FillRightImageRef .gameObject.SetActive(true);
                break;
            case ProgressIndicatorType.Infinite:
                // Loaded by name from a Resources folder on each switch to Infinite; setting the
                // material to null in Percentage mode returns the Image to its default material.
                var mat = Resources.Load<Material>("ProgressInfinite");
                BackgroundImageRef.material = mat;
                FillLeftImageRef .gameObject.SetActive(false);
                FillCenterImageRef.gameObject.SetActive(false);
                FillRightImageRef .gameObject.SetActive(false);
                break;
            // Any other value leaves the indicator unchanged.
            default:
                break;
        }
    }

    public void RebuildLayout()
    {
        LayoutRebuilder.ForceRebuildLayoutImmediate(rectTransform);
    }
    
    public enum ProgressIndicatorType
    {
        Percentage,
        Infinite
    }
}
