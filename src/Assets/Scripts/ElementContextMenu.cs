/*
 * Replaces the media of the selected image elements with a file the user picks. Image import
 * accepts images and PDFs; a PDF goes through an import dialog, and only its first rendered page
 * is used. Video import loads the thumbnail and metadata behind a loading indicator. Each path
 * hands old/new element pairs to NewElementDelivered, and failures are logged and shown in error
 * dialogs.
 */
using BreakFast;
using BreakFast.IO;
using Cysharp.Threading.Tasks;
using Paroxe.PdfRenderer;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class ElementContextMenu
{
	CoroutineHost coroutineHost;
	MainController mc;
	BreakFastEditor editor;
	/// <summary>
	/// Re-evaluated on every enumeration against the editor's current context.
	/// </summary>
	public IEnumerable<Element> SelectedElements
	{
		get {
			return editor.CurrentEditorContext.Components.Where (c => c.Selected).Select (c => c.ElementRef);
		}
	}

	public ElementContextMenu(MainController mc, BreakFastEditor editor)
	{
		this.mc = mc;
		this.editor = editor;
		coroutineHost = GameObject.Find ("CoroutineHost").GetComponent<CoroutineHost>();
	}

	~ElementContextMenu()
	{
	}

	public void ImportImage()
	{
		ImportImage (SelectedElements);
	}

	public void ImportImage(IEnumerable<Element> elements)
	{
		List<string> exts = new List<string>();
		exts.AddRange (File.ImageExts);
		exts.AddRange (PDFLoader.PdfExts);

		// 選択された項目から、画像に変換可能なElementImageを抽出する。
		var elementImages = elements.Where (e => e.GetElementType () == ElementType.Image)
									.Select (e => e as ElementImage)
									.Where (e => e.Content.Type == ImageType.SingleImage);

		// The single-image filter above is lazy, so it runs only when the callback enumerates it,
		// after a file is picked.
		FileBrowser.OpenFilePanel ("Open File", null, exts.ToArray (), null, async (canceled, filePath) => {
			if (canceled) {
				return;
			}

			try {
				// A PDF goes through the import dialog to choose a resolution. A plain image
				// replaces the bytes directly.
				if (PDFLoader.IsPdfFilePath (filePath)) {
					PDFImportSettings settings = await AppDialog.ShowPDFImportDialogAsync (new PDFDocument (filePath), PDFDialogManager.Mode.Resolution);
					LoadPDFPages (settings, elementImages);
				} 
				else if (File.IsImageFilePath (filePath)) {
					// Each target keeps its content but drops the cached sprite and debug path so
					// the new bytes are used. The file is read once per target, when the sequence
					// is enumerated.
					var newElements = elementImages.Select (e => {
						ElementImage.ContentType content = e.Content;
						content.ImageSprite = null;
                        content.ImagePathForDebug = "";
						content.ImageBytes = System.IO.File.ReadAllBytes (filePath);
						return new ModifyElement () {
							oldElement = e,
							newElement = new ElementImage (content, false)
						};
					});
					editor.NewElementDelivered (newElements);
				}
			} catch (OperationCanceledException e) {
				Debug.LogException (e);
			} catch (Exception e) {
				Debug.LogException (e);
				AppDialog.ShowGenericErrorDialog (LanguageHelper.GetLoadErrorString ("GenericErrorFile"));
			}
		});
	}

	private void LoadPDFPages(PDFImportSettings settings, IEnumerable<ElementImage> elements)
	{
		// When no pages are selected, nothing is loaded.
		if (settings.Pages.Length < 1) {
			return;
		}

		// Runs through UniTask.Run. Only the first produced image is applied to every target, and
		// errors go to the Forget handler.
		UniTask.Run (async () => {
			IEnumerable<ElementImage> imageElements = await PDFLoader.LoadPagesAsync (settings);	// ひとまず PdfLoader で pdf から画像 Element に変換する。

			ElementImage pdfElement = imageElements.First ();
			var newElements = elements.Select (e => {
				var content = e.Content;
				content.ImageSprite = null;
                content.ImagePathForDebug = "";
				content.ImageBytes = pdfElement.Content.ImageBytes;
				return new ModifyElement () {
					oldElement = e,
					newElement = new ElementImage (content, false)
				}; 
			});
			editor.NewElementDelivered (newElements);
		}).Forget(ex => {
			Debug.LogError(ex);
			AppDialog.ShowGenericErrorDialog (LanguageHelper.GetLoadErrorString ("PDFErrorFile"));
		});
	}

	public void ImportVideo()
	{
		ImportVideo (SelectedElements);
	}

	public void ImportVideo(IEnumerable<Element> elements)
	{
		// Convert Element -> ElementImage -> VideoType
		var elementImages = elements.Where (e => e.GetElementType () == ElementType.Image)
									.Select (e => e as ElementImage)
									.Where (e => e.Content.Type == ImageType.Video);

		FileBrowser.OpenFilePanel ("Open Video", null, File.VideoExts, null, async (canceled, filePath) => {
			if (canceled) {
				return;
			}

			// The picked path is NFC-normalized before it is loaded and stored.
			string normalizedFilePath = Algorithm.GetNFCNormalizedString(filePath);
			await loadVideoAsync (elementImages, normalizedFilePath);
		});
	}

	private async UniTask loadVideoAsync(IEnumerable<ElementImage> elements, string filePath)
	{
		// Yielding once lets the indicator appear before loading starts. The indicator is closed
		// on both the success and the error path.
		var closeIndicator = AppDialog.ShowLoadingIndicator ();

		await UniTask.Yield ();

		try {
			ElementImage newElement = await File.LoadVideoAsync (filePath);

			var newElements = elements.Select (e => {
				var content = e.Content;
				// The new video is referenced by its absolute path, with the relative path
				// cleared. Thumbnail, duration and byte length come from the freshly loaded
				// element.
				content.VideoRelativePath = "";
				content.VideoAbsolutePath = filePath;
				content.VideoThumbnailBytes = newElement.Content.VideoThumbnailBytes;
				content.VideoThumbnailSprite = null;
				content.VideoDurationMilisec = newElement.Content.VideoDurationMilisec;
                content.VideoFileByteLength = newElement.Content.VideoFileByteLength;
				return new ModifyElement () {
					oldElement = e,
					newElement = new ElementImage (content, false)
				};
			});
			editor.NewElementDelivered (newElements);
			closeIndicator.Invoke ();
		} catch (Exception e) {
			Debug.LogException (e);
			AppDialog.ShowGenericErrorDialog (LanguageHelper.GetLoadErrorString ("VideoErrorFile"));
			closeIndicator.Invoke ();
		}
	}
}
