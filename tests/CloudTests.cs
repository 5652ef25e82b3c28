// The cloud jobs: sign-in, page upload, account and quota, short links, the upload history and the page's
// cloud inspector, the user report and the Help menu's links. Firebase is its stand-in over a cloud folder
// of each test's own; the cloud functions are their local replacement on a free loopback port.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading.Tasks;
using BreakFast;
using BreakFast.Cloud;
using BreakFast.Cloud.Functions;
using CloudFunctions;
using Cysharp.Threading.Tasks;
using Firebase.Auth;
using Firebase.Storage;
using NanoPlist;
using Newtonsoft.Json.Linq;
using NUnit.Framework;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using static TestKit;

/// <summary>
/// The fixture shares one functions server across all its tests and gives each test its own storage
/// folder and accounts file through two environment variables. SetUp must run before anything signs
/// in. TearDown closes leftover dialogs, signs out and puts both variables back, so the next test
/// sees none of this one's state.
/// </summary>
public class CloudTests
{
    /// <summary>
    /// The one account written to the accounts file in UseOwnCloud. Uid is also the first folder
    /// under storage for every upload and the account that Plan sets limits for.
    /// </summary>
    const string Email = "ada@example.com";
    const string Password = "analytical";
    const string Uid = "uid-ada";

    /// <summary>
    /// Started once in StartFunctions and disposed in StopFunctions; tests only read its BaseUrl.
    /// </summary>
    static CloudFunctionsServer s_Server;
    /// <summary>
    /// The host part of the configured functions URL, which is the name HostMap is told to send to
    /// the local server.
    /// </summary>
    static string FunctionsHost => new Uri(CloudConfig.Urls.Functions).Host;

    /// <summary>
    /// Saved in UseOwnCloud and written back in Restore, so the process keeps whatever values it
    /// had before the fixture, null included.
    /// </summary>
    string m_CloudDir;
    string m_OldCloudDir;
    string m_OldAccounts;

    [OneTimeSetUp]
    public void StartFunctions()
    {
        // Binding to port 0 lets the OS choose a free loopback port. The listener is stopped right
        // away so that the port number can be handed to the server.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        s_Server = new CloudFunctionsServer("http://127.0.0.1:" + port + "/");
        // From here on, calls to the configured functions host are mapped to the local server.
        // UnreachableFunctionsShowTheFetchError changes this mapping and puts it back.
        HostMap.Set(FunctionsHost, s_Server.BaseUrl);
    }

    [OneTimeTearDown]
    public void StopFunctions()
    {
        // The mapping is cleared before the server goes away.
        HostMap.Set(FunctionsHost, null);
        s_Server.Dispose();
    }

    [SetUp]
    public void UseOwnCloud()
    {
        m_OldCloudDir = Environment.GetEnvironmentVariable(Firebase.LocalCloud.FolderVariable);
        m_OldAccounts = Environment.GetEnvironmentVariable(FirebaseAuth.AccountsVariable);
        // Only the directory part of the temp path is kept; no file named cloud is written.
        m_CloudDir = Path.GetDirectoryName(TempPath("cloud"));
        var accounts = TempPath("accounts.json");
        // A JSON array holding the single account; the doubled braces are literal braces in the
        // interpolated string. The file exists before the variable below points at it.
        File.WriteAllText(accounts, $"[{{\"email\":\"{Email}\",\"password\":\"{Password}\",\"uid\":\"{Uid}\",\"displayName\":\"Ada\"}}]");
        // The folder and the accounts file reach the Firebase classes only through these
        // variables. SignInErrorsAreShownWithTheirMessages reads the accounts variable back to
        // find the file and overwrite it.
        Environment.SetEnvironmentVariable(Firebase.LocalCloud.FolderVariable, m_CloudDir);
        Environment.SetEnvironmentVariable(FirebaseAuth.AccountsVariable, accounts);
    }

    [TearDown]
    public void Restore()
    {
        // A dialog a test left open closes by its own button, as the user would close it.
        var upload = UnityEngine.Object.FindObjectOfType<CloudUploadDialogManager>();
        if (upload != null)
            Part<Button>(upload, "Document/Buttons/Cancel").onClick.Invoke();
        var login = UnityEngine.Object.FindObjectOfType<CloudLoginDialog>();
        if (login != null)
            login.OnClickCloseButton();
        // Two frames let the closed dialogs finish closing before the sign-out.
        Frames(2);
        // SignOut is called only when someone is signed in.
        if (CloudAuth.IsUserAuthenticated)
            CloudAuth.SignOut();
        Failure(() => CloudProfile.GetCachedAccountInfoAsync()); // signed out: the account cache is dropped
        CloseAll();
        // Resets the account's plan entry to null, so a plan one test set is not carried into the
        // next.
        Plan(null);
        // When the saved value was null, SetEnvironmentVariable removes the variable again.
        Environment.SetEnvironmentVariable(Firebase.LocalCloud.FolderVariable, m_OldCloudDir);
        Environment.SetEnvironmentVariable(FirebaseAuth.AccountsVariable, m_OldAccounts);
    }

    // ---- helpers ----

    static T Part<T>(Component root, string path) where T : Component => root.transform.Find(path).GetComponent<T>();

    /// <summary>
    /// Reads a private instance field by reflection. With these flags a public field or a wrong
    /// name is not found, GetField returns null, and the GetValue call then throws
    /// NullReferenceException.
    /// </summary>
    static T Field<T>(object owner, string name) => (T)owner.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(owner);

