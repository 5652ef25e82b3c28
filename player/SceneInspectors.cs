// The inspectors the missing scene held under the editor's inspector content: one object per inspector
// with its sub-inspectors, and the parts the code indexes or the fill cannot make (the toggle lists, in
// the order of the values the code gives them, the spinners' buttons, the pictogram's icon list, the
// buttons the scene wires to public handlers). SceneFill makes every other reference a blank.
using System;
using System.Collections.Generic;
using System.Linq;
using BreakFast;
using UnityEngine;
using UnityEngine.UI;
using Spinner = UIWidgets.Spinner;
using static BreakFast.Player.BreakFastScene;

namespace BreakFast.Player
{
    /// <summary>
    /// Build makes each inspector as a new child object of the editor's inspector content, gives it
    /// the parts it needs through the helpers at the bottom of the class, and registers it on the
    /// editor. Sub-inspectors go under their parent inspector's object instead.
    /// </summary>
    public static class SceneInspectors
    {
        /// <summary>
        /// Build reads the editor's InspectorContentRef and main's theme, screen mode and cover
        /// image inspector references without null checks, so these must already be set when it
        /// runs.
        /// </summary>
        public static void Build(BreakFastEditor editor, MainController main)
        {
            var content = editor.InspectorContentRef;
            SceneFill.Companion(typeof(IconFontStyleList), typeof(LayoutElement));

            // Each toggle list is a child group named after its role, holding toggles numbered
            // from 0. Here the text inspector gets four lists of three toggles each, assigned to
            // its public fields.
            var text = Add<TextInspectorController>("TextInspector", content);
            text.FontSizeToggleRefs = Toggles(text, "FontSize", 3);
            text.HeightToggleRefs = Toggles(text, "Height", 3);
            text.AlignVToggleRefs = Toggles(text, "AlignV", 3);
            text.AlignHToggleRefs = Toggles(text, "AlignH", 3);
            // The OpenLink click goes straight to the text inspector's public handler, so no scene
            // wiring is needed for it.
            NewButton(text, "OpenLink").onClick.AddListener(text.OnClickOpenLinkButton);

            var image = Add<ImageInspectorController>("ImageInspector", content);
            Set(image, "heightToggles", Toggles(image, "Height", 3));
            // Five toggles each for Clip and Crop, which is as many as ClipMode and AlignmentMode
            // have distinct values (the aliases add none).
            Set(image, "clippingToggles", Toggles(image, "Clip", 5));
            Set(image, "alignmentToggles", Toggles(image, "Crop", 5));

            var widget = Add<WidgetInspectorController>("WidgetInspector", content);
            // Each widget sub-inspector is built as a child of the widget inspector's object,
            // given its own parts, and then stored in the widget inspector's field named in the
            // following Set call.
            var timer = Add<TimerWidgetInspector>("Timer", widget.transform);
            // The spinner bounds are 0 to 99 for minutes and 0 to 59 for seconds.
            Set(timer, "minSpinner", NewSpinner(timer, "Minutes", 0, 99));
            Set(timer, "secSpinner", NewSpinner(timer, "Seconds", 0, 59));
            Set(widget, "timerWidgetInspector", timer);
            var universe = Add<UniverseWidgetInspector>("Universe", widget.transform);
            Set(universe, "titleFontSizeToggles", Toggles(universe, "TitleSize", 3));
            Set(universe, "flyingStringsFontSizeToggles", Toggles(universe, "StringsSize", 3));
            Set(widget, "universeWidgetInspector", universe);
            var chart = Add<ChartWidgetInspector>("Chart", widget.transform);
            Set(chart, "designToggles", Toggles(chart, "Type", 2));
            Set(chart, "usageToggles", Toggles(chart, "Guide", 2));
            Set(chart, "unitToggles", Toggles(chart, "Unit", 3));
            // The decimal places spinner allows 0 to 9.
            Set(chart, "decimalPlacesCountSpinner", NewSpinner(chart, "Decimals", 0, 9));
            Set(widget, "chartWidgetInspector", chart);
            Set(widget, "pictogramWidgetInspector", Pictogram(widget.transform));

            var embed = Add<EmbedInspector>("EmbedInspector", content);
            Set(embed, "heightToggles", Toggles(embed, "Height", 3));

            var height = Add<HeightInspector>("HeightInspector", content);
            Set(height, "heightToggles", Toggles(height, "Height", 3));

            var color = Add<ColorInspectorController>("ColorInspector", content);
            color.ColorToggleRefs = Toggles(color, "Color", 3);

            var animation = Add<AnimationInspectorController>("AnimationInspector", content);
            animation.AnimationToggleRefs = Toggles(animation, "Animation", 2);
            animation.ScrollToggleRefs = Toggles(animation, "Scroll", 2);

            var presenter = Add<PresenterInspector>("PresenterInspector", content);

            // The element inspectors are added in this order. The two group inspectors below go
            // into the editor's separate GroupInspectors list.
            editor.Inspectors.AddRange(new IElementInspector[] { text, image, widget, embed, height, color, animation, presenter });

            var groupColor = Add<ColorGroupInspectorController>("ColorGroupInspector", content);
            groupColor.ColorToggleRefs = Toggles(groupColor, "Color", 4);
            var groupLayout = Add<GroupLayoutInspectorController>("GroupLayoutInspector", content);
            // Six grid toggles and four frame toggles, matching the counts of GridLayoutType and
            // FrameLayoutType values.
            groupLayout.GridToggleRefs = Toggles(groupLayout, "Grid", 6);
            groupLayout.FrameToggleRefs = Toggles(groupLayout, "Frame", 4);
            editor.GroupInspectors.AddRange(new IElementInspector[] { groupColor, groupLayout });

            // The count comes from ThemeType itself: there is one toggle per declared value, so
            // adding a theme value adds a toggle with no change here.
            main.ThemeInspectorControllerRef.ThemeToggleRefs = Toggles(main.ThemeInspectorControllerRef, "Theme", Enum.GetValues(typeof(ThemeType)).Length);
            // The screen mode inspector's list is passed as an array, unlike the lists the other
            // Set calls get.
            Set(main.ScreenModeInspectorRef, "toggles", Toggles(main.ScreenModeInspectorRef, "Mode", 4).ToArray());
            var cover = main.CoverImageInspectorControllerRef;
            // Both cover buttons call the cover inspector's public handlers. Both start at the
            // owner's origin until the loop below moves them 55 units to each side.
            var import = NewButton(cover, "Import");
            import.onClick.AddListener(cover.OnSelectedImport);
            var media = NewButton(cover, "MediaSelector");
            media.onClick.AddListener(cover.OnSelectedMediaSelector);
            // Side by side under the inspector's top, so that the pointer reaches each.
            foreach (var (button, x) in new[] { (import, -55f), (media, 55f) })
            {
                ((RectTransform)button.transform).pivot = new Vector2(0.5f, 1f);
                ((RectTransform)button.transform).anchoredPosition = new Vector2(x, 0f);
            }
        }

