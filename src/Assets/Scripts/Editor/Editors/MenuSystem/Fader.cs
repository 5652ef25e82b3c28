using UnityEngine;

/// <summary>
/// ExecuteInEditMode makes OnGUI run outside play mode too, so the fade can be previewed in the
/// editor.
/// </summary>
[ExecuteInEditMode]
public class Fader : MonoBehaviour
{
    private Texture2D _texture;

    [Range(0, 1f)]
    public float Alpha;
    
    private void OnGUI ()
    {
        if (_texture == null)
        {
            // 32-bit color format with alpha channel.
            _texture = new Texture2D(1, 1, TextureFormat.RGBA32, false);
            _texture.SetPixel(0, 0, Color.black);
        }
        
        // An alpha at or near zero would draw nothing visible, so the full-screen draw is skipped.
        if (Alpha <= Mathf.Epsilon)
            return;

        // "GUI.depth" is the drawing depth of the GUI.
        // Higher values are drawn behind lower ones.
        GUI.depth = -100; 
        
        // Only the alpha of this tint changes, and it sets the overlay's opacity over the whole
        // screen.
        Color color = new Color (0, 0, 0, Alpha);

        GUI.DrawTexture (
            new Rect(0f, 0f, Screen.width, Screen.height),
            _texture,
            ScaleMode.StretchToFill, false, 1, color, 0f, 0f);
    }
}
