/*
 * Sizes and positions a dropdown's balloon background around its item grid. OptimizeHolderPosition
 * sizes the background to the items plus half the grid padding, sets the side elements' flexible
 * widths from LeftTailRatio and rebuilds. It then shifts background and items left by the middle
 * element's offset, scaled by the canvas factor, and down by half the background height. Update
 * reapplies the flexible widths every frame.
 */
using UnityEngine;
using UnityEngine.UI;

public class DropdownMenuLayoutControl : MonoBehaviour
{
    [SerializeField] private GridLayoutGroup _gridLayoutGroup;
    public GridLayoutGroup GridLayout => _gridLayoutGroup;

    [Header("Background")] [SerializeField]
    private RectTransform bgRectTransform;

    [Header("Balloon Tail")]
    [SerializeField] [Range(0, 1)] public float LeftTailRatio = 0.5f;

    public LayoutElement[] BgLayoutElements => bgRectTransform.GetComponentsInChildren<LayoutElement>();

    private Vector2 bgSizeDelta => bgRectTransform.sizeDelta;

    [Header("Items")] [SerializeField] private RectTransform itemsRectTransform;

    public Transform ItemsTransform => itemsRectTransform.transform;

    public int ItemCount => _gridLayoutGroup.gameObject.GetComponentsInChildren<Button>().Length;

    public void OptimizeHolderPosition()
    {
        //パディング含めた調整
        int offsetX = (_gridLayoutGroup.padding.left + _gridLayoutGroup.padding.right) / 2;
        // Half the summed padding per axis is added; for example, top 8 and bottom 12 add 10 to
        // the height.
        int offsetY = (_gridLayoutGroup.padding.top + _gridLayoutGroup.padding.bottom) / 2;

        bgRectTransform.sizeDelta = itemsRectTransform.sizeDelta + new Vector2(offsetX, offsetY);

        //フレキシブルサイズの更新
        setFlexibleSize();

        LayoutRebuilder.ForceRebuildLayoutImmediate(bgRectTransform); //調整した大きさで再描画
        // Needs at least three LayoutElements under the background; index 1 is the middle piece
        // whose offset from the background sets the horizontal shift.
        var heightDiff = BgLayoutElements[1].GetComponent<RectTransform>().position - bgRectTransform.position;

        //canvasのスケールにあわせて数値を修正
        bgRectTransform.anchoredPosition -=
            new Vector2Int((int) (heightDiff.x / canvasScaler.scaleFactor), (int) bgRectTransform.sizeDelta.y / 2);

        itemsRectTransform.anchoredPosition -=
            new Vector2Int((int) (heightDiff.x / canvasScaler.scaleFactor), (int) bgRectTransform.sizeDelta.y / 2);
    }

    private static CanvasScaler canvasScaler = null;

    private void setFlexibleSize()
    {
        // With background width 200 and ratio 0.25, element 0 gets 101 and element 2 gets 301; the
        // +1 keeps both positive when the ratio is 0 or 1.
        int rightFlexible = (int)(bgSizeDelta.x * 2 * LeftTailRatio);
        int leftFlexible = (int)(bgSizeDelta.x * 2 * (1 - LeftTailRatio));
        BgLayoutElements[0].flexibleWidth = rightFlexible + 1;
        BgLayoutElements[2].flexibleWidth = leftFlexible + 1;
    }

    private void setPivot()
    {
    }

    private void Awake()
    {
        if (canvasScaler == null)
        {
            // Found by name once and shared through the static field by every layout control.
            canvasScaler = GameObject.Find("EditorCanvas").GetComponent<CanvasScaler>();
        }
    }

    // Start is called before the first frame update
    void Start()
    {
    }

    // Update is called once per frame
    void Update()
    {
        setFlexibleSize();
    }
}