    /// <summary>
    /// Waits until FindObjectOfType sees a T, and fails with the type's name if Until gives up. It
    /// looks the object up again after the waiting frames.
    /// </summary>
    static T Shown<T>() where T : Component
    {
        Until(() => UnityEngine.Object.FindObjectOfType<T>() != null, typeof(T).Name + " is not shown");
        Frames(2); // its Start wires its buttons
        return UnityEngine.Object.FindObjectOfType<T>();
    }

    /// <summary>
    /// The local async function awaits the UniTask inside a Task, which is the form TestKit's Await
    /// takes. Run blocks until the result is there.
    /// </summary>
    static T Run<T>(Func<UniTask<T>> call)
    {
        async Task<T> Go() => await call();
        return Await(Go());
    }

    /// <summary>
    /// Unlike Run, this only waits for completion. It returns the first inner exception of the
    /// task's AggregateException, or null when the call succeeded. The call's result is thrown
    /// away.
    /// </summary>
    static Exception Failure<T>(Func<UniTask<T>> call)
    {
        async Task Go() => await call();
        var task = Go();
        Until(() => task.IsCompleted, "no answer");
        return task.Exception?.InnerException;
    }

    /// <summary>
    /// Signs in through FirebaseAuth directly, without the dialog, for tests about what comes after
    /// sign-in.
    /// </summary>
    static void SignIn() => Await(FirebaseAuth.DefaultInstance.SignInWithEmailAndPasswordAsync(Email, Password));

    /// <summary>
    /// Both the menu and the item are matched by their localized captions. Single throws when no
    /// entry or more than one matches, so a missing or doubled entry fails the test.
    /// </summary>
    static IItemElement MenuItem(string menu, string item) => UnityEngine.Object.FindObjectOfType<MenuBarControl>().GetMenuBarElement().GetMenus()
        .Single(m => m.Label == LanguageHelper.GetMenuCaption(menu)).Items.Single(i => i.Label == LanguageHelper.GetMenuCaption(item));

    /// <summary>
    /// Read again on each use, because the tests expect its items to change with sign-in and
    /// sign-out.
    /// </summary>
    static List<IItemElement> ShareMenu => ((IMenuElement)CloudMenuElement.Instance).Items;

    /// <summary>
    /// Maps a storage path to its file on disk: the cloud folder, then storage, then the default
    /// bucket, then the path. Stored(Uid) is the folder holding one subfolder per uploaded
    /// document.
    /// </summary>
    string Stored(string path) => Path.Combine(m_CloudDir, "storage", FirebaseStorage.DefaultBucket, path);

    static void Plan(string entry) => CloudFunctions.CloudFunctionsServer.SetPlan(Uid, entry);

    // A page uploaded before, as the uploader stores its document.json.
    static void Uploaded(string id, string title, string password = "", int size = 100, DateTime? date = null)
    {
        var info = new CloudDocumentInfo(id, true, date ?? DateTime.Now, "Old.bf", "Book", title, password, null);
        Await(FirebaseStorage.DefaultInstance.RootReference.Child(Uid).Child(id).Child(CloudUploader.DocumentFileName)
            .PutBytesAsync(new byte[size], info.ConvertToMetadataChange()));
    }

    static byte[] Png(int width, int height)
    {
        // The red channel ramps across the columns; the width is what matters. A width of 2400
        // lets the tests check compression down to 1920.
        var texture = new Texture2D(width, height);
        texture.SetPixels(Enumerable.Range(0, width * height).Select(i => new Color(i % width / (float)width, 0.5f, 0.5f)).ToArray());
        return texture.EncodeToPNG();
    }

    // An MP4 file of the given size whose header says 2 seconds.
    static string Mp4(int size)
    {
        // The size must be at least 140 bytes, because the mdat header starts at offset 132 and
        // Box writes eight bytes there.
        var bytes = new byte[size];
        void Box(int at, int length, string type)
        {
            // Box writes a big-endian 32-bit size followed by the four ASCII letters of the type.
            bytes[at] = (byte)(length >> 24); bytes[at + 1] = (byte)(length >> 16); bytes[at + 2] = (byte)(length >> 8); bytes[at + 3] = (byte)length;
            System.Text.Encoding.ASCII.GetBytes(type).CopyTo(bytes, at + 4);
        }
        Box(0, 16, "ftyp");
        Box(16, 8 + 108, "moov");
        // moov spans bytes 16 to 132 and holds only mvhd, whose body starts at 32. Its version
        // byte is 0, so VideoHeader.ParseMoov reads the timescale at body+12 and the duration at
        // body+16, which are bytes 44–47 and 48–51. Only the low two bytes of each are set.
        Box(24, 108, "mvhd");
        bytes[46] = 0x03; bytes[47] = 0xE8; // timescale 1000
        bytes[50] = 0x07; bytes[51] = 0xD0; // duration 2000
        // mdat fills the rest, so VideoHeader.ReadMp4's box walk ends exactly at the file's end.
        // No trak is present, so the frame rate stays at 30 and Finish derives 60 frames from the
        // 2 seconds.
        Box(132, size - 132, "mdat");
        var path = TempPath("clip.mp4");
        File.WriteAllBytes(path, bytes);
        return path;
    }

    /// <summary>
    /// A video element pointing at path. Its 2000 ms duration agrees with the 2 seconds in Mp4's
    /// header.
    /// </summary>
    static ElementImage Video(string path) => new ElementImage(new ElementImage.ContentType
    {
        Common = Element.CommonDefault(),
        Type = ImageType.Video,
        Clip = ClipMode.Fill,
        Height = HightType.High,
        VideoAbsolutePath = path,
        VideoDurationMilisec = 2000,
        CropPosition = AlignmentMode.CenterMiddle
    });

