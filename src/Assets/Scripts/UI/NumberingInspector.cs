/*
 * Exposes a bound Toggle, sets its state only when it differs and without firing onValueChanged,
 * and requests a layout rebuild of this RectTransform on Start.
 */
using UnityEngine;
using DG.Tweening;
using UnityEngine.UI;

public class NumberingInspectorController : MonoBehaviour {

    [Header("Bindings")]
    [SerializeField] Toggle _ToggleRef;

    public Toggle ToggleRef => _ToggleRef;

    public void SetIsOnIfNeededWithoutNotify(bool isOn) {
        if (ToggleRef.isOn != isOn) {
            ToggleRef.SetIsOnWithoutNotify(isOn);
        }
    }

    // Use this for initialization
    void Start () {
		LayoutRebuilder.MarkLayoutForRebuild(this.transform as RectTransform);
	}
}
