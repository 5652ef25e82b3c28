/*
 * Drives the editor's preview panel. The toggle and the show-notebook button both route to
 * ShowPreview, which updates the layout, raises OnShowPreview and slides the notebook button in or
 * out with a tween. The FPS saving manager is switched off for that change. It is switched back on
 * when the tween completes or is killed, or through the layout callback when the notebook list is
 * showing. Update picks the toggle sprite from the preview state and aspect ratio and, while no
 * tween plays, snaps the button to its resting position.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using DG.Tweening.Core;
using UnityEngine;
using UnityEngine.UI;

public class PreviewManager : MonoBehaviour
{
    [Header("Sprites")] [SerializeField] private List<Sprite>
        PreviewToggleSprites = new();

    [Header("Binding")] [SerializeField] private Toggle PreviewToggleRef;

    [SerializeField] private Button ShowNotebookButtonRef;
    private RectTransform _ShowNotebookButtonRtf;
    private Tween _ShowNotebookTween;

    [SerializeField] private BreakFastEditorLayout EditorLayoutRef;

    [SerializeField] private PreviewAspectSwitcher AspectSwitcherRef;
    
    public Toggle PreviewToggle => PreviewToggleRef;

    private bool IsTweenPlaying => _ShowNotebookTween!=null && _ShowNotebookTween.IsPlaying();
    public bool IsShowingNotebookList => EditorLayoutRef.ShowNotebookList;

    public Sprite CurrentPreviewToggleSprite
    {
        get
        {
            // Bit 0 holds the preview state and bit 1 holds PreviewSize minus one: 4:3 hidden is
            // 0, 4:3 shown 1, 16:9 hidden 2, 16:9 shown 3, so the list needs four sprites in that
            // order.
            int previewBit = IsShowingPreview ? 1 : 0;
            int sizeBits = (MainController.PreviewSize - 1) << 1;
            
            return PreviewToggleSprites[(previewBit | sizeBits)];
        }
    }
    
    public bool IsShowingPreview => PreviewToggleRef.isOn;
    public Action<bool> OnShowPreview= new(show => { });

    private void Start()
    {
        ShowNotebookButtonRef.onClick.AddListener(() =>
        {
            ShowPreview(false);
        });
        _ShowNotebookButtonRtf = ShowNotebookButtonRef.GetComponent<RectTransform>();

        AspectSwitcherRef.SetPreviewSize = SetPreviewSize;
        
        // Starts the button shifted left by its preferred width, which is its hidden position.
        _ShowNotebookButtonRtf.anchoredPosition += new Vector2(-1 * LayoutUtility.GetPreferredWidth(_ShowNotebookButtonRtf), 0);
    }

    private void Update()
    {
        PreviewToggleRef.image.sprite = CurrentPreviewToggleSprite;
        
        if (IsTweenPlaying != true)
        {
            bool show = IsShowingPreview && !IsShowingNotebookList;
            _ShowNotebookButtonRtf.anchoredPosition = new Vector2(show ? 0 : (-1 * LayoutUtility.GetPreferredWidth(_ShowNotebookButtonRtf)),
                _ShowNotebookButtonRtf.anchoredPosition.y);
        }
    }

    public void OnToggleValueChanged(Toggle toggle)
    {
        ShowPreview(toggle.isOn);
    }

    public void ShowPreview(bool enable)
    {
        // Killing the previous slide fires its onKill callback, which re-enables the FPS manager
        // just before the next line disables it again.
        if (_ShowNotebookTween!=null) _ShowNotebookTween.Kill();
        
        FpsSavingManager.Instance.IsActive = false;
        TweenCallback callback= () => FpsSavingManager.Instance.IsActive = true;
        
        PreviewToggleRef.isOn = enable;
        
        // When the notebook list is showing no tween is started, so the layout receives the
        // callback that turns the FPS manager back on.
        EditorLayoutRef.ShowPreview(enable, IsShowingNotebookList?callback:null);
        OnShowPreview(enable);

        if (IsShowingNotebookList != true)
        {
            var targetPos = new Vector2(enable ? 0 : (-1 * LayoutUtility.GetPreferredWidth(_ShowNotebookButtonRtf)),
                _ShowNotebookButtonRtf.anchoredPosition.y);
            _ShowNotebookTween = DOTween.To(() => _ShowNotebookButtonRtf.anchoredPosition,
                p => _ShowNotebookButtonRtf.anchoredPosition = p, targetPos, .45f);
            _ShowNotebookTween.SetEase(Ease.OutQuart);

            _ShowNotebookTween.onComplete += callback;
            _ShowNotebookTween.onKill += callback;
        }
        if (enable) _ShowNotebookTween.SetDelay(.3f);
    }

    public void SetPreviewSize(AspectRatio aspect)
    {
        MainController.PreviewSize = (int)aspect;
    }
    
    /// <summary>
    /// The values start at 1, not 0, and the sprite index calculation depends on that.
    /// </summary>
    public enum AspectRatio
    {
        Screen43 = 1,
        Screen169 = 2,
    }
}
