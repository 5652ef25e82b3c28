/*
 * Maps a row of theme toggles to ThemeType values by position and reports user picks through
 * OnSelectedThemeAction, while SetTheme shows an externally chosen theme without reporting it
 * back.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Action = UnityEngine.Events.UnityAction;

public class ThemeInspectorController : MonoBehaviour
{
    public List<Toggle> ThemeToggleRefs;
    public Action<BreakFast.ThemeType> OnSelectedThemeAction = am => {};

    private bool _lockUIEvent = false;

    private void Start()
    {
        Algorithm.BindToggleOnSelected(this.ThemeToggleRefs, OnSelectedTheme);
    }

    public void SetTheme(BreakFast.ThemeType themeType)
    {
        this._lockUIEvent = true;
        for (int i = 0; i < this.ThemeToggleRefs.Count; i++)
        {
            // Toggle index i stands for ThemeType value i, so the toggle list order must follow
            // the enum order.
            this.ThemeToggleRefs[i].isOn = i == (int)themeType;
        }
        this._lockUIEvent = false;
    }

    private void OnSelectedTheme(Toggle toggle)
    {
        if (this._lockUIEvent)
            return;
        
        var idx = this.ThemeToggleRefs.IndexOf(toggle);
        this.OnSelectedThemeAction((BreakFast.ThemeType)idx);
    }
}
