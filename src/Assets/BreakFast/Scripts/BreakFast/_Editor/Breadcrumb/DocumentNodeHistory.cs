/*
 * A breadcrumb entry whose data is its displayed Text; a click raises OnClickHistory with that
 * string.
 */
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class DocumentNodeHistory : DocumentNodeItemBase<string>
{
    public HistoryEvent OnClickHistory = new HistoryEvent();
    public override string Data => Text;

    public override void OnClick()
    {
        OnClickHistory.Invoke(Data);
    }

    public class HistoryEvent : UnityEvent<string>
    {

    }
}
