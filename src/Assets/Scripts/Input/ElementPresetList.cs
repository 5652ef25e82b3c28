/*
 * Builds the scrollable preset palette. On Awake it reads every .bf file under
 * StreamingAssets/Preset/Elements, unpacks each one into an ElementPreset and spawns one
 * ElementPresetItem per preset. Each tile's drag, drop and click events are wired to the editor. A
 * category dropdown filters the tiles by hiding those whose category lacks the chosen flags, and
 * Update rotates an arrow to show whether the dropdown is open. Clicking a tile inserts clones of
 * its preset's elements, and dropping a dragged tile hands clones to the editor's drop handling.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.UI;
using BreakFast;

public class ElementPresetList : MonoBehaviour
{
	[SerializeField]
	private ScrollRect scrollRect;
	[SerializeField]
	private BreakFastEditor editor;
	[SerializeField]
	private ElementPresetItem itemPrefab;
	[SerializeField]
	private RectTransform contentTransform;
	[SerializeField]
	private Image arrowImage;
	[SerializeField]
	private PresetCategoryDropdownList categoryDropdownList;

	/// <summary>
	/// Tiles in file order; the category filter walks this list.
	/// </summary>
	private List<ElementPresetItem> elements = new List<ElementPresetItem>();
	private static bool isTaskRunning = false;

	private void Awake()
	{
		//スクロールの感度を変更する
		scrollRect.scrollSensitivity = PlatformPreference.ScrollSensiticity;

		//要素を生成する
		var elementPresets = LoadPresetFiles();
		// Replaces the initial empty list with the spawned tiles.
		this.elements = this.InstantiateItems(elementPresets);

		this.categoryDropdownList.SetValues(new (string, ElementPreset.PresetCategory)[]
		{
			PresetItem(ElementPreset.PresetCategory.None),
			PresetItem(ElementPreset.PresetCategory.Title),
			PresetItem(ElementPreset.PresetCategory.Introduction),
			PresetItem(ElementPreset.PresetCategory.Image),
			PresetItem(ElementPreset.PresetCategory.Portfolio),
			PresetItem(ElementPreset.PresetCategory.Document),
		});

		this.categoryDropdownList.OnClickItem += category =>
		{
			foreach(var element in this.elements)
			{
				// A tile stays active only when its preset category contains every flag of the
				// chosen category.
				element.gameObject.SetActive(element.Preset.Category.HasFlag(category));
			}
			this.categoryDropdownList.ApplySelection(category);
		};

		// Marks None as the initial selection; no filtering pass runs here, so every tile starts
		// active.
		this.categoryDropdownList.ApplySelection(ElementPreset.PresetCategory.None);
	}

	private List<ElementPreset> LoadPresetFiles()
	{
		var elelmentPresets = new List<ElementPreset>();
		// Files are read synchronously during Awake; Directory.GetFiles throws if the folder does
		// not exist.
		foreach(var file in Directory.GetFiles(Path.Combine(Application.streamingAssetsPath, "Preset/Elements/"), "*.bf"))
		{
			var buffer = File.ReadAllBytes(file);
			// Each file is parsed as an XML plist, then unpacked into a preset.
			var elementPreset = DocumentSerialization.UnPackElementPreset( NanoPlist.Plist.ReadObjectXML(buffer));
			elelmentPresets.Add(elementPreset);
		}

		return elelmentPresets;
	}

	private List<ElementPresetItem> InstantiateItems(List<ElementPreset> elementPresets)
	{
		var elements = new List<ElementPresetItem>();
		foreach(var elementPreset in elementPresets)
		{
			var instance = this.itemPrefab.Instantiate(elementPreset, this.contentTransform);
			instance.OnDragElement += this.OnDragElement;
			instance.OnDropElement += this.OnDropDragElement;
			// The lambda captures this iteration's instance and elementPreset, so each tile's
			// click inserts its own preset.
			instance.GetComponent<Button>().onClick.AddListener(()=>OnClickElement(instance, elementPreset));
			elements.Add(instance);
		}

		return elements;
	}

	private void Update()
	{
		// The arrow is rotated to 270 degrees while the dropdown is open and to 90 degrees when it
		// is closed.
		this.arrowImage.rectTransform.rotation = categoryDropdownList.IsOpen ? Quaternion.Euler(0, 0, 270) : Quaternion.Euler(0, 0, 90); 
	}

	private void OnDragElement(ElementPresetItem item)
	{
		// Tells the editor an external drag has begun; neither the item nor its preset is passed
		// on.
		this.editor.DragInExternalElements();
	}

	private void OnClickElement(ElementPresetItem item, ElementPreset elementPreset)
	{
		// Single-element presets go through AddNewElement and multi-element ones through
		// AddNewElements; a preset with no elements does nothing. Cloning keeps the loaded preset
		// unchanged across repeated inserts.
		if(elementPreset.Elements.Count()==1 )
		{
			//挿入処理
			var element = elementPreset.Elements.First();
			editor.AddNewElement(element.Clone(), true);
		}
		else if(elementPreset.Elements.Count() > 1 )
		{
			editor.AddNewElements(elementPreset.Elements.Select(e => e.Clone()).ToList().AsReadOnly(), select:true);
		}
	}

	private void OnDropDragElement(ElementPresetItem item, ElementPreset elementPreset)
	{
		// Select is lazy, so the clones are made only when the editor enumerates the sequence, and
		// anew on each enumeration.
		var elements = elementPreset.Elements.Select(e => e.Clone());
		this.editor.ResolveDropExternalElements(elements);
	}

	private static (string label, ElementPreset.PresetCategory category) PresetItem(ElementPreset.PresetCategory category)
	{
		// The localized label is looked up by the enum member's name, e.g. Title looks up "Title".
		return (LanguageHelper.GetElementPresetString(category.ToString()), category);
	}
}
