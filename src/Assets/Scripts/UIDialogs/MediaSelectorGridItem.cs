/*
 * One tile in the media selector grid. MakeFileOpen sets it up as a file-open tile that shows a
 * fixed icon and opens the file panel when toggled. Make sets it up as a media tile whose
 * thumbnail comes from a URL or from in-memory bytes. Toggling calls back into the dialog, which
 * then reads GetFilePath or GetImageByte to build its result. Sprites made from downloaded
 * textures belong to the tile and are destroyed with it, while cached and icon sprites are left
 * alone.
 */
using System;
using System.Collections;
using static BreakFast.IO.File;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

namespace BreakFast
{
    public class MediaSelectorGridItem : MonoBehaviour
    {
        enum ItemType
        {
            FileOpen,
            SelectPath,
            SelectMemory
        }
        
        [SerializeField] Toggle Toggle;
        [SerializeField] Image  Image;
        [SerializeField] Sprite OpenFileIcon;

        string _basePath = "";
        MediaSelectorDialog.Media _media;
        string _openFileTitle;
        /// <summary>
        /// Indexed by MediaType, so CoverImage and Image share a title.
        /// </summary>
        string[] _fileTitleString = new[] { "Open Image", "Open Image", "Open Video", "Open Sound" };
        System.Action _onFileSelectComplete;
        System.Action _onSelected;

        ItemType _currentItemType = ItemType.FileOpen;
        /// <summary>
        /// True only for a sprite made here from a downloaded texture; cached thumbnails and the
        /// icon are shared and must not be destroyed.
        /// </summary>
        bool _ownsSprite = false;
        
        void Start()
        {
        }

        void Update()
        {
        }

        public void OnValueChanged()
        {
            if (Toggle.isOn)
            {
                if (_currentItemType == ItemType.FileOpen)
                {
                    // The file-open tile switches its toggle straight back off, so it never stays
                    // selected in the grid.
                    Toggle.isOn = false;
                    FileBrowser.OpenFilePanel(_openFileTitle, null, IO.File.ImageExts, null, (bool canceled, string filePath) =>
                    {
                        // On confirm, the picked path becomes a new Media with no bytes, so
                        // GetImageByte later reads the file from that path.
                        if (!canceled)
                        {
                            _media = new MediaSelectorDialog.Media();
                            _media.Path = filePath;
                            _onFileSelectComplete?.Invoke();
                        }
                    });
                }
                else
                {
                    // Media tiles report only turning on; turning off calls nothing.
                    _onSelected?.Invoke();
                }
            }
        }

        public IEnumerator MakeFileOpen(ToggleGroup toggleGroup, MediaSelectorDialog.MediaType mediaType, Action onFileSelectComplete)
        {
            _currentItemType = ItemType.FileOpen;
            _openFileTitle = _fileTitleString[(int)mediaType];
            _onFileSelectComplete = onFileSelectComplete;
            _basePath = "";
            
            Image.sprite = OpenFileIcon;
            _ownsSprite = false;
            Toggle.isOn = false;
            this.gameObject.SetActive(true);
            yield break;
        }

