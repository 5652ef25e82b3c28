/*
 * Wraps a TextMeshPro label so that its string can be read and set through Text.
 */
using TMPro;
using UnityEngine;

public class DocumentNodeHeadItem : MonoBehaviour
{
    [SerializeField] private TextMeshProUGUI text;
    public string Text { get => text.text; set => text.SetText(value); }
}