        // The pictogram's icon lists sit in a scroll view: recently used icons, then all icons.
        static PictogramWidgetInspector Pictogram(Transform parent)
        {
            // The pictogram inspector gets height toggles, six colour buttons and a scrolling pair
            // of icon lists.
            var pictogram = Add<PictogramWidgetInspector>("Pictogram", parent);
            Set(pictogram, "heightToggles", Toggles(pictogram, "Height", 3));
            // The buttons are named by index and their Image is tinted with that colour. For
            // example, index 3 becomes "Color3" with colour (0, 0.6, 0).
            Set(pictogram, "colorButtons", new[] { Color.black, Color.white, Color.red, new Color(0f, 0.6f, 0f), new Color(0f, 0.4f, 1f), new Color(1f, 0.8f, 0f) }
                .Select((c, i) =>
                {
                    var button = NewButton(pictogram, "Color" + i);
                    button.image.color = c;
                    return button;
                }).ToList());
            // The hierarchy is Icons (ScrollRect) > Viewport (Image) > Content
            // (VerticalLayoutGroup), with the scrollbar as a second child of Icons.
            var scroll = Add<ScrollRect>("Icons", pictogram.transform);
            var viewport = Add<Image>("Viewport", scroll.transform);
            var list = Add<VerticalLayoutGroup>("Content", viewport.transform);
            // The fitter sizes Content's height to its preferred height, so the content can grow
            // taller than the viewport and the ScrollRect has something to scroll.
            list.gameObject.AddComponent<ContentSizeFitter>().verticalFit = ContentSizeFitter.FitMode.PreferredSize;
            scroll.viewport = (RectTransform)viewport.transform;
            scroll.content = (RectTransform)list.transform;
            scroll.verticalScrollbar = Add<Scrollbar>("Scrollbar", scroll.transform);
            Set(pictogram, "scrollRect", scroll);
            Set(pictogram, "listViewport", scroll.viewport);
            // The VerticalLayoutGroup stacks its children in sibling order, so the order of these
            // calls is the display order: recent title, recent icons, all title, all icons.
            Set(pictogram, "recentlyTitleText", Add<TMPro.TextMeshProUGUI>("RecentTitle", list.transform));
            Set(pictogram, "recentlyIconFont", Icons("Recent", list.transform));
            Set(pictogram, "allTitleText", Add<TMPro.TextMeshProUGUI>("AllTitle", list.transform));
            Set(pictogram, "iconFont", Icons("All", list.transform));
            return pictogram;
        }

