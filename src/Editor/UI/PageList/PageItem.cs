/*
 * Links a Page to its DocumentContext and its displayed list number.
 */
using UIWidgets;


/// <summary>
/// ItemView
/// </summary>
public class PageItem
{
    public int Number { get; set; }

    public Page PageRef { get; set; }

    public DocumentContext DocumentContextRef { get; set; }
}
