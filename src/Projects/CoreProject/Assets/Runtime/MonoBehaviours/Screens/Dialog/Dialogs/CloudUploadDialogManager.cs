/*
 * Prepares the current presentation for cloud upload, lets the user set a title, password and
 * compression choice, and then runs the upload with a progress panel. SetDocumentInfo writes a raw
 * and a compressed JSON copy into a per-document temp cache folder and sums the video file sizes
 * before it shows the dialog. Start fetches the account and the existing document list at the same
 * time, and only then registers the upload action on button 1. Every frame, Update recomputes the
 * ValidationFlag bitmask, and that bitmask drives the messages, the account panel and whether the
 * upload button is interactable. OnDestroy removes the temp folder.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

using Cysharp.Threading.Tasks;

using BreakFast.Cloud.Functions;

namespace BreakFast.Cloud
{
    /// <summary>
    /// Relies on DialogManager for the _Buttons array, AddAction and Update; index 0 is the cancel
    /// action and index 1 is the upload action.
    /// </summary>
    public class CloudUploadDialogManager : DialogManager
    {
        /// <summary>
        /// While an upload runs, this colour becomes the upload button's disabled tint; at other
        /// times disableButtonColor is used.
        /// </summary>
        [SerializeField] private Color enableButtonColor = Color.white;
        [SerializeField] private Color disableButtonColor = Color.clear;
        [SerializeField] private Color textColorValid = Color.black;
        [SerializeField] private Color textColorError = Color.red;

        [SerializeField] private Image imageCover;

        [Header("Toggles")]
        [SerializeField] private Toggle togglePassword;
        [SerializeField] private Toggle toggleCompress;

        [Header("InputFields")]
        [SerializeField] private InspectorTextField textFieldTitle;
        [SerializeField] private InspectorTextField textFieldPassword;

        [Header("Messages")]
        [SerializeField] private TextMeshProUGUI titleLengthMessage;
        [SerializeField] private TextMeshProUGUI passwordMessage;
        [SerializeField] private TextMeshProUGUI uploadSizeText;
        [SerializeField] private TextMeshProUGUI uploadButtonLabelText;
        [SerializeField] private TextMeshProUGUI uploadSizeMessage;
        [SerializeField] private TextMeshProUGUI errorMessage;
        [SerializeField] private RectTransform titleDuplicationMessage;
        [SerializeField] private TextMeshProUGUI storageSizeMessage;
        [SerializeField] private RectTransform storageSizeTransform;
        [SerializeField] private RectTransform fetchingTransform;
        [SerializeField] private RectTransform fetchingErrorTransform;

        [Header("Information")]
        [SerializeField] private TextMeshProUGUI storageSizeText;
        [SerializeField] private TextMeshProUGUI documentUrlText;
        [SerializeField] private TextMeshProUGUI updateDateText;
        [SerializeField] private Button documentUrlButton;
        [SerializeField] private Button copyUrlButton;
        [SerializeField] private Button helpButton;
        [SerializeField] private Button[] openDocumentButtons;

        [Header("Document")]
        [SerializeField] private RectTransform documentTransform;

        [Header("Progress")]
        [SerializeField] private RectTransform progressTransform;
        [SerializeField] private TextMeshProUGUI progressTitle;
        [SerializeField] private RectTransform progressbarTransform;
        [SerializeField] private RectTransform progressIndicatorTransform;
        [SerializeField] private TextMeshProUGUI progressDocumentName;
        [SerializeField] private TextMeshProUGUI progressDocumentUrl;
        [SerializeField] private Button progressUrlButton;
        [SerializeField] private Button progressButtonCancel;
        [SerializeField] private TextMeshProUGUI progressButtonCancelLabel;
        [SerializeField] private Button progressButtonOK;
        [SerializeField] private TextMeshProUGUI progressErrorMessage;
        [SerializeField] private RectTransform progressTitleTransform;
        [SerializeField] private Image progressIcon;
        [SerializeField] private Sprite progressIconUploading;
        [SerializeField] private Sprite progressIconSuccess;
        [SerializeField] private Sprite progressIconError;

        public event Action OnClose;

        /// <summary>
        /// Replaced with the return values of its Set… methods, and with the uploaded info after a
        /// successful upload; the assignments in this class never modify it in place.
        /// </summary>
        private CloudDocumentInfo cloudDocumentInfo;

        /// <summary>
        /// The FileInfo supplies the on-disk size of the raw JSON, and the serializer is handed to
        /// CloudUploader when compression is off.
        /// </summary>
        private FileInfo rawJsonFile;
        private JsonSerializer rawJson;

        /// <summary>
        /// Same pair for the compressed elements; these are used when toggleCompress is on.
        /// </summary>
        private FileInfo compressedJsonFile;
        private JsonSerializer compressedJson;

        /// <summary>
        /// Both lengths include the total size of the video files, so they are the full upload
        /// sizes that are checked against the storage quota.
        /// </summary>
        private long rawDocumentLength;
        private long compressedDocumentLength;
        /// <summary>
        /// Holds a List built by GetVideoFileInfos, so the per-frame Count, Any and Sum calls
        /// re-read the list without scanning the elements again.
        /// </summary>
        private IEnumerable<FileInfo> videoFiles;

        /// <summary>
        /// SetDocumentInfo overwrites this with the document id; it names the temp folder and
        /// becomes the id of a new document when the title matches no existing document.
        /// </summary>
        private string tempGuid = Guid.NewGuid().ToString();

        /// <summary>
        /// True while Start is fetching the account and documents; the upload button stays disabled
        /// during that time.
        /// </summary>
        private bool isFetcing;
        /// <summary>
        /// Set only after the quota check passes. It decides whether the cancel button cancels the
        /// upload or closes the dialog.
        /// </summary>
        private bool isUploadTaskRunning;
        private ValidationFlag uploadValidation;

        /// <summary>
        /// Stays null until GetAccountAsync completes; a null account keeps the info panel on
        /// placeholders and the upload button disabled.
        /// </summary>
        private CloudProfile.Account account;
        /// <summary>
        /// Filled by GetPagesAsync and appended after each successful upload, so later
        /// duplicate-title checks also see documents uploaded from this dialog.
        /// </summary>
        private List<CloudProfile.Document> documents;
        private Page page;

        private int progressValue;

        /// <summary>
        /// Linked to this object's destroy token, so destroying the dialog also cancels an upload
        /// in progress.
        /// </summary>
        private CancellationTokenSource uploadCancelSource;

        /// <summary>
        /// Runs in two phases. The raw JSON is written synchronously, while compression, size
        /// totals and showing the dialog happen in a fire-and-forget task that hands its exceptions
        /// to Debug.LogException.
        /// </summary>
        public void SetDocumentInfo(CloudDocumentInfo cloudDocumentInfo, Page page)
        {
            // Keeps the dialog hidden until the async phase has computed the sizes and filled the
            // title and cover.
            gameObject.SetActive(false);

            this.page = page;

            this.cloudDocumentInfo = cloudDocumentInfo.SetCoverImageBytes(page.Content.coverImageData);

            // Reads Id from the parameter, which is the same id the stored info carries.
            tempGuid = cloudDocumentInfo.Id;

            var tmpDirectory = CreateTempDirectory(tempGuid);

            var presentation = page.Content.EditorContextRef.CurrentPresentation;
            var themeType = presentation.Theme;

            rawJson = new JsonSerializer(
                string.Empty,
                themeType,
                cloudDocumentInfo.NotebookName,
                cloudDocumentInfo.Title,
                this.page.Content.screenMode,
                this.page.Content.screenWidth,
                presentation.Elements);

            // Serialized with embedded images and saved as UTF-8, so the file length is the byte
            // count that is uploaded.
            rawJsonFile = SaveTempFile(tmpDirectory, "temp.json", System.Text.Encoding.UTF8.GetBytes(rawJson.Serialize(JsonSerializationOptions.EmbedImage)));

            UniTask.Create(async () =>
            {
                await UniTask.SwitchToMainThread();

                // The returned delegate hides the loading indicator again; it is called once the
                // sizes are known.
                var close = AppDialog.ShowLoadingIndicator();

                var compression = new ElementCompression(presentation.Elements);
                // The operation is cancelled if this component is destroyed during compression.
                var elements = await compression.CompressAsync(this.GetCancellationTokenOnDestroy(), 1920);

                compressedJson = new JsonSerializer(
                    string.Empty,
                    themeType,
                    cloudDocumentInfo.NotebookName,
                    cloudDocumentInfo.Title,
                    this.page.Content.screenMode,
                    this.page.Content.screenWidth,
                    elements);

                var compressedJsonString = compressedJson.Serialize(JsonSerializationOptions.EmbedImage);

                // Both files go into the same temp folder, which OnDestroy deletes recursively.
                compressedJsonFile = SaveTempFile(tmpDirectory, "temp_compressed.json", System.Text.Encoding.UTF8.GetBytes(compressedJsonString));

                videoFiles = GetVideoFileInfos(presentation.Elements);

                // Videos are added at full size to both totals. For example, raw JSON of 2,000,000
                // bytes, compressed JSON of 500,000 bytes and videos of 10,000,000 bytes give
                // 12,000,000 and 10,500,000 bytes.
                var videosLength = videoFiles.Select(v => v.Length).Sum();

                rawDocumentLength = rawJsonFile.Length + videosLength;
                compressedDocumentLength = compressedJsonFile.Length + videosLength;

                Debug.Log($"[UploadDialogManager] Raw: {rawDocumentLength} bytes, Compressed: {compressedDocumentLength} bytes");

                close();

                // Returns to the main thread after the awaits, before Unity objects are touched.
                await UniTask.SwitchToMainThread();

                gameObject.SetActive(true);
                // Rebuilds the layout right after activation so the first visible frame has
                // correct sizes.
                LayoutRebuilder.ForceRebuildLayoutImmediate(GetComponent<RectTransform>());

                textFieldTitle.Text = cloudDocumentInfo.Title;

                imageCover.sprite = page.Content.coverImage;
                // The cover image is hidden when the page has no cover sprite.
                imageCover.gameObject.SetActive(imageCover.sprite != null);

                // Waits until after late update so the text fields hold their values before the
                // first validation.
                await UniTask.Yield(PlayerLoopTiming.PostLateUpdate);

                ValidateTitle(textFieldTitle.Text, ref uploadValidation);
                ValidatePassword(textFieldPassword.Text, ref uploadValidation);
            })
                .Forget(Debug.LogException);
        }

        /// <summary>
        /// File.WriteAllBytes replaces an existing file of the same name, so calling this again for
        /// the same document overwrites the earlier temp copy.
        /// </summary>
        private FileInfo SaveTempFile(string tempDirectory, string fileName, byte[] bytes)
        {
            var path = Path.Combine(tempDirectory, fileName);
            File.WriteAllBytes(path, bytes);
            return new FileInfo(path);
        }

        /// <summary>
        /// Directory.CreateDirectory does nothing when the folder already exists.
        /// </summary>
        private string CreateTempDirectory(string guid)
        {
            var directory = Path.Combine(Application.temporaryCachePath, guid);
            Directory.CreateDirectory(directory);
            return directory;
        }

        /// <summary>
        /// Deletes the folder with its contents. Directory.Delete throws when the folder is
        /// missing, and OnDestroy catches that.
        /// </summary>
        private void DeleteTempDirectory(string guid)
        {
            var directory = Path.Combine(Application.temporaryCachePath, guid);
            Directory.Delete(directory, true);
        }

        /// <summary>
        /// The width is set to a fraction of the bar, but never below its height and never above
        /// its full width. For a 400×20 bar, value 3 gives 12, which is raised to 20; value 50
        /// gives 200; value 150 is capped at 400.
        /// </summary>
        private void SetProgressValue(int value)
        {
            var width = progressbarTransform.rect.width;
            var height = progressbarTransform.rect.height;

            progressIndicatorTransform.sizeDelta = new Vector2(Mathf.Clamp(width * (value / 100f), height, width), height);
        }


        /// <summary>
        /// The returned source cancels either when Cancel is called or when the given object is
        /// destroyed.
        /// </summary>
        private CancellationTokenSource CreateCancellationWithDestroy(GameObject gameObject)
        {
            return CancellationTokenSource.CreateLinkedTokenSource(gameObject.GetCancellationTokenOnDestroy());
        }

        /// <summary>
        /// When the title matches an existing document, the last match in list order supplies the
        /// id and local date, so the next upload reuses that id and the flag is set. Otherwise the
        /// id falls back to tempGuid and the flag is cleared. An exception from the lookup or the
        /// setter also clears the flag.
        /// </summary>
        private void ValidateTitleDuplication(string title, ref ValidationFlag validation)
        {
            if (documents.Select(d => d.title).Contains(title))
            {
                try
                {
                    var doc = documents.Where(d => d.title == title).Last();

                    cloudDocumentInfo = cloudDocumentInfo.SetExistDocumentId(doc.id, doc.GetDateTimeInLocalTimeZone());
                    validation = validation | ValidationFlag.TitleDuplication;
                }
                catch (Exception)
                {
                    validation = validation & ~ValidationFlag.TitleDuplication;
                }
            }
            else
            {
                cloudDocumentInfo = cloudDocumentInfo.SetDocumentId(tempGuid);
                validation = validation & ~ValidationFlag.TitleDuplication;
            }

        }

        /// <summary>
        /// Only the duplicate check runs here; the length checks are repeated every frame in
        /// Update.
        /// </summary>
        private void OnTitleChanged(string title)
        {
            ValidateTitleDuplication(title, ref uploadValidation);
        }

        /// <summary>
        /// Returns video FileInfo from Presentation
        /// </summary>
        private static IEnumerable<FileInfo> GetVideoFileInfos(IEnumerable<Element> elements)
        {
            // Collects the video files of image elements whose content type is video and of text
            // elements with a video background. Files that do not exist are skipped, and path
            // errors are logged and skipped, so one bad element does not stop the scan.
            var videos = new List<FileInfo>();

            foreach (var element in elements)
            {
                if (element.GetElementType() == ElementType.Image)
                {
                    if ((element as ElementImage).Content.Type == ImageType.Video)
                    {
                        try
                        {
                            var fileInfo = new FileInfo((element as ElementImage).GetVideoPath());
                            if (fileInfo.Exists)
                            {
                                videos.Add(fileInfo);
                            }
                        }
                        catch (Exception exception)
                        {
                            Debug.LogException(exception);
                        }
                    }
                }
                else if (element.GetElementType() == ElementType.Text)
                {
                    if ((element as ElementText).Content.Common.BackgroundContentType == ImageType.Video)
                    {
                        try
                        {
                            var content = (element as ElementText).Content;
                            var fileInfo = new FileInfo(content.Common.GetVideoPath());
                            if (fileInfo.Exists)
                            {
                                videos.Add(fileInfo);
                            }
                        }
                        catch (Exception exception)
                        {
                            Debug.LogException(exception);
                        }
                    }
                }
            }

            return videos;
        }

        /// <summary>
        /// Re-scans the elements and adds up the lengths of the existing video files; it returns 0
        /// when there are none.
        /// </summary>
        private static long CalculateElementVideos(IEnumerable<Element> elements)
        {
            var fileSize = 0L;

            foreach (var info in GetVideoFileInfos(elements))
            {
                fileSize += info.Length;
            }

            return fileSize;
        }

        /// <summary>
        /// Returns an empty string for a null or empty id. Otherwise it builds the top URL plus
        /// "view/", the current Firebase user id and the document id, which needs a signed-in user.
        /// </summary>
        private static string GetUploadUrl(string guid)
        {
            if (string.IsNullOrEmpty(guid)) { return ""; }

            return CloudConfig.Urls.Top + "view/" + Firebase.Auth.FirebaseAuth.DefaultInstance.CurrentUser.UserId + "/" + guid;
        }

        /// <summary>
        /// Shows the progress panel, uploads, records the result, and maps each kind of failure to
        /// a title and message. The quota check comes before isUploadTaskRunning is set, so a quota
        /// failure leaves the cancel button able to close the dialog.
        /// </summary>
        private async UniTask UploadAsync(CancellationToken cancellationToken)
        {
            try
            {
                progressValue = 0;
                SetProgressValue(progressValue);

                // Uses the same size that UpdateAccountInfo shows for the current toggle state.
                var documentSize = (toggleCompress.isOn ? compressedDocumentLength : rawDocumentLength);

                if (!CloudProfile.CheckUploadability(account, documentSize))
                {
                    throw new CloudLimitStorageException();
                }

                isUploadTaskRunning = true;

                // Builds a fresh info with the current time and the title field text; the password
                // is sent only when the password toggle is on, and is empty otherwise.
                var uploadDocumentInfo = new CloudDocumentInfo(
                    cloudDocumentInfo.Id,
                    cloudDocumentInfo.Publish,
                    DateTime.Now,
                    cloudDocumentInfo.FileName,
                    cloudDocumentInfo.NotebookName,
                    textFieldTitle.Text,
                    togglePassword.isOn ? textFieldPassword.Text : string.Empty,
                    cloudDocumentInfo.CoverImageBytes);

                var uploader = new CloudUploader(uploadDocumentInfo, toggleCompress.isOn ? compressedJson : rawJson);

                // Switches the dialog from the document panel to the progress panel, with Cancel
                // visible and OK hidden until the upload completes.
                progressDocumentUrl.gameObject.SetActive(false);
                progressDocumentName.text = uploadDocumentInfo.Title;
                progressTransform.gameObject.SetActive(true);

                progressButtonCancel.gameObject.SetActive(true);
                progressButtonCancelLabel.text = LanguageHelper.GetDialogString("CancelButton");

                progressButtonOK.gameObject.SetActive(false);

                documentTransform.gameObject.SetActive(false);
                progressIcon.sprite = progressIconUploading;

                progressTitle.text = LanguageHelper.GetUploadDialogString("Uploading");

                // Rebuilds the title layout after its text changes, so its size matches the new
                // text.
                LayoutRebuilder.ForceRebuildLayoutImmediate(progressTitle.rectTransform);
                LayoutRebuilder.ForceRebuildLayoutImmediate(progressTitleTransform);

                await uploader.UploadAsync(
                    cancellationToken,
                    (value) =>
                    {
                        // The uploader reports a 0–1 fraction, which is converted to a percent.
                        // For example, 0.456 becomes 46, and values outside the range are clamped
                        // to 0 or 100.
                        var percentValue = Mathf.Clamp(Mathf.RoundToInt(value * 100), 0, 100);

                        progressValue = percentValue;
                        SetProgressValue(percentValue);
                    });

                var shortUrl = await uploadDocumentInfo.GetShortenUrlAsync(cancellationToken);

                // The stored info is replaced only after both the upload and the short-URL request
                // have succeeded.
                cloudDocumentInfo = uploadDocumentInfo;

                // Saved under the page guid with the compression choice; Start reads this record
                // to restore the compress toggle for the same page.
                CloudHistoryManager.AddRecord(new CloudHistoryManager.Record(
                    page.Content.guid,
                    cloudDocumentInfo.Date.ToString("yyyy/MM/dd HH:mm:ss"),
                    cloudDocumentInfo.Title,
                    cloudDocumentInfo.GetAccessUrl(),
                    toggleCompress.isOn));

                // Adds the new upload to the list, with its date converted to a UTC Firestore
                // timestamp, so a later title change finds it as a duplicate.
                documents.Add(new CloudProfile.Document()
                {
                    id = cloudDocumentInfo.Id,
                    title = cloudDocumentInfo.Title,
                    date = Firebase.Firestore.Timestamp.FromDateTime(cloudDocumentInfo.GetDateTimeUTC()),
                });

                progressIcon.sprite = progressIconSuccess;
                progressTitle.text = LanguageHelper.GetUploadDialogString("UploadComplete");
                LayoutRebuilder.ForceRebuildLayoutImmediate(progressTitle.rectTransform);
                LayoutRebuilder.ForceRebuildLayoutImmediate(progressTitleTransform);

                progressButtonCancel.gameObject.SetActive(false);
                progressButtonOK.gameObject.SetActive(true);

                // Falls back to the full access URL when no short URL came back.
                progressDocumentUrl.text = string.IsNullOrEmpty(shortUrl) ? cloudDocumentInfo.GetAccessUrl() : shortUrl;
                progressDocumentUrl.gameObject.SetActive(true);
            }
            catch (CloudFunctionsException e)
            {
                progressIcon.sprite = progressIconError;
                progressTitle.text = LanguageHelper.GetUploadDialogString("UploadFailed");
                LayoutRebuilder.ForceRebuildLayoutImmediate(progressTitle.rectTransform);
                LayoutRebuilder.ForceRebuildLayoutImmediate(progressTitleTransform);

                progressButtonCancelLabel.text = LanguageHelper.GetDialogString("CloseButton");

                Debug.LogException(e);

                switch (e.ErrorType)
                {
                    case CloudFunctionsErrorType.InvalidAccountToken:
                        errorMessage.text = LanguageHelper.GetUploadDialogString("ErrorAuthFailed");
                        progressErrorMessage.text = LanguageHelper.GetUploadDialogString("ErrorAuthFailed");
                        break;
                    case CloudFunctionsErrorType.InvalidDocumentId:
                        errorMessage.text = LanguageHelper.GetUploadDialogString("ErrorUploadFailed");
                        progressErrorMessage.text = LanguageHelper.GetUploadDialogString("ErrorUploadFailed");
                        break;
                }
            }
            catch (CloudLimitStorageException exception)
            {
                progressIcon.sprite = progressIconError;
                progressTitle.text = LanguageHelper.GetString(LanguageEnum.SectionType.CloudUploadDialog, "UploadFailed");
                LayoutRebuilder.ForceRebuildLayoutImmediate(progressTitle.rectTransform);
                LayoutRebuilder.ForceRebuildLayoutImmediate(progressTitleTransform);

                progressButtonCancelLabel.text = LanguageHelper.GetDialogString("CloseButton");

                Debug.LogException(exception);


                errorMessage.text = LanguageHelper.GetUploadDialogString("ErrorStorageFailed");
                progressErrorMessage.text = LanguageHelper.GetUploadDialogString("ErrorStorageFailed");
            }
            catch (OperationCanceledException exception)
            {
                progressIcon.sprite = progressIconError;
                progressTitle.text = LanguageHelper.GetString(LanguageEnum.SectionType.CloudUploadDialog, "UploadCanceled");
                LayoutRebuilder.ForceRebuildLayoutImmediate(progressTitle.rectTransform);
                LayoutRebuilder.ForceRebuildLayoutImmediate(progressTitleTransform);

                progressButtonCancelLabel.text = LanguageHelper.GetDialogString("CloseButton");

                Debug.LogException(exception);


                errorMessage.text = string.Empty;
                progressErrorMessage.text = string.Empty;
            }
            catch (Exception exception)
            {
                progressIcon.sprite = progressIconError;
                progressTitle.text = LanguageHelper.GetString(LanguageEnum.SectionType.CloudUploadDialog, "UploadFailed");
                LayoutRebuilder.ForceRebuildLayoutImmediate(progressTitle.rectTransform);
                LayoutRebuilder.ForceRebuildLayoutImmediate(progressTitleTransform);

                progressButtonCancelLabel.text = LanguageHelper.GetDialogString("CloseButton");

                Debug.LogException(exception);


                errorMessage.text = LanguageHelper.GetUploadDialogString("ErrorUnknown");
                progressErrorMessage.text = LanguageHelper.GetUploadDialogString("ErrorUnknown");
            }
            finally
            {
                // Runs on success and on every failure, which re-enables the fields and lets the
                // cancel button close the dialog.
                isUploadTaskRunning = false;
            }

            LayoutRebuilder.ForceRebuildLayoutImmediate(GetComponent<RectTransform>());
        }

        /// <summary>
        /// Runs every frame from Update, so the panel follows the toggle and the validation flags
        /// without any event wiring.
        /// </summary>
        private void UpdateAccountInfo()
        {
            // 初期化
            if (account == null)
            {
                uploadSizeText.text = "";
                documentUrlText.text = LanguageHelper.GetUploadDialogString("Empty");
                documentUrlText.fontStyle = FontStyles.Normal;
                updateDateText.text = string.Format(LanguageHelper.GetUploadDialogString("LastModified"), LanguageHelper.GetUploadDialogString("Empty"));
                copyUrlButton.gameObject.SetActive(false);
                return;
            }

            // The remaining space is the account limit minus the bytes already uploaded.
            var maxInfo = LanguageHelper.GetFileSizeString(account.max_upload_bytes);
            var remainInfo = LanguageHelper.GetFileSizeString(account.max_upload_bytes - account.uploaded_bytes);
            var uploadInfo = LanguageHelper.GetFileSizeString(toggleCompress.isOn ? compressedDocumentLength : rawDocumentLength);

            var videoSize = videoFiles.Select(v => v.Length).Sum();
            var videoInfo = LanguageHelper.GetFileSizeString(videoSize);

            uploadSizeText.text = string.Format(LanguageHelper.GetUploadDialogString("UploadSize"), uploadInfo, videoInfo);
            // Shows the per-file limit as an error only while the FileSize flag is cleared.
            uploadSizeMessage.text = uploadValidation.HasFlag(ValidationFlag.FileSize) ? string.Empty : string.Format(LanguageHelper.GetUploadDialogString("ErrorFileSizeVideo"), LanguageHelper.GetFileSizeString(account.max_upload_file_bytes));
            storageSizeText.text = string.Format(LanguageHelper.GetUploadDialogString("AccountStorageSize"), remainInfo, maxInfo);
            // The URL, the copy button and the date are shown only when the title matches an
            // existing document, because only then does cloudDocumentInfo hold an id and date from
            // the server.
            documentUrlText.text = uploadValidation.HasFlag(ValidationFlag.TitleDuplication) ? GetUploadUrl(cloudDocumentInfo.Id) : LanguageHelper.GetUploadDialogString("Empty");
            if (uploadValidation.HasFlag(ValidationFlag.TitleDuplication))
            {
                documentUrlText.fontStyle = FontStyles.Underline;
            }
            else
            {
                documentUrlText.fontStyle = FontStyles.Normal;
            }
            copyUrlButton.gameObject.SetActive(uploadValidation.HasFlag(ValidationFlag.TitleDuplication));
            updateDateText.text = uploadValidation.HasFlag(ValidationFlag.TitleDuplication) ? string.Format(LanguageHelper.GetUploadDialogString("LastModified"), cloudDocumentInfo.Date.ToString("yyyy/MM/dd HH:mm")) : string.Format(LanguageHelper.GetUploadDialogString("LastModified"), LanguageHelper.GetUploadDialogString("Empty"));

            // ストレージ不足チェック
            var currentUploadingSize = toggleCompress.isOn ? compressedJsonFile.Length : rawJsonFile.Length;
            // Adds the video total to the chosen JSON size, giving the same figure that
            // UploadAsync checks before uploading.
            currentUploadingSize += videoSize;
            var isStorageSufficiencyValid = CloudProfile.CheckUploadability(account, currentUploadingSize);
            storageSizeMessage.text = isStorageSufficiencyValid ? "" : LanguageHelper.GetUploadDialogString("ErrorStorageFailedShorten");

        }

        /// <summary>
        /// Empty on purpose for this dialog; Start still calls it first.
        /// </summary>
        protected override void UpdateSelection() { }

        /// <summary>
        /// Leaves the flag unchanged while the account is unknown. With no videos the flag is set.
        /// It is cleared if any single video is larger than the per-file limit; for example, with a
        /// 100 MB limit, files of 30 MB and 120 MB clear it. Errors are logged and leave the flag
        /// as it was.
        /// </summary>
        private void ValidateFileSize(IEnumerable<FileInfo> videoFiles, ref ValidationFlag validation)
        {
            if (account == null)
            {
                return;
            }

            if (videoFiles == null)
            {
                validation = validation | ValidationFlag.FileSize;
                return;
            }

            if (videoFiles.Count() < 1)
            {
                validation = validation | ValidationFlag.FileSize;
                return;
            }

            try
            {
                if (videoFiles.Any(v => v.Length > account.max_upload_file_bytes))
                {
                    validation = validation & ~ValidationFlag.FileSize;
                }
                else
                {
                    validation = validation | ValidationFlag.FileSize;
                }
            }
            catch (Exception exception)
            {
                Debug.LogException(exception);
            }
        }


        /// <summary>
        /// Both bounds are inclusive, so a title exactly at the minimum or maximum length passes.
        /// </summary>
        private void ValidateTitle(string title, ref ValidationFlag validation)
        {
            if (CloudAuth.DocumentNameLengthMax >= title.Length && title.Length >= CloudAuth.DocumentNameLengthMin)
            {
                validation = validation | ValidationFlag.TitleLength;
            }
            else
            {
                validation = validation & ~ValidationFlag.TitleLength;
            }
        }

        /// <summary>
        /// Inclusive bounds. The check runs even when the password toggle is off, but
        /// UpdateUploadButton and UpdateMessage ignore the result then.
        /// </summary>
        private void ValidatePassword(string password, ref ValidationFlag validation)
        {
            if (password.Length >= CloudAuth.PasswordLengthMin && password.Length <= CloudAuth.PasswordLengthMax)
            {
                validation = validation | ValidationFlag.PasswordLength;
            }
            else
            {
                validation = validation & ~ValidationFlag.PasswordLength;
            }
        }

        /// <summary>
        /// Upload スライド処理
        /// </summary>
        private async UniTask OnClickUploadButton()
        {
            // Each click creates a new linked source, and OnClickCancelButton cancels that source.
            uploadCancelSource = CreateCancellationWithDestroy(gameObject);

            // Clears any earlier failure text before the new attempt.
            errorMessage.text = string.Empty;
            progressErrorMessage.text = string.Empty;
            await UploadAsync(uploadCancelSource.Token);
        }

        /// <summary>
        /// Bound to both the progress cancel button and dialog action 0. During an upload it
        /// cancels and discards the token source and leaves the dialog open; otherwise it destroys
        /// the dialog and raises OnClose. The cancel notice is written first in both cases.
        /// </summary>
        private void OnClickCancelButton()
        {
            errorMessage.text = LanguageHelper.GetUploadDialogString("MessageCancelUpload");
            progressErrorMessage.text = LanguageHelper.GetUploadDialogString("MessageCancelUpload");

            if (uploadCancelSource != null && isUploadTaskRunning)
            {
                uploadCancelSource?.Cancel();
                uploadCancelSource?.Dispose();
                uploadCancelSource = null;
            }
            else if (!isUploadTaskRunning)
            {
                Destroy(gameObject);
                OnClose?.Invoke();
            }
        }

        /// <summary>
        /// Opens the short URL when there is one, and the full access URL otherwise.
        /// </summary>
        private void OnClickUrl()
        {
            Algorithm.SafeOpen(string.IsNullOrEmpty(cloudDocumentInfo.ShortUrl) ? cloudDocumentInfo.GetAccessUrl() : cloudDocumentInfo.ShortUrl);
        }

        private void OnClickOpenSlideList()
        {
            Algorithm.SafeOpen(CloudProfile.SlideListUrl);
        }

        /// <summary>
        /// Nothing is copied or shown unless an access URL exists; when one exists, the short URL
        /// is preferred for the clipboard.
        /// </summary>
        private void OnClickCopyUrl()
        {
            if (!string.IsNullOrEmpty(cloudDocumentInfo.GetAccessUrl()))
            {
                GUIUtility.systemCopyBuffer = string.IsNullOrEmpty(cloudDocumentInfo.ShortUrl) ? cloudDocumentInfo.GetAccessUrl() : cloudDocumentInfo.ShortUrl;
                Notification.Show(LanguageHelper.GetNotificationString("CopyURL"), "CopyURL");
            }
        }

        private void OnClickHelp()
        {
            Algorithm.SafeOpen(CloudConfig.Urls.Help);
        }

        /// <summary>
        /// Wires every button once and sets the initial panel visibility. Compression starts on,
        /// and UpdateAccountInfo fills the placeholders because the account is still null here.
        /// </summary>
        private void Awake()
        {
            textFieldTitle.OnChanged.AddListener(OnTitleChanged);

            documentUrlButton.onClick.AddListener(OnClickUrl);
            copyUrlButton.onClick.AddListener(OnClickCopyUrl);
            helpButton.onClick.AddListener(OnClickHelp);

            progressUrlButton.onClick.AddListener(OnClickCopyUrl);
            // The URL text on the progress panel is clickable and opens the link, while the
            // separate progress URL button copies it.
            progressDocumentUrl.GetComponent<Button>().onClick.AddListener(OnClickUrl);
            progressButtonCancel.onClick.AddListener(OnClickCancelButton);
            progressButtonOK.onClick.AddListener(() =>
            {
                Destroy(gameObject);
                OnClose?.Invoke();
            });

            foreach (var openDocumentButton in openDocumentButtons)
            {
                openDocumentButton.onClick.AddListener(OnClickOpenSlideList);
            }

            toggleCompress.isOn = true;

            UpdateAccountInfo();

            documentTransform.gameObject.SetActive(true);
            progressTransform.gameObject.SetActive(false);
            storageSizeTransform.gameObject.SetActive(false);
            fetchingTransform.gameObject.SetActive(false);
            fetchingErrorTransform.gameObject.SetActive(false);
        }

        /// <summary>
        /// Replaces the document list with the server's current list, cancelled if this component
        /// is destroyed.
        /// </summary>
        private async UniTask GetPagesAsync()
        {
            var pages = await CloudProfile.GetDocumentsAsync(this.GetCancellationTokenOnDestroy());
            documents = pages.ToList();
        }

        private async UniTask GetAccountAsync()
        {
            // Fails with a timeout after 10 seconds. The exception reaches Start's catch, which
            // shows the fetching error panel.
            account = await CloudProfile.GetAccountInfoAsync(this.GetCancellationTokenOnDestroy()).Timeout(TimeSpan.FromSeconds(10));
        }

        /// <summary>
        /// The cancel action is registered at once, but the upload action only after the fetch
        /// ends, whether it succeeded or failed. The storage panel appears only on success.
        /// </summary>
        private async void Start()
        {
            UpdateSelection();

            AddAction(0, OnClickCancelButton);

            // Waits one frame stage so the first layout and validation pass has run before
            // fetching.
            await UniTask.Yield(PlayerLoopTiming.PostLateUpdate);


            isFetcing = true;
            fetchingTransform.gameObject.SetActive(true);
            try
            {
                // Both requests run at the same time, and a failure in either one moves straight
                // to the catch.
                await UniTask.WhenAll(GetPagesAsync(), GetAccountAsync());
                // Repeated now that documents are loaded, so the URL, date and duplicate notice
                // reflect the server list.
                OnTitleChanged(textFieldTitle.Text);

                // The password toggle starts on only when the server document with this id was
                // saved with a password.
                var doc = documents.Where(d => d.id == cloudDocumentInfo.Id).LastOrDefault();
                togglePassword.isOn = doc != null && doc.password;

                // Restores the compression choice made in the last recorded upload of this page,
                // if there is one.
                var record = CloudHistoryManager.GetCachedRecord(page.Content.guid);
                if (record != null)
                {
                    toggleCompress.isOn = record.IsImageCompressed;
                }

                storageSizeTransform.gameObject.SetActive(true);
            }
            catch (Exception exception)
            {
                Debug.LogException(exception);
                fetchingErrorTransform.gameObject.SetActive(true);
            }
            finally
            {
                isFetcing = false;
                fetchingTransform.gameObject.SetActive(false);
            }

            AddAction(1, async () =>
            {
                await OnClickUploadButton();
            });

            LayoutRebuilder.ForceRebuildLayoutImmediate(GetComponent<RectTransform>());
        }

        /// <summary>
        /// Hides DialogManager's Update, so the base logic runs only through this explicit call.
        /// The flags are recomputed before the message, account and button updates that read them;
        /// TitleDuplication is left to title changes and Start.
        /// </summary>
        private void Update()
        {
            base.Update();

            ValidateTitle(textFieldTitle.Text, ref uploadValidation);
            ValidatePassword(textFieldPassword.Text, ref uploadValidation);
            ValidateFileSize(videoFiles, ref uploadValidation);
            UpdateMessage();
            UpdateAccountInfo();
            UpdateUploadButton();

            // Locks the title and password fields for as long as an upload runs.
            textFieldTitle.Immutable = isUploadTaskRunning;
            textFieldPassword.Immutable = isUploadTaskRunning;

            // ButtonColorBlock is a struct, so it is copied, changed and assigned back.
            var colors = _Buttons[1].colors;
            colors.disabledColor = isUploadTaskRunning ? enableButtonColor : disableButtonColor;
            _Buttons[1].colors = colors;
        }

        private void UpdateUploadButton()
        {
            // For example, with the fetch done, an account loaded, a valid title, the password
            // toggle off, no upload running and no oversized video, the button is enabled; turning
            // the toggle on with a too-short password disables it.
            var isValid = !isFetcing && (account != null) && uploadValidation.HasFlag(ValidationFlag.TitleLength)
                && (togglePassword.isOn ? uploadValidation.HasFlag(ValidationFlag.PasswordLength) : true)
                && !isUploadTaskRunning
                && uploadValidation.HasFlag(ValidationFlag.FileSize);

            _Buttons[1].interactable = isValid;
        }

        private void UpdateMessage()
        {
            titleLengthMessage.color = uploadValidation.HasFlag(ValidationFlag.TitleLength) ? textColorValid : textColorError;
            // Shows the current title length over the maximum, in the error colour when it is out
            // of range.
            titleLengthMessage.text = string.Format("{0} / {1}", textFieldTitle.Text.Length, CloudAuth.DocumentNameLengthMax);

            // The duplicate notice is shown whenever the title matches an existing document, but
            // it does not block the upload button.
            titleDuplicationMessage.gameObject.SetActive(uploadValidation.HasFlag(ValidationFlag.TitleDuplication));

            // The length hint appears only while password protection is on and the password is out
            // of range.
            if (!uploadValidation.HasFlag(ValidationFlag.PasswordLength) && togglePassword.isOn)
            {
                passwordMessage.text = string.Format(LanguageHelper.GetUploadDialogString("ErrorTextLength"), CloudAuth.PasswordLengthMin, CloudAuth.PasswordLengthMax);
            }
            else
            {
                passwordMessage.text = string.Empty;
            }
        }

        /// <summary>
        /// Deleting the temp folder can throw, for example if it was never created, so the error is
        /// logged instead of breaking teardown.
        /// </summary>
        private void OnDestroy()
        {
            try
            {
                DeleteTempDirectory(tempGuid);
            }
            catch (Exception exception)
            {
                Debug.LogException(exception);
            }
        }

        private void OnRectTransformDimensionsChange()
        {
            // Rebuilds the parent's layout so surrounding elements adjust when this dialog changes
            // size.
            LayoutRebuilder.ForceRebuildLayoutImmediate(base.transform.parent as RectTransform);
        }

        /// <summary>
        /// Bits are set and cleared one at a time by the validators and read with HasFlag.
        /// TitleLength, PasswordLength and FileSize gate the upload button, while TitleDuplication
        /// only marks that an existing id will be reused.
        /// </summary>
        [Flags]
        private enum ValidationFlag
        {
            None = 0b00000,
            TitleLength = 0b00001,
            TitleDuplication = 0b00010,
            PasswordLength = 0b00100,
            FileSize = 0b01000,
        }
    }
}