        public IEnumerator Make(ToggleGroup toggleGroup, string basePath, MediaSelectorDialog.Media media, Action onSelected)
        {
            _currentItemType = ItemType.SelectPath;
            _ownsSprite = false;
            Toggle.group = toggleGroup;
            _basePath = basePath;
            _media = media;
            _onSelected = onSelected;
            
            Toggle.isOn = false;
            bool needLoad = true;
            string uriStr = "";
            // Thumbnail sources are tried in this order: Thumbnail, then Path, then in-memory
            // bytes. A non-empty base path is joined with a slash, as in GetFilePath.
            if (_media.Thumbnail.Trim().Length != 0)
            {
                uriStr = _basePath == "" ? _media.Thumbnail : _basePath + "/" + _media.Thumbnail;
            }
            else if (_media.Path.Trim().Length != 0)
            {
                uriStr = _basePath == "" ? _media.Path : _basePath + "/" + _media.Path;
            }
            else if(_media.ImageByte.Length != 0)
            {
                // Only this branch skips the request; items built from document bytes carry an
                // empty Thumbnail and Path.
                needLoad = false;
            }

            if (needLoad)
            {
                Uri uri = new System.Uri(uriStr);
                UnityWebRequest webRequest = UnityWebRequestTexture.GetTexture(uri);
                yield return webRequest.SendWebRequest();

                if (webRequest.isNetworkError || webRequest.isHttpError)
                {
                    Debug.Log("MediaSelectorGridItem:WEB Error");
                }
                else
                {
                    try
                    {
                        // Only the 256 downsized sprite is kept; the texture wrapper is disposed
                        // when the using block ends.
                        using (DisposableTexture2D disposableTexture2D = new DisposableTexture2D(((DownloadHandlerTexture)webRequest.downloadHandler).texture))
                        {
                            Image.sprite = disposableTexture2D.ToSpriteDownsized(256);
                            _ownsSprite = true;
                        }
                    }
                    catch (Exception e)
                    {
                        Debug.LogException(e);
                        Debug.Log("MediaSelectorGridItem:Load Error");
                    }
                }
            }
            else
            {
                // Byte-based thumbnails are looked up by guid first. A newly decoded sprite is
                // stored in the cache, which is why _ownsSprite stays false for it.
                Sprite thumbnail = ImageCacheManager.GetThumbnailCache(media.ImageGuid);

                if (thumbnail != null)
                {
                    Image.sprite = thumbnail;
                }
                else
                {
                    using(DisposableTexture2D disposableTexture2D = BreakFast.IO.File.LoadImage(media.ImageByte))
                    {
                        Sprite sprite = disposableTexture2D.ToSpriteDownsized(256);
                        Image.sprite = sprite;
                        ImageCacheManager.AddThumbnailCache(media.ImageGuid, sprite);
                    }
                }
            }

            // Activated last, after the thumbnail attempt, even when loading failed.
            this.gameObject.SetActive(true);
        }

        /// <summary>
        /// Scales so the shorter side becomes 240: a 480x320 texture gives scale 0.75 and width
        /// 360, so 360x240, and the same texture object is returned.
        /// </summary>
        Texture2D MakeThumbnail(Texture2D srcTexture)
        {
            float size = 240.0f;
            if (srcTexture.width > srcTexture.height)
            {
                float scale = size / srcTexture.height;
                float width = srcTexture.width * scale;
                TextureScale.Bilinear(srcTexture, (int)width, (int)size);
            }
            else
            {
                float scale = size / srcTexture.width;
                float height = srcTexture.height * scale;
                TextureScale.Bilinear(srcTexture, (int)size, (int)height);
           }

           return srcTexture;
        }

        /// <summary>
        /// Converts on the GPU into a new texture of the same format, without mipmaps.
        /// </summary>
        static Texture2D ResizeTexture(Texture2D srcTexture, int newWidth, int newHeight)
        {
            Texture2D resizedTexture = new Texture2D(newWidth, newHeight, srcTexture.format, false);
            Graphics.ConvertTexture(srcTexture, resizedTexture);
            return resizedTexture;
        }
        

        public string GetFilePath()
        {
            if (_basePath == "")
            {
                return _media.Path;
            }
            else
            {
                return _basePath + "/" + _media.Path;
            }
        }

        /// <summary>
        /// In-memory bytes are returned at once; otherwise the full file at Path, not the
        /// thumbnail, is downloaded. On a request error onComplete isn't called, and exceptions
        /// thrown by onComplete are caught and logged.
        /// </summary>
        public IEnumerator GetImageByte(Action<byte[], string> onComplete)
        {
            if (_media.ImageByte.Length != 0)
            {
                onComplete?.Invoke(_media.ImageByte, _media.ImageGuid);
            }
            else
            {
                string uriStr = _basePath == "" ? _media.Path : _basePath + "/" + _media.Path;
                Uri uri = new System.Uri(uriStr);
                UnityWebRequest webRequest = UnityWebRequest.Get(uri);
                yield return webRequest.SendWebRequest();

                if (webRequest.isNetworkError || webRequest.isHttpError)
                {
                    Debug.Log("MediaSelectorGridItem:WEB Error");
                }
                else
                {
                    try
                    {
                        onComplete?.Invoke(webRequest.downloadHandler.data, _media.ImageGuid);
                    }
                    catch (Exception e)
                    {
                        Debug.LogException(e);
                        Debug.Log("MediaSelectorGridItem:Load Error");
                    }
                }
            }
        }

        private void OnDestroy()
        {
            // Frees only a sprite this tile created; see _ownsSprite.
            if (_ownsSprite && Image.sprite != null)
            {
                Destroy(Image.sprite);
                Image.sprite = null;
            }
        }
    }
}
