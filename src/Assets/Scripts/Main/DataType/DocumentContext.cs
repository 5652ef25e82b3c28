/*
 * Holds one open document as a snapshot, plus two UI lists: notebook items for the whole document
 * and page items for the selected notebook. It keeps the three in step. Each edit first hands the
 * current document to the undo manager, then builds replacement notebook and document objects from
 * edited content and swaps them in. It then points the affected list entries and the selection at
 * the new objects. Undo and Redo instead swap in a stored document, drop the selection and rebuild
 * both lists, while the static Modify helpers and the two ResolveRelatedFiles overloads return
 * rewritten documents without touching the current one.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using BreakFast;
using UIWidgets;
using UnityEngine;

/// <summary>
/// Notebooks and pages are replaced rather than changed in place, so a reference kept from before
/// an edit no longer matches what the document holds. The index lookups here compare against the
/// objects currently in the document, so callers must pass those.
/// </summary>
public class DocumentContext
{
    /// <summary>
    /// True only for a context made by Create(true), and cleared the first time IsEdit switches
    /// from false to true.
    /// </summary>
    public bool IsDefaultDocument
    {
        get { return _isDefaultDocument; }
    }

    public bool IsReadOnly
    {
        get { return _isReadOnly; }
        set { _isReadOnly = value; }
    }

    public bool IsEdit
    {
        get { return _isEdit; }
        set
        {
            // Only a false-to-true change clears the default flag; setting true again or setting
            // false leaves it alone, so a default document stops being default once it is first
            // marked edited.
            if (_isEdit == false && _isEdit != value)
            {
                _isDefaultDocument = false;
            }
            
            _isEdit = value;
        }
    }
    
    /// <summary>
    /// Never returns null; an unset path reads as an empty string.
    /// </summary>
    public string FilePath
    {
        get { return _filePath ?? string.Empty; }
        set { _filePath = value; }
    }

    /// <summary>
    /// Built in the constructor from the initial document; later edits replace _document but do not
    /// rebuild this tracker.
    /// </summary>
    public FileTracking FileTrack { get; set; }

    public ObservableList<NotebookItem> NotebookItemsObservable
    {
        get { return _notebookItemObservable; }
    }

    public ObservableList<PageItem> PageItemsObservable
    {
        get { return _pageItemObservable; }
    }

    /// <summary>
    /// Receives the pre-edit document on each commit made by the editing methods, so one undo step
    /// stands for one whole-document edit.
    /// </summary>
    public UndoManager<Document> DocumentUndoManager
    {
        get { return _undoManager; }
    }

    public bool CanUndo
    {
        get { return _undoManager.CanUndo; }
    }

    public bool CanRedo
    {
        get { return _undoManager.CanRedo; }
    }

    public Document CurrentDocument
    {
        get { return _document; }
    }

    /// <summary>
    /// Setting a different notebook refills the page list from its pages, and setting the same
    /// object does nothing. The edit methods assign the backing field directly instead, which moves
    /// the selection to a replacement notebook without refilling the page list.
    /// </summary>
    public Notebook SelectedNotebook
    {
        get { return _selectedNotebook; }
        set
        {
            if (_selectedNotebook == value)
            {
                return;
            }
            
            _selectedNotebook = value;
            
            RebuildPageObservable();
        }
    }

    /// <summary>
    /// A new random GUID string per context instance, so two contexts over equal documents still
    /// get different ids.
    /// </summary>
    public string Id { get; private set; }

    private UndoManager<Document> _undoManager = new UndoManager<Document>();

    private bool _isDefaultDocument;

    private bool _isReadOnly;
    private bool _isEdit;

    private string _filePath;

    private Document _document;
    private Notebook _selectedNotebook;

    private ObservableList<NotebookItem> _notebookItemObservable;
    private ObservableList<PageItem> _pageItemObservable;
    
    /// <summary>
    /// Wraps each notebook of the given document in a NotebookItem pointing back to this context;
    /// the page list starts empty because nothing is selected yet.
    /// </summary>
    public DocumentContext(Document document, bool isReadOnly = false)
    {
        _document = document;
            
        FileTrack = new FileTracking(_document);
        
        _notebookItemObservable = new ObservableList<NotebookItem>(
            _document.Notebooks.Select(note => new NotebookItem
            {
                NotebookRef = note,
                DocumentContextRef = this
            }),
            true);

        _pageItemObservable = new ObservableList<PageItem>();

        Id = System.Guid.NewGuid().ToString();

        _isReadOnly = isReadOnly;
    }

    /// <summary>
    /// Starts from a new empty Document; the object initializer may set the private default flag
    /// because it runs inside the class.
    /// </summary>
    public static DocumentContext Create(bool isDefault = false)
    {
        return new DocumentContext(new Document())
        {
            _isDefaultDocument = isDefault
        };
    }

    /// <summary>
    /// Replaces the notebook at oldNotebook's position with newNotebook. With notebooks [N0, N1,
    /// N2] and oldNotebook N1, index 1 is found and the document becomes [N0, newNotebook, N2]. An
    /// unknown notebook logs an error and leaves everything, undo history included, unchanged.
    /// </summary>
    public void Edit(Notebook oldNotebook, Notebook newNotebook)
    {
        int notebookIndex = _document.Notebooks.ReferenceIndexOf(oldNotebook);
        if (notebookIndex < 0)
        {
            Debug.LogError("index error!");
            return;
        }
        
        // Committed only after the index check succeeds, so a failed edit adds no undo step.
        _undoManager.Commit(_document);

        var documentContent = _document.Content;
        documentContent.notebooks = documentContent.notebooks
            .SetCopy(notebookIndex, newNotebook)
            .ToList()
            .ToReadOnly();

        _document = new Document(documentContent);

        // The existing list entry is repointed rather than replaced, so it keeps its position and
        // whatever UI is bound to it.
        _notebookItemObservable[notebookIndex].NotebookRef = newNotebook;

        if (_selectedNotebook == oldNotebook)
        {
            _selectedNotebook = newNotebook;
        }
        
        // Raised by hand because repointing an item's reference does not add, remove or move any
        // list entry.
        _notebookItemObservable.CollectionChanged();
    }

    /// <summary>
    /// Finds the page's notebook and position, rebuilds that notebook with the page swapped, then
    /// rebuilds the document with that notebook swapped. With pages [A, B, C] in notebook 1 and
    /// oldPage B, the indices are (1, 1) and notebook 1 becomes [A, newPage, C]. Both lookups must
    /// succeed before anything is committed.
    /// </summary>
    public void Edit(Page oldPage, Page newPage)
    {
        IndexOf(oldPage, out int notebookIndex, out int pageIndex);

        if (notebookIndex < 0)
        {
            Debug.LogError("index error!");
            return;
        }
        if (pageIndex < 0)
        {
            Debug.LogError("index error!");
            return;
        }
        
        _undoManager.Commit(_document);
        
        var oldNotebook = _document.Content.notebooks[notebookIndex];
        var notebookContent = oldNotebook.Content;
        notebookContent.pages = notebookContent.pages
            .SetCopy(pageIndex, newPage)
            .ToList()
            .ToReadOnly();
        
        var editNotebook = new Notebook(notebookContent);
        var documentContent = _document.Content;
        documentContent.notebooks = documentContent.notebooks
            .SetCopy(notebookIndex, editNotebook)
            .ToList()
            .ToReadOnly();
        
        _document = new Document(documentContent);
        
        _notebookItemObservable[notebookIndex].NotebookRef = editNotebook;
        // The page list mirrors only the selected notebook, so it is updated only when the edited
        // page belongs to it; its entry at pageIndex is expected to match the notebook's page at
        // that index.
        if (_selectedNotebook == oldNotebook)
        {
            _pageItemObservable[pageIndex].PageRef = newPage;
            _pageItemObservable.CollectionChanged();

            _selectedNotebook = editNotebook;
        }
    }

    /// <summary>
    /// Writes the notebook list's current entries and order back into the document. This is for
    /// when entries were added, removed or reordered in the list itself rather than through this
    /// class.
    /// </summary>
    public void PullNotebookItemsObservable()
    {
        _undoManager.Commit(_document);
        
        List<Notebook> newNotebooks = _notebookItemObservable.Select(n => n.NotebookRef).ToList();
        
        var modifiedDocumentContent = _document.Content;
        modifiedDocumentContent.notebooks = newNotebooks.ToReadOnly();
        
        _document = new Document(modifiedDocumentContent);
    }

    /// <summary>
    /// Writes the page list back into the selected notebook and swaps that notebook into the
    /// document. The selection must be set and must be the object the document holds, since its
    /// index is looked up and its content is the base of the edit.
    /// </summary>
    public void PullPageItemsObservable()
    {
        // Read before the commit; the commit only stores the current document, so this order does
        // not change the result.
        List<Page> newPages = _pageItemObservable.Select(p => p.PageRef).ToList();
        
        _undoManager.Commit(_document);
        
        var documentContent = _document.Content;
        
        int notebookIndex = documentContent.notebooks.ReferenceIndexOf(_selectedNotebook);
        
        var notebookContent = _selectedNotebook.Content;
        notebookContent.pages = newPages.ToReadOnly();
        
        var editNotebook = new Notebook(notebookContent);
        
        documentContent.notebooks = documentContent.notebooks.SetCopy(notebookIndex, editNotebook).ToList().ToReadOnly();
        
        _document = new Document(documentContent);

        // Both the list entry and the selection move to the rebuilt notebook, so later edits find
        // it in the new document.
        _notebookItemObservable[notebookIndex].NotebookRef = editNotebook;
        _selectedNotebook = editNotebook;
    }

    /// <summary>
    /// Appends by inserting at index Count, the one position past the last notebook.
    /// </summary>
    public void Add(Notebook newNotebook)
    {
        int insertIndex = _document.Content.notebooks.Count;
        Insert(insertIndex, newNotebook);
    }

    public void Insert(int insertIndex, Notebook newNotebook)
    {
        // Valid positions run from 0 to Count inclusive. Anything outside logs an error and falls
        // back to appending rather than aborting, so with three notebooks an index of 7 inserts at
        // 3.
        if (insertIndex > _document.Content.notebooks.Count || insertIndex < 0)
        {
            Debug.LogError("Index is Out of Range.");
            insertIndex = _document.Content.notebooks.Count;
        }
        
        _undoManager.Commit(_document);
        
        var documentContent = _document.Content;
        documentContent.notebooks = documentContent.notebooks
            .InsertCopy(insertIndex, newNotebook)
            .ToList()
            .ToReadOnly();

        _document = new Document(documentContent);

        _notebookItemObservable.Insert(insertIndex, new NotebookItem
        {
            NotebookRef = newNotebook,
            DocumentContextRef = this
        });
    }

    /// <summary>
    /// Takes page out of the selected notebook and appends a clone of it to the end of toNotebook.
    /// The page must belong to the selected notebook, since its index is looked up there only.
    /// </summary>
    public void MovePageToNotebook(Page page, Notebook toNotebook)
    {
        var documentContent = _document.Content;
        
        _undoManager.Commit(_document);

        Notebook fromNotebook = _selectedNotebook;
        
        int fromPageIndex = fromNotebook.Content.pages.ReferenceIndexOf(page);
        int fromNotebookIndex = documentContent.notebooks.ReferenceIndexOf(fromNotebook);
        
        // The target notebook receives a clone, so the moved page is a new object and not the one
        // that was removed.
        Page targetPage = page.Clone();
        
        int toNotebookIndex = documentContent.notebooks.ReferenceIndexOf(toNotebook);
        
        var toNotebookContent = toNotebook.Content;
        toNotebookContent.pages = toNotebookContent.pages.AddCopy(targetPage).ToList().ToReadOnly();
        var newToNotebook = new Notebook(toNotebookContent);
        
        var fromNotebookContent = fromNotebook.Content;
        fromNotebookContent.pages = fromNotebookContent.pages.RemoveCopy(fromPageIndex).ToList().ToReadOnly();
        var newFromNotebook = new Notebook(fromNotebookContent);
        
        // Both replacements are applied to the same notebook list in turn, target first and source
        // second.
        documentContent.notebooks = documentContent.notebooks.SetCopy(toNotebookIndex, newToNotebook).ToList().ToReadOnly();
        documentContent.notebooks = documentContent.notebooks.SetCopy(fromNotebookIndex, newFromNotebook).ToList().ToReadOnly();
        
        _document = new Document(documentContent);
        
        // Only the source side is removed from the page list, because the page list shows the
        // selected notebook, which is the source.
        _pageItemObservable.RemoveAt(fromPageIndex);
        
        _notebookItemObservable[toNotebookIndex].NotebookRef = newToNotebook;
        _notebookItemObservable[fromNotebookIndex].NotebookRef = newFromNotebook;
        
        // Selection stays on the source notebook, now in its rebuilt form.
        _selectedNotebook = newFromNotebook;
    }
    
    /// <summary>
    /// Inserts newPage into the selected notebook, where positions 0 to the current page count are
    /// valid. For a notebook with 4 pages, 4 appends, while 5 logs an error and changes nothing.
    /// The page list gets the same insert at the same index, which keeps it aligned with the
    /// notebook.
    /// </summary>
    public void AddPageToSelectedNotebook(Page newPage, int insertIndex)
    {
        if (_selectedNotebook == null)
        {
            Debug.LogError("Not selected Notebook");
            return;
        }

        if (insertIndex > _selectedNotebook.Content.pages.Count || insertIndex < 0)
        {
            Debug.LogError("InsertIndex is out of range.");
            return;
        }
        
        _undoManager.Commit(_document);
        
        var documentContent = _document.Content;
        int notebookIndex = documentContent.notebooks.ReferenceIndexOf(_selectedNotebook);
        
        var notebookContent = _selectedNotebook.Content;
        notebookContent.pages = notebookContent.pages.InsertCopy(insertIndex, newPage).ToList().ToReadOnly();
        
        var newNotebook = new Notebook(notebookContent);
        
        documentContent.notebooks = documentContent.notebooks
            .SetCopy(notebookIndex, newNotebook)
            .ToList()
            .ToReadOnly();
        
        _document = new Document(documentContent);
        
        _pageItemObservable.Insert(insertIndex, new PageItem
        {
            PageRef = newPage,
            DocumentContextRef = this
        });
        
        _notebookItemObservable[notebookIndex].NotebookRef = newNotebook;
        newNotebook.Validate();

        _selectedNotebook = newNotebook;
    }
    
    /// <summary>
    /// Appends by passing the current page count as the insert position.
    /// </summary>
    public void AddPageToSelectedNotebook(Page newPage)
    {
        AddPageToSelectedNotebook(newPage, _selectedNotebook.Content.pages.Count);
    }

    /// <summary>
    /// Removes the notebook and its list entry at the same index, and clears the selection if that
    /// notebook was selected.
    /// </summary>
    public void Remove(Notebook removeNotebook)
    {
        int notebookIndex = _document.Notebooks.ReferenceIndexOf(removeNotebook);
        if (notebookIndex < 0)
        {
            Debug.LogError("index error!");
            return;
        }

        _undoManager.Commit(_document);
        
        var documentContent = _document.Content;
        documentContent.notebooks = documentContent.notebooks
            .RemoveCopy(notebookIndex)
            .ToList()
            .ToReadOnly();
        
        _document = new Document(documentContent);
        
        _notebookItemObservable.RemoveAt(notebookIndex);

        if (_selectedNotebook == removeNotebook)
        {
            _selectedNotebook = null;
        }
    }

    /// <summary>
    /// Removes a page from whichever notebook holds it, not only from the selected one.
    /// </summary>
    public void Remove(Page page)
    {
        IndexOf(page, out int notebookIndex, out int pageIndex);
        if (notebookIndex < 0)
        {
            Debug.LogError("index error!");
            return;
        }
        if (pageIndex < 0)
        {
            Debug.LogError("index error!");
            return;
        }

        _undoManager.Commit(_document);
        
        var documentContent = _document.Content;
        
        // Checked against the notebook before it is replaced, because afterwards the document
        // holds a new object that would no longer match the selection.
        bool isSelectedNotebook = documentContent.notebooks[notebookIndex] == _selectedNotebook;
        var notebookContent = documentContent.notebooks[notebookIndex].Content;
        notebookContent.pages = notebookContent.pages.RemoveCopy(pageIndex).ToList().ToReadOnly();
        var editNotebook = new Notebook(notebookContent);
        
        documentContent.notebooks = documentContent.notebooks.SetCopy(notebookIndex, editNotebook).ToList().ToReadOnly();
        
        _document = new Document(documentContent);

        if (isSelectedNotebook)
        {
            _pageItemObservable.RemoveAt(pageIndex);
        }
        
        _notebookItemObservable[notebookIndex].NotebookRef = editNotebook;

        if (isSelectedNotebook)
        {
            _selectedNotebook = editNotebook;
        }
    }

    /// <summary>
    /// Swaps in the document returned by the undo manager, passing it the current one. The
    /// selection is cleared before the rebuild, so the page list always ends empty until a notebook
    /// is selected again.
    /// </summary>
    public void Undo()
    {
        if (_undoManager.CanUndo == false)
        {
            Debug.LogError("_undoManager.CanUndo == false");
            return;
        }

        _document = _undoManager.Undo(_document);
        _selectedNotebook = null;
        RebuildNotebookObservable();
        RebuildPageObservable();
    }

    /// <summary>
    /// Mirror of Undo: swaps in the redo document, clears the selection and leaves the page list
    /// empty after the rebuild.
    /// </summary>
    public void Redo()
    {
        if (_undoManager.CanRedo == false)
        {
            Debug.LogError("_undoManager.CanRedo == false");
            return;
        }

        _document = _undoManager.Redo(_document);
        _selectedNotebook = null;
        RebuildNotebookObservable();
        RebuildPageObservable();
    }

    /// <summary>
    /// Creates a new NotebookItem for each notebook of the current document. BeginUpdate and
    /// EndUpdate wrap the clear and the adds as one batch of changes.
    /// </summary>
    private void RebuildNotebookObservable()
    {
        _notebookItemObservable.BeginUpdate();
        _notebookItemObservable.Clear();
        foreach (Notebook notebook in _document.Notebooks)
        {
            _notebookItemObservable.Add(new NotebookItem()
            {
                NotebookRef = notebook,
                DocumentContextRef = this
            });
        }
        
        _notebookItemObservable.EndUpdate();
    }

    /// <summary>
    /// Always clears first, so with no selection the list ends empty.
    /// </summary>
    private void RebuildPageObservable()
    {
        _pageItemObservable.Clear();
        if (_selectedNotebook == null)
        {
            return;
        }
        
        foreach (Page page in _selectedNotebook.Content.pages)
        {
            _pageItemObservable.Add(new PageItem()
            {
                PageRef = page,
                DocumentContextRef = this
            });
        }
    }

    /// <summary>
    /// Scans every notebook and page comparing with ==. Both indices stay at -1 when nothing
    /// matches, so callers only test for negative values.
    /// </summary>
    private void IndexOf(Page page, out int notebookIndex, out int pageIndex)
    {
        notebookIndex = -1;
        pageIndex = -1;
        
        ReadOnlyCollection<Notebook> notebooks = _document.Content.notebooks;
        for (int n = 0; n < notebooks.Count; n++)
        {
            ReadOnlyCollection<Page> pages = notebooks[n].Content.pages;
            for (int p = 0; p < pages.Count; p++)
            {
                if (pages[p] == page)
                {
                    pageIndex = p;
                    notebookIndex = n;
                    break;
                }
            }
        }
    }

    /// <summary>
    /// Delegates to the undo manager; the current document and both lists are left as they are.
    /// </summary>
    public void ClearUndoRedo()
    {
        _undoManager.ClearUndoRedo();
    }

    /// <summary>
    /// Builds a new page whose editor context holds a new presentation: the current presentation's
    /// elements mapped through modifyElement, with its theme and numbering carried over. The ref
    /// parameter is never reassigned, so the caller's variable keeps the old page and the result
    /// must be taken from the return value.
    /// </summary>
    public static Page ModifyElements(ref Page page, System.Func<Element, Element> modifyElement)
    {
        var pageContent = page.Content;
        
        var modifiedElements = pageContent.EditorContextRef.CurrentPresentation.Elements.Select(modifyElement)
            .ToList()
            .AsReadOnly();

        var presentation = new Presentation(new Presentation.ContentType()
        {
            Elements = modifiedElements,
            Theme = pageContent.EditorContextRef.CurrentPresentation.Theme,
            Numbering = pageContent.EditorContextRef.CurrentPresentation.Content.Numbering
        });
        pageContent.EditorContextRef = new EditorContext(presentation);

        return new Page(pageContent);
    }
    
    /// <summary>
    /// Maps every page of the notebook through modifyPage and returns a new notebook built from the
    /// mapped list. Like ModifyElements, it leaves the caller's variable unchanged.
    /// </summary>
    public static Notebook ModifyPages(ref Notebook notebook, System.Func<Page, Page> modifyPage)
    {
        var notebookContent = notebook.Content;
        var modifiedPages = notebookContent.pages.Select(modifyPage).ToList().AsReadOnly();
        notebookContent.pages = modifiedPages;
        return new Notebook(notebookContent);
    }

    /// <summary>
    /// Same pattern one level up, mapping each notebook of the document.
    /// </summary>
    public static Document ModifyNotebooks(ref Document document, System.Func<Notebook, Notebook> modifyNotebook)
    {
        var documentContent = document.Content;
        var modifiedNotebooks = documentContent.notebooks.Select(modifyNotebook).ToList().AsReadOnly();
        documentContent.notebooks = modifiedNotebooks;
        return new Document(documentContent);
    }

    /// <summary>
    /// Fills in both video paths only when a file exists at the content's current video path;
    /// otherwise the content is left as it was.
    /// </summary>
    private void ResolveCommonContent(ref Element.CommonContentType content, ref PathResolver resolver)
    {
        if (File.Exists(content.GetVideoPath()))
        {
            // Absolute
            string absoluteVideoPath = PathResolver.Normalize(content.GetVideoPath());
            // Relative
            string relativeVideoPath = resolver.ParseToRelative(absoluteVideoPath);
            
            content.VideoAbsolutePath = absoluteVideoPath;
            content.VideoRelativePath = relativeVideoPath;
        }
    }

    /// <summary>
    /// Returns a document in which each video path pointing at an existing file is stored as a
    /// normalized absolute path and as a path relative to the document file; _document itself is
    /// not replaced. Relative paths are based on documentFilePath, or on the context's own file
    /// path when the argument is null or empty.
    /// </summary>
    public Document ResolveRelatedFiles(string documentFilePath = null)
    {
        Document documentCopy = _document;
        var documentContent = documentCopy.Content;
        ReadOnlyCollection<Notebook> notebooks = documentContent.notebooks;
        PathResolver resolver = new PathResolver(string.IsNullOrEmpty(documentFilePath) ? _filePath : documentFilePath);
        
        // Nests the three Modify helpers so that every element of every page of every notebook
        // passes through the lambda below.
        ReadOnlyCollection<Notebook> resolvedNotebooks = notebooks.Select(notebook =>
            ModifyPages(ref notebook, (Page page) =>
                ModifyElements(ref page, (Element element) =>
                {
                    // Image elements are rewritten only when they are videos whose file exists;
                    // other images come back unchanged.
                    if (element.GetElementType() == ElementType.Image)
                    {
                        var imageElement = element as ElementImage;
                        if (imageElement.Content.Type == ImageType.Video && File.Exists(imageElement.GetVideoPath()))
                        {
                            // Absolute
                            string absoluteVideoPath = PathResolver.Normalize(imageElement.GetVideoPath());
                            // Relative
                            string relativeVideoPath = resolver.ParseToRelative(absoluteVideoPath);
                            var contentCopy = imageElement.Content;
                            contentCopy.VideoAbsolutePath = absoluteVideoPath;
                            contentCopy.VideoRelativePath = relativeVideoPath;
                            
                            Debug.LogFormat("Resolve, Relative: {0}, Absolute: {1}", relativeVideoPath, absoluteVideoPath);
                            
                            return new ElementImage(contentCopy, false);
                        }
                        
                        return element;
                    }

                    // Text elements go through ResolveCommonContent and are rebuilt with
                    // SetCommonContent even when no file exists; other element types are returned
                    // as they are.
                    if (element.GetElementType() == ElementType.Text)
                    {
                        var commonContent = element.CommonContent;
                        ResolveCommonContent(ref commonContent, ref resolver);
                        return element.SetCommonContent(commonContent);
                    }
                        
                    return element;
                }))
        ).ToList().AsReadOnly();

        documentContent.notebooks = resolvedNotebooks;
        
        return new Document(documentContent);
    }

    /// <summary>
    /// Prepares an export. Each rooted video path on image videos and text elements is given a
    /// destination under a data folder inside documentExportPath. Source and destination are
    /// appended to the two lists, and the returned document points at the destinations. _document
    /// is not replaced.
    /// </summary>
    public Document ResolveRelatedFiles(string documentExportPath, ref List<string> sourceFullPathList, ref List<string> dstFullPathList)
    {
        // Joins "data" onto the export path; every destination file name is chosen inside this
        // folder.
        string documentDataPath = PathResolver.Normalize(Path.Combine(documentExportPath, "data"));

        Document documentCopy = _document;
        var documentContent = documentCopy.Content;
        ReadOnlyCollection<Notebook> notebooks = documentContent.notebooks;

        // Lambdas cannot capture ref parameters, so the lists are copied into locals. These locals
        // refer to the same list objects, so entries added inside the lambda reach the caller.
        var tempSourceFullPathList = sourceFullPathList;
        var tempDstFullPathList = dstFullPathList;
        
        ReadOnlyCollection<Notebook> resolvedNotebooks = notebooks.Select(notebook =>
            ModifyPages(ref notebook, (Page page) =>
                ModifyElements(ref page, (Element element) =>
                {
                    if (element.GetElementType() == ElementType.Image)
                    {
                        var imageElement = element as ElementImage;
                        // Only rooted paths are exported and relative video paths are left
                        // unchanged. Unlike the other overload, file existence is not checked
                        // here.
                        if (imageElement.Content.Type == ImageType.Video && Path.IsPathRooted(imageElement.GetVideoPath()))
                        {
                            // File Name
                            string filename = Path.GetFileName(imageElement.GetVideoPath());
                            // Export path
                            string dstFilename = Algorithm.GetCopyFilename(tempDstFullPathList, documentDataPath, filename);
                            // Full path list copy
                            tempDstFullPathList.Add(dstFilename);
                            // The source is added right after its destination, so index i in both
                            // lists always describes the same file.
                            tempSourceFullPathList.Add(imageElement.GetVideoPath());
                            
                            var contentCopy = imageElement.Content;
                            // The relative path is "data" joined with the destination's file name,
                            // so a destination ending in clip.mp4 is stored as data/clip.mp4. The
                            // absolute path is the destination itself.
                            contentCopy.VideoRelativePath = PathResolver.Normalize(Path.Combine("data", Path.GetFileName(dstFilename)));
                            contentCopy.VideoAbsolutePath = PathResolver.Normalize(dstFilename);
                            
                            Debug.LogFormat("Relative: {0}, Absolute: {1}", contentCopy.VideoRelativePath, contentCopy.VideoAbsolutePath);
                            
                            return new ElementImage(contentCopy, false);
                        }
                        
                        return element;
                    }

                    if (element.GetElementType() == ElementType.Text)
                    {
                        // Text elements follow the same rule through their common content; a text
                        // element without a rooted path falls through to the final return
                        // unchanged.
                        if (Path.IsPathRooted(element.CommonContent.GetVideoPath()))
                        {
                            // File Name
                            string filename = Path.GetFileName(element.CommonContent.GetVideoPath());
                            // Export path
                            string dstFilename = Algorithm.GetCopyFilename(tempDstFullPathList, documentDataPath, filename);
                            // Full path list copy
                            tempDstFullPathList.Add(dstFilename);
                            tempSourceFullPathList.Add(element.CommonContent.GetVideoPath());
                            
                            var commonContent = element.CommonContent;
                            commonContent.VideoRelativePath = PathResolver.Normalize(Path.Combine("data", Path.GetFileName(dstFilename)));
                            commonContent.VideoAbsolutePath = PathResolver.Normalize(dstFilename);
                            
                            return element.SetCommonContent(commonContent);
                        }
                    }
                        
                    return element;
                }))
        ).ToList().AsReadOnly();

        documentContent.notebooks = resolvedNotebooks;
        
        return new Document(documentContent);
    }
}
