/*
 * Caches sprites as PNG blobs in a local SQLite table, keyed by an id the caller supplies. The
 * static wrappers forward to the single Instance set in Awake, so that component must have awoken
 * before any static call. Adding a sprite encodes its texture to PNG and writes it as a hex blob
 * literal along with the day's date. Reading decodes the first matching blob back into a centred
 * sprite.
 */
using System;
using UnityEngine;
using UnityEngine.Networking;

public class ImageCacheManager : MonoBehaviour
{

    public static ImageCacheManager Instance;

    void Awake()
    {
        // Only the first instance becomes Instance, but each instance still opens its own handle
        // to the same database file.
        if (Instance == null)
        {
            Instance = this;
        }

        _dataBase = new SqliteDatabase(dbPath);
    }

    #region Static

    public static string CreateGuid()
    {
        // The "N" format gives 32 hex digits without hyphens.
        return System.Guid.NewGuid().ToString("N");
    }

    public static void AddThumbnailCache(string guid, Sprite sprite)
    {
        Instance._AddThumbnailCache(guid, sprite);
    }
    public static Sprite GetThumbnailCache(string guid)
    {
        return Instance._GetThumbnailCache(guid);
    }

    #region Limit Features

    public static int getCacheCount()
    {
        return Instance._getCacheCount();
    }

    public static void deleteOldCache(int limit)
    {
        Instance._deleteOldCache(limit);
    }

    public static void deleteAllCache()
    {
        Instance._deleteAllCache();
    }

    #endregion
    #endregion

    #region Instance
    void _AddThumbnailCache(string guid, Sprite sprite)
    {
        if (string.IsNullOrEmpty(guid) || sprite == null)
        {
            return;
        }

        var now = System.DateTime.Now.ToString("yyyy-MM-dd");
        // This produces hex text without separators, as SQLite's X'..' blob literal expects, so
        // the bytes 0x1A 0xFF become "1AFF".
        var bin = _ByteArrayToString(sprite.texture.EncodeToPNG());
        var sql = @"insert into images values('" + guid.Replace("'", "''") + @"', '" + now + @"', X'" + bin + @"')";
        _dataBase.ExecuteNonQuery(sql);
    }

    Sprite _GetThumbnailCache(string guid)
    {
        var sql = @"select binary from images where guid='" + (guid ?? "").Replace("'", "''") + "';";
        var dt = _dataBase.ExecuteQuery(sql);
        if (dt.Rows.Count != 0)
        {
            return _PngToSprite((byte[])dt.Rows[0]["binary"]);
        }
        else
        {
            return null;
        }
    }

    #region Edit Cache DB

    int _getCacheCount()
    {
        var sql = @"select guid from images;";
        return _dataBase.ExecuteQuery(sql).Rows.Count;
    }

    void _deleteOldCache(int limit)
    {
        // Removes the limit rows that have the lowest rowids.
        var sql = string.Format(@"delete from images where guid in (select guid from images order by rowid asc limit {0})", limit);
        _dataBase.ExecuteNonQuery(sql);
    }

    void _deleteAllCache()
    {
        var sql = @"delete from images";
        _dataBase.ExecuteNonQuery(sql);
    }

    #endregion

    #endregion

    static string _ByteArrayToString(byte[] ba)
    {
        return System.BitConverter.ToString(ba).Replace("-", "");
    }

    static Sprite _PngToSprite(byte[] binary)
    {
        // A PNG starts with an 8-byte signature followed by the IHDR chunk's length and type, so
        // width and height are the big-endian 32-bit values at offsets 16 and 20; the bytes 00 00
        // 01 00 give 256.
        int pos = 16;
        int width = 0;
        for (int i = 0; i < 4; i++) width = width * 256 + binary[pos++];
        int height = 0;
        for (int i = 0; i < 4; i++) height = height * 256 + binary[pos++];

        Texture2D texture = new Texture2D(width, height);
        UnityEngine.ImageConversion.LoadImage(texture, binary);

        return Sprite.Create(texture, new Rect(0, 0, width, height), new Vector2(0.5f, 0.5f), 100);
    }

    const string dbPath = "ImageCache.db";
    SqliteDatabase _dataBase;
}
