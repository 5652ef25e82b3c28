/*
 * Thumbnail tile for one element preset that can be clicked or dragged onto the editor.
 * Instantiate clones the prefab, builds the thumbnail sprite and stores the preset. OnBeginDrag
 * makes a floating copy of the tile, and OnDrag raises OnDragElement once per drag. While
 * dragging, Update moves the copy under the object named Editor so it follows the mouse each
 * frame. On left-button release, Update destroys the copy, raises OnDropElement with the preset
 * and ends the drag.
 */
using System;
using BreakFast;
using BreakFast.IO;

using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;


public class ElementPresetItem
	: UIBehaviour
	, IBeginDragHandler
	, IDragHandler
	, IEndDragHandler
{
	public event Action<ElementPresetItem> OnDragElement;
	public event Action<ElementPresetItem, ElementPreset> OnDropElement;
	
	[SerializeField]
	private Image thumbnailImage;
	[SerializeField]
	private Button button;

	/// <summary>
	/// Set by the first OnDrag call and cleared in Update on mouse-up; OnEndDrag never touches it.
	/// </summary>
	private bool isDragging = false;
	/// <summary>
	/// Floating copy of this tile shown during a drag; null when no copy exists.
	/// </summary>
	private GameObject instance;
	private ElementPreset preset;


	public ElementPreset Preset => preset;


	private void Update()
	{
		if(this.isDragging && this.instance != null)
		{
			var editorRectTransform = GameObject.Find("Editor").GetComponent<RectTransform>();
			var layout = GetOrAddComponent<LayoutElement>(this.instance);
			// Keeps the floating copy as wide as this tile, because it is moved out of the list's
			// layout.
			layout.preferredWidth = GetComponent<RectTransform>().rect.width;

			var fitter = GetOrAddComponent<ContentSizeFitter>(this.instance);
			fitter.horizontalFit = ContentSizeFitter.FitMode.PreferredSize;

			var instentRectTransform = this.instance.GetComponent<RectTransform>();
			// Reparented every frame under the Editor object, so the position computed below is
			// local to that rectangle.
			instentRectTransform.SetParent(editorRectTransform.transform);

			Vector2 anchoredPosition;
			RectTransformUtility.ScreenPointToLocalPointInRectangle(editorRectTransform, Input.mousePosition, null, out anchoredPosition);
			// Shifts the local point from pivot-relative to top-left-relative, matching the copy's
			// top-left anchors; e.g. a 1000x800 editor with pivot (0.5, 0.5) adds (500, -400).
			anchoredPosition += new Vector2(editorRectTransform.rect.width * editorRectTransform.pivot.x, editorRectTransform.rect.height * editorRectTransform.pivot.y * -1);
			instentRectTransform.anchoredPosition = anchoredPosition;
			
			// The drop is detected here by polling the mouse button rather than in OnEndDrag,
			// which is empty.
			if(Input.GetMouseButtonUp(0))
			{
				if(this.instance != null)
				{
					Destroy(this.instance);
					this.instance = null;
				}

				// Fires after the copy is destroyed and before isDragging is cleared.
				this.OnDropElement?.Invoke(this, this.preset);
				this.isDragging = false;
			}
		}
	}

	/// <summary>
	/// Returns the existing component of type T and adds one only when none is present, so the
	/// per-frame calls in Update do not stack components.
	/// </summary>
	private static T GetOrAddComponent<T>(GameObject gameObject)
		where T : Component
	{
		var component = gameObject.GetComponent<T>();
		if(component == null)
		{
			component = gameObject.AddComponent<T>();
		}

		return component;
	}

	public ElementPresetItem Instantiate(ElementPreset preset, RectTransform rectTransform)
	{
		//インスタンス化
		var item = Instantiate(this, rectTransform);
		//サムネイル画像用Spriteを作成
		Texture2D texture = File.LoadImageAsTexture2D(preset.ThumbnailImageBytes);
		// The sprite covers the whole texture with its pivot at the bottom-left corner.
		Sprite sprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), Vector2.zero);

		//アンカー調整
		var instanceRectTransform = item.GetComponent<RectTransform>();

		item.thumbnailImage.sprite = sprite;
		item.preset = preset;

		// Anchors the tile to its parent's top-left corner.
		instanceRectTransform.anchorMin = new Vector2(0, 1);
		instanceRectTransform.anchorMax = new Vector2(0, 1);

		return item;
	}

	public void OnBeginDrag(PointerEventData eventData)
	{
		if(this.instance == null)
		{
			//コピーを作成
			var rectTransform = GameObject.Find("EditorCanvas").GetComponent<RectTransform>();
			// Copies the whole tile GameObject; the null check above allows only one copy at a
			// time.
			this.instance = Instantiate(gameObject, rectTransform);

			var instanceRectTransform = this.instance.GetComponent<RectTransform>();
			instanceRectTransform.anchorMin = new Vector2(0, 1);
			instanceRectTransform.anchorMax = new Vector2(0, 1);
		}
	}

	public void OnDrag(PointerEventData eventData)
	{
		// Only the first OnDrag of a drag raises OnDragElement.
		if(!this.isDragging)
		{
			this.isDragging = true;
			this.OnDragElement?.Invoke(this);
		}
	}

	public void OnEndDrag(PointerEventData eventData)
	{
	}

	protected override void OnRectTransformDimensionsChange()
	{
		var rectTransForm = transform as RectTransform;

		float screenWidth = rectTransForm.rect.width;
		rectTransForm.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, screenWidth);
		// Keeps a 16:9 shape: height = width * 0.5625, e.g. 320 wide gives 180 high.
		rectTransForm.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, screenWidth * 0.5625f);
	}
}
