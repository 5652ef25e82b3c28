/*
 * Draws a rubber-band selection rectangle while the left mouse button is dragged inside the editor
 * viewport, and reports that rectangle on release. Update runs updateIndicator each frame unless a
 * modal dialog is open. A press on empty space records the start point in ContentRef's local
 * space, holding the button updates the end point, and releasing computes SelectionRect and raises
 * OnEndDrag if the drag was long enough. Whenever the button is up, refresh zeroes the state so
 * the indicator collapses.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;

public class DragSelectionIndicator : MonoBehaviour
{
    private bool beginDrag;
    private bool endDrag;
    private Rect selection;

    public bool IsDebugMode;

    private Vector2 beginPosition = Vector2.zero;
    private Vector2 endPosition = Vector2.zero;

    /// <summary>
    /// Measured in ContentRef local units between the begin and end points; e.g. begin (0,0) and
    /// end (10,10) give about 14.1, so OnEndDrag is not raised.
    /// </summary>
    private float dragThreshold = 15f; // ドラッグと判定する移動距離の閾値

    [Header("Bindings")]
    public RectTransform ContentRef;
    public RectTransform IndicatorRef;

    // ドラッグ開始時のイベントメソッド
    public Action<Vector2> OnBeginDrag { get; set; }
    // ドラッグ終了時のイベントメソッド
    public Action<Rect> OnEndDrag { get; set; }
    public bool IsActive { get; private set; }
    // 現在の選択領域を表す矩形
    public Rect SelectionRect { get => selection; }
    public Vector2 BeginPosition { get => beginPosition; }
    public Vector2 EndPosition { get => endPosition; }
    /// <summary>
    /// Flips y so the origin is at the top left; with Screen.height 1080, a mouse y of 100 becomes
    /// 980. EditorViewportRegion is tested in this space.
    /// </summary>
    Vector2 mouseScreenPosition => new Vector2(Input.mousePosition.x, Screen.height - Input.mousePosition.y);
    public bool IsExpand { get; private set; }
    public Rect EditorViewportRegion { get; set; }

    // 対象オブジェクトかどうかの判定関数。
    Func<GameObject, bool> isElementComponent = (gameObj) =>
    {
        var compornent = gameObj.GetComponent<ElementCompornent>();
        if (compornent != null && compornent.IsSeparator == false)
        {
            return true;
        }
        return false;
    };


    // レイキャストが当たったゲームオブジェクトのリスト
    [SerializeField]
    private List<GameObject> raycastHitGameObjects = new List<GameObject>();





    // Start is called before the first frame update
    void Start()
    {
        IsExpand = false;
        IsActive = false;
        EditorViewportRegion = new Rect();
        refresh();
        IsDebugMode = false;
    }

    // Update is called once per frame
    void Update()
    {
        if (AppDialog.IsShowingModalDialog() == true)
        {
            return;
        }

        updateIndicator();
    }

    private void updateIndicator()
    {

        //マウスを押した場合ビギンドラッグとする
        if (Input.GetMouseButtonDown(0))
        {
            if (this.beginDrag == false)
            {
                // A press only starts a drag when it is inside the viewport and no raycast hit is
                // an element or a listed object, so clicks on items keep their own behaviour.
                if (EditorViewportRegion.Contains(mouseScreenPosition))
                {
                    List<RaycastResult> raycastResults = Algorithm.GetRaycastResults();
                    if (raycastResults.Any(r => isElementComponent.Invoke(r.gameObject)))
                    {
                        return;
                    }
                    if (raycastResults.Any(r => raycastHitGameObjects.Contains(r.gameObject)))
                    {
                        return;
                    }

                    this.beginDrag = true;
                    this.endDrag = false;

                    // マウス下げた場所を計算
                    RectTransformUtility.ScreenPointToLocalPointInRectangle(ContentRef, Input.mousePosition, null, out beginPosition);
                    IndicatorRef.localPosition = beginPosition;

                    // ドラッグ開始時に呼ぶメソッドを実行
                    if (OnBeginDrag != null)
                    {
                        OnBeginDrag(beginPosition);
                    }
                }
            }
        }

        //マウスを押していてビギンドラッグになっていたら
        //アクティブにする
        if (Input.GetMouseButton(0) && this.beginDrag == true && this.endDrag == false)
        {
            IsActive = true;
            RectTransformUtility.ScreenPointToLocalPointInRectangle(ContentRef, Input.mousePosition, null, out endPosition);
        }

        //マウスを上げた場合エンドドラッグにする
        if (Input.GetMouseButtonUp(0) && !this.endDrag && this.beginDrag)
        {
            RectTransformUtility.ScreenPointToLocalPointInRectangle(ContentRef, Input.mousePosition, null, out endPosition);
            this.endDrag = true;
            this.beginDrag = false;

            //現在の位置を計算
            calculateIndicator();


            //ドラッグが終わった場合呼ぶメソッドを実行
            if (OnEndDrag != null && Vector2.Distance(this.beginPosition, this.EndPosition) > dragThreshold)
            {
                OnEndDrag(this.SelectionRect);
            }
        }


        // マウスの左ボタンを離している間はリセットする
        if (!Input.GetMouseButton(0))
        {
            // Also reached on the release frame, so state is cleared right after OnEndDrag; the
            // final calculateIndicator then sizes the indicator from zero positions.
            refresh();
        }


        // インジケータの現在の位置を計算
        calculateIndicator();
    }


    /// <summary>
    /// Resets the drag flags, both positions, IsExpand and IsActive; Start calls it too, so the
    /// first frame begins idle.
    /// </summary>
    private void refresh()
    {
        this.endDrag = false;
        this.beginDrag = false;
        this.beginPosition = Vector2.zero;
        this.endPosition = Vector2.zero;
        this.IsExpand = false;
        IsActive = false;
    }


    // セレクションインジケータを計算して反映する関数
    private void calculateIndicator()
    {

        if (IsActive == false)
        {
            IndicatorRef.localScale = Vector2.zero;
        }

        // 位置の差（範囲のサイズ）を出す
        Vector2 sizeDelta = endPosition - beginPosition;

        // 選択枠の座標値を計算する
        selection = new Rect(beginPosition, sizeDelta);

        // Mirrors the indicator according to drag direction, because its width and height are set
        // from absolute values below; e.g. sizeDelta (-50, 30) gives scale (-1, -1), and (50, -30)
        // gives (1, 1).
        int ScaleX = sizeDelta.x < 0 ? -1 : 1;
        int ScaleY = sizeDelta.y < 0 ? 1 : -1;

        IndicatorRef.localScale = new Vector2(ScaleX, ScaleY);

        // サイズ・座標を反映
        IndicatorRef.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, Mathf.Abs(sizeDelta.x));
        IndicatorRef.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, Mathf.Abs(sizeDelta.y));

        // As the last sibling, the indicator draws over the other children of its parent.
        IndicatorRef.SetAsLastSibling();
    }
}
