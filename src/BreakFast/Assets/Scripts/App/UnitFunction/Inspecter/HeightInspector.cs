/*
 * Inspector panel that sets the low, medium or high height on selections of two or more image,
 * embed or text elements. UpdateUI decides visibility and, when shown, selects the first element's
 * height in the toggle group. Picking a toggle rewrites the height on each element that has one,
 * delivers the changes through the callback from SetDeliverEvent, and keeps the new elements as
 * current. The toggle manager is built in Awake, so it exists when Start first calls UpdateUI.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BreakFast;

public class HeightInspector : IElementInspector {
    private IEnumerable<Element> _elements = new Element[0];

    //--------------------------------
    [UnityEngine.SerializeField] private List<UnityEngine.UI.Toggle> heightToggles;
    //--------------------------------

    private Action<IEnumerable<ModifyElement>> _deliver;

    /// <summary>
    /// Built in Awake from heightToggles and the three height values; its selection event drives
    /// OnSelectedHeightType.
    /// </summary>
    private ToggleManager<HightType> _HeightToggleManager;

    //-----------------------------------------------------------------
    // IElementInspector

    public override void SetCurrentElements(IEnumerable<Element> elements) {
        // The same instances in the same order skip the refresh, so the toggles are not reset on
        // repeated calls.
        if (Algorithm.SequenceReferenceEqual(_elements, elements)) { return; }

        _elements = elements.ToList();
        UpdateUI();
    }

    public override void SetDeliverEvent(Action<IEnumerable<ModifyElement>> onModify) {
        _deliver = onModify;
    }

    public override void SetTheme(ThemeType themeType) {
        
    }

    public override void SetViewport(UnityEngine.RectTransform viewport, UnityEngine.UI.ScrollRect inspectorScrollRect) {
        return;
    }

    //-----------------------------------------------------------------
    // Public

    public void Commit(IEnumerable<ModifyElement> modifyElements) {
        // Apply's projection creates new elements each time it is enumerated. Materializing it
        // once makes the delivered and the kept elements the same instances.
        modifyElements = modifyElements.ToList();
        // There is no change check here, so picking the already-selected height still delivers a
        // modification for every element.
        _deliver(modifyElements);

        _elements = modifyElements.Select(e => e.newElement).ToList();
    }

    //-----------------------------------------------------------------
    // Private

    private void OnSelectedHeightType(HightType heightType) {
        UnityEngine.Debug.Log($"Selected Height Type: {heightType}");
        var modifyElements = Apply(_elements, heightType);
        Commit(modifyElements);
    }

    private IEnumerable<ModifyElement> Apply(IEnumerable<Element> elements, HightType heightType) {
        // Elements without a height are filtered out first, so the default branch is reached only
        // if HasHeightType and this switch disagree.
        return elements.Where(HasHeightType).Select(element => {
                                                        var elementType = element.GetElementType();

                                                        switch (elementType) {
                                                            case ElementType.Image: {
                                                                // The edited content is wrapped in a new element,
                                                                // while the original element is kept as oldElement
                                                                // for the change record.
                                                                var imCont = (element as ElementImage).Content;
                                                                imCont.Height = heightType;
                                                                return new ModifyElement() {
                                                                    oldElement = element,
                                                                    newElement = new ElementImage(imCont, false)
                                                                };
                                                            }
                                                            case ElementType.Embed: {
                                                                var embCont = (element as ElementEmbed).Content;
                                                                embCont.Height = heightType;
                                                                return new ModifyElement() {
                                                                    oldElement = element,
                                                                    newElement = new ElementEmbed(embCont)
                                                                };
                                                            }
                                                            case ElementType.Text: {
                                                                var texCont = (element as ElementText).Content;
                                                                // Text elements store their height in TextHeight
                                                                // rather than Height.
                                                                texCont.TextHeight = heightType;
                                                                return new ModifyElement() {
                                                                    oldElement = element,
                                                                    newElement = new ElementText(texCont)
                                                                };
                                                            }

                                                            default:
                                                                throw new Exception("Not supported type");
                                                        }
                                                    });
    }

    /// <summary>
    /// Must list the same types that Apply handles; the two switches have to stay in step.
    /// </summary>
    private static bool HasHeightType(Element element) {
        var elementType = element.GetElementType();

        switch (elementType) {
            case ElementType.Image:
            case ElementType.Embed:
            case ElementType.Text: return true;
            default:               return false;
        }
    }

    void Awake() {
        _HeightToggleManager = new ToggleManager<HightType>(
            heightToggles,
            new[] {
                HightType.Low,
                HightType.Medium,
                HightType.High,
            });

        _HeightToggleManager.OnToggleSelected += OnSelectedHeightType;
    }

    void Start() {
        UpdateUI();
    }

    private void UpdateUI() {
        var firstElement = _elements.FirstOrDefault();

        //============================================================
        // Not Valid

        if (firstElement == null) {
            gameObject.SetActive(false);
            return;
        }


        // A single element hides the panel; for example, one selected image never shows it.
        if (_elements.Count() < 2) {
            gameObject.SetActive(false);
            return;
        }

        //-------------------------------------------------------------
        // Type
        bool isSameType = true;

        foreach (var element in _elements) {
            if (firstElement.GetElementType() != element.GetElementType()) {
                isSameType = false;
                break;
            }
        }

        // A single-kind selection is shown only when it is all images with at least two image
        // types. For example, two text elements are hidden, while two images of different image
        // types are shown.
        if (isSameType) {
            if (firstElement.GetElementType() == ElementType.Image) {
                bool isSameImageType = true;

                var firstImageElement = firstElement as ElementImage;

                foreach (ElementImage element in _elements) {
                    if (firstImageElement.Content.Type != element.Content.Type) {
                        isSameImageType = false;
                        break;
                    }
                }

                if (isSameImageType) {
                    gameObject.SetActive(false);
                    return;
                }
            }
            else {
                gameObject.SetActive(false);
                return;
            }
        }

        //-------------------------------------------------------------
        // Height
        foreach (var element in _elements) {
            if (HasHeightType(element) == false) {
                gameObject.SetActive(false);
                return;
            }
        }

        //============================================================
        // Show
        gameObject.SetActive(true);

        // The toggles show only the first element's height, even when other elements differ.
        if (firstElement.GetElementType() == ElementType.Image) {
            var imElm = firstElement as ElementImage;
            _HeightToggleManager.Select(imElm.Content.Height);
        }
        else if (firstElement.GetElementType() == ElementType.Embed) {
            var embElm = firstElement as ElementEmbed;
            _HeightToggleManager.Select(embElm.Content.Height);
        }
        else if (firstElement.GetElementType() == ElementType.Text) {
            var textElm = firstElement as ElementText;
            _HeightToggleManager.Select(textElm.Content.TextHeight);
        }
    }
}
