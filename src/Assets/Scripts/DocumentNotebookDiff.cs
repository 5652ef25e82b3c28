/*
 * Computes which notebooks were added and which were removed between two documents, using Notebook
 * equality.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;

public struct DocumentNotebookDiff
{
	public IList<Notebook> addNotebooks { get; set; }
	public IList<Notebook> removeNotebooks { get; set; }

	/// <summary>
	/// Removed is from minus to, and added is to minus from. Both go through a HashSet, so order
	/// and duplicates are lost.
	/// </summary>
	public static DocumentNotebookDiff Diff(Document from, Document to)
	{
		var unionNotebooks = from.Content.notebooks.Union(to.Content.notebooks);
		var removeNotebookSet = new HashSet<Notebook> (unionNotebooks);
		removeNotebookSet.ExceptWith (to.Content.notebooks);

		var addNotebookSet = new HashSet<Notebook> (unionNotebooks);
		addNotebookSet.ExceptWith (from.Content.notebooks);

		return new DocumentNotebookDiff() { 
			addNotebooks = addNotebookSet.ToList(),
			removeNotebooks = removeNotebookSet.ToList()
		};
	}
}
