/*
 * Maintains a vertical stack of plain Image children that overlap like cards, each _Step apart and
 * _ElementHeight tall, also in edit mode. Every Update clamps the wanted count to 0..100 and adds
 * or destroys children at the end until the counts match, then lays them out. Each child spans the
 * full width, active children are placed from the top down, and the resulting height is reported
 * as preferredHeight.
 */
using BreakFast;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;


[ExecuteInEditMode]
public class ElementStackController : MonoBehaviour, ILayoutGroup
{
	public float _ElementHeight = 50;
	public float _Step = 10;

	public Sprite _ElementBackground;
	public int _StackNum;
	/// <summary>
	/// Computed by SetLayoutVertical and returned as preferredHeight.
	/// </summary>
	float _PrefferedHeight = 0;

	private void Update()
	{
		UpdateStack();
	}

	/// <summary>
	/// Rect Transform of this.
	/// </summary>
	private RectTransform rectTransform { get
		{
			return this.transform as RectTransform;
		}
	}

	public int StackNum
	{
		get { return _StackNum; }
		set
		{
			// Rebuilds immediately instead of waiting for the next Update.
			_StackNum = Mathf.Clamp(value, 0, 100);
			UpdateStack();
		}
	}


	public void SetElemenetColor(int index, Color color)
	{
		// Indexes at or past the current child count are ignored.
		if(index < rectTransform.childCount)
		{
			rectTransform.GetChild(index).GetComponent<Image>().color = color;
		}
	}

	#region ILayoutController

	#region ILayoutElement
	/// <summary>
	/// A value of -1 tells the layout system this property is not supplied; only preferredHeight
	/// carries a value.
	/// </summary>
	public float minWidth { get { return -1; } }

	public float preferredWidth { get { return -1; } }

	public float flexibleWidth { get { return -1; } }

	public float minHeight { get { return -1; } }

	public float preferredHeight { get { return _PrefferedHeight; } }

	public float flexibleHeight { get { return -1; } }

	public int layoutPriority { get { return 0; } }

	#endregion



	public void CalculateLayoutInputHorizontal() { }

	public void CalculateLayoutInputVertical() { }

	public IEnumerable<RectTransform> GetElementTransforms()
	{
		for(int i = 0; i < transform.childCount; i++)
		{
			var child = transform.GetChild(i);
			yield return child as RectTransform;
		}
	}

	public void SetLayoutHorizontal()
	{
		var width = rectTransform.rect.width;
		foreach(var elem in GetElementTransforms())
		{
			if(elem == null) continue;
			elem.SetInsetAndSizeFromParentEdge(RectTransform.Edge.Left, 0, width);
		}
	}

	public void SetLayoutVertical()
	{
		var height = _ElementHeight;
		var step = _Step;
		float total = 0;

		foreach(var elem in GetElementTransforms())
		{
			if(elem == null) continue;
			// Inactive children are skipped and take no step, so the stack closes up around them.
			if(!elem.gameObject.activeSelf) continue;

			elem.SetInsetAndSizeFromParentEdge(RectTransform.Edge.Top, total, height);
			total += step;
		}

		// The last offset plus one element height: 3 active children, height 50, step 10 give
		// offsets 0, 10, 20 and total 30, so 30 + 50 - 10 = 70. With no active children the result
		// is 50 - 10 = 40.
		_PrefferedHeight = total + height - step;
	}


	#endregion

	public void UpdateStack()
	{
		_StackNum = Mathf.Clamp(_StackNum, 0, 100);

		// return if no need to change stack
		if(transform.childCount == _StackNum) return;

		var x = _StackNum - transform.childCount;
		// A negative difference removes children from the end, a positive one adds new ones; only
		// one of the two loops runs.
		for(; x < 0; x++)
		{
			MinusStack();
		}
		for(; 0 < x; x--)
		{
			PlusStack();
		}

		InvokeLayout();
	}

	private void MinusStack()
	{
		if(transform.childCount == 0)
			return;

		// DestroyImmediate removes the child at once, which also works in edit mode.
		DestroyImmediate(transform.GetChild(transform.childCount - 1).gameObject);
	}

	private void PlusStack()
	{
		GameObject elem = new GameObject("element");
		var img = elem.AddComponent<Image>();
		img.sprite = _ElementBackground;
		img.type = Image.Type.Sliced;
		// New children start transparent until SetElemenetColor gives them a color.
		img.color = Color.clear;

		elem.transform.SetParent(transform);
		// SetParent keeps the world scale by default, so local scale is reset to one.
		elem.transform.localScale = Vector3.one;
	}

	public void InvokeLayout()
	{
		SetLayoutHorizontal();
		SetLayoutVertical();
	}

	private void OnRectTransformDimensionsChange()
	{
		// Queues a rebuild for the layout system, which later calls the ILayoutGroup methods
		// above.
		LayoutRebuilder.MarkLayoutForRebuild(rectTransform);
	}

	private void OnTransformChildrenChanged()
	{
		LayoutRebuilder.MarkLayoutForRebuild(rectTransform);
	}
}
