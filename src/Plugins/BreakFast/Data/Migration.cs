/*
 * Upgrades a parsed document, a tree of dictionaries and lists, one step at a time from the
 * version stored under "version" to kCurrentVersion. Each Migrate_InPlace_X_to_Y walks notebooks,
 * pages, presentation and elements, edits element dictionaries in place and writes the next
 * version. Migrate_InPlace repeats GetVersion and the matching step until the current version is
 * reached. The instance keeps the document path because the 4-to-5 step resolves video paths
 * against the document's folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;

namespace BreakFast.IO
{
	/////////////////////////////////////////////////////////////////
	/// <summary>
	/// Migration
	/// </summary>
	/// <remarks>
	/// Upgrade from previous versions.
	/// </remarks>
	public class Migration
	{
		public readonly static string kVersionKey = "version";

		private static readonly string kVersion1 = "1";
		private static readonly string kVersion2 = "2";
		private static readonly string kVersion3 = "3";
		private static readonly string kVersion4 = "4";
		private static readonly string kVersion5 = "5";
		private static readonly string kVersion6 = "6";
		/// <summary>
		/// Must equal the version produced by the last entry in Migrate_InPlace's table, or the
		/// loop throws UndefinedVersionException after the final step.
		/// </summary>
		public readonly static string kCurrentVersion = kVersion6;

		private string documentPath = string.Empty;

		/////////////////////////////////////////////////////////////////
		public Migration(string documentPath)
		{
			// Existence is checked only here; the path itself is used later by the 4-to-5 step.
			if (!System.IO.File.Exists(documentPath))
			{
				throw new Exception("[Migration] " + documentPath + " does not exist.");
			}
			this.documentPath = documentPath;
		}

		/////////////////////////////////////////////////////////////////
		public static string GetVersion(Dictionary<string, object> data)
		{
			// A missing key means version 1; a non-string value throws rather than being read as a
			// number.
			string version = kVersion1;

			if (data.ContainsKey(kVersionKey))
			{
				var value = data[kVersionKey];
				if (value is string)
				{
					version = value as string;
				}
				else
				{
					throw new Exception("Invalid file version. Maybe the data is created by a newer version Breakfast.");
				}
			}
			return version;
		}

		/////////////////////////////////////////////////////////////////
		private static Dictionary<string, object> Migrate_InPlace_1_to_2(Dictionary<string, object> data)
		{
			Debug.Log("<color=red>Update the document 1 to 2</color>");
			// The version written here is what Migrate_InPlace reads to choose the next step.
			data[kVersionKey] = kVersion2;

			// notebooks
			foreach (var n in data["notebooks"] as List<object>)
			{
				// pages
				foreach (var p in (n as Dictionary<string, object>)["pages"] as List<object>)
				{
					// elements
					foreach (var m in ((p as Dictionary<string, object>)["presentation"] as Dictionary<string, object>)["elements"] as List<object>)
					{
						var element = m as Dictionary<string, object>;

						ElementType type = (ElementType)element["type"];

						// Every non-separator element gets the same layout defaults; text elements
						// additionally get alignment and height defaults.
						if (type != ElementType.Separator)
						{
							var members = element["members"] as Dictionary<string, object>;
							members["Common.GridLayout"] = GridLayoutType.Tile3;
							members["Common.FrameLayout"] = FrameLayoutType.StepLeft;
							members["Common.GroupColor"] = ElementColorType.None;
							members["Common.VerticalAlign"] = VerticalAlignType.Middle;
							members["Common.State.IsExpand"] = true;
						}

						if (type == ElementType.Text)
						{
							var members = element["members"] as Dictionary<string, object>;
							members["TextVerticalAlignment"] = TextVerticalAlignmentMode.Center;
							members["TextHeight"] = HightType.Low;
						}
					}
				}
			}
			return data;
		}

		/////////////////////////////////////////////////////////////////
		private static Dictionary<string, object> Migrate_InPlace_2_to_3(Dictionary<string, object> data)
		{
			Debug.Log("<color=red>Update the document 3 to 4</color>");
			data[kVersionKey] = kVersion3;

			// notebooks
			foreach (var n in data["notebooks"] as List<object>)
			{
				// pages
				foreach (var p in (n as Dictionary<string, object>)["pages"] as List<object>)
				{
					List<object> elementObjects = ((p as Dictionary<string, object>)["presentation"] as Dictionary<string, object>)["elements"] as List<object>;
					// Separators split the element list into runs; gridSizes[i] becomes the length
					// of the run holding element i, e.g. [A, B, Sep, C] gives [2, 2, 0, 1].
					List<bool> isSeparators = elementObjects.Cast<Dictionary<string, object>>().Select(e => (ElementType)e["type"] == ElementType.Separator).ToList();
					int[] gridSizes = new int[elementObjects.Count];
					List<int> gridIndexes = new List<int>();
					for (int i = 0; i < isSeparators.Count; ++i)
					{
						if (isSeparators[i])
						{
							foreach (var index in gridIndexes)
							{
								gridSizes[index] = gridIndexes.Count;
							}
							gridIndexes.Clear();
						}
						else
						{
							gridIndexes.Add(i);
						}
					}
					// The last run has no separator after it, so it is flushed here.
					foreach (var index in gridIndexes)
					{
						gridSizes[index] = gridIndexes.Count;
					}

					// Indexed by run length and clamped to the last entry: lengths 0 to 2 map to
					// Tile2, 3 to Tile3, and 4 or more to Tile4, e.g. a run of 7 uses index 4.
					var horizontalLayoutGridTypeTbl = new GridLayoutType[] { GridLayoutType.Tile2, GridLayoutType.Tile2, GridLayoutType.Tile2, GridLayoutType.Tile3, GridLayoutType.Tile4 };
					for (var i = 0; i < elementObjects.Count; ++i)
					{
						Dictionary<string, object> element = elementObjects[i] as Dictionary<string, object>;


						ElementType type = (ElementType)element["type"];

						if (type != ElementType.Separator)
						{
							var members = element["members"] as Dictionary<string, object>;

							// Only horizontal layouts are converted to a grid sized by their run;
							// other layouts are left as they are.
							ElementLayoutType layout = (ElementLayoutType)members["Common.ElementLayout"];
							if (layout == ElementLayoutType.Horizontal)
							{
								members["Common.ElementLayout"] = ElementLayoutType.Grid;
								members["Common.GridLayout"] = horizontalLayoutGridTypeTbl[Mathf.Min(gridSizes[i], horizontalLayoutGridTypeTbl.Length - 1)];
							}
						}
					}
				}
			}
			return data;
		}

		/////////////////////////////////////////////////////////////////
		private static Dictionary<string, object> Migrate_InPlace_3_to_4(Dictionary<string, object> data)
		{
			Debug.Log("<color=red>Update the document 3 to 4</color>");
			data[kVersionKey] = kVersion4;

			// notebooks
			foreach (var n in data["notebooks"] as List<object>)
			{
				// pages
				foreach (var p in (n as Dictionary<string, object>)["pages"] as List<object>)
				{
					var images = (((p as Dictionary<string, object>)["presentation"] as Dictionary<string, object>)["elements"] as List<object>).Cast<Dictionary<string, object>>()
						.Where(e => (ElementType)e["type"] == ElementType.Image);
					foreach (var image in images)
					{
						// These keys are set on the element dictionary itself, not inside its
						// members dictionary.
						image["VideoDurationMilisec"] = 0;
						image["VideoFileByteLength"] = 0;
					}
				}
			}
			return data;
		}

		/////////////////////////////////////////////////////////////////
		private static Dictionary<string, object> Migrate_InPlace_4_to_5(string documentPath, Dictionary<string, object> data)
		{
			Debug.Log("<color=red>Update the document 4 to 5</color>");
			data[kVersionKey] = kVersion5;

			// notebooks
			foreach (var n in data["notebooks"] as List<object>)
			{
				// pages
				foreach (var p in (n as Dictionary<string, object>)["pages"] as List<object>)
				{


					var images = (((p as Dictionary<string, object>)["presentation"] as Dictionary<string, object>)["elements"] as List<object>).Cast<Dictionary<string, object>>()
						.Where(e => (ElementType)e["type"] == ElementType.Image);
					foreach (var image in images)
					{
						// Per-image try: a failure is logged and the remaining images are still
						// processed.
						try
						{
							var members = image["members"] as Dictionary<string, object>;
							var path = members["VideoPath"] as string;
							// Rooted paths are only normalized; relative ones are resolved under a
							// data folder beside the document, e.g. clip.mp4 next to /docs/a.bf
							// becomes /docs/data/clip.mp4 with relative path data/clip.mp4, before
							// normalization.
							if (Path.IsPathRooted(path))
							{
								members["VideoAbsolutePath"] = PathResolver.Normalize(path);
							}
							else
							{
								var absPath = Path.Combine(Path.GetDirectoryName(documentPath), "data", path);
								members["VideoRelativePath"] = PathResolver.Normalize(Path.Combine("data", path));
								members["VideoAbsolutePath"] = PathResolver.Normalize(absPath);
							}
							image["members"] = members;
						}
						catch (Exception ex)
						{
							Debug.LogException(ex);
						}
					}
				}
			}
			return data;
		}

		/////////////////////////////////////////////////////////////////
		private static Dictionary<string, object> Migrate_InPlace_5_to_6(Dictionary<string, object> data)
		{
			Debug.Log("<color=red>Update the document 5 to 6</color>");
			data[kVersionKey] = kVersion6;

			// notebooks
			foreach (var n in data["notebooks"] as List<object>)
			{
				// pages
				foreach (var p in (n as Dictionary<string, object>)["pages"] as List<object>)
				{
					IEnumerable<Dictionary<string, object>> widgets = (((p as Dictionary<string, object>)["presentation"] as Dictionary<string, object>)["elements"] as List<object>).Cast<Dictionary<string, object>>()
						.Where(e => (ElementType)e["type"] == ElementType.Widget);
					foreach (var widget in widgets)
					{
						try
						{
							var members = widget["members"] as Dictionary<string, object>;
							// The unboxing cast needs Type stored as a boxed int; otherwise the
							// catch logs and that widget is skipped.
							var widgetType = (int)members["Type"];
							// Type 4 widgets become element type 1 with member Type 2, and their
							// WebVideo.* values are copied under new key names while the old keys
							// remain.
							if (widgetType == 4)
							{
								widget["type"] = 1;
								members["Type"] = 2;
								members["VideoService"] = members["WebVideo.Service"];
								members["VideoId"] = members["WebVideo.VideoId"];
								members["VideoUrl"] = members["WebVideo.VideoUrl"];
								members["Guid"] = members["WebVideo.ImageGuid"];
								members["VideoThumbnailBytes"] = members["WebVideo.PosterFrameImageBytes"];
								members["Clip"] = 1;
								members["Height"] = 0;
								widget["members"] = members;
							}
							else if (widgetType > 4)
							{
								members["Type"] = widgetType - 1;
							}
						}
						catch (Exception ex)
						{
							Debug.LogException(ex);
						}
					}
				}
			}
			return data;
		}

		/////////////////////////////////////////////////////////////////
		public object Migrate_InPlace(object data)
		{
			var dict = data as Dictionary<string, object>;

			if (dict == null)
			{
				throw new InvalidDocumentException("[Migration] Invalid document data.");
			}

			var version = GetVersion(dict);

			// Keyed by the version each step starts from; the 4-to-5 lambda captures documentPath,
			// which is why this is an instance method.
			var migrationList = new Dictionary<string, Func<Dictionary<string, object>, Dictionary<string, object>>>
			{
				{kVersion1, Migrate_InPlace_1_to_2},
				{kVersion2, Migrate_InPlace_2_to_3},
				{kVersion3, Migrate_InPlace_3_to_4},
				{kVersion4, d => Migrate_InPlace_4_to_5(documentPath, d) },
				{kVersion5, Migrate_InPlace_5_to_6},
			};

			// e.g. a version-2 document runs 2→3, 3→4, 4→5 and 5→6, then stops; a version with no
			// entry, such as "7", throws.
			while (version != kCurrentVersion)
			{
				if (!migrationList.ContainsKey(version))
				{
					throw new UndefinedVersionException("[Migration] Undefined version: " + version + ". Current version is " + kCurrentVersion);
				}
				dict = migrationList[version].Invoke(dict);
				version = GetVersion(dict);
			}
			// Every step edits and returns the same dictionary, so the original reference already
			// holds the migrated content.
			return data;
		}
	}
}
