using UnityEngine;
using TMPro;

public class RuntimeTextOutlineChanger : MonoBehaviour
{
    // テキストの縁取り部分の太さ 0~0.8fで変更可能
    public float _OutlineThickness = 0.08f;

    private TextMeshProUGUI text;
    private Material fontMaterial;

    // Start is called before the first frame update
    void Start()
    {
        text = GetComponentInChildren<TextMeshProUGUI>();
        // The text's own material instance is changed, so other texts sharing the font keep their
        // outline.
        fontMaterial = text.fontMaterial;
    }

    // Update is called once per frame
    void Update()
    {
        // フォントの縁取りの色をTextの色と同一にする
        if(text != null && fontMaterial != null)
        {
            // This is reapplied every frame so the outline follows later changes to the text
            // color.
            fontMaterial.SetColor("_OutlineColor", text.color);
            fontMaterial.SetFloat("_OutlineWidth", _OutlineThickness);
        }
    }
}
