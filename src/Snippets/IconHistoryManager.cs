/*
 * Keeps up to MaxHistoryCount recently used icon characters in memory, newest first, and persists
 * them to a SQLite icons table. Init runs before the first scene loads and fills the list from the
 * database. Touch and Clear change the list and raise OnHistoryChanged, but the list is only
 * written back when StoreInDatabase is called.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using UnityEngine;

public static class IconHistoryManager
{
    public static readonly int MaxHistoryCount = 12;

    static SqliteDatabase database = null;
    static readonly string databasePath = "History.db";
    static List<char> recentRecords = new List<char>();
    public static ReadOnlyCollection<char> RecentRecords { get => recentRecords.AsReadOnly(); }

    public static event Action<ReadOnlyCollection<char>> OnHistoryChanged;

    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
    public static void Init()
    {
        if (database != null)
            database = null;
        database = new SqliteDatabase(databasePath);
        LoadFromDatabase();
    }

    public static void Touch(char iconUnicode)
    {
        // Removing the icon first means a repeated icon moves to the front instead of appearing
        // twice, and a 13th entry drops off the end.
        recentRecords.Remove(iconUnicode);
        recentRecords.Insert(0, iconUnicode);

        if (MaxHistoryCount < recentRecords.Count) {
            recentRecords.RemoveAt(recentRecords.Count - 1);
        }
        OnHistoryChanged?.Invoke(recentRecords.AsReadOnly());
    }

    public static int GetStoredHistoryCount()
    {
        var sql1 = @"select unicode from icons;";
        return database.ExecuteQuery(sql1).Rows.Count;
    }

    public static void StoreInDatabase()
    {
        deleteAll();

        foreach (var record in recentRecords) {
            // Each char is stored as its two bytes from BitConverter in hex, so 'A' (0x0041) on a
            // little-endian machine is stored as X'4100'.
            var str = BitConverter.ToString(BitConverter.GetBytes(record)).Replace("-", "");
            try {
                var sql = @"insert into icons values(X'" + str + @"')";
                database.ExecuteScript(sql);
            }
            catch (Exception e) {
                Debug.LogException(e);
            }
        }
    }

    public static ReadOnlyCollection<char> LoadFromDatabase()
    {
        recentRecords.Clear();

        // Rows beyond MaxHistoryCount are deleted first, starting with the lowest rowids; 15
        // stored rows means 3 are removed.
        var remain = GetStoredHistoryCount() - MaxHistoryCount;

        if (remain > 0) deleteOld(remain);

        try {
            var sql1 = @"select unicode from icons;";
            foreach (DataRow row in database.ExecuteQuery(sql1).Rows) {
                var unicode = row["unicode"] as Byte[];
                // Byte 1 is treated as the high byte and byte 0 as the low byte, so the bytes 41
                // 00 give 0x0041.
                var icon = (char)(unicode[1] << 8);
                icon = (char)(icon | unicode[0]);
                recentRecords.Add(icon);
            }
        }
        catch (Exception e) {
            Debug.LogException(e);
        }

        // Unlike Touch and Clear, loading does not raise OnHistoryChanged.
        return new ReadOnlyCollection<char>(recentRecords);
    }

    public static void Clear()
    {
        deleteAll();
        recentRecords.Clear();
        OnHistoryChanged?.Invoke(recentRecords.AsReadOnly());
    }

    static void deleteOld(int limit)
    {
        var sql = string.Format(@"delete from icons where unicode in (select unicode from icons order by rowid asc limit {0})", limit);
        database.ExecuteNonQuery(sql);
    }
    static void deleteAll()
    {
        var sql = @"delete from icons";
        database.ExecuteNonQuery(sql);
    }
}
