/*
 * Declares an empty MonoBehaviour with no fields or methods.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

using BreakFast;

public class BfContextMenuBlocker : MonoBehaviour
{
}
