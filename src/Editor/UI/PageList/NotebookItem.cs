/*
 * Pairs a Notebook with the DocumentContext through which list rows apply edits.
 */
using UIWidgets;


/// <summary>
/// ItemView
/// </summary>
public class NotebookItem
{
    public Notebook NotebookRef { get; set; }

    public DocumentContext DocumentContextRef { get; set; }
}