    /// <summary>
    /// Only fills both fields and presses Login; callers wait for the result themselves.
    /// </summary>
    static void SignInWithDialog(CloudLoginDialog login, string email, string password)
    {
        Part<InspectorTextField>(login, "Username").Text = email;
        Part<InspectorTextField>(login, "Password").Text = password;
        Part<Button>(login, "Login").onClick.Invoke();
    }

    // The editor's share button pressed, signed in: the dialog once it has read the account.
    static CloudUploadDialogManager Share()
    {
        Editor.SharePageButtonRef.onClick.Invoke();
        var dialog = Shown<CloudUploadDialogManager>();
        // Either the storage panel or the fetch error panel becoming active means the account read
        // has ended. Two more frames pass before callers read the buttons.
        Until(() => Part<RectTransform>(dialog, "Document/Storage").gameObject.activeSelf || Part<RectTransform>(dialog, "Document/FetchingError").gameObject.activeSelf,
            "the dialog did not read the account");
        Frames(2);
        return dialog;
    }

    /// <summary>
    /// Signing in first makes the share button open the upload dialog directly. When signed out it
    /// opens the sign-in dialog instead, as ClosingTheSignInDialogSharesNothing shows.
    /// </summary>
    static CloudUploadDialogManager UploadDialog(params Element[] elements)
    {
        SignIn();
        Open(WriteDocument("Page.bf", elements));
        return Share();
    }

    /// <summary>
    /// Fails at once if the button is disabled. Otherwise it waits until the progress title shows
    /// the localized text for result, such as UploadComplete or UploadFailed.
    /// </summary>
    static void Upload(CloudUploadDialogManager dialog, string result)
    {
        var title = Part<TextMeshProUGUI>(dialog, "Progress/TitleRow/Title");
        var upload = Part<Button>(dialog, "Document/Buttons/Upload");
        Assert.IsTrue(upload.interactable, "the upload button is disabled");
        upload.onClick.Invoke();
        Until(() => title.text == LanguageHelper.GetUploadDialogString(result), "the upload did not end " + result);
    }

    /// <summary>
    /// Takes the first non-empty ImageBytesBase64 property anywhere in document.json and decodes
    /// it. LoadImage replaces the 1x1 size with the picture's own, and that width is returned.
    /// </summary>
    static int UploadedImageWidth(string folder)
    {
        var json = JObject.Parse(File.ReadAllText(Path.Combine(folder, "document.json")));
        var picture = new Texture2D(1, 1);
        picture.LoadImage(Convert.FromBase64String((string)json.Descendants().OfType<JProperty>()
            .First(p => p.Name == "ImageBytesBase64" && ((string)p.Value).Length > 0).Value));
        return picture.width;
    }

    static string Text(Component root, string path) => Part<TextMeshProUGUI>(root, path).text;

    // ---- sign in and out ----

    [Test]
    public void SignInAndOutFromTheShareMenu()
    {
        // The share menu starts with the sign-in entry. After sign-in it lists the account's
        // display name, and after sign-out the sign-in entry is back.
        ShareMenu.Single(i => i.Label == LanguageHelper.GetMenuCaption("CloudLogin")).OnClick();
        var login = Shown<CloudLoginDialog>();
        SignInWithDialog(login, Email, Password);
        // login compares equal to null once Unity has destroyed the dialog, through
        // UnityEngine.Object's overloaded equality.
        Until(() => login == null, "the sign-in dialog did not close");

        Assert.IsTrue(CloudAuth.IsUserAuthenticated);
        Assert.IsTrue(ShareMenu.Any(i => i.Label == "Ada"));
        ShareMenu.Single(i => i.Label == LanguageHelper.GetMenuCaption("CloudLogout")).OnClick();
        Assert.IsFalse(CloudAuth.IsUserAuthenticated);
        Assert.IsTrue(ShareMenu.Any(i => i.Label == LanguageHelper.GetMenuCaption("CloudLogin")));
    }

    /// <summary>
    /// An empty email gives the empty-field message. A wrong password, an unknown account and a
    /// malformed address all give the same account message. A broken accounts file gives the
    /// network message.
    /// </summary>
    [TestCase("", Password, false, "LoginErrorEmpty")]
    [TestCase(Email, "wrong", false, "LoginErrorAccount")]
    [TestCase("nobody@example.com", Password, false, "LoginErrorAccount")]
    [TestCase("not an address", Password, false, "LoginErrorAccount")]
    [TestCase(Email, Password, true, "LoginErrorNetwork")]
    public void SignInErrorsAreShownWithTheirMessages(string email, string password, bool serviceFails, string message)
    {
        // Overwriting the accounts file with text that is not JSON makes sign-in fail in a way the
        // dialog reports as a network error.
        if (serviceFails)
            File.WriteAllText(Environment.GetEnvironmentVariable(FirebaseAuth.AccountsVariable), "{ not json");
        // The result callback is ignored; the test reads the dialog itself.
        AppDialog.ShowCloudLoginDialog(result => { });
        var login = Shown<CloudLoginDialog>();
        SignInWithDialog(login, email, password);

        var shown = Part<TextMeshProUGUI>(login, "Message");
        Until(() => shown.gameObject.activeSelf, "no message");
        Assert.AreEqual(LanguageHelper.GetString(LanguageEnum.SectionType.Cloud, message), shown.text);
        // After a failure the Login button becomes usable again and its label is visible again.
        Until(() => Part<Button>(login, "Login").interactable, "the sign-in button stays disabled");
        Assert.IsTrue(Part<RectTransform>(login, "Login/Label").gameObject.activeSelf);
        Assert.IsFalse(CloudAuth.IsUserAuthenticated);

        Part<Button>(login, "Header/Close").onClick.Invoke();
        Until(() => login == null, "the sign-in dialog did not close");
    }

