/*
 * Shows and edits the timer settings of the selected widgets. UpdateUI hides the panel unless the
 * first element is a timer, then loads the limit toggle and the minute and second spinners. The
 * spinner and toggle handlers write those values into every selected element through
 * WidgetInspectorController.Apply and commit the batch. The digit colours mark a count-down timer
 * when the limit is on and a count-up timer when it is off.
 */
using System;
using BreakFast;
using UIWidgets;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;

public class TimerWidgetInspector : WidgetInspectorBase
{
    [SerializeField] private Toggle useLimitTimeToggle;
    [SerializeField] private Spinner minSpinner;
    [SerializeField] private Spinner secSpinner;
    [SerializeField] private Text minText;
    [SerializeField] private Text secText;
    
    [SerializeField] private Image minBoundImage;
    [SerializeField] private Image secBoundImage;
    [SerializeField] private InputField minInputField;
    [SerializeField] private InputField secInputField;
    
    /// count-down timer color.
    [SerializeField] private Color countDownTimerColor;

    /// count-up timer color.
    [SerializeField] private Color countUpTimerColor;
    [SerializeField] private Image disableImage;

    [Header("Sprites")]
    [SerializeField] private Sprite activeBoundSprite;
    [SerializeField] private Sprite normalBoundSprite;
    
    public override void SetViewport(RectTransform viewport)
    {
    }

    public override void UpdateUI()
    {
        var firstElement = this.firstElement;
        
        if (firstElement == null)
        {
            SetActive(false);
            return;
        }
        
        if (firstElement.Content.Type != WidgetType.Timer)
        {
            SetActive(false);
            return;
        }
        
        SetActive(true);
        
        var timer = firstElement.Content.Timer;
        
        // Set without notifying, so loading the element does not run onUseLimitTimeChanged and
        // commit an unchanged value.
        this.useLimitTimeToggle.SetIsOnWithoutNotify(timer.UseLimitTime);
        this.minSpinner.Value = timer.Minutes;
        this.secSpinner.Value = timer.Seconds;
        // The disable overlay shows while no time limit is set.
        this.disableImage.gameObject.SetActive(!timer.UseLimitTime);
        this.minText.color = timer.UseLimitTime ? countDownTimerColor : countUpTimerColor;
        this.secText.color = timer.UseLimitTime ? countDownTimerColor : countUpTimerColor;
    }

    /// <summary>
    /// A change in either spinner writes both minutes and seconds, so every selected timer ends up
    /// with the spinners' current pair.
    /// </summary>
    private void onSpinnerChanged()
    {
        var modifyElements = WidgetInspectorController.Apply(elements, content =>
        {
            content.Timer.Minutes = minSpinner.Value;
            content.Timer.Seconds = secSpinner.Value;
            return content;
        });

        this.invokeCommitElements(modifyElements);
    }

    void onUseLimitTimeChanged(bool useLimitTime)
    {
        // The colours are updated right away, before the commit, so the digits follow the toggle.
        this.minText.color = useLimitTime ? countDownTimerColor : countUpTimerColor;
        this.secText.color = useLimitTime ? countDownTimerColor : countUpTimerColor;
        
        var modifyElements = WidgetInspectorController.Apply(elements, content =>
        {
            content.Timer.UseLimitTime = useLimitTime;
            return content;
        });

        this.invokeCommitElements(modifyElements);
    }

    void Start()
    {
        WidgetInspectorController.BindSpinnerInputEvents(ref minSpinner, onSpinnerChanged);
        WidgetInspectorController.BindSpinnerInputEvents(ref secSpinner, onSpinnerChanged);
       
        this.useLimitTimeToggle.onValueChanged.AddListener(onUseLimitTimeChanged);
    }
    
    /// <summary>
    /// Each frame, a field's bound image shows the active sprite while its input field has focus.
    /// </summary>
    void Update()
    {
        this.minBoundImage.sprite = this.minInputField.isFocused ? activeBoundSprite : normalBoundSprite;
        this.secBoundImage.sprite = this.secInputField.isFocused ? activeBoundSprite : normalBoundSprite;
    }
}
