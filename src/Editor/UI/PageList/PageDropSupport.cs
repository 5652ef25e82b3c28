/*
 * Lets the page list accept dropped page rows, adding no behaviour of its own.
 */
using UIWidgets;

using UnityEngine;

[RequireComponent(typeof(PageView))]
public class PageDropSupport : ListViewCustomDropSupport<PageView, PageCompornent, PageItem>
{
}
