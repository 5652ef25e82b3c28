using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using TMPro;

/// <summary>
/// Controls the MenuElement class.
/// </summary>
public class MenuBarElementControl : MonoBehaviour, IPointerEnterHandler, IPointerDownHandler, IPointerUpHandler, IDragHandler {

    #region SerializeReference
    /// <summary>
    /// Menu label
    /// </summary>
    [SerializeField]
    private TextMeshProUGUI Label;

    /// <summary>
    /// Menu panel
    /// </summary>
    [SerializeField]
    private Image Panel;

    /// <summary>
    /// The instance of MenuBarControl
    /// </summary>
    [SerializeField]
    private MenuBarControl MenuBarCtl;
    #endregion

    #region private
    /// <summary>
    /// Data of this Menu
    /// </summary>
    private IMenuElement _MenuElement;

    /// <summary>
    /// The flag whether you pressed the mouse's left button.
    /// </summary>
    [SerializeField]
    private bool isPressed = false;

    /// <summary>
    /// Defalt Menu Color
    /// </summary>
    [SerializeField]
    private MenuColors Colors;
    #endregion

    #region public
    /// <summary>
    /// Call By Mouse Event,Open Menu
    /// </summary>
    /// <param name="eventData"></param>
    public void OnPointerEnter(PointerEventData eventData) {
        // Hover opens this menu only while the bar is already active, so sliding across titles
        // switches between menus.
        if (MenuBarCtl.isOn) {
            GetComponent<Toggle>().isOn = true;
        }
    }

    /// <summary>
    /// Call By Mouse Event,Select Menu
    /// </summary>
    /// <param name="eventData"></param>
    public void OnPointerDown(PointerEventData eventData) {
        // The first press opens the bar. isFirstOpen marks the matching release so OnPointerUp
        // does not close the menu straight away.
        if (!MenuBarCtl.isOn) {
            GetComponent<Toggle>().isOn = true;
            MenuBarCtl.isFirstOpen = true;
        }
        if (GetComponent<Toggle>().isOn) {
            isPressed = true;
            MenuBarCtl.isOn = true;
        }
    }

    /// <summary>
    /// Call By Mouse Event.
    /// </summary>
    /// <param name="eventData"></param>
    public void OnPointerUp(PointerEventData eventData) {
        if (isPressed) {
            foreach (GameObject Object in eventData.hovered) {
                if (Object.GetComponent<MenuBarElementControl>() != null && Object.GetComponent<MenuBarElementControl>() == this) {
                    // The release that ends the opening click is consumed here. Break also stops
                    // forwarding to any later hovered items.
                    if (MenuBarCtl.isFirstOpen) {
                        MenuBarCtl.isFirstOpen = false;
                        break;
                    }
                    if (MenuBarCtl.isOn) {
                        GetComponent<Toggle>().isOn = false;
                        MenuBarCtl.isOn = false;
                    } else {
                        MenuBarCtl.isOn = true;
                    }
                }
                // Forwarding the release lets a press on a title, drag onto an item, and release
                // select that item.
                if (Object.GetComponent<MenuElementControl>() != null) {
                    Object.GetComponent<MenuElementControl>().OnPointerUp(eventData);
                }
            }
            // isExecutable is set by OnDrag and cleared on every release.
            if (MenuBarCtl.isExecutable) {
                MenuBarCtl.isExecutable = false;
            }
            isPressed = false;
        }
    }

    /// <summary>
    /// Setter for label
    /// </summary>
    /// <param name="_Label"></param>
    public void SetLabel(string _Label) {
        Label.SetText(_Label);
    }

    /// <summary>
    /// Getter for label
    /// </summary>
    /// <returns></returns>
    public string GetLabel() {
        return Label.text;
    }

    /// <summary>
    /// Setter for background color
    /// </summary>
    /// <param name="_Color"></param>
    public void SetBackgroungColor(Color _Color) {
        Panel.color = _Color;
    }

    /// <summary>
    /// Setter for text color
    /// </summary>
    /// <param name="_Color"></param>
    public void SetTextColor(Color _Color) {
        Label.color = _Color;
    }

    /// <summary>
    /// Sets the data for Menu
    /// </summary>
    /// <param name="_Element"></param>
    public void SetElement(IMenuElement _Element) {
        _MenuElement = _Element;
    }

    /// <summary>
    /// Getter for element data
    /// </summary>
    /// <returns></returns>
    public IMenuElement GetElement() {
        return _MenuElement;
    }

    /// <summary>
    /// Sets the instance of MenuBarControl
    /// </summary>
    /// <param name="_MenuBarCtl">The instance of MenuBarControl</param>
    public void SetMenuBar(MenuBarControl _MenuBarCtl) {
        MenuBarCtl = _MenuBarCtl;
    }
    #endregion

    #region private
    /// <summary>
    /// Switchs the menu panel open and close
    /// </summary>
    public void SwitchMenu() {
        // Turns off sibling toggles under the same parent so only one menu is open at a time.
        if (GetComponent<Toggle>().isOn) {
            foreach (Toggle T in transform.parent.gameObject.GetComponentsInChildren<Toggle>()) {
                if (T != GetComponent<Toggle>()) {
                    T.isOn = false;
                }
            }
            MenuBarCtl.OpenMenu(transform, _MenuElement);
            SetTextColor(Colors.Text.SubmitColor);
            SetBackgroungColor(Colors.MenuBar.SubmitColor);
        } else {
            // Assumes a menu is currently open whenever this toggle turns off.
            MenuBarCtl.CloseMenu(MenuBarCtl.GetCurrentOpenedMenu().ItemHolder.GetComponent<MenuElementControl>());
            SetTextColor(Colors.Text.MainColor);
            SetBackgroungColor(Colors.MenuBar.MainColor);
        }
        // Child submenus are destroyed on every switch, whether opening or closing.
        foreach (MenuElementControl Element in MenuBarCtl.GetOpenedMenus()) {
            if (Element.isChildMenu) {
                Destroy(Element.gameObject);
            }
        }
    }
    #endregion

    #region IDragHandler
    public void OnDrag(PointerEventData eventData) {
        MenuBarCtl.isExecutable = true;
    }
    #endregion

    #region blink
    /// <summary>
    /// Shows the submit colours for 0.1 s, then restores colours that match the current toggle
    /// state.
    /// </summary>
    private System.Collections.IEnumerator _blink() {
        SetTextColor(Colors.Text.SubmitColor);
        SetBackgroungColor(Colors.MenuBar.SubmitColor);
        yield return new WaitForSeconds(0.1f);
        if (GetComponent<Toggle>().isOn) {
            SetTextColor(Colors.Text.SubmitColor);
            SetBackgroungColor(Colors.MenuBar.SubmitColor);
        } else {
            SetTextColor(Colors.Text.MainColor);
            SetBackgroungColor(Colors.MenuBar.MainColor);
        }
    }

    public void Blink() {
        StartCoroutine(_blink());
    }

    #endregion
}
