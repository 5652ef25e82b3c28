/*
 * Holds a document as a read-only list of notebooks, each with its own pages, and derives a
 * thumbnail from the first cover image it finds. The parameterless constructor seeds one notebook
 * holding one page. The other constructor adopts the supplied content as it is.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using UnityEngine;

// 変更するたびに Clone 用メソッドも書かねばならない
public class Document
{
	public ContentType Content { get; private set; }
	public ReadOnlyCollection<Notebook> Notebooks => Content.notebooks;
	/// <summary>
	/// Searches notebook covers first, then every page across all notebooks in order. With no
	/// non-empty cover anywhere, it returns Algorithm.ZeroBytes.
	/// </summary>
	public byte[] ThumbnailBytes
	{
		get
		{
			// Find first Notebook that has cover image
			Notebook notebook = Content.notebooks.Where (n => n.Content.coverImageData.Length != 0).FirstOrDefault ();
			if (notebook != null) {
				return notebook.Content.coverImageData;
			}

			Page p = Content.notebooks.SelectMany (n => n.Content.pages).Where (p => p.Content.coverImageData.Length != 0).FirstOrDefault ();
			if (p != null) {
				return p.Content.coverImageData;
			}
			// none of pages has cover image. Fallback to zero (page don't have cover image)
			return Algorithm.ZeroBytes;
		}
	}

	/// <summary>
	/// Matches by title alone, so a notebook already in the document counts as its own duplicate.
	/// </summary>
	public bool HasDuplicateNotebookTitle(Notebook notebook)
	{
		return Notebooks.Any (n => n.Content.title == notebook.Content.title);
	}

	#region Constructor and Content

	public Document()
	{
		var page = new List<Page> ();
		page.Add (Page.NewPage ("New Slide", BreakFast.PresetAsset.GetPresetColorImageBytesRandom ()));

		var notebook = new List<Notebook> ();
		notebook.Add (new Notebook (new Notebook.ContentType () {
			title = "New Folder",
			pages = new ReadOnlyCollection<Page>(page),
			coverImageData = BreakFast.PresetAsset.GetPresetColorImageBytesRandom()
		}));

		Content = new ContentType () {
			notebooks = new ReadOnlyCollection<Notebook> (notebook)
		};
	}

	public Document(ContentType content)
	{
		Content = content;
	}

	public struct ContentType
	{
		public ReadOnlyCollection<Notebook> notebooks;
	}

	#endregion
}
