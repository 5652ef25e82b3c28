/*
 * Hooks two tooltips up to callbacks that return a key string chosen from the current app state.
 * The cover-image button's key depends on whether focus is on a notebook or a page, and the search
 * button's key on whether search is active.
 */
using BreakFast;
using UnityEngine;

public class BfTooltipManager : MonoBehaviour
{
    [Header("Tooltips")]
    public BfTooltip CoverImageImportTooltipRef;
    public BfTooltip SearchButtonTooltipRef;

    [Header("References")]
    public MainController MainControllerRef;

    private void Start()
    {
        CoverImageImportTooltipRef.OnChangedState = OnChangedCoverImageState;

        SearchButtonTooltipRef.OnChangedState = OnChangedSearchMode;
    }

    private string OnChangedCoverImageState()
    {
        return MainControllerRef.FocusContext == MacroFocusState.Notebook ? "NotebookCoverImageImportButton" : "PageCoverImageImportButton";
    }

    private string OnChangedSearchMode()
    {
        return !MainControllerRef.SearchManagerRef.IsActive ? "OpenSearchButton" : "CloseSearchButton";
    }
}
