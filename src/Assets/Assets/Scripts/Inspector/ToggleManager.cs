/*
 * Binds a list of toggles to a parallel list of values, so that turning on the toggle at index i
 * raises OnToggleSelected with the value at index i. Select turns on the matching toggle with
 * events suppressed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.UI;

public class ToggleManager<T>
{
    public delegate void OnToggleSelectedDelegate(T value);

    public event OnToggleSelectedDelegate OnToggleSelected;

    private List<Toggle> _toggles;
    private List<T> _values;
    
    public T IsOnValue
    {
        get
        {
            for(int i=0;i<_toggles.Count;i++)
            {
                var toggle = _toggles[i];
                var value = _values[i];
                if (toggle.isOn)
                    return value;
            }

            return default;
        }
    }
    
    private bool _sendEvent = true;

    public ToggleManager(List<Toggle> toggles, IEnumerable<T> values)
    {
        this._toggles = toggles;
        this._values = values.ToList();

        for (int i = 0; i < this._toggles.Count; i++)
        {
            var toggle = this._toggles[i];
            // A per-iteration copy is needed because every closure would otherwise share the one
            // loop variable i and see its final value.
            var index = i;
            toggle.onValueChanged.AddListener(b =>
            {
                if(b)
                    OnSelectedAtIndex(index);
            });
        }
    }

    private void OnSelectedAtIndex(int index)
    {
        if (!this._sendEvent) return;
        this.OnToggleSelected?.Invoke(this._values[index]);
    }

    public void Select(T value)
    {
        this._sendEvent = false;
        // IndexOf yields -1 for an unknown value, which turns every toggle off.
        var idx = this._values.IndexOf(value);
        for (int i = 0; i < this._toggles.Count; i++)
        {
            this._toggles[i].isOn = i==idx;
        }
        this._sendEvent = true;
    }

}
