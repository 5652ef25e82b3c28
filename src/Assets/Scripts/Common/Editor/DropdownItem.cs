/*
 * A clickable dropdown row: Awake wires the button to raise OnClick, SetColor applies a color set
 * to the background and label, and OnDestroy removes the button's listeners.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace BreakFast
{
    public class DropdownItem : MonoBehaviour
    {
        public string Label
        {
            get => this.labelText.text;
            set => this.labelText.text = value;
        }
        
        [SerializeField] private Image backgroundImage;
        [SerializeField] private TextMeshProUGUI labelText;
        [SerializeField] private Button button;
        
        /// <summary>
        /// Raised on each button click; with no subscribers a click does nothing.
        /// </summary>
        public event Action OnClick;

        public void SetColor(DropdownColorSet colorSet)
        {
            this.backgroundImage.color = colorSet.BackgroundColor;
            this.labelText.color = colorSet.LabelColor;
        }
        
        protected virtual void Awake()
        {
            // Set button callback.
            this.button.onClick.AddListener(this.onClickButton);
        }

        private void onClickButton()
        {
            this.OnClick?.Invoke();
        }

        private void OnDestroy()
        {
            // Clears every listener on the button, including any added by other code, not just
            // onClickButton.
            this.button.onClick.RemoveAllListeners();
        }
    }
}
