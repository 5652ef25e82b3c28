/*
 * Takes a snapshot of a document and of each page's current presentation at construction.
 * IsChanged compares two such snapshots by reference.
 */
using System.Collections.Generic;
using System.Linq;
using BreakFast;

/// <summary>
/// cache opend document's context simply and track changes
/// </summary>
public class FileTracking
{ 
    private Document _document;
    private List<Presentation> _presentations = new List<Presentation>();
    
    public FileTracking(Document document)
    {
        _document = document;
        foreach (var notebook in _document.Content.notebooks)
        {
            foreach (var page in notebook.Content.pages)
            {
                _presentations.Add(page.Content.EditorContextRef.CurrentPresentation);
            }
        }
    }

    public bool IsChanged(FileTracking other)
    {
        if (_document != other._document)
        {
            return true;
        }

        // A set difference by reference, taken both ways. Order and duplicates do not count, so
        // the same presentations in a different order give false.
        if (_presentations.Except(other._presentations, new IdentityEqualityComparer<Presentation>()).Count() != 0
            || other._presentations.Except(_presentations, new IdentityEqualityComparer<Presentation>()).Count() != 0)
        {
            return true;
        }

        return false;
    }



    /// <summary>
    /// Compares by object identity only, ignoring any Equals or GetHashCode overrides on T.
    /// </summary>
    public class IdentityEqualityComparer<T> : IEqualityComparer<T>
    {
        public int GetHashCode(T obj)
        {
            return System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(obj);
        }

        public bool Equals(T x, T y)
        {
            return ReferenceEquals(x, y);
        }
    }
}
