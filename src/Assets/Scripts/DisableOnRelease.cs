using UnityEngine;

public class DisableOnRelease : MonoBehaviour
{
    // Start is called before the first frame update
    void Start()
    {
        // Deactivates its own object at Start in every build.
        gameObject.SetActive(false);
    }
}
