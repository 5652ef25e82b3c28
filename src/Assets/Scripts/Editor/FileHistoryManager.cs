/*
 * Keeps a list of recently saved files in memory, each with its path, time and thumbnail, capped
 * at MaxHistoryCount. The list is mirrored to a SQLite table named files in History.db. Init runs
 * before the first scene loads: it opens the database, then fills the list by way of
 * LoadFromDatabase. Touch adds or refreshes a record, sorts the list newest first and raises
 * OnHistoryChanged. StoreInDatabase rewrites the whole table from the list. Paths containing the
 * streaming assets path are skipped when touching, storing and loading.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using NanoPlist;
using UnityEngine;


/// <summary>
/// Singleton Manager
/// manage history of saved file
/// </summary>
public static class FileHistoryManager
{
    public const int MaxHistoryCount = 20;
    /// <summary>
    /// Handlers receive a read-only wrapper around the live list, not a copy.
    /// </summary>
    public static event Action<ReadOnlyCollection<Record>> OnHistoryChanged;

    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
    public static void Init()
    {
        if (database != null)
        {
            database = null;
        }
        
        database = new(databasePath);
        LoadFromDatabase();
    }

    // allow access to read only
    public static ReadOnlyCollection<Record> RecentRecords => new(_recentRecords);
    
    public static ReadOnlyCollection<Record> GetRecentRecords(
        int maxCount = MaxHistoryCount)
    {
        // With fewer records than maxCount, the whole list is returned. Otherwise the first
        // maxCount records are copied in list order. For example, 20 records with maxCount 5 give
        // records 0 to 4.
        if (_recentRecords.Count < maxCount)
        {
            return new ReadOnlyCollection<Record>(_recentRecords);
        }

        List<Record> records = new List<Record>();
        for (int i = 0; i < maxCount; i++)
        {
            records.Add(_recentRecords[i]);
        }
        return records.ToReadOnly();
    }

    
    public static void Touch(string filePath, DateTime time)
    {
        Touch(filePath, time, null);
    }

    /// <summary>
    /// update history file with record. sort by record's time.
    /// </summary>
    /// <param name="filePath"></param>
    /// <param name="time"></param>
    public static void Touch(string filePath, DateTime time, byte[] thumbnailBytes)
    {
        try
        {
            if (IsIgnoredPath(filePath))
            {
                Debug.Log($"[{nameof(FileHistoryManager)}] Ignore. {filePath}");
                return;
            }

            Debug.Log(
                $"[{nameof(FileHistoryManager)}] {filePath}, {time.ToString("yyyy-MM-dd")}, {thumbnailBytes?.Length ?? 0}");

            // A null thumbnail is replaced with Algorithm.ZeroBytes.
            Algorithm.AvoidNull(ref thumbnailBytes, Algorithm.ZeroBytes);

            // Records match on the exact path string, so touching a known path updates it in place
            // instead of adding a duplicate.
            Record found = _recentRecords.FirstOrDefault(r => r.filePath == filePath);
            if (found == null)
            {
                found = new Record()
                {
                    filePath = filePath,
                    time = time,
                    thumbnail = thumbnailBytes
                };
                _recentRecords.Add(found);
            }
            else
            {
                found.thumbnail = thumbnailBytes;
                found.time = time;
            }

            // The sort is by time, descending. For example, records at 10:00 and 11:00 end up as
            // 11:00 then 10:00. This puts the oldest record last, where the trim below removes it.
            // One call adds at most one record, so one removal is enough.
            _recentRecords.Sort((a, b) => b.time.CompareTo(a.time));
            // remove last one if count is over
            if (MaxHistoryCount < _recentRecords.Count)
            {
                _recentRecords.RemoveAt(_recentRecords.Count - 1);
            }

            OnHistoryChanged?.Invoke(new ReadOnlyCollection<Record>(_recentRecords));
        }
        catch (Exception e)
        {
            Debug.LogException(e);
        }
    }

    /// <summary>
    /// Obsolete
    /// </summary>
    /// <returns></returns>
    public static string ToXMLPlist()
    {
        Debug.LogWarning($"[{nameof(FileHistoryManager)}] {nameof(ToXMLPlist)} is Deprecated.");
        var dictionary = new Dictionary<string, object>();

        // Only path and time are written; thumbnails are left out.
        dictionary["records"] = _recentRecords.Select(r => new Dictionary<string, object>()
        {
            { "filePath", r.filePath },
            { "time", r.time }
        }).ToList<object>();

        string xml = Encoding.UTF8.GetString(Plist.WriteObjectXML(dictionary, false));
        return xml;
    }

    /// <summary>
    /// Obsolete
    /// </summary>
    public static void FromXMLPlist(string xml)
    {
        try
        {
            // The input must be a dictionary holding a "records" list of dictionaries. Any cast or
            // key failure goes to the catch and leaves _recentRecords unchanged. The loaded
            // records are not re-sorted.
            IEnumerable<Record> unlimited = ((Plist.ReadObjectXML(Encoding.UTF8.GetBytes(xml)) as Dictionary<string, object>)["records"] as List<object>)
                .Cast<Dictionary<string, object>>()
                .Select(r => new Record()
                {
                    filePath = (string) r["filePath"],
                    time = (DateTime) r["time"]
                });

            int unlimitedCount = unlimited.Count();
            _recentRecords = unlimited.Take(Mathf.Min(unlimitedCount, MaxHistoryCount))
                .ToList();
        }
        catch (Exception e)
        {
            Debug.LogErrorFormat("FromXMLPlist failed...{0}", e);
        }
    }

    /// <summary>
    /// Matching is by substring, so any path that contains the streaming assets path is ignored.
    /// </summary>
    static readonly ReadOnlyCollection<string> IgnorePaths = new(new List<string>()
    {
        Application.streamingAssetsPath
    });

    static readonly RecordComparer RecordComparerInstance = new();

    static List<Record> _recentRecords = new List<Record>();

    public class Record
    {
        public DateTime time;
        public string filePath;
        public byte[] thumbnail = new byte[] { };
    }

    class RecordComparer : IEqualityComparer<Record>
    {
        public bool Equals(Record a, Record b)
        {
            return (a.time - b.time).Seconds == 0
                && a.filePath.Equals(b.filePath);
        }

        public int GetHashCode(Record r)
        {
            return r.time.GetHashCode() ^ r.filePath.GetHashCode();
        }
    }



    static SqliteDatabase database = null;
    static readonly string databasePath = "History.db"; // executable where folder


    /// <summary>
    /// return record count.
    /// </summary>
    public static int GetStoredHistoryCount()
    {
        try
        {
            // Counts stored rows by selecting every path. Returns 0 if the query fails.
            var query = $"select path from files;";
            return database.ExecuteQuery(query).Rows.Count;
        }
        catch (Exception e)
        {
            Debug.LogException(e);
            return 0;
        }
    }

    /// <summary>
    /// because sqlite 'clr' type column can not accept zero-length. if bytes is null or zero length, it makes 1 byte zero array. 
    /// </summary>
    /// <param name="bytes"></param>
    public static void AvoidZeroBytes(ref byte[] bytes)
    {
        // For example, null becomes Algorithm.ZeroBytes. If that is still empty, it becomes a
        // one-byte array holding 0.
        Algorithm.AvoidNull(ref bytes, Algorithm.ZeroBytes);
        if (bytes.Length == 0)
        {
            bytes = new byte[1];
        }
    }

    /// <summary>
    /// When call this function, reset data store.
    /// </summary>
    public static void StoreInDatabase()
    {
        try
        {
            // The table is emptied first, so after this call the stored rows are exactly the
            // non-ignored records in the list.
            deleteAll();
            foreach (Record record in _recentRecords)
            {
                // The time is stored as text to the second. LoadFromDatabase reads it back with
                // DateTime.Parse.
                string date = record.time.ToString("yyyy-MM-dd HH:mm:ss");
                string path = record.filePath;
                if (IsIgnoredPath(path))
                {
                    continue;
                }

                // The path is encoded as UTF-16 bytes and written as a hex blob literal. For
                // example, "a" gives bytes 61 00, which become the text 6100.
                string pathHex = BitConverter.ToString(Encoding.Unicode.GetBytes(path)).Replace("-", string.Empty);
                string bytesToHex = string.Empty;
                // This changes the record's own thumbnail field, so an empty thumbnail stays one
                // byte long in memory too.
                AvoidZeroBytes(ref record.thumbnail);
                bytesToHex = BitConverter.ToString(record.thumbnail).Replace("-", string.Empty);

                // A failed row is logged and skipped, and the remaining records are still
                // inserted.
                try
                {
                    // param type is not sqlite supported type
                    string query = @"insert into files values('" + date + @"', X'" + pathHex + "', X'" + bytesToHex + "')";

                    database.ExecuteNonQuery(query);
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }
        catch (Exception e)
        {
            Debug.LogException(e);
        }
    }

    public static ReadOnlyCollection<Record> LoadFromDatabase()
    {
        // The list is cleared first, so a failure partway through leaves it partly loaded.
        _recentRecords.Clear();
        // delete over if size is over
        int over = GetStoredHistoryCount() - MaxHistoryCount;
        if (0 < over)
        {
            deleteOld(over);
        }

        try
        {
            string query = @"select date, path, thumbnail from files;";
            foreach (DataRow dataRow in database.ExecuteQuery(query).Rows)
            {
                // check if ignore path
                byte[] hexedPath = dataRow["path"] as byte[];
                // This decodes the UTF-16 bytes that StoreInDatabase wrote.
                string path = Encoding.Unicode.GetString(hexedPath);

                if (IsIgnoredPath(path))
                {
                    continue;
                }

                byte[] thumbnail = dataRow["thumbnail"] as byte[];
                Algorithm.AvoidNull(ref thumbnail, Algorithm.ZeroBytes);

                _recentRecords.Add(new Record()
                {
                    time = DateTime.Parse(dataRow["date"] as string),
                    filePath = path,
                    thumbnail = thumbnail
                });
            }
        }
        catch (Exception e)
        {
            Debug.LogException(e);
        }

        return new ReadOnlyCollection<Record>(_recentRecords);
    }

    static bool IsIgnoredPath(string filePath)
    {
        return IgnorePaths.Any(path => filePath.Contains(path));
    }

    static void deleteOld(int limit)
    {
        // The subquery picks the rows with the lowest rowid, that is, the earliest inserted ones.
        // Every row whose path matches one of those paths is then deleted.
        string sql = string.Format(@"delete from files where path in (select path from files order by rowid asc limit {0})", limit);
        database.ExecuteNonQuery(sql);
    }

    static void deleteAll()
    {
        string sql = $"delete from files";
        database.ExecuteNonQuery(sql);
    }
}
