/*
 * Shows one document entry with a thumbnail and its file name, and raises OnClickDocument with the
 * stored path and IsReadOnly when its button is clicked. SetThumbnailImage replaces the sprite,
 * destroying the previous one this item created, and falls back to the empty sprite when loading
 * fails.
 */
using System;
using System.Diagnostics;
using System.IO;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Debug = UnityEngine.Debug;


public class DocumentItem : MonoBehaviour
{
    public bool IsReadOnly = default;
    [SerializeField] private Image thumbnailImage;
    [SerializeField] private TextMeshProUGUI labelText;
    [SerializeField] private Button button;
    [SerializeField] private Sprite emptyThumbnailSprite;
    public event Action<String, bool> OnClickDocument;
    private Sprite thumbnailSprite = default;
    private string documentPath = string.Empty;

    private void setEmptyThumbnail()
    {
        thumbnailImage.sprite = emptyThumbnailSprite;
    }

    /// <summary>
    /// Only sprites created by this item are stored here, so the empty placeholder is never passed
    /// to Destroy.
    /// </summary>
    private void releaseSprite()
    {
        if (thumbnailSprite != null)
        {
            Destroy(thumbnailSprite);
            thumbnailSprite = default;
        }
    }

    private void onClick()
    {
        OnClickDocument?.Invoke(documentPath, IsReadOnly);
    }
    public virtual void SetDocumentPath(string path)
    {
        this.documentPath = path;
        // The label shows only the file name; e.g. "dir/report.txt" shows "report.txt".
        var filename = System.IO.Path.GetFileName(path);
        labelText.text = filename;
    }

    public void SetThumbnailImage(byte[] bytes)
    {
        // The previous sprite is destroyed before loading, so replacing a thumbnail does not leave
        // the old sprite alive.
        this.releaseSprite();
        try
        {
            using (var tex = BreakFast.IO.File.LoadImage(bytes))
            {
                this.thumbnailSprite = tex.ToSprite(true);
                this.thumbnailImage.sprite = this.thumbnailSprite;
            }
        }
        catch (Exception ex)
        {
            // 1MBを超えるドキュメントのサムネイルが作成されないので、空の画像を代わりに表示
            Debug.Log($"[DocumentItem::SetThumbnailImage] Set Empty Image. ({ex.Message})");
            releaseSprite();
            setEmptyThumbnail();
        }
    }

    protected virtual void Awake()
    {
        button.onClick.AddListener(onClick);
        // Limits the label to two visible lines.
        labelText.maxVisibleLines = 2;
    }
}
