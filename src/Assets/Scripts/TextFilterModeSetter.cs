using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Adding this component makes Unity add a Text if none exists.
/// </summary>
[RequireComponent(typeof(Text))]
public class TextFilterModeSetter : MonoBehaviour
{
    public FilterMode TextFilterMode;

    Font _font;


    // Use this for initialization
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {

    }
}
