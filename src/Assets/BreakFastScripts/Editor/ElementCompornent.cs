/*
 * Abstract base for the editor's element views, kept alongside the element model exposed through
 * ElementRef. Selection and connection state are stored in the attached
 * ElementContainerCompornent, which redraws the background. Subclasses supply the model and,
 * optionally, number text, disconnect button and connect icons; the base versions of these return
 * null. Start hooks hover events on the disconnect button, so that on hover its arrows fade to the
 * previous element's color and this element's color. The class also builds the right-click context
 * menu, selecting the element under the pointer before listing commands.
 */
using BreakFast;
using DG.Tweening;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public abstract class ElementCompornent
    : MonoBehaviour, IBfContextMenu, ICanvasElement
{
    /// <summary>
    /// ビジュアルの更新を行うビューモデル
    /// </summary>
    public ElementContainerCompornent ContainerComponentRef;

    /// <summary>
    /// エレメントのイベントトリガー
    /// </summary>
    public ElementEventTrigger EventTriggerRef;

    /// <summary>
    /// DisConnectButton
    /// </summary>
    public GroupDisConnectButtonController DisConnectButtonRef;

    /// <summary>
    /// Element画像
    /// </summary>
    public Image ElementIconRef;

    /// <summary>
    /// Subclasses keep a typed copy of the model behind this property; IsSeparator and the context
    /// menu read it.
    /// </summary>
    public abstract Element ElementRef { get; set; }

    /// <summary>
    /// 親グループ(モデルを更新しても対応する表現が同期されない仕組みなので、
    /// RemoveChildrenFromButDoesntDestroyElementComponentを使う場合は再度代入する必要がある)
    /// </summary>
    public ElementCompornent CurrentGroup { get; set; }
    public bool IsLayoutAtLeastOnce { get; set; }
    /// <summary>
    /// With the null default, Number always reads as -1 and writing Number does nothing.
    /// </summary>
    public virtual TextMeshProUGUI NumberText { get { return null; } }

    /// <summary>
    /// コネクトの表現（線など）
    /// </summary>
    public virtual Image UpperConnectIcon { get { return null; } }

    /// <summary>
    /// コネクトの表現（線など）
    /// </summary>
    public virtual Image LowerConnectIcon { get { return null; } }

    /// <summary>
    /// DisConnectのボタン
    /// </summary>
    public virtual Button DisConnectButton { get { return null; } }

    /// <summary>
    /// ConnectArrowのColor
    /// </summary>
    public Color ConnectArrowColor { get; protected set; }

    /// <summary>
    /// Assigning kills any tween still stored here before keeping the new one, so at most one tween
    /// started through this property animates the upper icon.
    /// </summary>
    public Tween UpperConnectTween
    {
        get { return _upperConnectTween; }
        set { ReplaceTween(ref _upperConnectTween, ref value); }
    }

    public Tween LowerConnectTween
    {
        get { return _lowerConnectTween; }
        set { ReplaceTween(ref _lowerConnectTween, ref value); }
    }

    public bool IsSnapped
    {
        get { return _isSnapped; }
        set
        {
            _isSnapped = value;
            // Only un-snapping fades the icons; setting true leaves their colors as they are.
            if (!_isSnapped)
            {
                UpperConnectTween =
                    PlayFadeTween(UpperConnectIcon, UpperConnectIcon.color.GetClearColor(), 0.25f);

                LowerConnectTween =
                    PlayFadeTween(LowerConnectIcon, LowerConnectIcon.color.GetClearColor(), 0.25f);
            }
        }
    }

    /// <summary>
    /// 最後に選択された時間
    /// </summary>
    public float LastSelectedTime { get { return _lastSelectedTime; } }

    /// <summary>
    /// 番号検査用
    /// </summary>
    public virtual int Number
    {
        // Parses the displayed text, so "12" gives 12; text that fails to parse logs the error and
        // gives -1, and with no NumberText the result is -1 without logging.
        get
        {
            int n;
            if (NumberText != null)
            {
                try
                {
                    n = int.Parse(NumberText.text);
                }
                catch (Exception ex)
                {
                    Debug.LogError(ex.Message);
                    n = -1; //無効値
                }
            }
            else
            {
                return -1;
            }
            return n;
        }
        set
        {
            if (NumberText != null)
            {
                NumberText.text = value.ToString();
            }
        }
    }



    public virtual bool Selected
    {
        get { return ContainerComponentRef.Selected; }
        // The time is stamped only on a false-to-true change, so setting true again keeps the
        // earlier selection time.
        set
        {
            /// 選択されたら最後に選択された時間を更新
            if (!ContainerComponentRef.Selected && value)
            {
                _lastSelectedTime = Time.time;
            }
            ContainerComponentRef.Selected = value;
        }
    }

    public virtual ConnectionStateType ConnectionState
    {
        get { return ContainerComponentRef.ConnectionState; }
        // The container redraws its sprite on assignment; the disconnect button is shown only for
        // ConnectedTop or ConnectedBoth, so ConnectedBottom hides it.
        set
        {
            ContainerComponentRef.ConnectionState = value;
            if (DisConnectButton != null)
            {
                var isConnectTop =
                    value == ConnectionStateType.ConnectedTop || value == ConnectionStateType.ConnectedBoth;
                DisConnectButton.gameObject.SetActive(isConnectTop);
            }

        }
    }

    /// <summary>
    /// Modelがセパレータかを返す
    /// </summary>
    public bool IsSeparator { get { return ElementRef is ElementSeparator; } }

    /// <summary>
    /// RectTransformを返す
    /// </summary>
    public RectTransform rectTransform { get { return transform as RectTransform; } }

    /// <summary>
    /// イベントシステムのフォーカスを持っているかを返す
    /// </summary>
    public bool HasUnityFocus
    {
        get
        {
            var currentSelected = EventSystem.current.currentSelectedGameObject;
            if (currentSelected == null) return false;

            // Walks from the selected object up through its parents, so focus on a child such as a
            // text field still counts as focus on this element.
            for (var t = currentSelected.transform; t != null; t = t.parent)
            {
                var element = t.GetComponent<ElementCompornent>();
                if (element != null && element == this)
                    return true;
            }
            return false;
        }
    }

    public virtual bool IsVisible
    {
        get { return _IsVisible; }
        // The callback runs on every assignment, even when the value does not change.
        set
        {
            _IsVisible = value;
            OnChangedVisibility(value);
        }
    }

    /// <summary>
    /// Starting with an empty lambda lets the setter invoke it without a null check.
    /// </summary>
    public Action<bool> OnChangedVisibility = (value) =>
    {
    };

    /// <summary>
    /// テーマ・カラーを後から変更する
    /// </summary>
    /// <param name="themeType"></param>
    public virtual void SetTheme(ThemeType themeType)
    {
        // Colors come from the theme book keyed by the model's element color; any exception is
        // logged and not rethrown, which leaves colors assigned before the failure in place.
        try
        {
            var book = Theme.GetTheme(themeType);
            var color = book.GetTextColor(ElementRef.CommonContent.ElementColor);

            if (ElementIconRef != null)
            {
                ElementIconRef.color = book.GetElementIconColor(ElementRef.CommonContent.ElementColor);
            }

            if (NumberText != null)
            {
                NumberText.color = book.GetTextColor(ElementRef.CommonContent.ElementColor);
            }

            // The arrow color is stored only when the disconnect button and both connect icons
            // exist.
            if (DisConnectButton != null && UpperConnectIcon != null && LowerConnectIcon != null)
            {
                ConnectArrowColor = color;
                var arrowColor = color;
                // Only the hue changes: the lower arrow keeps its current alpha, so a faded arrow
                // stays faded.
                arrowColor.a = DisConnectButtonRef.LowerArrowImageRef.color.a;
                DisConnectButtonRef.LowerArrowImageRef.color = arrowColor;
            }

        }
        catch (Exception ex)
        {
            Debug.LogException(ex);
        }

    }

    /// <summary>
    /// 可視フラグ
    /// （ビューモデルのインスタンス化時に代入して初期化する）
    /// </summary>
    bool _IsVisible = false;

    /// <summary>
    /// 追加位置が決まっている状態
    /// </summary>
    bool _isSnapped;

    protected float _lastSelectedTime = 0.0f;

    Tween _upperConnectTween;

    Tween _lowerConnectTween;

    /// <summary>
    /// Not virtual; subclasses hide it with new and must call base.Start() or the hover handlers
    /// are never attached.
    /// </summary>
    protected void Start()
    {
        DisConnectButtonRef.OnEnter += OnEnterDisConnectButton;
        DisConnectButtonRef.OnExit += OnExitDisConnectButton;
    }

    /// <summary>
    /// ConnectIconの色を初期化する
    /// </summary>
    public void ClearConnectIcon()
    {
        if (UpperConnectIcon != null)
        {
            UpperConnectIcon.color = UpperConnectIcon.color.GetClearColor();
        }

        if (LowerConnectIcon != null)
        {
            LowerConnectIcon.color = LowerConnectIcon.color.GetClearColor();
        }
    }

    /// <summary>
    /// フェードインDOTweenを返す
    /// </summary>
    /// <param name="targetImage"></param>
    /// <param name="toColor"></param>
    /// <param name="duration"></param>
    public static Tween PlayFadeTween(Image targetImage, Color toColor, float duration)
    {
        // Animates Image.color through DOTween's getter/setter form; callers that drop the
        // returned tween let it run to its end.
        return
            DOTween
            .To(() => targetImage.color, (c) => targetImage.color = c, toColor, duration);
    }

    /// <summary>
    /// Kills the running tween before overwriting the reference, so two fades never fight over one
    /// icon.
    /// </summary>
    static void ReplaceTween(ref Tween oldTween, ref Tween newTween)
    {
        if (oldTween != null)
        {
            oldTween.Kill();
            oldTween = null;
        }
        oldTween = newTween;
    }

    void OnEnterDisConnectButton()
    {
        // The first element of a group, or an element outside any group, has no predecessor, so
        // hovering does nothing.
        var prevElement = GetPreviousElementComponent();
        if (prevElement == null) return;

        var prevColor = prevElement.ConnectArrowColor;
        var currentColor = ConnectArrowColor;
        var upperImage = DisConnectButtonRef.UpperArrowImageRef;
        var lowerImage = DisConnectButtonRef.LowerArrowImageRef;

        // The upper arrow takes the previous element's color and the lower arrow takes this
        // element's, both fully opaque, showing the link the button would cut.
        PlayFadeTween(upperImage, prevColor.GetTransparentColor(1.0f), 0.25f);
        PlayFadeTween(lowerImage, currentColor.GetTransparentColor(1.0f), 0.25f);
    }

    void OnExitDisConnectButton()
    {
        var upperImage = DisConnectButtonRef.UpperArrowImageRef;
        var lowerImage = DisConnectButtonRef.LowerArrowImageRef;

        // On exit the upper arrow fades to transparent while the lower one returns to opaque in
        // its current color.
        PlayFadeTween(upperImage, upperImage.color.GetTransparentColor(0.0f), 0.25f);
        PlayFadeTween(lowerImage, lowerImage.color.GetTransparentColor(1.0f), 0.25f);
    }

    /// <summary>
    /// Finds this element's position among the group's element transforms and returns the one
    /// before it; for transforms [A, B, C] with this as C, index is 2 and B is returned. When no
    /// match is found index stays 0, so the result is null.
    /// </summary>
    ElementCompornent GetPreviousElementComponent()
    {
        var group = GetComponentInParent<ElementGroupCompornent>();
        if (group != null)
        {
            var trans = group.GetElementTransforms().ToList();
            int index = 0;
            for (var i = 0; i < trans.Count; i++)
            {
                if (trans[i] == rectTransform)
                {
                    index = i;
                    break;
                }
            }
            if (index > 0)
            {
                return trans[index - 1].GetComponent<ElementCompornent>();
            }
        }
        return null;
    }

    #region ICanvasElement

    /// <summary>
    /// Kept empty for subclasses.
    /// </summary>
    public virtual void Rebuild(CanvasUpdate executing)
    {
    }

    public virtual void LayoutComplete()
    {
    }

    public virtual void GraphicUpdateComplete()
    {
    }

    Transform ICanvasElement.transform { get { return transform; } }

    /// <summary>
    /// Reports the element as destroyed when its own GameObject is inactive, going only by
    /// activeSelf.
    /// </summary>
    public virtual bool IsDestroyed()
    {
        return !gameObject.activeSelf;
    }

    #endregion ICanvasElement

    #region IBfContextMenu
    /// <summary>
    /// The sender is taken as the BfContextMenuManager that supplies the controller and editor. The
    /// element under the raycast is selected first so the editor commands act on it.
    /// </summary>
    public ReadOnlyCollection<BfContextMenu> BuildContextMenu(object sender, List<RaycastResult> raycastResults)
    {
        BfContextMenuManager bfContextMenuManager = sender as BfContextMenuManager;
        MainController mainController = bfContextMenuManager.MainControllerRef;
        BreakFastEditor editor = bfContextMenuManager.BreakFastEditorRef;

        editor.SelectElementForContextMenu(raycastResults);
        ElementContextMenu elementContextMenu = new ElementContextMenu(mainController, editor);

        BfContextMenuBuilder builder = new BfContextMenuBuilder();

        using (builder.ScopedPush("Element", true))
        {
            using (builder.ScopedPush(LanguageHelper.GetMenuCaption("LayoutAddElement"), true))
            {
                editor.AddElementMenu.Items.ToList().ForEach(item => builder.AddItem(item));
            }
            builder.AddSeparator();

            // Only File and Video images get an import item, but the separator after this block is
            // added for every image element.
            if (ElementRef.GetElementType() == ElementType.Image)
            {
                ElementImage elementImage = ElementRef as ElementImage;
                if (elementImage.Content.Type == ImageType.File)
                {
                    // An empty byte array means no image has been loaded yet, so the caption
                    // offers import rather than change.
                    bool isImport = elementImage.Content.ImageBytes.Length < 1;
                    builder.AddItem(LanguageHelper.GetContextMenuCaption(isImport ? "MenuImportImage" : "MenuChangeImage"), "", () =>
                    {
                        elementContextMenu.ImportImage();
                    }, true);
                }
                else if (elementImage.Content.Type == ImageType.Video)
                {
                    bool isImport = elementImage.GetVideoPath().Length < 1;
                    builder.AddItem(LanguageHelper.GetContextMenuCaption(isImport ? "MenuImportVideo" : "MenuChangeVideo"), "", () =>
                    {
                        elementContextMenu.ImportVideo();
                    }, true);
                }
                builder.AddSeparator();
            }

            if (!ElementRef.IsSeparator)
            {
                // The enabled flags come from CanGroup and CanUnGroup at the moment the menu is
                // built.
                builder.AddItem(LanguageHelper.GetMenuCaption("LayoutGroup"), KeyboardShortcut.CTRL_("G"), () => editor.InvokeGroup(), editor.CanGroup());
                builder.AddItem(LanguageHelper.GetMenuCaption("LayoutUnGroup"), KeyboardShortcut.CTRL_SHIFT_("G"), () => editor.InvokeUnGroup(), editor.CanUnGroup());
                builder.AddSeparator();
            }

            editor.EditMenu.Items.ToList().ForEach(item => builder.AddItem(item));
        }
        return new ReadOnlyCollection<BfContextMenu>(builder.Build());
    }

    #endregion IBfContextMenu
}
