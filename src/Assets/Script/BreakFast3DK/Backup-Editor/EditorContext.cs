/*
 * Holds the presentation being edited, an undo/redo history of earlier presentations and a list of
 * element components. Edits build a new Presentation from the current content and commit it, which
 * pushes the outgoing presentation onto the undo manager. Assigning CurrentPresentation broadcasts
 * a reload through the HTTP server so a connected view refreshes. The two-argument Commit and
 * ReplacePresentation write the field directly and skip that broadcast unless asked. Undo and Redo
 * re-apply the theme of the presentation being left, so history moves do not revert the theme.
 */
using System.Collections.Generic;
using UnityEngine;
using BreakFast;
using System.Collections.ObjectModel;

public class EditorContext
{
    private Presentation _currentPresentation;
    public Presentation CurrentPresentation
    {
        get
        {
            return _currentPresentation;
        }
        set
        {
            _currentPresentation = value;
            // Every assignment through the property triggers a reload broadcast, even when the
            // same presentation is assigned again.
            UploadToPresentationView();
        }
    }
    /// <summary>
    /// Shared empty context whose presentation has zero elements.
    /// </summary>
    public static readonly EditorContext Nil = new EditorContext(new Presentation(new Presentation.ContentType() { Elements = new ReadOnlyCollection<Element>(new Element[0]) }));
    private UndoManager<Presentation> _undoManager = new UndoManager<Presentation>();

    public List<ElementCompornent> Components { get; set; }

    public EditorContext(Presentation presentation)
    {
        _currentPresentation = presentation;
        this.Components = new List<ElementCompornent>();
    }

    public void UploadToPresentationView()
    {
        if (HttpServer.Instance == null)
        {
            Debug.LogError("[EditorContext] HttpServer.Instance is missing.");
            return;
        }
        HttpServer.Instance.BroadcastReload();
    }

    public void Commit(Presentation newPresentation)
    {
        // The outgoing presentation is recorded first so that Undo can return to it.
        _undoManager.Commit(this.CurrentPresentation);
        this.CurrentPresentation = newPresentation;
    }

    public void Commit(Presentation newPresentation, bool focus)
    {
        _undoManager.Commit(this.CurrentPresentation);
        // Writes the field rather than the property, so the reload broadcast happens only when
        // focus is true.
        _currentPresentation = newPresentation;
        if (focus)
        {
            UploadToPresentationView();
        }
    }

    public void CommitTheme(ThemeType themeType)
    {
        var content = CurrentPresentation.Content;
        content.Theme = themeType;
        // Goes through the property, so the view reloads, but nothing is pushed to the undo
        // manager; theme changes stay out of history.
        CurrentPresentation = new Presentation(content);
    }

    public void Edit(int oldElementIndex, Element newElement, bool focus = true)
    {
        var content = CurrentPresentation.Content;
        // The new element list comes from SetCopy on the old list with the index and the new
        // element, and is then wrapped read-only.
        content.Elements = new ReadOnlyCollection<Element>(content.Elements.SetCopy(oldElementIndex, newElement));

        var newPresentation = new Presentation(content);

        Commit(newPresentation, focus);
    }

    public bool CanUndo => _undoManager.CanUndo;
    public bool CanRedo => _undoManager.CanRedo;



    public void Undo()
    {
        if (!_undoManager.CanUndo)
        {
            Debug.LogError("_undoManager.CanUndo == false");
            return;
        }
        // The current presentation is handed to the undo manager before stepping back, and the
        // current theme is stamped onto the restored one.
        this.CurrentPresentation = _undoManager.Undo(this.CurrentPresentation).SetTheme(this.CurrentPresentation.Theme);
    }

    public void Redo()
    {
        if (!_undoManager.CanRedo)
        {
            Debug.LogError("_undoManager.CanRedo == false");
            return;
        }
        this.CurrentPresentation = _undoManager.Redo(this.CurrentPresentation).SetTheme(this.CurrentPresentation.Theme);
    }

    public void ReplacePresentation(Presentation presentation)
    {
        // Replaces the presentation without recording history and without broadcasting a reload.
        _currentPresentation = presentation;
    }
}
