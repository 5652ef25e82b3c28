/*
 * Turns the Document, Notebook, Page, Presentation and Element tree into nested string-keyed
 * dictionaries and object lists, and back again. Packing walks down the tree, with each Pack
 * method calling the one below it. Unpacking mirrors that walk and can defer building each child
 * through DefferedList, so notebooks, pages and elements are only created when first indexed.
 * While unpacking, page and notebook GUIDs go through a static set so that repeated ones are
 * replaced, and upload records stored in a page are merged into CloudHistoryManager.
 * UnPackDocumentThumbnail reads cover bytes straight from the raw data without building any
 * objects.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;

namespace BreakFast
{
    using BreakFast.IO;
    using BreakFast.Cloud;

    public static class DocumentSerialization
    {
        /// <summary>
        /// GUIDs already handed out during the current unpack. TryToSetUniqueGuid reads and fills
        /// this set, and UnPackDocument clears it.
        /// </summary>
        static HashSet<string> guids = new HashSet<string>();


        /// <summary>
        /// Read-only list whose item i is built by calling _funcs[i] the first time it is indexed,
        /// then cached in _items. Every mutating member throws. A null slot means the item is not
        /// built yet, so a factory that returns null is called again on each access.
        /// </summary>
        class DefferedList<T> : IList<T>, ICollection<T>, IEnumerable<T>, IEnumerable where T : class
        {
            private List<Func<T>> _funcs;
            private List<T> _items;

            public DefferedList(List<Func<T>> funcs)
            {
                _funcs = funcs;
                // Slots are filled with null so that the indexer can address every position before
                // any item exists.
                _items = new List<T>(funcs.Count());
                for (int i = 0; i < funcs.Count(); ++i) {
                    _items.Add(null);
                }
            }


            public T this[int index]
            {
                get
                {
                    // Lazy build happens here: the first read of an index runs its factory, and
                    // later reads return the cached object.
                    if (_items[index] == null) {
                        _items[index] = _funcs[index]();
                    }
                    return _items[index];
                }

                set
                {
                    throw new NotSupportedException();
                }
            }

            public int Count
            {
                get
                {
                    // Count comes from the factory list, so the length is known without building
                    // any item.
                    return _funcs.Count();
                }
            }

            public bool IsReadOnly
            {
                get
                {
                    return true;
                }
            }

            public void Add(T item)
            {
                throw new NotSupportedException();
            }

            public void Clear()
            {
                throw new NotSupportedException();
            }

            public bool Contains(T item)
            {
                throw new NotSupportedException();
            }

            /// <summary>
            /// CopyTo and both enumerators go through the indexer, so they force every remaining
            /// item to be built.
            /// </summary>
            public void CopyTo(T[] array, int arrayIndex)
            {
                for (int i = 0; i < Count; ++i) {
                    array[arrayIndex + i] = this[i];
                }
            }

            public IEnumerator<T> GetEnumerator()
            {
                for (int i = 0; i < Count; ++i) {
                    yield return this[i];
                }
            }

            public int IndexOf(T item)
            {
                throw new NotSupportedException();
            }

            public void Insert(int index, T item)
            {
                throw new NotSupportedException();
            }

            public bool Remove(T item)
            {
                throw new NotSupportedException();
            }

            public void RemoveAt(int index)
            {
                throw new NotSupportedException();
            }

            IEnumerator IEnumerable.GetEnumerator()
            {
                for (int i = 0; i < Count; ++i) {
                    yield return this[i];
                }
            }
        }

        /// <summary>
        /// Returns a GUID that has not been seen in this unpack and records it. A null or empty
        /// input gets a new GUID. An input already in the set is replaced. For example, if two
        /// pages both carry "A", the first keeps "A" and the second receives a freshly created
        /// GUID.
        /// </summary>
        static string TryToSetUniqueGuid(string guid)
        {
            if (string.IsNullOrEmpty(guid)) {
                guid = ImageCacheManager.CreateGuid();
                UnityEngine.Debug.Log("[DocumentSerialization::TryToSetUniqueGuid] Created New: " + guid);
            }
            if (System.String.IsNullOrEmpty(guid) == false && guids.Contains(guid)) {
                UnityEngine.Debug.Log("[DocumentSerialization::TryToSetUniqueGuid] Duplicated: " + guid);
                guid = ImageCacheManager.CreateGuid();
                UnityEngine.Debug.Log("[DocumentSerialization::TryToSetUniqueGuid] Created New: " + guid);
            }
            if (System.String.IsNullOrEmpty(guid) == false) {
                guids.Add(guid);
            }
            return guid;
        }

        /// <summary>
        /// Category is stored as its int value, and each element is packed through
        /// ElementSerialization into a list.
        /// </summary>
        public static object PackElementPreset(ElementPreset elementPreset)
        {
            return new Dictionary<string, object>() {
                { "thumbnailImageBytes", elementPreset.ThumbnailImageBytes },
                { "elements", elementPreset.Elements.Select(e => ElementSerialization.PackElementToPlist(e)).ToList() },
                { "category", (int)(elementPreset.Category) },
            };
        }

        /// <summary>
        /// Thumbnail bytes and elements must both be present, otherwise this throws. A missing
        /// category falls back to None.
        /// </summary>
        public static ElementPreset UnPackElementPreset(object plist)
        {
            var dict = plist as Dictionary<string, object>;
            if (dict == null) {
                throw new System.Exception("Plist is not " + typeof(Dictionary<string, object>).Name);
            }

            byte[] thumbnailImageBytes = null;
            Element[] elements = null;
            ElementPreset.PresetCategory category = ElementPreset.PresetCategory.None;

            if (dict.ContainsKey("thumbnailImageBytes")) {
                thumbnailImageBytes = dict["thumbnailImageBytes"] as byte[];
            }
            if (dict.ContainsKey("elements")) {
                elements = (dict["elements"] as List<object>).Select(e => ElementSerialization.UnPackElementFromPlist(e)).ToArray();
                foreach (var el in elements) {
                    // Image elements load their image right after unpacking, so a preset comes
                    // back ready for display.
                    if (el.GetElementType() == ElementType.Image) {
                        (el as ElementImage).LoadImage();
                    }
                }
            }
            if (dict.ContainsKey("category")) {
                category = (ElementPreset.PresetCategory)(int)dict["category"];
            }
            if (thumbnailImageBytes == null || elements == null) {
                throw new System.Exception("Failed to unpack. thumbnailBytes or elements is null.");
            }

            return new ElementPreset(thumbnailImageBytes, elements, category);
        }

        /// <summary>
        /// Theme is stored as an int, and UnPackPresentation casts it back to ThemeType.
        /// </summary>
        public static object PackPresentation(Presentation presentation)
        {
            return new Dictionary<string, object>() {
                { "elements", presentation.Content.Elements.Select(e => ElementSerialization.PackElementToPlist(e)).ToList() },
                { "theme", (int)presentation.Content.Theme },
                { "numbering", presentation.Content.Numbering },
            };
        }

        /// <summary>
        /// Adds flat "uploadRecord.*" keys to the given dictionary, only when CloudHistoryManager
        /// has a record for the GUID. The same dictionary is modified in place and returned.
        /// UnPackPageUploadHistory reads these keys back.
        /// </summary>
        public static object PackPageUploadHistory(Dictionary<string, object> dict, string guid)
        {
            var record = CloudHistoryManager.GetRecord(guid);
            if (record != null) {
                dict["uploadRecord.Name"] = record.Name;
                dict["uploadRecord.Date"] = record.Date;
                dict["uploadRecord.Url"] = record.Url;
                dict["uploadRecord.ImageCompressed"] = record.IsImageCompressed;
            }
            return dict;
        }

        public static object PackPage(Page page)
        {
            var dict = new Dictionary<string, object>() {
                { "title", page.Content.title },
                { "cover", page.Content.coverImageData },
                { "guid", page.Content.guid },
                { "screenmode", (int)page.Content.screenMode },
                { "screenwidth", page.Content.screenWidth },
            };
            PackPageUploadHistory(dict, page.Content.guid);
            // Only the editor's current presentation is saved with the page.
            dict.Add("presentation", PackPresentation(page.Content.EditorContextRef.CurrentPresentation));
            return dict;
        }

        public static object PackNotebook(Notebook notebook)
        {
            return new Dictionary<string, object>() {
                { "title", notebook.Content.title },
                { "cover", notebook.Content.coverImageData },
                { "guid", notebook.Content.guid },
                { "pages", notebook.Content.pages.Select(p => PackPage(p)).ToList() },
            };
        }

        /// <summary>
        /// The version entry lets Migration recognise the format of a saved document.
        /// </summary>
        public static object PackDocument(Document document)
        {
            return new Dictionary<string, object>(){
                {"notebooks", document.Content.notebooks.Select(n => PackNotebook(n)).ToList()},
                {Migration.kVersionKey, Migration.kCurrentVersion},
            };
        }

        /// <summary>
        /// "elements" and "theme" are required. A missing key makes the indexer throw, and a wrong
        /// type throws ArgumentException. "numbering" is optional and defaults to false.
        /// </summary>
        public static Presentation UnPackPresentation(object plist, bool defferedElement)
        {
            var dict = plist as Dictionary<string, object>;
            if (dict == null) {
                throw new ArgumentException();
            }

            var elements = dict["elements"] as List<object>;
            if (elements == null) {
                throw new ArgumentException();
            }
            var theme = (ThemeType)((int)dict["theme"]);

            var numbering = false;
            if (dict.ContainsKey("numbering")) {
                numbering = (bool)dict["numbering"];
            }
            else {
                UnityEngine.Debug.Log("[DocumentSerialization] This presentation does not contain numbering key.");
            }

            var content = new Presentation.ContentType();
            content.Theme = theme;
            content.Numbering = numbering;

            if (defferedElement) {
                var defferedList = new List<Func<Element>>();
                foreach (var e in elements) {
                    // Each closure keeps its own element plist, so every deferred slot unpacks the
                    // element at its own position.
                    var capture = e;
                    defferedList.Add(() =>
                    {
                        return ElementSerialization.UnPackElementFromPlist(capture);
                    });
                }
                content.Elements = new ReadOnlyCollection<Element>(new DefferedList<Element>(defferedList));
            }
            else {
                content.Elements = new ReadOnlyCollection<Element>(elements.Select(e => ElementSerialization.UnPackElementFromPlist(e)).ToList()); 
            }

            return new Presentation(content);
        }

        /// <summary>
        /// A record is built only when "guid", Name, Url and Date are all present. ImageCompressed
        /// is optional and defaults to false. Otherwise, and for a null dictionary, this returns
        /// null.
        /// </summary>
        public static CloudHistoryManager.Record UnPackPageUploadHistory(Dictionary<string, object> pageDict)
        {
            if (pageDict == null) {
                UnityEngine.Debug.LogError("[DocumentSerialization] dict is null.");
                return null;
            }
            if (pageDict.ContainsKey("guid") &&
                pageDict.ContainsKey("uploadRecord.Name") && pageDict.ContainsKey("uploadRecord.Url") && pageDict.ContainsKey("uploadRecord.Date")) {
                return new CloudHistoryManager.Record() {
                    Guid = pageDict["guid"] as string,
                    Name = pageDict["uploadRecord.Name"] as string,
                    Url = pageDict["uploadRecord.Url"] as string,
                    Date = pageDict["uploadRecord.Date"] as string,
                    IsImageCompressed = pageDict.ContainsKey("uploadRecord.ImageCompressed") ? (bool)pageDict["uploadRecord.ImageCompressed"] : false,
                }; 
            }
            else return null;
        }
        
        /// <summary>
        /// "title" and "presentation" must exist. Missing optional keys get defaults: a new GUID,
        /// ScreenMode.Auto and a screen width of 800.
        /// </summary>
        public static Page UnPackPage(object plist, bool defferedElement)
        {
            var dict = plist as Dictionary<string, object>;
            if (dict == null) {
                throw new ArgumentException();
            }
            var content = new Page.ContentType();
            content.title = dict["title"] as string;
            if (dict.ContainsKey("cover")) {
                content.coverImageData = dict["cover"] as byte[];
            }

            if (dict.ContainsKey("guid")) {
                var guid = dict["guid"] as string;
                // A GUID already used earlier in this unpack is swapped for a new one, so the page
                // may end up with a GUID different from the one stored.
                content.guid = TryToSetUniqueGuid(guid);
            }
            else {
                content.guid = ImageCacheManager.CreateGuid();
            }

            if (dict.ContainsKey("screenmode")) {
                int screenmodeIndex = (int)dict["screenmode"];
                content.screenMode = (ScreenMode)screenmodeIndex;
            }
            else {
                content.screenMode = ScreenMode.Auto;
            }
            if (dict.ContainsKey("screenwidth")) {
                int screenwidth = (int)dict["screenwidth"];
                content.screenWidth = screenwidth;
            }
            else {
                content.screenWidth = 800;
            }


            // Merges upload history. When both the stored copy and the history entry exist, the
            // dates are parsed and the stored record is added only if it is newer. When only the
            // stored copy exists, it is added. In every other case the merge just logs.
            var record = UnPackPageUploadHistory(dict);
            var exist = CloudHistoryManager.GetRecord(content.guid);
            if (record != null && exist != null) {
                var recordDate = DateTime.Parse(record.Date);
                var existDate = DateTime.Parse(exist.Date);
                if (recordDate > existDate) {
                    CloudHistoryManager.AddRecord(record);
                }
            }
            else if (record != null && exist == null) {
                CloudHistoryManager.AddRecord(record);
            }
            else {
                UnityEngine.Debug.Log("[DocumentSerialization] History of " + content.guid + " does not exist.");
            }

            // The same defferedElement flag decides whether this page's elements are built now or
            // when first accessed.
            content.EditorContextRef = new EditorContext(UnPackPresentation(dict["presentation"], defferedElement));

            return new Page(content);
        }

        /// <summary>
        /// Mirrors UnPackPage for notebooks. When deferring, each page is unpacked on first access,
        /// and it passes the flag on so that its elements are deferred too.
        /// </summary>
        public static Notebook UnPackNotebook(object plist, bool defferedElement)
        {
            var dict = plist as Dictionary<string, object>;
            if (dict == null) {
                throw new ArgumentException();
            }
            var content = new Notebook.ContentType();

            content.title = dict["title"] as string;
            if (dict.ContainsKey("cover")) {
                content.coverImageData = dict["cover"] as byte[];
            }

            if (dict.ContainsKey("guid")) {
                var guid = dict["guid"] as string;
                content.guid = TryToSetUniqueGuid(guid);
            }
            else {
                content.guid = ImageCacheManager.CreateGuid();
            }
            // "pages" is read without a ContainsKey check, so a notebook without pages throws
            // here.
            var pages = dict["pages"] as List<object>;
            if (defferedElement) {
                var defferedList = new List<Func<Page>>();
                foreach (var page in pages) {
                    var capture = page;
                    defferedList.Add(() =>
                    {
                        return UnPackPage(capture, defferedElement);
                    });
                }
                content.pages = new ReadOnlyCollection<Page>(new DefferedList<Page>(defferedList));
                return new Notebook(content);
            }
            else {
                var pagesList = pages.Select(o => UnPackPage(o, defferedElement)).ToList();
                content.pages = new System.Collections.ObjectModel.ReadOnlyCollection<Page>(pagesList);
                return new Notebook(content);
            }
        }

        /// <summary>
        /// Root of unpacking. It clears the GUID set first, so that uniqueness is only checked
        /// within this one document.
        /// </summary>
        public static Document UnPackDocument(object plist, bool defferedElement)
        {
            var dict = plist as Dictionary<string, object>;
            if (!(plist is Dictionary<string, object>)) {
                throw new ArgumentException();
            }
            var content = new Document.ContentType();
            // Clearing here drops GUIDs left over from any earlier unpack.
            DocumentSerialization.guids.Clear();

            var notebooks = dict["notebooks"] as List<object>;
            if (defferedElement) {
                var defferedList = new List<Func<Notebook>>();
                foreach (var notebook in notebooks) {
                    var capture = notebook;
                    defferedList.Add(() =>
                    {
                        return UnPackNotebook(capture, defferedElement);
                    });
                }
                content.notebooks = new ReadOnlyCollection<Notebook>(new DefferedList<Notebook>(defferedList));
                // for garbage collection
                DocumentSerialization.guids.Clear();
                return new Document(content);
            }
            else {
                var notebooksList = notebooks.Select(o => UnPackNotebook(o, defferedElement)).ToList();
                content.notebooks = new System.Collections.ObjectModel.ReadOnlyCollection<Notebook>(notebooksList);
                // for garbage collection
                DocumentSerialization.guids.Clear();
                return new Document(content);
            }
        }

        /// <summary>
        /// Returns null when there is no "cover" key or its value is not a byte array. Any
        /// exception is logged and also gives null.
        /// </summary>
        static byte[] UnPackCoverImage(Dictionary<string, object> plist)
        {
            try {
                if (plist.ContainsKey("cover")) {
                    return plist["cover"] as byte[];
                }
                else {
                    return null;
                }
            }
            catch (Exception e) {
                UnityEngine.Debug.LogException(e);
                return null;
            }
        }

        // Find First CoverImage
        public static byte[] UnPackDocumentThumbnail(object plist)
        {
            // Searches in two passes. It first looks at notebook covers, then at every page cover
            // in order, and returns the first non-empty array. For example, an empty first
            // notebook cover and a filled second one return the second notebook's cover, even if
            // the first notebook's pages have covers. ZeroBytes is returned when nothing is found.
            var dict = plist as Dictionary<string, object>;
            if (!(plist is Dictionary<string, object>)) {
                throw new ArgumentException();
            }

            var notebooks = dict["notebooks"] as List<object>;
            // The cast to Dictionary in the foreach header sits outside the try, so an entry that
            // is not a dictionary ends the method with an exception.
            foreach (Dictionary<string, object> notebook in notebooks) {
                try {
                    var coverImage = UnPackCoverImage(notebook);
                    if (coverImage == null) continue;
                    if (coverImage.Length < 1) continue;
                    return coverImage;
                } catch (Exception e) {
                    UnityEngine.Debug.LogException(e);
                }
            }

            foreach (Dictionary<string, object> notebook in notebooks) {
                try {
                    var pages = notebook["pages"] as List<object>;
                    if (pages == null) continue;
                    // OfType silently skips page entries that are not dictionaries.
                    foreach (var page in pages.OfType<Dictionary<string, object>>()) {
                        var coverImage = UnPackCoverImage(page);
                        if (coverImage == null) continue;
                        if (coverImage.Length < 1) continue;
                        return coverImage;
                    }
                }
                catch (Exception e) {
                    UnityEngine.Debug.LogException(e);
                }
            }
            return Algorithm.ZeroBytes;
        }
    }
}
