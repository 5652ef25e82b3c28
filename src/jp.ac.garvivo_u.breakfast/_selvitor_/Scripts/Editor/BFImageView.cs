/*
 * Each frame, even in edit mode, resizes the referenced Image so its sprite keeps its aspect ratio
 * inside this RectTransform, either fitting within it or covering it.
 */
using UnityEngine;
using UnityEngine.UI;

[ExecuteInEditMode]
public class BFImageView : MonoBehaviour
{
	public Sprite sprite
	{
		get { return this.ImageViewRef.sprite; }
		set { this.ImageViewRef.sprite = value; }
	}

	public Image ImageViewRef;

	public enum ContentFitMode
	{
		AspectFill,
		AspectFit
	}

	public ContentFitMode FitMode;

	public void UpdateFitting()
	{
		// Without an image or a sprite, nothing is resized.
		if (ImageViewRef == null || ImageViewRef.sprite == null)
		{
			return;
		}

		var spriteSize = ImageViewRef.sprite.bounds.size;
		var spriteAspect = spriteSize.x / spriteSize.y;
		var rt = GetComponent<RectTransform>();
		var canvasAspect = rt.rect.width / rt.rect.height;
		// Fit matches the width when the sprite is wider than the container, and Fill when it is
		// narrower; for a 200x100 rect and a square sprite, Fit gives 100x100 and Fill gives
		// 200x200.
		if (FitMode == ContentFitMode.AspectFit ? spriteAspect > canvasAspect : spriteAspect < canvasAspect)
		{
			//ImageViewは横幅に合わせ、スプライトの比率から高さを調整する
			var imageWidth = rt.rect.width;
			var imageHeight = imageWidth / spriteAspect;
			ImageViewRef.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, imageWidth);
			ImageViewRef.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, imageHeight);
		}
		else
		{
			//ImageViewは高さに合わせ、スプライトの比率から横幅を調整する
			var imageHeight = rt.rect.height;
			var imageWidth = imageHeight * spriteAspect;
			ImageViewRef.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, imageWidth);
			ImageViewRef.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, imageHeight);
		}
	}

	void Update()
	{
		UpdateFitting();
	}
}
