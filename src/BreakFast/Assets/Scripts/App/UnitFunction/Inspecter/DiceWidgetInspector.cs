/*
 * Shows and edits the member list of a dice widget as multi-line text. UpdateUI hides the panel
 * unless the first element is a dice widget, and otherwise loads its members. When the text area
 * loses focus with changed text, the new members are written into every inspected element and
 * committed through the base class. Each frame, the heading shows how many lines are entered.
 */
using System;
using System.Linq;
using BreakFast;
using TMPro;
using UnityEngine;

public class DiceWidgetInspector : WidgetInspectorBase {
    [SerializeField] private InspectorTextArea diceMemberTextArea;
    [SerializeField] private TextMeshProUGUI   diceMemberTitle;

    private string diceMemberTitleFormat = string.Empty;

    public override void SetViewport(RectTransform viewport) { diceMemberTextArea.SetScrollViewport(viewport); }

    public override void UpdateUI() {
        if (firstElement == null) {
            gameObject.SetActive(false);
            return;
        }

        if (firstElement.Content.Type != WidgetType.Dice) {
            gameObject.SetActive(false);
            return;
        }

        SetActive(true);

        diceMemberTextArea.text = firstElement.Content.Dice.Members;
    }

    private void onFocusChanged(bool focus) {
        var invokeCommit = false;

        // Commits only on blur, and only when the text differs from the first element's members,
        // so focusing and leaving without edits produces no change.
        if (focus == false) {
            var widget = elements.FirstOrDefault() as ElementWidget;
            if (widget == null) { return; }

            invokeCommit |= diceMemberTextArea.text != widget.Content.Dice.Members;

            if (invokeCommit) {
                // The new text is applied to every inspected element, not only to the first one
                // that was compared.
                var resultElements = WidgetInspectorController.Apply(elements, content => {
                                                         content.Dice.Members = diceMemberTextArea.text;
                                                         return content;
                                                     });
                invokeCommitElements(resultElements);
                // Refreshes the panel from the committed state.
                UpdateUI();
            }
        }
    }

    void Start() {
        diceMemberTitleFormat = LanguageHelper.GetString(LanguageEnum.SectionType.DiceWidgetInspector, "Members");
        diceMemberTextArea.OnFocusChanged += onFocusChanged;
    }

    void Update() {
        // For example, a localized label L with three lines of text gives the heading "L (3)".
        var lines = Algorithm.GetLineCompornents(diceMemberTextArea.text);
        diceMemberTitle.text = string.Format("{0} ({1})", diceMemberTitleFormat, lines.Length);
    }
}