    [Test]
    public void ClosingTheSignInDialogSharesNothing()
    {
        // When signed out, the share button opens the sign-in dialog. Closing it must not lead on
        // to the upload dialog; ten frames give that dialog time to appear if it would.
        Open(WriteDocument("Page.bf"));
        Editor.SharePageButtonRef.onClick.Invoke();
        Part<Button>(Shown<CloudLoginDialog>(), "Header/Close").onClick.Invoke();
        Frames(10);
        Assert.IsNull(UnityEngine.Object.FindObjectOfType<CloudLoginDialog>());
        Assert.IsNull(UnityEngine.Object.FindObjectOfType<CloudUploadDialogManager>());
    }

    // ---- upload a page ----

    [Test]
    public void SharedPageIsUploadedAfterSigningIn()
    {
        // A picture 2400 wide is wider than the 1920 pixels the upload compresses to. The
        // 4096-byte video must arrive byte for byte.
        var image = ElementImage.LoadAsStandardImageFromBytes(Png(2400, 300));
        var video = Video(Mp4(4096));
        Open(WriteDocument("Shared.bf", image, video));
        // Captured before sharing, so its title, cover and guid can be compared with what was
        // stored.
        var page = Main.PageViewRef.SelectedItem.PageRef;

        Editor.SharePageButtonRef.onClick.Invoke();
        // Signing in through the dialog the share button opened leads straight on to the upload
        // dialog.
        SignInWithDialog(Shown<CloudLoginDialog>(), Email, Password);
        var dialog = Shown<CloudUploadDialogManager>();
        Until(() => Part<Button>(dialog, "Document/Buttons/Upload").interactable, "the upload button is disabled");
        Assert.IsFalse(Part<RectTransform>(dialog, "Document/FetchingError").gameObject.activeSelf, "the account could not be read");
        Upload(dialog, "UploadComplete");

        // The fresh cloud folder holds exactly one document folder, named by the new document id.
        var id = Path.GetFileName(Directory.GetDirectories(Stored(Uid)).Single());
        var folder = Stored(Uid + "/" + id + "/");
        // Metadata lives in a sibling file named after the stored file with .metadata.json added.
        var metadata = JObject.Parse(File.ReadAllText(folder + "document.json.metadata.json"))["metadata"];
        Assert.AreEqual(page.Content.title, (string)metadata["title"]);
        Assert.AreEqual("Shared.bf", (string)metadata["bf_filename"]);
        Assert.AreEqual(1920, UploadedImageWidth(folder), "the page's images are compressed");
        var json = JObject.Parse(File.ReadAllText(folder + "document.json"));
        // The video is stored under its element's ImageGuid plus .mp4, and document.json refers to
        // it by that name.
        var videoName = video.Content.ImageGuid + ".mp4";
        Assert.IsTrue(json.Descendants().OfType<JProperty>().Any(p => p.Name == "ExportVideoPath" && (string)p.Value == videoName));
        Assert.AreEqual(4096, new FileInfo(folder + videoName).Length);
        Assert.AreEqual("video/mp4", (string)JObject.Parse(File.ReadAllText(folder + videoName + ".metadata.json"))["contentType"]);
        Assert.AreEqual(page.Content.coverImageData, File.ReadAllBytes(folder + "cover"));

        // The dialog shows the short link, shortlinks.json maps it back to the long view URL, and
        // the page's history record keeps the long URL rather than the short one.
        var longUrl = CloudConfig.Urls.Top + "view/" + Uid + "/" + id;
        var shortUrl = Text(dialog, "Progress/UrlRow/Url");
        StringAssert.StartsWith(CloudConfig.Urls.Top + "s/", shortUrl);
        StringAssert.Contains(longUrl, File.ReadAllText(Path.Combine(m_CloudDir, "shortlinks.json")));
        Assert.AreEqual(longUrl, CloudHistoryManager.GetRecord(page.Content.guid).Url);

        // Copy fills the clipboard, and clicking the URL adds it to Application.OpenedUrls.
        Part<Button>(dialog, "Progress/UrlRow/Copy").onClick.Invoke();
        Assert.AreEqual(shortUrl, GUIUtility.systemCopyBuffer);
        Part<Button>(dialog, "Progress/UrlRow/Url").onClick.Invoke();
        Assert.AreEqual(shortUrl, Application.OpenedUrls.Last());
        Part<Button>(dialog, "Progress/Buttons/OK").onClick.Invoke();
        Until(() => dialog == null, "the dialog did not close");
    }

    [Test]
    public void UploadButtonFollowsTheTitleAndPasswordRules()
    {
        // The title must have 1 to 30 characters. With the password toggle on, the password needs
        // 4 to 64 characters; with it off, an empty password is accepted.
        var dialog = UploadDialog();
        var upload = Part<Button>(dialog, "Document/Buttons/Upload");
        var title = Part<InspectorTextField>(dialog, "Document/TitleRow/Field");
        var password = Part<InspectorTextField>(dialog, "Document/PasswordRow/Field");
        // Sets both texts and the toggle, then waits two frames before reading the button state.
        bool Enabled(string titleText, bool protect, string passwordText)
        {
            title.Text = titleText;
            password.Text = passwordText;
            Part<Toggle>(dialog, "Document/PasswordRow/Toggle").isOn = protect;
            Frames(2);
            return upload.interactable;
        }

        Assert.IsTrue(Enabled(new string('a', 30), false, ""));
        Assert.IsFalse(Enabled("", false, ""));
        Assert.IsFalse(Enabled(new string('a', 31), false, ""));
        // The length label shows the current length against the maximum.
        Assert.AreEqual("31 / 30", Text(dialog, "Document/TitleRow/Length"));
        Assert.IsFalse(Enabled("Slide", true, "abc"));
        Assert.AreEqual(string.Format(LanguageHelper.GetUploadDialogString("ErrorTextLength"), 4, 64), Text(dialog, "Document/PasswordMessage"));
        Assert.IsTrue(Enabled("Slide", true, "abcd"));
        Assert.IsFalse(Enabled("Slide", true, new string('p', 65)));

        Part<Button>(dialog, "Document/Buttons/Cancel").onClick.Invoke();
        Until(() => dialog == null, "cancel did not close the dialog");
    }

