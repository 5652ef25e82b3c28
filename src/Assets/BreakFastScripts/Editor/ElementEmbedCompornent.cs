/*
 * Concrete element view for ElementEmbed models. It supplies its serialized number text,
 * disconnect button and connect icons to the base class's virtual properties, and it passes the
 * model's common data to the container when the model is assigned.
 */
using BreakFast;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ElementEmbedCompornent : ElementCompornent
{
    public override TextMeshProUGUI NumberText { get { return numberText; } }
    public override Button DisConnectButton { get { return disconnectButton; } }
    public override Image UpperConnectIcon { get { return upperConnectIcon; } }
    public override Image LowerConnectIcon { get { return lowerConnectIcon; } }

    public override void SetTheme(ThemeType themeType)
    {
        // The base call sets the icon from the theme's icon color; the next lines override it with
        // the text color for the embed's color.
        base.SetTheme(themeType);

        var color = Theme.GetTheme(themeType).GetTextColor(elementEmbed.ElementColor);
        ElementIconRef.color = color;
    }

    public override Element ElementRef
    {
        get { return elementEmbed; }
        set
        {
            elementEmbed = value as ElementEmbed;
            ContainerComponentRef.SetCommonData(elementEmbed.CommonContent);
        }
    }

    ElementEmbed elementEmbed;

    [SerializeField]
    TextMeshProUGUI numberText;

    [SerializeField]
    Button disconnectButton;

    [SerializeField]
    Image upperConnectIcon;

    [SerializeField]
    Image lowerConnectIcon;

    /// <summary>
    /// Hides the base Start with new, so base.Start() is called to hook the disconnect-button
    /// hover; then both connect icons start fully transparent.
    /// </summary>
    new void Start()
    {
        base.Start();
        UpperConnectIcon.color = Color.clear;
        LowerConnectIcon.color = Color.clear;
    }
}
