/*
 * Sizes and fills a tooltip speech balloon. Setting Text wraps and truncates the string by
 * language in ParseContentText. UpdateLayout then derives the balloon size from the text rect plus
 * layout padding, splitting the width between two side images around a fixed-width middle piece.
 * Layout is recomputed on Start and every frame, and a balloon given a parent through
 * SetParentObject destroys itself once that parent is gone.
 */
using BreakFast;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class BfTooltipBalloon : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    /// <summary>
    /// Width in pixels of the middle piece for a one-line balloon; CENTER_BALLOON_M_WIDTH is used
    /// instead once the text has more than one line.
    /// </summary>
    public const int CENTER_BALLOON_S_WIDTH = 18;
    public const int CENTER_BALLOON_M_WIDTH = 10;

    [Header("References")]
    public RectTransform BalloonRtf;
    public TextMeshProUGUI ContentTextRef;
    public Image BalloonImageRef;
    /// <summary>
    /// バルーンの吹き出し画像のGroup
    /// </summary>
    public LayoutGroup LayoutGroupRef;
    /// <summary>
    /// バルーンの中央部分の吹き出し画像のGroup
    /// </summary>
    public LayoutGroup CenterBalloonSpriteGroupRef;
    [SerializeField]
    private LayoutElement centerBalloonLayoutElement;

    [Header("Sprites - Upper")]
    public Sprite UpperLeftSmallBalloon;
    public Sprite UpperRightSmallBalloon;
    public Sprite UpperLeftMediumBalloon;
    public Sprite UpperRightMediumBalloon;

    [Header("Sprites - Lower")]
    public Sprite LowerLeftSmallBalloon;
    public Sprite LowerRightSmallBalloon;
    public Sprite LowerLeftMediumBalloon;
    public Sprite LowerRightMediumBalloon;

    [Header("Sprites - Center")]
    public List<Image> CenterBalloonImages = new List<Image>(3);
    public List<Sprite> UpperCenterSmallBalloons = new List<Sprite>(3);
    public List<Sprite> UpperCenterMediumBalloons = new List<Sprite>(3);
    public List<Sprite> LowerCenterSmallBalloons = new List<Sprite>(3);
    public List<Sprite> LowerCenterMediumBalloons = new List<Sprite>(3);

    /// <summary>
    /// 中央部分の長さ
    /// </summary>
    public float CenterBalloonWidth
    {
        get => centerBalloonLayoutElement.preferredWidth;
        set => centerBalloonLayoutElement.preferredWidth = value;
    }

    GameObject parentObject;
    /// <summary>
    /// Only SetParentObject sets this, so a balloon that never got a parent is not destroyed by the
    /// check in Update.
    /// </summary>
    bool isGenerated = false;

    public void SetParentObject(GameObject gameObject)
    {
        parentObject = gameObject;
        isGenerated = true;
    }

    #region Tooltip Text Properties

    public string Text
    {
        // Returns the stored text with its line breaks removed, undoing the breaks
        // ParseContentText inserted.
        get => ContentTextRef.text.Replace("\n", "");
        set
        {
            ContentTextRef.text = ParseContentText(value);
            UpdateLayout();
        }
    }

    /// <summary>
    /// Counts lines by '\n' only; a single break gives 2, which switches UpdateLayout to the medium
    /// middle width.
    /// </summary>
    public int LineCount => ContentTextRef.text.Split('\n').Length;

    public string ParseContentText(string text)
    {
        if (SettingsManager.Instance.Language == LanguageEnum.LanguageType.Japanese)
        {
            // Japanese text is cut to 50 characters, and from 30 characters on a break is inserted
            // after the 25th; for example, 40 characters become lines of 25 and 15. This branch
            // also switches the balloon sprite to the lower-left medium one.
            if (text.Length > 50)
            {
                Debug.Log("Length of tooltip text is less than or equal to 50 characters.");
                text = text.Remove(50);
            }
            if (text.Length >= 30)
            {
                text = text.Insert(25, "\n");
                BalloonImageRef.sprite = LowerLeftMediumBalloon;
            }
        }
        else
        {
            // 文字数が70文字以下
            if (text.Length > 70)
            {
                Debug.Log("Length of tooltip text is less than or equal to 70 characters.");
                text = text.Remove(70);
            }

            // 文字数が50文字以下
            if (text.Length > 50)
            {
                // Words are rejoined one by one, and the first join that would bring the text to
                // 50 characters uses a newline instead of a space. isAdded limits this to one
                // break, so the result has at most two lines. Example: words totalling 48
                // characters followed by "apple" give 48+1+5=54, so the break goes before "apple".
                var words = text.Split(' ');
                string currentText = "";
                var isAdded = false;
                for (int i = 0; i < words.Length; i++)
                {
                    string space = i == 0 ? "" : " ";
                    if ((currentText + space + words[i]).Length >= 50 && !isAdded)
                    {
                        space = "\n";
                        isAdded = true;
                    }

                    currentText = currentText + space + words[i];
                }

                text = currentText;
            }
            return text;
        }
        return text;
    }
    #endregion

    public void OnPointerEnter(PointerEventData eventData)
    {

    }

    public void OnPointerExit(PointerEventData eventData)
    {

    }

    /// <summary>
    /// 指定したSpriteをCenterBalloonImageにそれぞれ割り当てる(左端、中央、右端)
    /// </summary>
    /// <param name="sprites">長さ３のlist</param>
    public void ApplyCenterBalloonSprites(List<Sprite> sprites)
    {
        // Sprites are copied only when exactly three images are wired up, and then sprites needs
        // at least three entries. The main balloon image is made transparent either way, so only
        // the pieces show.
        if (CenterBalloonImages.Count == 3)
        {
            int i = 0;
            foreach (var c in CenterBalloonImages)
            {
                c.sprite = sprites[i];
                i++;
            }
        }

        BalloonImageRef.color = Color.clear;
    }

    public void UpdateLayout()
    {
        if (CenterBalloonSpriteGroupRef == null)
        {
            LayoutRebuilder.ForceRebuildLayoutImmediate(GetComponent<RectTransform>());
            return;
        }

        // 吹き出しの大きさを計算する
        var padding = LayoutGroupRef.padding;
        var frontSpace = padding.left + padding.right;
        var textSize = ContentTextRef.rectTransform.sizeDelta.x;
        var balloonWidth = Mathf.RoundToInt(frontSpace + textSize);

        // 中央部分の吹き出しの調整
        var centerWidth = LineCount > 1 ? CENTER_BALLOON_M_WIDTH : CENTER_BALLOON_S_WIDTH;
        // Both operands are int, so the halving truncates. A text width of 84 plus padding of 16
        // gives 100, so (100 - 18) / 2 = 41 per side and 100 overall. A width of 101 still gives
        // 41 per side and 100 overall.
        int sideBalloonWidth = Mathf.RoundToInt((balloonWidth - centerWidth) / 2);

        CenterBalloonImages[0].GetComponent<LayoutElement>().preferredWidth = sideBalloonWidth;
        CenterBalloonImages[2].GetComponent<LayoutElement>().preferredWidth = sideBalloonWidth;

        var balloonSizeX = (sideBalloonWidth * 2) + centerWidth;

        // RectTransform
        var otherSpace = padding.top + padding.bottom;
        var otherSize = ContentTextRef.rectTransform.sizeDelta.y;
        var balloonHeight = Mathf.RoundToInt(otherSpace + otherSize);
        BalloonRtf.sizeDelta = new Vector2(balloonSizeX, balloonHeight);


        LayoutRebuilder.ForceRebuildLayoutImmediate(GetComponent<RectTransform>());
    }
    #region MonoBehaviourメソッド
    // Start is called before the first frame update
    void Start()
    {
        UpdateLayout();

    }

    // Update is called once per frame
    void Update()
    {
        // 親オブジェクトが破棄されたらこのオブジェクトも自動削除する
        if (isGenerated && parentObject == null)
        {
            Destroy(gameObject);
            return;
        }

        UpdateLayout();
    }
    #endregion
}
