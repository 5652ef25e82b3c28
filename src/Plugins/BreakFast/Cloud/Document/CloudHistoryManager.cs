/*
 * Keeps a local SQLite history of uploads keyed by guid, with names and URLs stored
 * Base64-encoded, plus an in-memory cache of recent lookups. Init runs before the first scene
 * loads, opens History.db and creates the uploads table. In batch mode with a command-line switch
 * it then strips the compressed column and quits; otherwise it adds that column to older tables.
 * AddRecord writes with replace-into, trims the table oldest-first to MAX_HISTORY_COUNT rows and
 * drops the cache, and GetCachedRecord serves from the cache or falls back to GetRecord, which
 * refills it, misses included.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace BreakFast.Cloud
{
	/////////////////////////////////////////////////////////////////
	public static class CloudHistoryManager
    {
		/// <summary>
		/// Equals and GetHashCode compare all five fields, so two separate instances with the same
		/// content are equal.
		/// </summary>
		public class Record
		{
			public string Guid = string.Empty;
			public string Date = string.Empty;
			public string Name = string.Empty;
			public string Url = string.Empty;
			public bool IsImageCompressed = false;
			/////////////////////////////////////////////////////////////////
			public Record()
			{
			}

			/////////////////////////////////////////////////////////////////
			public Record(string guid, string date, string name, string url, bool isImageCompressed)
			{
				this.Guid = guid;
				this.Date = date;
				this.Name = name;
				this.Url = url;
				this.IsImageCompressed = isImageCompressed;
			}

			/////////////////////////////////////////////////////////////////
			public Record(Record record)
			{
				Guid = record.Guid;
				Date = record.Date;
				Name = record.Name;
				Url = record.Url;
				IsImageCompressed = record.IsImageCompressed;
			}

			/////////////////////////////////////////////////////////////////
			public string NameBase64 { get { return ConvertToBase64(Name); } }

			/////////////////////////////////////////////////////////////////
			public string UrlBase64 { get { return ConvertToBase64(Url); } }

			/////////////////////////////////////////////////////////////////
			public static string ConvertToBase64(string text)
			{
				// Encoding.Unicode is UTF-16 little-endian, so "ab" becomes bytes 61 00 62 00 and
				// encodes to "YQBiAA=="; ConvertToString must use the same encoding to read it
				// back.
				return Convert.ToBase64String(System.Text.Encoding.Unicode.GetBytes(text));
			}

			/////////////////////////////////////////////////////////////////
			public static string ConvertToString(string base64)
			{
				return System.Text.Encoding.Unicode.GetString(Convert.FromBase64String(base64));
			}

			/////////////////////////////////////////////////////////////////
			public override string ToString()
			{
				var lines = new List<string>
				{
					"Guid: " + Guid,
					"Date: " + Date,
					"Name: " + Name,
					"Url: " + Url,
					string.Format("IsImageCompressed: {0}", IsImageCompressed),
				};
				return string.Join("\n", lines);
			}

			/////////////////////////////////////////////////////////////////
			public override bool Equals(object obj)
			{
				Record other = obj as Record;
				if (other == null)
				{
					return false;
				}
				return
					this.Guid == other.Guid &&
					this.Name == other.Name &&
					this.Date == other.Date &&
					this.Url == other.Url &&
					this.IsImageCompressed == other.IsImageCompressed;
			}

			/////////////////////////////////////////////////////////////////
			public override int GetHashCode()
			{
				// Assumes every string field is non-null; the field initializers supply empty
				// strings.
				return
					this.Guid.GetHashCode() ^
					this.Date.GetHashCode() ^
					this.Url.GetHashCode() ^
					this.Name.GetHashCode() ^
					this.IsImageCompressed.GetHashCode();
			}
		}

		/// <summary>
		/// Row cap that DeleteLimit enforces after each AddRecord.
		/// </summary>
		private const int MAX_HISTORY_COUNT = 10000;
		public static readonly int MaxHistoryCount = 9999;

		private static SqliteDatabase database = null;
		private static readonly string databasePath = "History.db";

		/// <summary>
		/// GetRecord results by guid, where a null value marks a guid that was looked up and not
		/// found; AddRecord, Clear and Delete empty it.
		/// </summary>
		private static Dictionary<string, Record> recentRecords = new Dictionary<string, Record>();

		/////////////////////////////////////////////////////////////////
		[RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
		private static void Init()
		{
			// Drops the reference to any earlier handle before opening a new one, so a repeated
			// Init works on a fresh database object.
			if (database != null)
			{
				database = null;
			}
			database = new SqliteDatabase(databasePath);
			// create table
			database.ExecuteQuery("create table if not exists uploads(guid text primary key, date text, name text, url text, compressed integer)");

			// --cloud-history-remove-compressed
			// remove "compressed" column
			if (UnityEngine.Application.isBatchMode && Environment.GetCommandLineArgs().Contains("--cloud-history-remove-compressed"))
			{
				RemoveCompressedColumn();
				UnityEngine.Application.Quit();
				return;
			}

			// Normal startup: older databases gain the compressed column that AddRecord and
			// GetRecord read and write.
			MigrateCompressedColumn();
		}

		/////////////////////////////////////////////////////////////////
		private static string EscapeSqlText(string value)
		{
			// Doubles single quotes so the value can sit inside a '...' SQL literal, e.g. it's
			// becomes it''s; null stays null.
			return value == null ? null : value.Replace("'", "''");
		}

		/////////////////////////////////////////////////////////////////
		private static void RemoveCompressedColumn()
        {
            try
            {
				// PRAGMA table_info(uploads);
				var pragmaResult = database.ExecuteQuery("PRAGMA table_info(uploads);");
				var hasCompressedColumn = pragmaResult.Rows.Any(result => result["name"].ToString() == "compressed");
				if (hasCompressedColumn)
				{
					// The table is copied without the column, the old table dropped and the copy
					// renamed, keeping the guid primary key and the other four columns' data.
					database.ExecuteNonQuery("create table uploads_tmp(guid text primary key, date text, name text, url text);");
					database.ExecuteNonQuery("insert into uploads_tmp select guid, date, name, url from uploads;");
					database.ExecuteNonQuery("drop table uploads;");
					database.ExecuteNonQuery("alter table uploads_tmp rename to uploads;");
				}
			}
            catch (Exception ex)
            {
                Debug.LogException(ex);
            }
        }

		//////////////////////////////////////////////////////////////////
		private static void MigrateCompressedColumn()
        {
            try
            {
				// PRAGMA table_info(uploads);
				var pragmaResult = database.ExecuteQuery("PRAGMA table_info(uploads);");
				var hasCompressedColumn = pragmaResult.Rows.Any(result => result["name"].ToString() == "compressed");
				if (hasCompressedColumn)
				{
					// Column already present, so there is nothing to add.
					return;
				}
			}
            catch (Exception ex)
            {
                Debug.LogException(ex);
            }

			try
			{
				// create column
				database.ExecuteQuery("alter table uploads add column compressed integer default 0");
			}
			catch (Exception ex)
			{
				Debug.LogException(ex);
			}
		}

		/////////////////////////////////////////////////////////////////
		public static void AddRecord(Record record)
		{
			// Guid and Url are required; Date and Name may be empty.
			if (string.IsNullOrEmpty(record.Guid))
			{
				Debug.LogError("[CloudHistoryManager] Invalid record. Guid is null or empty.");
				return;
			}
			if (string.IsNullOrEmpty(record.Url))
			{
				Debug.LogError("[CloudHistoryManager] Invalid record. Url is null or empty.");
				return;
			}

			// "replace into uploads values(guid, date, name, url, compressed)"
			var query = string.Format("replace into uploads values('{0}', '{1}', '{2}', '{3}', {4})", EscapeSqlText(record.Guid), EscapeSqlText(record.Date), record.NameBase64, record.UrlBase64, record.IsImageCompressed ? 1 : 0);
			database.ExecuteNonQuery(query);

			// Trimming runs after the insert so the new row counts toward the cap; the cache is
			// cleared because a cached guid may have just been replaced.
			DeleteLimit();
			recentRecords.Clear();
		}

		/////////////////////////////////////////////////////////////////
		public static Record GetRecord(string guid)
        {
			try
			{
				if (string.IsNullOrEmpty(guid))
				{
					return null;
				}

				var query = "select guid, date, name, url, compressed from uploads where guid='" + EscapeSqlText(guid) + "';";
				var data = database.ExecuteQuery(query);
				// guid is the primary key, so several rows are not expected; the first row is used
				// either way.
				if (data.Rows.Count > 1)
				{
					Debug.LogWarning("[CloudHistoryManager] Record(" + guid + ") is duplicated.");
				}
				if (data.Rows.Count < 1)
				{
					Debug.Log("[CloudHistoryManager] " + guid + " is not matched.");
					// Caches the miss as null so GetCachedRecord returns null without another
					// query until a write clears the cache.
					recentRecords[guid] = null;
					return null;
				}

				var raw = data.Rows[0];

				string outGuid = raw["guid"] as string;
				string outDate = raw["date"] as string;
				string outName = Record.ConvertToString(raw["name"] as string);
				string outUrl = Record.ConvertToString(raw["url"] as string);
				// The unboxing cast needs the column value boxed as int; any other type throws,
				// and the catch turns that into a null result.
				bool outIsImageCompressed = (int)raw["compressed"] == 1;

				var record = new Record(outGuid, outDate, outName, outUrl, outIsImageCompressed);
				recentRecords[outGuid] = record;
				return record;
			}
			catch (Exception ex)
			{
				Debug.LogException(ex);
				return null;
			}
			
		}

		/////////////////////////////////////////////////////////////////
		public static Record GetCachedRecord(string guid)
		{
			// guid must be non-null here: ContainsKey throws on null before GetRecord's empty
			// check can run.
			if (recentRecords.ContainsKey(guid))
			{
				return recentRecords[guid];
			}
			return GetRecord(guid);
		}

		/////////////////////////////////////////////////////////////////
		public static void Clear()
		{
			try
			{
				recentRecords.Clear();
				database.ExecuteNonQuery("delete from uploads;");
			}
			catch (Exception ex)
			{
				Debug.LogException(ex);
			}
		}

		/////////////////////////////////////////////////////////////////
		public static void Delete(int count)
		{
			try
			{
				if (count <= 0)
				{
					return;
				}
				recentRecords.Clear();
				// Ordering by rowid removes the count oldest inserts; replace into deletes and
				// reinserts a row, so a replaced record counts as new.
				database.ExecuteNonQuery(string.Format("delete from uploads where guid in (select guid from uploads order by rowid asc limit {0})", count));
			}
			catch (Exception ex)
			{
				Debug.LogException(ex);
			}
		}

		/////////////////////////////////////////////////////////////////
		public static int GetRecordCount()
		{
			try
			{
				// Counts by fetching every guid; on failure it returns 0, which makes DeleteLimit
				// delete nothing.
				var data = database.ExecuteQuery("select guid from uploads;");
				return data.Rows.Count;
			}
			catch (Exception ex)
			{
				Debug.LogException(ex);
				return 0;
			}
		}

		/////////////////////////////////////////////////////////////////
		public static void DeleteLimit()
		{
			try
			{
				// e.g. 10003 rows gives Delete(3), removing the three lowest rowids; 9000 rows
				// gives Max(0, -1000) = 0 and Delete returns at once.
				Delete(Mathf.Max(0, GetRecordCount() - MAX_HISTORY_COUNT));
			}
			catch (Exception ex)
			{
				Debug.LogException(ex);
			}
		}
	}
}
