/*
 * Finds the notebooks, pages and elements of the current document whose normalized text matches
 * typed keywords. Search splits and normalizes the input, builds one regex, then walks notebook
 * titles, page titles and each page's presentation elements in order. Each match becomes a
 * DocumentNode. The list is then sorted by node kind. AndMode decides whether every keyword must
 * match or any one is enough.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text.RegularExpressions;
using BreakFast;
using UnityEngine;

public class ElementSearcher : MonoBehaviour
{
  [SerializeField] private string searchKeyword;

  [Header("Bindings")]
  [SerializeField] private MainController mainControllerRef;
  public DocumentController documentController
  {
    get { return mainControllerRef.DocumentController; }
  }
  public ReadOnlyCollection<Notebook> CurrentNotebooks
  {
    // Goes through TryGetAndSelectNextDocumentContext on every read.
    get { return documentController.TryGetAndSelectNextDocumentContext().CurrentDocument.Notebooks; }
  }

  public ReadOnlyCollection<Page> CurrentPages
  {
    get
    {
      var pages = new List<Page>();
      foreach (var notebook in CurrentNotebooks)
      {
        foreach (var page in notebook.Content.pages)
        {
          pages.Add(page);
        }
      }
      return new ReadOnlyCollection<Page>(pages);
    }
  }
  /// <summary>
  /// If anything throws while collecting, the exception is logged and the elements gathered so far
  /// are returned.
  /// </summary>
  public ReadOnlyCollection<BreakFast.Element> CurrentElements
  {
    get
    {
      var ret = new List<Element>();
      try
      {
        foreach (var page in CurrentPages)
        {
          foreach (var element in page.Content.EditorContextRef.CurrentPresentation.Content.Elements)
          {
            ret.Add(element);
          }
        }
      }
      catch (Exception e)
      {
        Debug.LogException(e);
      }
      return new ReadOnlyCollection<Element>(ret);
    }
  }
  public bool AndMode = false;
  public ReadOnlyCollection<DocumentNode> Search(string searchKeyword)
  {
    // With no document components, it returns an empty list without looking at the keywords.
    if (documentController.DocumentComponents.Count < 1)
    {
      Debug.Log("[ElementSearcher] The open document does not exist.");
      return new ReadOnlyCollection<DocumentNode>(new List<DocumentNode>());
    }
    var foundResult = new List<DocumentNode>();
    // Keywords get the same NormalizeText as the titles and contents they are tested against, so
    // both sides are compared in the same form.
    string[] keywords = searchKeyword.NormalizeToKeywords();

    if (keywords.Length < 1)
    {
      Debug.LogFormat("<color=red>{0}</color>", "No Keyword.");
      return new ReadOnlyCollection<DocumentNode>(foundResult);
    }
    Debug.LogFormat("[検索ワード]: {0}", searchKeyword);

    var regex = CompileToRegex(keywords);
    foreach (var notebook in CurrentNotebooks)
    {

      var notebookTitle = notebook.Content.title.NormalizeText();
      if (regex.IsMatch(notebookTitle))
      {
        foundResult.Add(new DocumentNode(new DocumentNode.Node(notebook, null, null, false)));
      }
      foreach (var page in notebook.Content.pages)
      {
        var pageTitle = page.Content.title.NormalizeText();
        if (regex.IsMatch(pageTitle))
        {
          foundResult.Add(new DocumentNode(new DocumentNode.Node(notebook, page, null, false)));
        }
        // The element's position within the page's full element list. It counts every element,
        // matched or not, so it stays a true position.
        int index = 0;
        foreach (var element in page.Content.EditorContextRef.CurrentPresentation.Content.Elements)
        {
          if (regex.IsMatchElement(element))
          {
            var matchElement = new ReadOnlyCollection<ElementIndex>(new List<ElementIndex>() { new ElementIndex(element, index), });
            foundResult.Add(new DocumentNode(new DocumentNode.Node(notebook, page, matchElement, false)));
          }
          index++;
        }
      }
    }
    // Stable sort by NodeTarget value, so hits of the same kind keep their traversal order.
    return foundResult.AsReadOnly().Sort();
  }

  public ReadOnlyCollection<DocumentNode> Search()
  {
    return this.Search(searchKeyword);
  }

  public void DebugSearchElementAsNode()
  {
    foreach (DocumentNode node in this.Search())
    {
      Debug.Log(node.ToString());
    }
  }
  /// <summary>
  /// Keywords "cat" and "dog" give "((?=.*cat).*|(?=.*dog).*)" in OR mode and
  /// "((?=.*cat).*(?=.*dog).*)" in AND mode. Keywords are escaped, so regex symbols match
  /// literally. Singleline lets . cross newlines, so multi-line text still matches.
  /// </summary>
  private Regex CompileToRegex(string[] keywords)
  {
    string pattern = null;
    const RegexOptions options = RegexOptions.Singleline;

    pattern = "(";
    for (int i = 0; i < keywords.Length; i++)
    {
      pattern += "(?=.*" + Regex.Escape(keywords[i]) + ").*";
      if (i < keywords.Length - 1 && !AndMode)
      {
        pattern += "|";
      }
    }
    pattern += ")";

    return new Regex(pattern, options);
  }
}
