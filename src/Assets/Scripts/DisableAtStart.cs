using UnityEngine;

public class DisableAtStart : MonoBehaviour
{
    // Start is called before the first frame update
    void Start()
    {
		// Deactivates its own object at Start, after its Awake and OnEnable have already run.
		gameObject.SetActive(false);
    }
}
