/*
 * Draws an element's selection highlight or plain border on one Image every frame, choosing
 * sprite, color and padding from public state that other code sets. While Selected, the sprite
 * follows ConnectionState, and the color is strong with HasMacroFocus and weak without it. When
 * not selected, a border sprite is shown only if ColorType is None; otherwise the image is made
 * transparent. The RectOffset values are static and shared by every instance; the first Awake
 * creates them.
 */
using BreakFast;
using BreakFast.IO;
using NanoPlist;

using UnityEngine;
using UnityEngine.UI;


/// <summary>
/// Element の選択状態を表すコンポーネントです.
/// </summary>
public class ElementSelection: MonoBehaviour
{
	public bool Selected = false;

	public bool HasMacroFocus = false;

	/// <summary>
	/// Picks which of the four sprite variants and which offset are used; a value outside the four
	/// listed cases makes both sprite lookups throw.
	/// </summary>
	public ConnectionStateType ConnectionState = ConnectionStateType.NoConnection;

	public ElementColorType ColorType = ElementColorType.None;

	[SerializeField]
	private Image selectionImage = null;
	[Header("Colors")]
	[SerializeField]
	private Color selectedColor = Color.white;
	[SerializeField]
	private Color bgImageBorderColor = Color.white;
	[SerializeField]
	private Color weakSelectedColor = Color.white;

	[Header("Selected")]
	[SerializeField]
	private Sprite selectedSingle = null;
	[SerializeField]
	private Sprite selectedTop = null;
	[SerializeField]
	private Sprite selectedBottom = null;
	[SerializeField]
	private Sprite selectedBoth = null;

	[Header("BackgroundImage")]
	[SerializeField]
	private Sprite borderSingle = null;
	[SerializeField]
	private Sprite borderTop = null;
	[SerializeField]
	private Sprite borderBottom = null;
	[SerializeField]
	private Sprite borderBoth = null;

	/// <summary>
	/// Shared by all instances; Awake fills each one only while it is still null.
	/// </summary>
	private static RectOffset offsetDefault;
	private static RectOffset offsetTop;
	private static RectOffset offsetBoth;
	private static RectOffset offsetBg;

	private void Awake()
	{
		if(offsetDefault == null)
			offsetDefault = new RectOffset(0, 0, 0, 0);

		if(offsetTop == null)
			offsetTop = new RectOffset(0, 0, -3, 0);

		if(offsetBoth == null)
			offsetBoth = offsetTop;

		if(offsetBg == null)
			offsetBg = new RectOffset(2, 2, 0, 0);
	}

	public void Update()
	{
		if(this.Selected)
		{
			this.selectionImage.color = this.HasMacroFocus ? this.selectedColor : this.weakSelectedColor;
			this.selectionImage.sprite = this.GetSelectionSprite(this.ConnectionState);
			
			var offset = this.GetRectOffset(this.ConnectionState);
			this.selectionImage.rectTransform.SetStretchedOffset(offset);
		}
		else
		{
			if(this.ColorType == ElementColorType.None)
			{
				this.selectionImage.color = this.bgImageBorderColor;
				this.selectionImage.sprite = this.GetBorderSprite(this.ConnectionState);
			}
			else
			{
				// Colored elements hide the border by making the image transparent; the sprite is
				// left unchanged.
				this.selectionImage.color = Color.clear;
			}

			// When unselected, offsetBg is used regardless of connection state.
			this.selectionImage.rectTransform.SetStretchedOffset(offsetBg);
		}
	}

	/// <summary>
	/// Only top-connected states get offsetTop, and ConnectedBottom uses the default; unlisted
	/// states fall back to the default instead of throwing.
	/// </summary>
	public RectOffset GetRectOffset(ConnectionStateType connectionState)
	{ 
		switch (connectionState)
		{
			case ConnectionStateType.NoConnection:
				return offsetDefault;

			case ConnectionStateType.ConnectedTop:
				return offsetTop;

			case ConnectionStateType.ConnectedBottom:
				return offsetDefault;

			case ConnectionStateType.ConnectedBoth:
				return offsetBoth;
			
			default:
				return offsetDefault;
		}
	}

	public Sprite GetBorderSprite(ConnectionStateType connectionState)
	{
		switch (connectionState)
		{
			case ConnectionStateType.NoConnection:
				return this.borderSingle;

			case ConnectionStateType.ConnectedTop:
				return this.borderTop;

			case ConnectionStateType.ConnectedBottom:
				return this.borderBottom;

			case ConnectionStateType.ConnectedBoth:
				return this.borderBoth;
			
			default:
				// Unlike GetRectOffset, an unlisted state throws here, and Update calls this every
				// frame while the element is unselected with ColorType None.
				throw new System.Exception("[ElementSelection] ConnectionState not defined type.");
		}
	}

	public Sprite GetSelectionSprite(ConnectionStateType connectionState)
	{
		switch (connectionState)
		{
			case ConnectionStateType.NoConnection:
				return this.selectedSingle;

			case ConnectionStateType.ConnectedTop:
				return this.selectedTop;

			case ConnectionStateType.ConnectedBottom:
				return this.selectedBottom;

			case ConnectionStateType.ConnectedBoth:
				return this.selectedBoth;
			
			default:
				throw new System.Exception("[ElementSelection] ConnectionState not defined type.");
		}
	}
}
