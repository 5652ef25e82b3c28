/*
 * Pairs each button with the value at the same index and raises OnButtonClicked with that value
 * when the button is clicked.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine.UI;

public class ButtonManager<T>
{
    public delegate void OnButtonClickedDelegate(T value);
    public event OnButtonClickedDelegate OnButtonClicked;

    private List<Button> buttons = new List<Button>();
    private List<T> values = new List<T>();
    private bool sendEvent = true;

    public ButtonManager(List<Button> buttons, IEnumerable<T> values)
    {
        this.buttons = buttons;
        this.values = Enumerable.ToList(values);

        for (int i = 0; i < this.buttons.Count; i++)
        {
            var button = this.buttons[i];
            // Values are matched to buttons by index, so values needs at least as many entries as
            // buttons; each lambda captures its own value.
            var value = this.values[i];
            button.onClick.AddListener(() =>
            {
                // ボタンがクリックされた時の処理
                OnButtonClicked?.Invoke(value);
            });
        }
    }
}
