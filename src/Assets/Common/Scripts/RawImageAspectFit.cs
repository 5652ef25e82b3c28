/*
 * Every frame, and in edit mode too, sets the sibling LayoutElement's preferred size so the
 * RawImage texture keeps its aspect ratio inside the parent rect, shrunk by Inset on each side.
 * AspectFit keeps the image inside that area, while AspectFill covers it. Without a texture, the
 * image is made transparent and sizing is skipped.
 */
using UnityEngine;
using UnityEngine.UI;

[ExecuteInEditMode]
public class RawImageAspectFit : MonoBehaviour
{

    public ContentFitMode FitMode;
    public enum ContentFitMode
    {
        AspectFit,
        AspectFill,
    }

    public float Inset;

    public void UpdateFitting()
    {
        if(GetComponent<RawImage>() != null)
        {
            GetComponent<RawImage>().color = GetComponent<RawImage>().texture == null ? Color.clear : Color.white;
        }

        if (GetComponent<RawImage>() == null || GetComponent<RawImage>().texture == null || GetComponent<LayoutElement>() == null)
        {
            return;
        }

        var rawImage = GetComponent<RawImage>();
        var layout = GetComponent<LayoutElement>();

        Vector2 imageSize = new Vector2(rawImage.texture.width, rawImage.texture.height);
        float imageRatio = imageSize.x / imageSize.y;

        Rect parent = transform.parent.GetComponent<RectTransform>().rect;
        parent.size -= new Vector2(Inset * 2, Inset * 2);
        float parentRatio = parent.width / parent.height;

        // A 200 by 100 texture (ratio 2) in a 400 by 400 parent (ratio 1) shows both branches.
        // AspectFit takes this branch and gives 400 by 200, while AspectFill takes the other and
        // gives 800 by 400.
        if ((FitMode == ContentFitMode.AspectFit && (imageRatio > parentRatio)) || (FitMode == ContentFitMode.AspectFill && (imageRatio < parentRatio)))
        {
            var width = parent.width;
            var height = width / imageRatio;
            layout.preferredWidth = width;
            layout.preferredHeight = height;
        }
        else
        {
            var height = parent.height;
            var width = height * imageRatio;
            layout.preferredWidth = width;
            layout.preferredHeight = height;
        }
    }

    private void Update()
    {
        UpdateFitting();
    }
}
