/*
 * Adds nothing of its own; all behavior comes from DialogManager.
 */
using UnityEngine;

public class HTMLExportDialogManager : DialogManager
{
}