    [TestCase(true, "2", "secret")]
    [TestCase(false, "0", "")]
    public void PasswordIsSentOnlyWhenItsToggleIsOn(bool protect, string passwordType, string stored)
    {
        var dialog = UploadDialog();
        Part<InspectorTextField>(dialog, "Document/PasswordRow/Field").Text = "secret";
        Part<Toggle>(dialog, "Document/PasswordRow/Toggle").isOn = protect;
        Frames(2);
        Upload(dialog, "UploadComplete");

        var id = Path.GetFileName(Directory.GetDirectories(Stored(Uid)).Single());
        var metadata = JObject.Parse(File.ReadAllText(Stored(Uid + "/" + id + "/document.json.metadata.json")))["metadata"];
        Assert.AreEqual(passwordType, (string)metadata["password_type"]);
        Assert.AreEqual(stored, (string)metadata["password"]);
        Assert.AreEqual(protect, Run(() => CloudProfile.GetDocumentsAsync(default)).Single().password);
    }

    [Test]
    public void VideoLargerThanThePlanAllowsCannotBeUploaded()
    {
        // The plan's per-file limit of 4000 bytes lies below the 4096-byte video.
        Plan("{\"max_upload_file_bytes\": 4000}");
        var dialog = UploadDialog(Video(Mp4(4096)));

        // The refusal happens in the dialog itself: Upload stays disabled, and the message names
        // the limit as formatted by GetFileSizeString.
        Assert.IsFalse(Part<Button>(dialog, "Document/Buttons/Upload").interactable);
        Assert.AreEqual(string.Format(LanguageHelper.GetUploadDialogString("ErrorFileSizeVideo"), LanguageHelper.GetFileSizeString(4000)),
            Text(dialog, "Document/UploadSizeMessage"));
    }

    /// <summary>
    /// The first case limits total bytes; the second allows one document and already has one
    /// stored. In both, the dialog shows the shortened storage warning but leaves Upload enabled.
    /// The refusal comes only when uploading, and no new folder is stored.
    /// </summary>
    [TestCase("{\"max_upload_bytes\": 4000}", 0)]
    [TestCase("{\"max_upload\": 1}", 1)]
    public void UploadBeyondTheAccountsStorageIsRefused(string plan, int uploadedBefore)
    {
        Plan(plan);
        for (int i = 0; i < uploadedBefore; i++)
            Uploaded("old" + i, "Old " + i);
        var dialog = UploadDialog(Video(Mp4(3000)));

        Assert.AreEqual(LanguageHelper.GetUploadDialogString("ErrorStorageFailedShorten"), Text(dialog, "Document/Storage/Message"));
        Upload(dialog, "UploadFailed");
        Assert.AreEqual(LanguageHelper.GetUploadDialogString("ErrorStorageFailed"), Text(dialog, "Progress/Error"));
        // Stored(Uid) does not exist when nothing was ever uploaded, and that counts as zero.
        Assert.AreEqual(uploadedBefore, Directory.Exists(Stored(Uid)) ? Directory.GetDirectories(Stored(Uid)).Length : 0);
    }

    [Test]
    public void SharingAPageAgainReplacesItsUpload()
    {
        // The first upload is password-protected and uncompressed, so the stored picture keeps its
        // width of 2400.
        var dialog = UploadDialog(ElementImage.LoadAsStandardImageFromBytes(Png(2400, 300)));
        void Protect()
        {
            Part<Toggle>(dialog, "Document/PasswordRow/Toggle").isOn = true;
            Part<InspectorTextField>(dialog, "Document/PasswordRow/Field").Text = "pass";
            Frames(2);
        }
        Protect();
        Part<Toggle>(dialog, "Document/Compress").isOn = false;
        Upload(dialog, "UploadComplete");
        Part<Button>(dialog, "Progress/Buttons/OK").onClick.Invoke();
        var folder = Directory.GetDirectories(Stored(Uid)).Single();
        // The metadata date is kept to check the last-modified line of the second dialog.
        var date = JObject.Parse(File.ReadAllText(Path.Combine(folder, "document.json.metadata.json")))["metadata"]["date"];
        Assert.AreEqual(2400, UploadedImageWidth(folder), "the images are sent as they are");

        // Sharing the page again finds the earlier upload. The dialog shows the duplicate notice,
        // the view URL and the date, and the password and compression toggles come back as last
        // chosen.
        dialog = Share();
        Assert.IsTrue(Part<RectTransform>(dialog, "Document/TitleDuplication").gameObject.activeSelf);
        Assert.AreEqual(CloudConfig.Urls.Top + "view/" + Uid + "/" + Path.GetFileName(folder), Text(dialog, "Document/UrlRow/Url"));
        // The stored date is read as UTC. With AssumeUniversal and no AdjustToUniversal,
        // ParseExact returns it converted to local time, which the dialog shows without seconds.
        var local = DateTime.ParseExact((string)date, "yyyy/MM/dd HH:mm:ss", null, System.Globalization.DateTimeStyles.AssumeUniversal);
        Assert.AreEqual(string.Format(LanguageHelper.GetUploadDialogString("LastModified"), local.ToString("yyyy/MM/dd HH:mm")), Text(dialog, "Document/UpdateDate"));
        Assert.IsTrue(Part<Toggle>(dialog, "Document/PasswordRow/Toggle").isOn);
        Assert.IsFalse(Part<Toggle>(dialog, "Document/Compress").isOn, "the last upload's choice");
        // The password text is entered again before the second upload.
        Protect();
        Upload(dialog, "UploadComplete");
        // There is still one folder with the same id, so the second upload replaced the first in
        // place.
        Assert.AreEqual(new[] { folder }, Directory.GetDirectories(Stored(Uid)));
    }

