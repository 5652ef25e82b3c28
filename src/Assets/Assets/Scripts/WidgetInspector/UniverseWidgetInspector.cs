/*
 * Shows and edits the settings of a Universe widget: its strings text, the title and
 * flying-strings font sizes, and the fast-animation flag. UpdateUI hides the panel unless the
 * first element is a Universe widget, and otherwise loads every control from it. Each handler
 * writes one field into all selected elements through WidgetInspectorController.Apply, commits the
 * batch and then calls UpdateUI again. The strings text is committed only when its area loses
 * focus, and all handlers are subscribed in Start and removed in OnDestroy.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BreakFast;
using UIWidgets;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;
using Action = UnityEngine.Events.UnityAction;

public class UniverseWidgetInspector : WidgetInspectorBase
{
    [SerializeField] private InspectorTextArea stringsTextArea;

    [SerializeField] private List<Toggle> titleFontSizeToggles = new List<Toggle>();

    [SerializeField] private List<Toggle> flyingStringsFontSizeToggles = new List<Toggle>();

    [SerializeField] private Toggle fastAnimationToggle;

    private ToggleManager<BreakFast.TextSizeMode> titleFontSizeToggleManager;
    private ToggleManager<BreakFast.TextSizeMode> flyingStringsFontSizeToggleManager;
    public override void SetViewport(RectTransform viewport)
    {
        this.stringsTextArea.SetScrollViewport(viewport);
    }

    public override void UpdateUI()
    {
        var firstElement = this.firstElement;
        
        if (firstElement == null)
        {
            SetActive(false);
            return;
        }

        if (firstElement.Content.Type != WidgetType.Universe)
        {
            SetActive(false);
            return;
        }
        
        SetActive(true);

        var universe = firstElement.Content.Universe;

        this.stringsTextArea.text = universe.Strings;
        // Loaded without notification, and the toggle managers also suppress their events, so
        // refreshing the controls does not commit anything.
        this.fastAnimationToggle.SetIsOnWithoutNotify(universe.IsFastAnimation);
        this.titleFontSizeToggleManager.Select(universe.TextSize);
        this.flyingStringsFontSizeToggleManager.Select(universe.FlyingStringsSize);
    }

    /// <summary>
    /// Runs when the strings area gains or loses focus. A commit happens only when focus is lost
    /// and the text differs from the first element's Strings, so leaving the area with unchanged
    /// text delivers nothing.
    /// </summary>
    private void onFocusChanged(bool focus)
    {
        bool modifyRequire = false;

        if (focus == false)
        {
            
            var universe = firstElement.Content.Universe;
            
            modifyRequire |= stringsTextArea.text != universe.Strings;

            if (modifyRequire)
            {
                var modifyElements = WidgetInspectorController.Apply(elements, content =>
                {
                    content.Universe.Strings = stringsTextArea.text;
                    return content;
                });
                    
                this.invokeCommitElements(modifyElements);
                // Reloads the controls from the first element so they show the committed values.
                this.UpdateUI();
            }
        }
    }
    
    private void onSelectedTitleFontSize(BreakFast.TextSizeMode textSizeMode)
    {
        var modifyElements = WidgetInspectorController.Apply(elements, content =>
        {
            content.Universe.TextSize = textSizeMode;
            return content;
        });
            
        this.invokeCommitElements(modifyElements);
        this.UpdateUI();
    }
    
    private void onSelectedFlyingStringsFontSize(BreakFast.TextSizeMode textSizeMode)
    {
        var modifyElements = WidgetInspectorController.Apply(elements, content =>
        {
            content.Universe.FlyingStringsSize = textSizeMode;
            return content;
        });

        this.invokeCommitElements(modifyElements);
        this.UpdateUI();
    }
    
    private void onSelectedFastAnimation(bool value)
    {
        var modifyElements = WidgetInspectorController.Apply(elements, content =>
        {
            content.Universe.IsFastAnimation = value;
            return content;
        });

        this.invokeCommitElements(modifyElements);
        this.UpdateUI();
    }


    /// <summary>
    /// The managers are built in Awake so that they exist before Start subscribes to them and
    /// before UpdateUI calls Select on them.
    /// </summary>
    void Awake()
    {
        // Toggle positions map to Small, Regular and Large in that order, and both font-size rows
        // use the same mapping.
        titleFontSizeToggleManager = new ToggleManager<BreakFast.TextSizeMode>(
            this.titleFontSizeToggles, 
            new[] { TextSizeMode.Small, TextSizeMode.Regular, TextSizeMode.Large });
        
        flyingStringsFontSizeToggleManager = new ToggleManager<BreakFast.TextSizeMode>(
            this.flyingStringsFontSizeToggles, 
            new[] { TextSizeMode.Small, TextSizeMode.Regular, TextSizeMode.Large });
    }
    
    void Start()
    {
        fastAnimationToggle.onValueChanged.AddListener(onSelectedFastAnimation);
        
        stringsTextArea.OnFocusChanged += onFocusChanged;
        
        titleFontSizeToggleManager.OnToggleSelected += onSelectedTitleFontSize;
        flyingStringsFontSizeToggleManager.OnToggleSelected += onSelectedFlyingStringsFontSize;
    }

    /// <summary>
    /// Removes every subscription made in Start, including the one on the text area, so none of
    /// this object's handlers stay attached once it is destroyed.
    /// </summary>
    void OnDestroy()
    {
        fastAnimationToggle.onValueChanged.RemoveListener(onSelectedFastAnimation);
        
        stringsTextArea.OnFocusChanged -= onFocusChanged;
        
        titleFontSizeToggleManager.OnToggleSelected -= onSelectedTitleFontSize;
        flyingStringsFontSizeToggleManager.OnToggleSelected -= onSelectedFlyingStringsFontSize;
    }
}
