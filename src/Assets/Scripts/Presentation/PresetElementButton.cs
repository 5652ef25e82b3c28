/*
 * Toggles an element list panel from a button, and hides it on a left click that hits none of the
 * ignoreObjects. Start hides the panel.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class PresetElementButton :  MonoBehaviour
{
   [SerializeField] private RectTransform elementList;
   [SerializeField] private Button button;
   [SerializeField] GameObject[] ignoreObjects;
    
    private void Awake()
    {
        button.onClick.AddListener(OnClickButton);
    }

    private void Start()
    {
        elementList.gameObject.SetActive(false);
    }

    private void Update()
    {
        if (Input.GetMouseButtonDown(0) && elementList.gameObject.activeSelf)
        {
            // A hit on any object listed in ignoreObjects leaves the panel open.
            if (Algorithm.GetRaycastResults<RectTransform>().Any(r => ignoreObjects.Contains(r.gameObject))
                ) return;
            elementList.gameObject.SetActive(false);
        }
    }
    
    private void OnClickButton()
    {
        var active = elementList.gameObject.activeSelf;
        elementList.gameObject.SetActive(!active);
    }
}
