/*
 * Sizes an Image through its LayoutElement so the sprite keeps its aspect ratio inside the parent
 * rect, shrunk by Inset on each side. Depending on FitMode, the sprite either fits within that
 * area or fills it. The fitting runs every frame, including in edit mode.
 */
using UnityEngine;
using UnityEngine.UI;

[ExecuteInEditMode]
public class ImageAspectFit : MonoBehaviour
{
    public ContentFitMode FitMode;

    public float Inset;

    public enum ContentFitMode
    {
        AspectFit,

        AspectFill,
    }

    public void UpdateFitting()
    {
        // Imageコンポーネント取得
        var img = GetComponent<Image>();
        var layoutElem = GetComponent<LayoutElement>();
        if (img != null)
        {
            // A missing sprite is made fully transparent so that no white box shows.
            img.color = img.sprite == null ? Color.clear : Color.white;
        }

        // スプライトの他張り付けなければ終了
        if (img == null || img.sprite == null || layoutElem == null) return;

        // スプライトのサイズからアスペクト比率計算
        var spriteBounds = img.sprite.bounds;
        var spriteSize = spriteBounds.size;
        var sizeRatio = spriteSize.x / spriteSize.y;

        // スプライトの表示枠からアスペクト比率計算
        var rectTransform = transform.parent.GetComponent<RectTransform>();
        var rect = rectTransform.rect;
        rect.size -= new Vector2(Inset * 2f, Inset * 2f);
        var rectRatio = rect.width / rect.height;

        // モードに応じた比率を比較して、アスペクト比を元にサイズを計算
        if ((FitMode == ContentFitMode.AspectFit && sizeRatio > rectRatio) ||
            (FitMode == ContentFitMode.AspectFill && sizeRatio < rectRatio))
        {
            // 横幅基準で高さを決める
            var width = rect.width;
            var height = width / sizeRatio;
            layoutElem.preferredWidth = width;
            layoutElem.preferredHeight = height;
        }
        else
        {
            // 高さ基準で横幅を決める
            var height = rect.height;
            var width = height * sizeRatio;
            layoutElem.preferredWidth = width;
            layoutElem.preferredHeight = height;
        }
    }

    private void Update()
    {
        UpdateFitting();
    }
}
