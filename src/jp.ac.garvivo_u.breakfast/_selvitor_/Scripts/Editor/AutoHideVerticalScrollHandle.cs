/*
 * Offers a ScrollRect slot in the inspector; Start and Update do nothing.
 */
using UnityEngine;
using UnityEngine.UI;

public class AutoHideVerticalScrollHandle : MonoBehaviour
{
	public ScrollRect ScrollRectRef;

	void Start()
	{

	}

	void Update()
	{
	}
}
