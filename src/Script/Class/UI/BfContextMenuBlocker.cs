using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

using BreakFast;
using BreakFast.Pools;

public class BfContextMenuBlocker : MonoBehaviour
{
}