    [Test]
    public void SignedOutUploadFailsWithTheAuthMessage()
    {
        // The dialog opens while signed in. Signing out afterwards makes the upload itself fail
        // with the auth message and store nothing.
        var dialog = UploadDialog();
        CloudAuth.SignOut();
        Upload(dialog, "UploadFailed");
        Assert.AreEqual(LanguageHelper.GetUploadDialogString("ErrorAuthFailed"), Text(dialog, "Progress/Error"));
        Assert.IsFalse(Directory.Exists(Stored(Uid)));
    }

    [Test]
    public void UnreachableFunctionsShowTheFetchError()
    {
        // Points the functions host at a loopback port where the test expects no server, so
        // reading the account fails. The finally block restores the mapping even when an assertion
        // fails, because later tests need the server.
        HostMap.Set(FunctionsHost, "http://127.0.0.1:1/");
        try
        {
            var dialog = UploadDialog();
            Assert.IsTrue(Part<RectTransform>(dialog, "Document/FetchingError").gameObject.activeSelf);
            Assert.IsFalse(Part<Button>(dialog, "Document/Buttons/Upload").interactable);
        }
        finally
        {
            HostMap.Set(FunctionsHost, s_Server.BaseUrl);
        }
    }

    // ---- account and quota ----

    [Test]
    public void AccountInfoComesFromThePlanAndTheUploadsAndIsCached()
    {
        // Plan 2 with two uploads of 100 and 200 bytes. The account reports 2 documents and 300
        // bytes, with limits of 1000 documents, 50 GiB in all and 5 GiB per file.
        Plan("{\"plan_id\": 2}");
        Uploaded("a", "A", size: 100);
        Uploaded("b", "B", size: 200);
        SignIn();

        var account = Run(() => CloudProfile.GetCachedAccountInfoAsync());
        Assert.AreEqual(new object[] { 2, 2, 300L }, new object[] { account.plan_id, account.uploaded, account.uploaded_bytes });
        Assert.AreEqual(new[] { 1000L, 50L << 30, 5L << 30 }, new[] { account.max_upload, account.max_upload_bytes, account.max_upload_file_bytes });
        // A third upload leaves the cached account object as it was, while GetAccountInfoAsync
        // reads again and counts 3.
        Uploaded("c", "C");
        Assert.AreSame(account, Run(() => CloudProfile.GetCachedAccountInfoAsync()));
        Assert.AreEqual(3, Run(() => CloudProfile.GetAccountInfoAsync(default)).uploaded);

        // After sign-out, the cached call fails with CloudFunctionsException instead of returning
        // the old account.
        CloudAuth.SignOut();
        Assert.IsInstanceOf<CloudFunctionsException>(Failure(() => CloudProfile.GetCachedAccountInfoAsync()));
    }

    /// <summary>
    /// An empty plan is Free and plan 1 is Personal. Plan 1 with a team the account owns, with
    /// status 1, is Enterprise.
    /// </summary>
    [TestCase("{}", CloudProfile.PlanType.Free)]
    [TestCase("{\"plan_id\": 1}", CloudProfile.PlanType.Personal)]
    [TestCase("{\"plan_id\": 1, \"teams\": [{\"team_id\": \"t1\", \"name\": \"Team\", \"owner\": true, \"status\": 1}]}", CloudProfile.PlanType.Enterprise)]
    public void PlanTypeFollowsThePlanAndItsTeams(string plan, CloudProfile.PlanType type)
    {
        Plan(plan);
        SignIn();
        Assert.AreEqual(type, Run(() => CloudProfile.GetAccountInfoAsync(default)).GetPlanType());
    }

    /// <summary>
    /// The limits are 10 documents and 4000 bytes, with 3000 bytes used. 9 stored documents pass
    /// and 10 do not. Adding 999 bytes, for 3999 in all, passes; adding 1000, for exactly 4000,
    /// does not. Used plus new bytes must stay below the maximum.
    /// </summary>
    [TestCase(0, 0, true)]
    [TestCase(9, 0, true)]
    [TestCase(10, 0, false)]
    [TestCase(0, 999, true)]
    [TestCase(0, 1000, false)]
    public void CheckUploadabilityHoldsBothLimits(int uploaded, long uploadBytes, bool expected)
    {
        // Built in memory, because CheckUploadability needs neither sign-in nor the server.
        var account = new CloudProfile.Account { uploaded = uploaded, max_upload = 10, uploaded_bytes = 3000, max_upload_bytes = 4000 };
        Assert.AreEqual(expected, CloudProfile.CheckUploadability(account, uploadBytes));
    }

