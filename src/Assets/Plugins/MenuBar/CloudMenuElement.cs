using BreakFast;
using BreakFast.Cloud;
using Cysharp.Threading.Tasks;
using System.Collections.Generic;
using UnityEngine;
using IO = System.IO;

/// <summary>
/// The Share menu of the menu bar: uploads the current page to BF Cloud, opens BF Cloud,
/// and signs in and out. Its items follow the sign-in state each time the menu is shown.
/// </summary>
public class CloudMenuElement : MenuElement, IMenuElement {

    #region public
    /// <summary>
    /// The Share menu
    /// </summary>
    public static IMenuElement Instance {
        get {
            if (instance == null) {
                instance = new CloudMenuElement();
            }
            return instance;
        }
    }

    /// <summary>
    /// The item that uploads the current page (MenuBarCreator enables it)
    /// </summary>
    public static IItemElement UploadItem {
        get {
            return ((CloudMenuElement)Instance).uploadItem;
        }
    }
    #endregion

    #region private
    private static CloudMenuElement instance;

    private readonly IItemElement uploadItem;
    private readonly IItemElement openPageItem;
    private readonly ItemElement accountNameItem;
    private readonly IItemElement loginItem;
    private readonly IItemElement logoutItem;

    private CloudMenuElement() : base("", new List<IItemElement>()) {
        uploadItem = new ItemElement(LanguageHelper.GetMenuCaption("CloudSharePage"), "", () => {
            SharePageAsync().Forget();
        }, false);
        openPageItem = new ItemElement(LanguageHelper.GetMenuCaption("CloudOpenPage"), "", () => {
            Algorithm.SafeOpen(CloudConfig.Urls.Top);
        }, false);
        accountNameItem = new ItemElement("", "", null, false, null, false);
        loginItem = new ItemElement(LanguageHelper.GetMenuCaption("CloudLogin"), "", () => {
            AppDialog.ShowCloudLoginDialog(result => { });
        }, false);
        logoutItem = new ItemElement(LanguageHelper.GetMenuCaption("CloudLogout"), "", () => {
            CloudAuth.SignOut();
        }, false);
    }

    /// <summary>
    /// The items, rebuilt for the current sign-in state
    /// </summary>
    List<IItemElement> IMenuElement.Items {
        get {
            UpdateItems();
            return Items;
        }
    }

    private void UpdateItems() {
        Items.Clear();
        Items.Add(uploadItem);
        Items.Add(new ItemElement("", "", null, true));
        Items.Add(openPageItem);
        Items.Add(new ItemElement("", "", null, true));
        if (CloudAuth.IsUserAuthenticated) {
            accountNameItem.Label = CloudAuth.UserName;
            if (!string.IsNullOrEmpty(accountNameItem.Label)) {
                Items.Add(accountNameItem);
            }
            Items.Add(logoutItem);
        } else {
            Items.Add(loginItem);
        }
    }

    /// <summary>
    /// Uploads the selected page of the selected notebook (as the editor's share button does)
    /// </summary>
    private static async UniTask SharePageAsync() {
        var mainController = GameObject.Find("MainController").GetComponent<MainController>();
        var notebookItem = mainController.NotebookViewRef.SelectedItem;
        var pageItem = mainController.PageViewRef.SelectedItem;
        if (notebookItem == null || pageItem == null) {
            return;
        }

        CustomEvent.Send("menubar_share_upload");
        await AppDialog.ShowCloudUploadDialogAsync(IO.Path.GetFileName(mainController.FilePath), notebookItem.NotebookRef, pageItem.PageRef);
    }
    #endregion
}
