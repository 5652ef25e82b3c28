/*
 * Shared base for list rows that show a label, a background colour and a data item of type T. It
 * also holds extension helpers for reading page elements and element positions, and for testing
 * whether the pointer is over a given component.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using System;
using UnityEngine.EventSystems;

/// <summary>
/// Derived rows provide OnClick. OnPointerClick here does nothing.
/// </summary>
public abstract class DocumentNodeItemBase<T> : MonoBehaviour, IPointerClickHandler
{
  [Header("Binding")]
  [SerializeField] protected TextMeshProUGUI textRef;
  [SerializeField] protected Image backgroundImageRef;
  [SerializeField] protected Button buttonRef;
  /// <summary>
  /// Holds the text exactly as given. The label gets the same text with carriage returns stripped.
  /// </summary>
  private string _text = "";
  public abstract void OnClick();
  public string Text
  {
    get
    {
      return _text;
    }
    set
    {
      _text = value;
      textRef.text = SearchExtention.RemoveCarriageReturn(value);
    }
  }
  public Color TextColor
  {
    get { return textRef.color; }
    set { textRef.color = value; }
  }
  public Color BackgroundColor
  {
    get { return backgroundImageRef.color; }
    set { backgroundImageRef.color = value; }
  }
  private RectTransform _rtf;
  /// <summary>
  /// Looked up with GetComponent on first use only, then cached.
  /// </summary>
  protected RectTransform rectTransform
  {
    get
    {
      if (_rtf == null)
      {
        _rtf = GetComponent<RectTransform>();
      }
      return _rtf;
    }
  }
  public virtual T Data { get; set; }
  public DocumentNodeHolder DocumentNodeHolderRef;


  public void OnPointerClick(PointerEventData eventData)
  { }
}

public static class DocumentNodeItemExtention
{
  /// <summary>
  /// Follows the page's editor context to the current presentation and returns its element list.
  /// </summary>
  public static ReadOnlyCollection<BreakFast.Element> GetElements(this Page page)
  {
    return page.Content.EditorContextRef.CurrentPresentation.Content.Elements;
  }
  /// <summary>
  /// The anchored position plus half the size. For example, anchored (10,20) with size (100,50)
  /// gives (60,45).
  /// </summary>
  private static Vector2 GetCenterPosition(this ElementCompornent component)
  {
    var size = component.rectTransform.sizeDelta;
    return component.rectTransform.anchoredPosition + size / 2;
  }
  /// <summary>
  /// If the parent has an ElementGroupCompornent, the group's anchored position is added. With a
  /// group at (200,0), the example above becomes (260,45).
  /// </summary>
  public static Vector2 GetPositionInEditor(this ElementCompornent component)
  {
    var parent = component.transform.parent;
    if (parent != null && parent.GetComponent<ElementGroupCompornent>())
    {
      return parent.GetComponent<ElementGroupCompornent>().rectTransform.anchoredPosition + GetCenterPosition(component);
    }
    else
    {
      return GetCenterPosition(component);
    }
  }
}

public static class PointerEventExtention
{
  /// <summary>
  /// Raycasts every UI object under the pointer and checks each MonoBehaviour on each hit with
  /// Equals. It returns true at the first match and false if none match.
  /// </summary>
  public static bool isFocused<T>(this PointerEventData pointerEventData, T target)
  {
    var results = new List<RaycastResult>();
    EventSystem.current.RaycastAll(pointerEventData, results);
    foreach (var result in results)
    {
      Component[] components = result.gameObject.GetComponents<MonoBehaviour>();
      for (int i = 0; i < components.Length; i++)
      {
        if (components[i].Equals(target))
        {
          return true;
        }
      }
    }
    return false;
  }
}
