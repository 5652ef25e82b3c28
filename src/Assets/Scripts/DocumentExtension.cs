/*
 * Extension helpers that compare the shape of two documents and wrap lists as read-only.
 */
using BreakFast;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

public static class DocumentExtension
{
	/// <summary>
	/// Compares shape only: the notebook count, then the page count of the notebooks at the same
	/// index. Titles and contents are ignored, so notebooks with 3 and 1 pages match any document
	/// shaped 3/1 but not 1/3.
	/// </summary>
	public static bool IsEqualContentCount(this Document documentA, Document documentB)
	{
		// Notebooks は全て同じか
		if (documentA.Content.notebooks.Count != documentB.Content.notebooks.Count)
		{
			return false;
		}
		// Pages は全て同じか
		int n = documentA.Content.notebooks.Count;
		for(int i = 0; i < n; ++i){
			var aNotebook = documentA.Content.notebooks[i];
			var bNotebook = documentB.Content.notebooks[i];
			if(aNotebook.Content.pages.Count != bNotebook.Content.pages.Count){
				return false;
			}
		}
		return true;
	}

	/// <summary>
	/// ReadOnly なコレクションに変更する。
	/// ReadOnly なだけで、中身は変更できる。
	/// プロパティは、ReadOnly を受け取るようにすることで、プロパティから値を変更できないようにすることが可能。
	/// 代入は可能。
	/// </summary>
	public static ReadOnlyCollection<T> ToReadOnly<T>(this IList<T> list){
		return new ReadOnlyCollection<T>(list);
	}
}