    [Test]
    public void UploadedDocumentsAreListedAndFoundByTitle()
    {
        // Two documents share the title Alpha. The search by title must return the newer,
        // password-protected one, not the one dated a day earlier.
        Uploaded("old", "Alpha", date: DateTime.Now.AddDays(-1));
        Uploaded("new", "Alpha", "pw");
        Uploaded("beta", "Beta");
        // A profile document stored before uploads had a password field.
        Firebase.Firestore.FirebaseFirestore.DefaultInstance.Collection("profiles/" + Uid + "/storage").Document("older")
            .SetAsync(new Dictionary<string, object> { ["title"] = "Older", ["date"] = Firebase.Firestore.Timestamp.FromDateTime(DateTime.UtcNow) }).Wait();
        SignIn();

        var found = Run(() => CloudProfile.GetExistDocumentAsync("Alpha", default));
        Assert.IsTrue(found.is_exists);
        Assert.AreEqual("new", found.document_id);
        Assert.IsFalse(Run(() => CloudProfile.GetExistDocumentAsync("Gamma", default)).is_exists);

        var documents = Run(() => CloudProfile.GetDocumentsAsync(default)).ToList();
        // The older profile document, which has no password field, is listed with password false.
        CollectionAssert.AreEquivalent(new[] { "beta Beta False", "new Alpha True", "old Alpha False", "older Older False" }, documents.Select(d => d.id + " " + d.title + " " + d.password));
        // The listed date, converted to UTC, lies within a minute of now, because Uploaded stamps
        // the current time by default.
        Assert.Less((DateTime.UtcNow - documents.Single(d => d.id == "new").date.ToDateTime()).TotalMinutes, 1);
    }

    [TestCase(false)]
    [TestCase(true)]
    public void InspectorsWarnAboutAVideoOverThePlansFileSize(bool textBackground)
    {
        // Two cases must show the same warning: an image element playing the video, and a text
        // element whose background is the video. The warning names the Free plan because this plan
        // entry sets no plan_id.
        Plan("{\"max_upload_file_bytes\": 4000}");
        SignIn();
        var video = Mp4(4096);
        var text = ElementText.Default().Content;
        text.Common.ElementColor = ElementColorType.None;
        text.Common.BackgroundContentType = ImageType.Video;
        text.Common.VideoAbsolutePath = video;
        Open(WriteDocument("Video.bf", textBackground ? new ElementText(text) : Video(video)));
        // Picks the view of the image element, or of the text element whose background is a video.
        var view = Editor.CurrentEditorContext.Components.First(c => c.ElementRef is ElementImage || c.ElementRef.CommonContent.BackgroundContentType == ImageType.Video);
        Editor.SelectComponent(view);
        EventSystem.current.SetSelectedGameObject(view.gameObject);

        Component inspector = textBackground ? Editor.Inspectors.OfType<ColorInspectorController>().Single() : Shown<VideoInspector>();
        var warning = string.Format(LanguageHelper.GetString(LanguageEnum.SectionType.Cloud, "WarnFileSize"),
            LanguageHelper.GetCloudPlanName(CloudProfile.PlanType.Free), LanguageHelper.GetFileSizeString(4000));
        // fileSizeWarnText and fileSizeWarnTransform are private fields of both inspector types,
        // read by reflection through Field.
        Until(() => Field<TextMeshProUGUI>(inspector, "fileSizeWarnText").text == warning, "no warning");
        Assert.IsTrue(Field<RectTransform>(inspector, "fileSizeWarnTransform").gameObject.activeInHierarchy);
    }

    // ---- short links, upload history, the page's cloud inspector ----

    [Test]
    public void ShortLinkIsKeptAndGivenAgainForTheSameUrl()
    {
        SignIn();
        // Each call builds a new CloudShortLink, so any reuse of a link comes from the server. The
        // same URL gives the same link, and a different URL gives a new one.
        string Shorten(string url) => Run(() => new CloudShortLink(url).RequestAsync());
        var first = Shorten(CloudConfig.Urls.Top + "view/" + Uid + "/one");

        Assert.AreEqual(first, Shorten(CloudConfig.Urls.Top + "view/" + Uid + "/one"));
        Assert.AreNotEqual(first, Shorten(CloudConfig.Urls.Top + "view/" + Uid + "/two"));
        var links = JObject.Parse(File.ReadAllText(Path.Combine(m_CloudDir, "shortlinks.json")));
        // shortlinks.json is keyed by the last path segment of the short link and holds the long
        // URL.
        Assert.AreEqual(CloudConfig.Urls.Top + "view/" + Uid + "/one", (string)links[first.Substring(first.LastIndexOf('/') + 1)]);

        CloudAuth.SignOut();
        // When signed out, shortening fails with CloudFunctionsException.
        Assert.IsInstanceOf<CloudFunctionsException>(Failure(() => new CloudShortLink(CloudConfig.Urls.Top).RequestAsync()));
    }

    // A document whose page carries an upload record, as a document saved by another installation.
    static (string path, string guid) DocumentWithRecord(string date, string url)
    {
        // Packs an empty Document and walks the packed tree down to notebooks[0].pages[0]; the
        // casts throw if PackDocument gives another shape. The upload record goes in as flat keys,
        // and the file is written as a binary plist.
        var packed = (Dictionary<string, object>)DocumentSerialization.PackDocument(new Document());
        var page = (Dictionary<string, object>)((List<object>)((Dictionary<string, object>)((List<object>)packed["notebooks"])[0])["pages"])[0];
        page["uploadRecord.Name"] = "From the file";
        page["uploadRecord.Date"] = date;
        page["uploadRecord.Url"] = url;
        page["uploadRecord.ImageCompressed"] = true;
        var path = TempPath("Recorded.bf");
        File.WriteAllBytes(path, Plist.WriteObjectBinary(packed));
        // The page guid is the key the history looks records up by.
        return (path, (string)page["guid"]);
    }

