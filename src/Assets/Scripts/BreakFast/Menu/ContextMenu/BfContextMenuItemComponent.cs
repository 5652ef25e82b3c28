/*
 * Draws one context-menu row and reports pointer enter and exit to its owning menu component
 * through OnEnterItem and OnExitItem. Assigning Item copies the label, shortcut, icon and enabled
 * state into the UI references, and the colour methods switch the row between default, focus,
 * submit and disabled colours from a MenuColors asset shared by all rows. KeepFocusColor lets the
 * owning menu keep the row that opened a submenu highlighted after the pointer leaves it.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using TMPro;
using UnityEngine.EventSystems;

namespace BreakFast
{
    public class BfContextMenuItemComponent : MonoBehaviour,
        IPointerEnterHandler, IPointerExitHandler, IPointerClickHandler
    {
        //Event
        [NonSerialized]
        public UnityAction<BfContextMenuItemComponent> OnEnterItem = (target) => { };
        [NonSerialized]
        public UnityAction<BfContextMenuItemComponent> OnExitItem = (target) => { };

        //Resources
        [Header("UI Resources")]
        public Image BackgroundImageRef;
        public TextMeshProUGUI LabelTextRef;
        public TextMeshProUGUI ShortCutTextRef;

        [Header("References")]
        public RectTransform LabelRtfRef;
        public RectTransform ShortCutRtfRef;
        public Image IconImageRef;

        /// <summary>
        /// Loaded from Resources by the first item to run Start, then shared by all items.
        /// </summary>
        public static MenuColors MenuColors { get; private set; }


        //プロパティ
        private BfContextMenuItem _item;
        public bool IsEnable { get; private set; }
        public BfContextMenuItem Item
        {
            get { return _item; }
            // The icon is shown only when the item has a sprite and no shortcut text, because both
            // would occupy the same place; an item with both shows only the shortcut.
            set
            {
                LabelTextRef.text = value.Label;
                ShortCutTextRef.text = value.ShortCutLabel;
                if (String.IsNullOrEmpty(value.ShortCutLabel) && value.IconSprite != null)
                {
                    IconImageRef.gameObject.SetActive(true);
                    IconImageRef.sprite = value.IconSprite;
                }
                else
                {
                    IconImageRef.gameObject.SetActive(false);
                }
                IsEnable = value.IsEnable;

                _item = value;
            }
        }


        /// <summary>
        /// Searched up the hierarchy on every access.
        /// </summary>
        public BfContextMenuComponent MenuComponent
        {
            get { return GetComponentInParent<BfContextMenuComponent>(); }
        }

        /// <summary>
        /// Reads Item, so it is only valid after Item has been assigned.
        /// </summary>
        public bool HasChildMenu { get { return Item.ChildMenu != null; } }

        private bool _keepFocusColor;
        public bool KeepFocusColor
        {
            get
            {
                return _keepFocusColor;
            }
            // Clearing the flag restores the default colours at once; setting it has an effect
            // only through LateUpdate.
            set
            {
                _keepFocusColor = value;
                if (!_keepFocusColor)
                {
                    SetDefaultColor();
                }
            }
        }


        /// <summary>
        /// The event fires before the colour change so the menu updates its focus first. If the
        /// owning menu has a press in progress, an enabled row shows the submit colour, because
        /// releasing over it will run its action.
        /// </summary>
        public void OnPointerEnter(PointerEventData eventData)
        {
            OnEnterItem.Invoke(this);

            if (IsEnable)
            {
                if (MenuComponent.IsPressed)
                {
                    SetSubmitColor();
                }
                else
                {
                    SetFocusColor();
                }
            }
            else
            {
                BackgroundImageRef.color = MenuColors.DisableBackground;
                LabelTextRef.color = MenuColors.DisableText;
                ShortCutTextRef.color = MenuColors.DisableText;
                if (IconImageRef != null)
                {
                    IconImageRef.color = MenuColors.DisableText;
                }
            }
        }

        /// <summary>
        /// Resets the colours even on a row with KeepFocusColor set, but LateUpdate puts the focus
        /// colour back in the same frame.
        /// </summary>
        public void OnPointerExit(PointerEventData eventData)
        {
            OnExitItem.Invoke(this);
            SetDefaultColor();
        }

        public void OnPointerClick(PointerEventData eventData) { }

        public void SetDefaultColor()
        {
            if (IsEnable)
            {
                BackgroundImageRef.color = MenuColors.Item.MainColor;
                LabelTextRef.color = MenuColors.Text.MainColor;
                ShortCutTextRef.color = MenuColors.Text.MainColor;
                if (IconImageRef != null)
                {
                    IconImageRef.color = MenuColors.Text.MainColor;
                }
            }
            else
            {
                BackgroundImageRef.color = MenuColors.Item.MainColor;
                LabelTextRef.color = MenuColors.DisableText;
                ShortCutTextRef.color = MenuColors.DisableText;
                if (IconImageRef != null)
                {
                    IconImageRef.color = MenuColors.DisableText;
                }
            }
        }

        void Start()
        {
            if (MenuColors == null)
            {
                MenuColors = Resources.Load<MenuColors>("MenuBar/MenuColors");
            }
            SetDefaultColor();
        }
        void Update()
        {

        }
        /// <summary>
        /// Runs after the pointer handlers, so the kept focus colour wins over any reset made
        /// earlier in the frame.
        /// </summary>
        void LateUpdate()
        {
            if (KeepFocusColor)
            {
                SetFocusColor();
            }
        }


        //ColorSetting
        public void SetSubmitColor()
        {
            BackgroundImageRef.color = MenuColors.Item.SubmitColor;
            LabelTextRef.color = MenuColors.Text.SubmitColor;
            ShortCutTextRef.color = MenuColors.Text.SubmitColor;
        }
        public void SetFocusColor()
        {
            BackgroundImageRef.color = MenuColors.Item.FocusColor;
            LabelTextRef.color = MenuColors.Text.FocusColor;
            ShortCutTextRef.color = MenuColors.Text.FocusColor;
        }
    }
}
