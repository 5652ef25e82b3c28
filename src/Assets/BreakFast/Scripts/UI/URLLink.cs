/*
 * Opens the configured URLString with Application.OpenURL when OpenURL is invoked.
 */
using UnityEngine;

public class URLLink : MonoBehaviour
{
	public string URLString = "";

	public void OpenURL()
	{
		Application.OpenURL(URLString);
	}
}
