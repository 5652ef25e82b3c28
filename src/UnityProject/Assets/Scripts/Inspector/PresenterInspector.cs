/*
 * Edits the presenter text shared by the current elements. The text area shows the first element's
 * text, and an edit is written back to every held element only when the area loses focus or a
 * different element set arrives. A commit builds old/new element pairs, passes them to the
 * callback from SetDeliverEvent, and then holds the new elements, so SetDeliverEvent must run
 * before any commit. Update keeps a localized character count in step with the text area.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BreakFast;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class PresenterInspector : IElementInspector
{
	[SerializeField] InspectorScrollTextArea presenterTextArea;
	[SerializeField] TextMeshProUGUI countText;
	IEnumerable<Element>     _elements = Array.Empty<Element>();
	Action<IEnumerable<ModifyElement>> _deliver;
	
	#region Public

	public override void SetDeliverEvent(Action<IEnumerable<ModifyElement>> onModify)
	{
		_deliver = onModify;
	}

	public override void SetCurrentElements(IEnumerable<Element> elements)
	{
		// The same elements in the same order mean nothing to commit or redraw, so the call does
		// nothing.
		if (_elements.SequenceReferenceEqual(elements))
			return;
		// Pending text must go to the outgoing elements before they are replaced, or the typed
		// edit would be lost.
		CommitTextInvokeIfNeeded();
		_elements = elements.ToList();
		UpdateUI();
	}

	public void Commit(IEnumerable<ModifyElement> modifyElements)
	{
		// Materialized once because Apply is lazy; enumerating it twice would build two different
		// sets of new elements, one delivered and one kept.
		modifyElements = modifyElements.ToList();
		_deliver(modifyElements);
		_elements = modifyElements.Select( e => e.newElement).ToList();
	}

	public override void SetViewport(RectTransform viewport, ScrollRect inspectorScrollRect)
	{
		presenterTextArea.InspectorViewportRtf = viewport;
	}

	public override void SetTheme(ThemeType themeType)
	{
	}

	#endregion

	#region Private

	void UpdateUI()
	{
		var e = _elements.FirstOrDefault();
		if (e == null)
		{
			gameObject.SetActive(false);
			return;
		}

		presenterTextArea.text = e.CommonContent.PresenterText;
		gameObject.SetActive(true);
	}

	private IEnumerable<ModifyElement> Apply(IEnumerable<Element> elements, Func<Element.CommonContentType, Element.CommonContentType> f) =>
		elements.Select( e  => new ModifyElement
			{
				oldElement = e,
				newElement = e.SetCommonContent(f(e.CommonContent))
			});
	
	public void CommitTextInvokeIfNeeded()
	{
		var e = _elements.FirstOrDefault();
		if (e == null)
			return;
		// Only the first element is compared, but when it differs the text is written to every
		// held element.
		if (presenterTextArea.text != e.CommonContent.PresenterText)
		{
			var modifyElements = Apply(_elements, c =>
			{
				c.PresenterText = presenterTextArea.text;
				return c;
			});
			Commit(modifyElements);
		}
	}

	#endregion

	#region MonoBehaviour

	void OnFocusChanged(bool focus)
	{
		if (!focus)
			CommitTextInvokeIfNeeded();
	}

	void OnTextChanged(string text)
	{
	}

	void Start()
	{
		presenterTextArea.OnFocusChanged += OnFocusChanged;
		presenterTextArea.OnValueChanged += OnTextChanged;
		UpdateUI();
	}

	void Update()
	{
		if (_elements.FirstOrDefault() != null)
		{
			var str = LanguageHelper.GetString(LanguageEnum.SectionType.PresenterInspector, "Character");
			countText.text = string.Format(str, presenterTextArea.text.Length);
		}
	}

	#endregion
}