        static IconFont Icons(string name, Transform parent)
        {
            var icons = Add<IconFont>(name, parent);
            // Resources.Load returns null when no TextAsset exists at that path, in which case
            // every entry of the array below is null.
            var codepoints = Resources.Load<TextAsset>("Elements/IconFontCodepoints");
            // The one codepoints asset is repeated once per IconFont.FontStyle value.
            Set(icons, "codepointsAssets", Enumerable.Repeat(codepoints, Enum.GetValues(typeof(IconFont.FontStyle)).Length).ToArray());
            return icons;
        }

        /// <summary>
        /// Every helper builds through this method: a new object with a RectTransform, parented
        /// without keeping world position, so it takes its layout from the parent.
        /// </summary>
        static T Add<T>(string name, Transform parent) where T : Component
        {
            var go = new GameObject(name, typeof(RectTransform));
            go.transform.SetParent(parent, false);
            // When T is RectTransform, as for a toggle group, the existing component is returned
            // instead of a second one being added.
            return go.GetComponent<T>() ?? go.AddComponent<T>();
        }

        /// <summary>
        /// Toggles(text, "FontSize", 3) makes a "FontSize" object under the owner with children
        /// FontSize0, FontSize1 and FontSize2, returned in that order.
        /// </summary>
        static List<Toggle> Toggles(Component owner, string name, int count)
        {
            var group = Add<RectTransform>(name, owner.transform);
            return Enumerable.Range(0, count).Select(i =>
            {
                var toggle = Add<Toggle>(name + i, group);
                // The Image becomes the toggle's target graphic, so the toggle has a graphic to
                // drive its transitions.
                toggle.targetGraphic = toggle.gameObject.AddComponent<Image>();
                return toggle;
            }).ToList();
        }

        static Button NewButton(Component owner, string name)
        {
            var button = Add<Button>(name, owner.transform);
            button.targetGraphic = button.gameObject.AddComponent<Image>();
            return button;
        }

        static Spinner NewSpinner(Component owner, string name, int min, int max)
        {
            // The bounds and the plus and minus buttons are set by field name; the buttons are
            // children of the spinner.
            var spinner = Add<Spinner>(name, owner.transform);
            Set(spinner, "_min", min);
            Set(spinner, "_max", max);
            Set(spinner, "plusButton", NewButton(spinner, "Plus"));
            Set(spinner, "minusButton", NewButton(spinner, "Minus"));
            return spinner;
        }
    }
}
