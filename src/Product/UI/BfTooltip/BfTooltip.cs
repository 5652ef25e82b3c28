/*
 * Shows a localized speech-balloon tooltip for a UI element after the pointer rests on it. If the
 * Tooltip setting is on, OnPointerEnter makes sure a balloon instance exists and starts
 * DisplayTooltip. DisplayTooltip waits DelayDuration, fills in the text, measures it, and picks
 * one of six placements depending on whether the balloon fits above the element, overflows to the
 * right, or can be centered. The finished balloon is moved under the object named EditorCanvas so
 * it draws over other UI. Hide destroys the instance on pointer exit, on click or on any left
 * mouse press, and the next hover rebuilds it from the prefab.
 */
using System;
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using static BreakFast.LanguageHelper;

namespace BreakFast
{
    /// \~japanese
    /// <summary> ツールチップ表示を行うクラス </summary>
    public class BfTooltip : MonoBehaviour,
                             IPointerEnterHandler, IPointerExitHandler, IPointerClickHandler
    {

        /// \~japanese
        /// <summary> 表示したい文章 </summary>
        public string ContentText = "";

        /// \~japanese
        /// <summary> 表示したい文章（多言語メニュー） </summary>
        [Header("for Multi languages")]
        public string Key;

        /// \~japanese
        /// <summary> Key押下時の表示するための文章取得処理 </summary>
        public Func<string> OnChangedState { get; set; }

        /// \~japanese
        /// <summary> 文章が表示されるまでの待ち時間 </summary>
        public float DelayDuration = 2f;

        /// \~japanese
        /// <summary> 表示されるObject内での位置 </summary>
        [SerializeField]
        private Vector2 shiftPosition = Vector2.zero;

        [SerializeField]
        private GameObject tooltipObject;

        /// <summary>
        /// createTooltipObject replaces this whenever it builds a new balloon, so after a hover
        /// starts it refers to the current instance.
        /// </summary>
        [SerializeField]
        private BfTooltipBalloon tooltipBalloonRef;

        [SerializeField]
        private bool handleMouseClick;

        /// <summary>
        /// Padding captured from the prefab in Start. lowerPadding uses it unchanged, and
        /// upperPadding swaps its top and bottom values for balloons placed below the element.
        /// </summary>
        private RectOffset basePadding;
        /// <summary> ツールチップが表示可能か判断する時に使用する </summary>
        public Func<bool> DisplayCondition { get; set; }
        private float delayDeltaTime;

        private bool isPointerEnter;
        /// <summary>
        /// Static, so every tooltip shares it and any instance's Hide clears it. Update copies it
        /// into IsShowing, which therefore lags by up to one frame.
        /// </summary>
        private static bool _isShowing;

        public static bool IsShowing { get; private set; }

        private RectOffset lowerPadding => basePadding;
        private RectOffset upperPadding => new(basePadding.left, basePadding.right, basePadding.bottom, basePadding.top);

        public RectTransform Rtf => GetComponent<RectTransform>();

        private void Start()
        {
            IsShowing = false;
            _isShowing = false;
            createTooltipObject();
            basePadding = tooltipBalloonRef.LayoutGroupRef.padding;
        }

        private void Update()
        {
            IsShowing = _isShowing;

            // 左クリックするとリセット
            if (Input.GetMouseButtonDown(0))
            {
                // Every BfTooltip instance runs this check, so a left press anywhere hides each
                // one's balloon.
                Hide();
            }
        }

        private void createTooltipObject()
        {

            // Unity's overloaded equality makes a destroyed object compare equal to null, so after
            // Hide a new balloon is created here.
            if (tooltipObject != null)
            {
                return;
            }

            GameObject Prefab = Resources.Load<GameObject>("Tooltip/BfTooltip");
            // Instantiated under this element and kept inactive until DisplayTooltip positions it.
            tooltipObject = Instantiate(Prefab, Rtf.transform);
            tooltipObject.gameObject.name = "BfTooltip";

            tooltipBalloonRef = tooltipObject.GetComponent<BfTooltipBalloon>();

            RectTransform rtf = tooltipObject.GetComponent<RectTransform>();
            rtf.anchoredPosition = new Vector2(0, 0);
            LayoutRebuilder.ForceRebuildLayoutImmediate(rtf);

            tooltipObject.SetActive(false);
        }

        /// <summary>
        /// ポインタが乗った後、一定時間後にObjectを表示する
        /// </summary>
        /// <param name="delay"> ポインタが乗ってから表示されるまでの時間 </param>
        /// <returns></returns>
        public IEnumerator DisplayTooltip(float delay)
        {
            // DisplayCondition is checked once, before the delay. A false result ends the
            // coroutine without showing anything.
            if (DisplayCondition != null && !DisplayCondition())
            {
                yield break;
            }

            yield return new WaitForSeconds(delay);
            // Abandons the display if the pointer left during the delay.
            if (isPointerEnter == false)
            {
                yield break;
            }

            // A GameObject named EditorCanvas must exist, because its transform becomes the parent
            // below. The fit tests use the screen's pixel size as the canvas bounds.
            GameObject Canvas = GameObject.Find("EditorCanvas");
            int CanvasWidth = Screen.width;
            int CanvasHeight = Screen.height;


            if (tooltipObject == null)
            {
                yield break;
            }
            tooltipObject.SetActive(true);


            // 文章をセット
            tooltipBalloonRef.Text = string.IsNullOrEmpty(Key) ? ContentText : LanguageHelper.GetTooltipText(Key);
            // When OnChangedState is set, it overrides both Key and ContentText. Its result is
            // treated as a tooltip key, not as literal text.
            if (OnChangedState != null)
            {
                tooltipBalloonRef.Text = LanguageHelper.GetTooltipText(OnChangedState());
            }


            // Textのサイズを取得　背景サイズを変更
            float textWidth = tooltipBalloonRef.ContentTextRef.preferredWidth;

            RectTransform tooltipRtf = tooltipObject.GetComponent<RectTransform>();

            // The balloon is first laid out in the default placement above the element so its size
            // and the text position can be measured. With a 200-unit-wide text and shift 9,
            // anchoredPosition.x is 100 - 9 = 91, which moves the balloon right of center.
            int shift = 9;
            tooltipBalloonRef.LayoutGroupRef.padding = lowerPadding;
            tooltipRtf.anchorMin = new Vector2(0.5f, 1.0f);
            tooltipRtf.anchorMax = new Vector2(0.5f, 1.0f);
            tooltipRtf.pivot = new Vector2(0.5f, 0.0f);
            tooltipRtf.anchoredPosition = new Vector2((textWidth * 0.5f) - shift, 0);
            LayoutRebuilder.ForceRebuildLayoutImmediate(tooltipRtf);


            // MEMO --- 中央にいくための基準 --------------------
            Vector2 centerPos = tooltipBalloonRef.ContentTextRef.rectTransform.position;
            Rect rect = tooltipRtf.rect;

            // True when a balloon centered on the text would keep both its left and right edges
            // within 0..CanvasWidth.
            bool isTooltipCenterOnCanvas =
                Algorithm.Contains(centerPos.x + (rect.width / 2f), 0, CanvasWidth) &&
                Algorithm.Contains(centerPos.x - (rect.width / 2f), 0, CanvasWidth);
            // ---------------------------------------------------

            byte heightCommand = 0b_00000001;
            // Placement bits: 1 places the balloon above the element, 2 makes it extend left
            // because it would pass the right screen edge, and 4 centers it. The height bit starts
            // set and is cleared below when the balloon would pass the top of the screen.
            // Centering clears bit 2, so only the values 0 through 5 occur, and each has a case
            // below.
            byte widthCommand = 0b_00000000;
            byte centerCommand = 0b_00000000;

            // For example, with Screen.height 1080, text y at 1000 and balloon height 120, 1000 +
            // 120 > 1080, so the balloon goes below the element instead.
            if (CanvasHeight < centerPos.y + rect.height)
            {
                heightCommand = 0b_00000000;
            }

            if (CanvasWidth < centerPos.x + rect.width)
            {
                widthCommand = 0b_00000010;
            }

            if (isTooltipCenterOnCanvas)
            {
                centerCommand = 0b_00000100;
                widthCommand = 0b_00000000;
            }
            else
            {
                // Outside centered placement, the center sprite group is destroyed and the
                // ContentSizeFitter is enabled. This affects only the current instance, which Hide
                // destroys, so the next hover starts from the full prefab again.
                tooltipBalloonRef.CenterBalloonImages.Clear();
                Destroy(tooltipBalloonRef.CenterBalloonSpriteGroupRef.gameObject);
                tooltipBalloonRef.CenterBalloonSpriteGroupRef = null;
                tooltipBalloonRef.GetComponent<ContentSizeFitter>().enabled = true;
            }

            byte command = (byte)(heightCommand | widthCommand | centerCommand);
            switch (command)
            {
                case (byte)0b_00000000:
                    // Below the element: anchored to its bottom edge with the balloon's top as
                    // pivot, and using the swapped padding. The medium sprite variant is used when
                    // LineCount exceeds one.
                    tooltipBalloonRef.BalloonImageRef.sprite = tooltipBalloonRef.LineCount > 1 ? tooltipBalloonRef.UpperLeftMediumBalloon : tooltipBalloonRef.UpperLeftSmallBalloon;

                    tooltipRtf.anchorMin = new Vector2(0.5f, 0.0f);
                    tooltipRtf.anchorMax = new Vector2(0.5f, 0.0f);
                    tooltipRtf.pivot = new Vector2(0.5f, 1f);
                    tooltipRtf.anchoredPosition = new Vector2((textWidth * 0.5f) - shift, 0);
                    tooltipBalloonRef.LayoutGroupRef.padding = upperPadding;
                    break;

                case (byte)0b_00000001:
                    tooltipBalloonRef.BalloonImageRef.sprite = tooltipBalloonRef.LineCount > 1 ? tooltipBalloonRef.LowerLeftMediumBalloon : tooltipBalloonRef.LowerLeftSmallBalloon;
                    tooltipRtf.anchorMin = new Vector2(0.5f, 1.0f);
                    tooltipRtf.anchorMax = new Vector2(0.5f, 1.0f);
                    tooltipRtf.pivot = new Vector2(0.5f, 0.0f);
                    tooltipRtf.anchoredPosition = new Vector2((textWidth * 0.5f) - shift, 0);
                    break;

                case (byte)0b_00000010:
                    tooltipBalloonRef.BalloonImageRef.sprite = tooltipBalloonRef.LineCount > 1 ? tooltipBalloonRef.UpperRightMediumBalloon : tooltipBalloonRef.UpperRightSmallBalloon;
                    tooltipRtf.anchorMin = new Vector2(0.5f, 0.0f);
                    tooltipRtf.anchorMax = new Vector2(0.5f, 0.0f);
                    tooltipRtf.pivot = new Vector2(0.5f, 1f);
                    // Right-edge overflow mirrors the x offset, for example -91 instead of 91, so
                    // the balloon extends to the left.
                    tooltipRtf.anchoredPosition = new Vector2(-(textWidth * 0.5f) + shift, 0);
                    tooltipBalloonRef.LayoutGroupRef.padding = upperPadding;
                    break;

                case (byte)0b_00000011:
                    tooltipBalloonRef.BalloonImageRef.sprite = tooltipBalloonRef.LineCount > 1 ? tooltipBalloonRef.LowerRightMediumBalloon : tooltipBalloonRef.LowerRightSmallBalloon;
                    tooltipRtf.anchorMin = new Vector2(0.5f, 1.0f);
                    tooltipRtf.anchorMax = new Vector2(0.5f, 1.0f);
                    tooltipRtf.pivot = new Vector2(0.5f, 0.0f);
                    tooltipRtf.anchoredPosition = new Vector2(-(textWidth * 0.5f) + shift, 0);
                    break;

                case (byte)0b_00000100:
                    tooltipBalloonRef.BalloonImageRef.sprite = null;
                    tooltipBalloonRef.ApplyCenterBalloonSprites(tooltipBalloonRef.LineCount > 1 ? tooltipBalloonRef.UpperCenterMediumBalloons : tooltipBalloonRef.UpperCenterSmallBalloons);
                    tooltipBalloonRef.CenterBalloonWidth = tooltipBalloonRef.LineCount > 1 ? 10 : 18;
                    tooltipRtf.anchorMin = new Vector2(0.5f, 0.0f);
                    tooltipRtf.anchorMax = new Vector2(0.5f, 0.0f);
                    tooltipRtf.pivot = new Vector2(0.5f, 1.0f);
                    tooltipRtf.anchoredPosition = Vector2.zero;
                    tooltipBalloonRef.LayoutGroupRef.padding = upperPadding;
                    break;

                case (byte)0b_00000101:
                    tooltipBalloonRef.BalloonImageRef.sprite = null;
                    tooltipBalloonRef.ApplyCenterBalloonSprites(tooltipBalloonRef.LineCount > 1 ? tooltipBalloonRef.LowerCenterMediumBalloons : tooltipBalloonRef.LowerCenterSmallBalloons);
                    tooltipBalloonRef.CenterBalloonWidth = tooltipBalloonRef.LineCount > 1 ? 10 : 18;
                    tooltipRtf.anchorMin = new Vector2(0.5f, 1.0f);
                    tooltipRtf.anchorMax = new Vector2(0.5f, 1.0f);
                    tooltipRtf.pivot = new Vector2(0.5f, 0.0f);
                    tooltipRtf.anchoredPosition = Vector2.zero;

                    break;
            }

            // shiftPosition is added after every placement as a per-element adjustment.
            tooltipRtf.anchoredPosition += shiftPosition;
            LayoutRebuilder.ForceRebuildLayoutImmediate(tooltipRtf);


            // ツールチップが表示されるまでの間のレイアウトの乱れを防ぐ
            tooltipObject.SetActive(false);
            // MEMO: ツールチップを一番前へ
            Transform parentTransform = Canvas.transform;
            int siblingIndex = parentTransform.childCount + 1;
            // SetParent keeps the world position by default, so the position computed under this
            // element survives the move to the canvas.
            tooltipObject.transform.SetParent(parentTransform);
            tooltipObject.transform.SetSiblingIndex(siblingIndex);
            tooltipBalloonRef.SetParentObject(this.gameObject);

            tooltipBalloonRef.UpdateLayout();
            tooltipObject.SetActive(true);

            _isShowing = true;
        }

        public void Hide()
        {
            // With no balloon present, Hide only clears the shared flag.
            if (tooltipObject != null)
            {
                tooltipObject.SetActive(false);
                Destroy(tooltipObject);
            }

            _isShowing = false;
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            // Tooltips show only when the General Tooltip setting equals Auto ("0"). A missing key
            // defaults to Auto, so tooltips are on unless turned off.
            if (SettingsManager.Instance.GetSetting(
            SettingEnum.SectionType.General,
            SettingEnum.KeyType.Tooltip,
            SettngsConstants.Auto) == SettngsConstants.Auto)
            {
                isPointerEnter = true;
                delayDeltaTime = 0;

                createTooltipObject();
                // Each enter starts its own coroutine. Exit does not stop it, so the coroutine
                // relies on the isPointerEnter check after its delay.
                StartCoroutine(DisplayTooltip(DelayDuration));
            }
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            isPointerEnter = false;
            delayDeltaTime = 0;

            Hide();
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            Hide();
        }
    }
}
