/*
 * Each frame, shows Background only while the Toggle on this object is off.
 */
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;

public class BackgroundHideAtNotOn : MonoBehaviour
{
	public Graphic Background;

	void Update()
	{
		var toggle = GetComponent<Toggle>();
		Background.enabled = !toggle.isOn;
	}
}