    /// <summary>
    /// The file's record is dated between the two history dates. With no history record, or an
    /// older one, the file's URL wins; with a newer one, the history's URL stays.
    /// </summary>
    [TestCase(null, "file")]
    [TestCase("2020/01/01 10:00:00", "file")]
    [TestCase("2030/01/01 10:00:00", "history")]
    public void UploadRecordOfAnOpenedDocumentIsMergedIntoTheHistory(string historyDate, string kept)
    {
        var (path, guid) = DocumentWithRecord("2025/01/01 10:00:00", "https://bf-cloud.example/view/u/file");
        if (historyDate != null)
            CloudHistoryManager.AddRecord(new CloudHistoryManager.Record(guid, historyDate, "Here", "https://bf-cloud.example/view/u/history", false));
        Open(path);

        Assert.AreEqual("https://bf-cloud.example/view/u/" + kept, CloudHistoryManager.GetRecord(guid).Url);
    }

    [Test]
    public void PageCloudInspectorShowsTheUploadRecord()
    {
        var (path, guid) = DocumentWithRecord("2025/02/03 04:05:06", "https://bf-cloud.example/s/abc");
        Open(path);
        // Selecting the first page item brings up the page's cloud inspector, and three frames let
        // it fill in.
        EventSystem.current.SetSelectedGameObject(Main.PageViewRef.GetItemComponent(0).gameObject);
        Frames(3);

        var inspector = Main.BFCloudInspectorControllerRef;
        Assert.IsTrue(inspector.gameObject.activeInHierarchy);
        Assert.AreEqual("From the file", Field<TextMeshProUGUI>(inspector, "titleText").text);
        // The slashes of the stored date appear as dots.
        Assert.AreEqual("2025.02.03 04:05:06", Field<TextMeshProUGUI>(inspector, "dateText").text);
        Assert.AreEqual("https://bf-cloud.example/s/abc", inspector.UrlTextField.Text);
        Field<Button>(inspector, "openPageButton").onClick.Invoke();
        Assert.AreEqual("https://bf-cloud.example/s/abc", Application.OpenedUrls.Last());
        Field<Button>(inspector, "copyButton").onClick.Invoke();
        Assert.AreEqual("https://bf-cloud.example/s/abc", GUIUtility.systemCopyBuffer);
    }

    // ---- the user report and the Help menu ----

    [Test]
    public void UserReportSendsTheCommentWithTheLogs()
    {
        // Submitting sends the comment and Player.log into one folder under reports in storage.
        // The wait accepts only exactly one Player.log anywhere below that folder, and afterwards
        // the dialog must be gone.
        MenuItem("Help", "HelpUserReport").OnClick();
        var dialog = Shown<UserReportDialogManager>();
        Part<InspectorScrollTextArea>(dialog, "Comment").text = "The page went blank.";
        Part<Button>(dialog, "Buttons/Submit").onClick.Invoke();

        Until(() => Directory.Exists(Stored("reports")) && Directory.GetFiles(Stored("reports"), "Player.log", SearchOption.AllDirectories).Length == 1, "no report was sent");
        var report = Directory.GetDirectories(Stored("reports")).Single();
        // The comment comes first in comment.txt, followed by a newline.
        StringAssert.StartsWith("The page went blank.\n", File.ReadAllText(Path.Combine(report, "comment.txt")));
        Assert.IsNull(UnityEngine.Object.FindObjectOfType<UserReportDialogManager>());
    }

    [Test]
    public void UserReportOpensTheLogsAndCancelSendsNothing()
    {
        MenuItem("Help", "HelpUserReport").OnClick();
        var dialog = Shown<UserReportDialogManager>();
        // Each log button opens the file URI of its log in persistentDataPath.
        Part<Button>(dialog, "Logs/PlayerLog").onClick.Invoke();
        Assert.AreEqual(new Uri(Path.Combine(Application.persistentDataPath, "Player.log")).AbsoluteUri, Application.OpenedUrls.Last());
        Part<Button>(dialog, "Logs/PlayerPrevLog").onClick.Invoke();
        Assert.AreEqual(new Uri(Path.Combine(Application.persistentDataPath, "Player-prev.log")).AbsoluteUri, Application.OpenedUrls.Last());

        // After Cancel, five more frames pass and no reports folder is created.
        Part<Button>(dialog, "Buttons/Cancel").onClick.Invoke();
        Until(() => dialog == null, "the dialog did not close");
        Frames(5);
        Assert.IsFalse(Directory.Exists(Stored("reports")));
    }

    [Test]
    public void HelpMenuOpensTermsPrivacyAndLicenses()
    {
        // Terms and privacy open at once. The licences open later, so the test waits for one more
        // opened URL and accepts either the online URL or the file URI of the local copy.
        MenuItem("Help", "HelpTerms").OnClick();
        Assert.AreEqual(AppDialog.TermsUrl, Application.OpenedUrls.Last());
        MenuItem("Help", "HelpPrivacyPolicy").OnClick();
        Assert.AreEqual(AppDialog.PrivacyPolicyUrl, Application.OpenedUrls.Last());
        var count = Application.OpenedUrls.Count;
        MenuItem("Help", "HelpLicense").OnClick();
        Until(() => Application.OpenedUrls.Count > count, "the licences did not open");
        CollectionAssert.Contains(new[] { AppDialog.LicenseUrl, new Uri(Path.GetFullPath(AppDialog.LicenseUrlLocal)).AbsoluteUri }, Application.OpenedUrls.Last());
    }
}
