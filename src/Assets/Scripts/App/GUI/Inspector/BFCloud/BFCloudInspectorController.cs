/*
 * Displays one cloud history record's name, date and URL. The user can open the URL in a browser,
 * copy it with a notification, or select the whole URL by focusing its field; the button and focus
 * handlers are attached in Start.
 */
using System;
using BreakFast.Cloud;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using LanguageHelper = BreakFast.LanguageHelper;
using LanguageEnum = BreakFast.LanguageEnum;

public class BFCloudInspectorController : MonoBehaviour
{
    [SerializeField] TextMeshProUGUI titleText;
    [SerializeField] TextMeshProUGUI dateText;
    [SerializeField] InspectorTextField urlTextField;
    [SerializeField] Button openPageButton;
    [SerializeField] Button copyButton;

    public InspectorTextField UrlTextField => urlTextField;

    public void SetRecord(CloudHistoryManager.Record record)
    {
        titleText.text = record.Name;

        try
        {
            // DateTime.Parse follows the current culture. An unparseable or null date is logged
            // and leaves the date label blank, and the URL is still set below.
            var date = DateTime.Parse(record.Date);
            dateText.text = date.ToString("yyyy.MM.dd HH:mm:ss");
        }
        catch (Exception e)
        {
            Debug.LogException(e);
            dateText.text = "";
        }

        urlTextField.Text = record.Url;
    }

    void onClickOpenPage()
    {
        // Reads the field's current text, so whatever the field holds at click time is what gets
        // opened or copied.
        Application.OpenURL(urlTextField.Text);
    }

    void onClickCopyButton()
    {
        GUIUtility.systemCopyBuffer = urlTextField.Text;
        Notification.Show(LanguageHelper.GetNotificationString("CopyURL"), "CopyURL");
    }

    void onClickTextField(bool focus)
    {
        if (focus)
        {
            urlTextField.SelectAll();
        }
    }

    void Start()
    {
        openPageButton.onClick.AddListener(onClickOpenPage);
        copyButton.onClick.AddListener(onClickCopyButton);

        urlTextField.OnFocusChanged.AddListener(onClickTextField);
    }
}
