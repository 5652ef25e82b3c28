/*
 * Shows a thumbnail for the selected image elements and lets the user replace their image or
 * export it. The image can come from a media preset dialog, or from an image or PDF file. Each
 * replacement builds new contents for every selected element with ImageInspectorController.Apply,
 * commits them with invokeCommitElements, and refreshes the panel. Export writes the first
 * element's image to a file. The file is named from the page title, the caption or "image", and
 * the element's 1-based position among the page's non-separator elements.
 */
using System.Collections.Generic;
using System.Linq;
using BreakFast;
using BreakFast.IO;
using Cysharp.Threading.Tasks;
using UnityEngine;
using UnityEngine.UI;

public class SingleImageInspector : ImageInspectorBase
{
	#region Fields
	
	[SerializeField] Image  thumbnailImage;
	[SerializeField] Button presetButton;
	[SerializeField] Button importButton;
	[SerializeField] Button exportButton;

	#endregion

	#region IElementInspector

	public override void SetViewport(RectTransform viewport)
	{
	}

	public override void UpdateUI()
	{
		if (firstElement == null)
		{
			gameObject.SetActive(false);
			return;
		}
		
		// The panel stays hidden for any content type other than ImageFile, such as video.
		var noImage = firstElement.Content.Type != ImageType.ImageFile;
		if (noImage)
		{
			gameObject.SetActive(false);
			return;
		}
		
		SetActive(true);

		thumbnailImage.sprite = firstElement.Content.ImageSprite;
	}

	#endregion

	#region Private

	async UniTask onClickPresetButton()
	{
		var result = await AppDialog.ShowMediaSelectorDialogAsync(MediaSelectorDialog.MediaType.Image, firstElement);

		if (result.IsSelected)
		{
			var disposableTexture2D = File.LoadImage( result.ImageByte );
			// The ratio is read before the texture is disposed; the lambda captures only the ratio
			// and the dialog result, never the texture.
			var ratio = Algorithm.GetRatio(disposableTexture2D.Texture2D);
			var newContents = ImageInspectorController.Apply(elements, content =>
			{
				content.ImageSprite = null;

				content.ImageBytes              = result.ImageByte;
				content.ImageGuid               = result.ImageGuID;
				// Content with a ratio above 1 is marked as expanded, as in the other import
				// paths.
				content.ContentState.IsExpand   = ratio > 1f;
				return content;
			});
			disposableTexture2D.Dispose();

			invokeCommitElements(newContents);

			UpdateUI();
		}
	}
	
	void onClickImportButton()
	{
		var exts = new List<string>();
		exts.AddRange(File.ImageExts);
		exts.AddRange(PDFLoader.PdfExts);

		// The callback is async; a cancelled dialog only logs and changes nothing.
		FileBrowser.OpenFilePanel("Open File", null, exts.ToArray(), null, async (cancelled, filePath) =>
		{
			if( cancelled ) {
				Debug.Log("[SingleImageInspector::onClickImportButton] Cancelled.");
				return;
			}

			try
			{
				// Only the first element loaded from a PDF is used, and its whole content replaces
				// each selected element's content, with IsExpand recomputed. Errors here are only
				// logged, so a failing PDF shows no error dialog.
				if ( PDFLoader.IsPdfFilePath(filePath) )
				{
					IEnumerable<ElementImage> elements;
					try
					{
						elements = await File.LoadPDFAsync(filePath, PDFDialogManager.Mode.Resolution);

						// An empty PDF result commits nothing, but the panel is still refreshed
						// below.
						if (elements.Count() > 0)
						{
							var pdfElement = elements.FirstOrDefault();
							var newElements = ImageInspectorController.Apply(this.elements, content =>
							{
								content = pdfElement.Content;
								content.ContentState.IsExpand = pdfElement.GetImageRatio() > 1f;
								return content;
							});

							invokeCommitElements(newElements);
						}
					}
					catch ( System.Exception ex )
					{
						Debug.LogException(ex);
					}
				}
				else if( File.IsImageFilePath(filePath) )
				{
					// The file is loaded into a temporary element only to copy its sprite, bytes
					// and ratio; a fresh GUID comes from ImageCacheManager.
					var tempElement = ElementImage.LoadAsStandardImageFromPath( filePath );
					var newElements = ImageInspectorController.Apply(this.elements, content =>
					{
						content.ImageSprite = tempElement.Content.ImageSprite;

						content.ImageBytes            = tempElement.Content.ImageBytes;
						content.ImageGuid             = ImageCacheManager.CreateGuid();
						content.ContentState.IsExpand = tempElement.GetImageRatio() > 1f;
						return content;
					});
					
					invokeCommitElements(newElements);
				} 
				
				// Paths that are neither PDF nor image commit nothing but still refresh the panel.
				UpdateUI();
			}
			catch (System.Exception e)
			{
				Debug.LogException(e);
				// Other failures show an error dialog after switching to the main thread, since
				// the code may have resumed elsewhere after an await.
				await UniTask.SwitchToMainThread();
				AppDialog.ShowGenericErrorDialog(LanguageHelper.GetLoadErrorString("GenericErrorFile"));
			}
		});
	}
	
	void onClickExportButton()
	{
		if (this.firstElement == null)
		{
			Debug.LogError("[SingleImageInspector] target Elements is null. Failed to export image.");
			return;
		}

		// "Untitled" is kept if any lookup below throws. A throw partway through keeps whatever
		// was built, so the name can lack the index. For example, page "Intro", caption "Chart",
		// third non-separator element gives "Intro_Chart_3".
		var fileName = "Untitled";

		try
		{
			var mainController = GameObject.Find("MainController")
				.GetComponent<MainController>();

			var notebookIndex = mainController.NotebookViewRef.SelectedIndex;
			var pageIndex     = mainController.PageViewRef.SelectedIndex;

			var page = mainController.CurrentDocumentContext.CurrentDocument.Notebooks[notebookIndex].Content
				.pages[pageIndex];
			var pageTitle = page.Content.title;

			if (!string.IsNullOrEmpty(this.firstElement.Content.Caption))
			{
				fileName = pageTitle + "_" + this.firstElement.Content.Caption;
			}
			else
			{
				fileName = pageTitle + "_image";
			}

			var elementIndex = page.Content.EditorContextRef.CurrentPresentation.Elements
				.Where(e => e.IsSeparator == false).ToList().ReferenceIndexOf(this.firstElement) + 1;

			fileName += $"_{elementIndex}";
		}
		catch (System.Exception ex)
		{
			Debug.LogException(ex);
		}

		Element element = this.firstElement;
		// ExportImage takes the element by ref, so it goes through a local, and any reassignment
		// does not reach firstElement.
		InspectorUtility.ExportImage(ref element, fileName);
	}

	#endregion

	#region MonoBehaviour

	void Start()
	{
		// The async handler is started with Forget because onClick accepts only void listeners.
		presetButton.onClick.AddListener(() => onClickPresetButton().Forget());
		importButton.onClick.AddListener(onClickImportButton);
		exportButton.onClick.AddListener(onClickExportButton);
	}

	#endregion
}
