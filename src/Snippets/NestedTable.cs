/*
 * Holds query results: a DataTable lists the column names and rows, and each DataRow maps a column
 * name to its value.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class DataRow : Dictionary<string, object>
{
    /// <summary>
    /// Reading an absent column gives null instead of throwing, and writing to one adds it.
    /// </summary>
    public new object this[string column]
    {
        get
        {
            if (ContainsKey(column))
            {
                return base[column];
            }
            return null;
        }
        set
        {
            if (ContainsKey(column))
            {
                base[column] = value;
            }
            else
            {
                Add(column, value);
            }
        }
    }
}

public class DataTable
{
    public List<string> Columns { get; set; }
    public List<DataRow> Rows { get; set; }

    public DataRow this[int row]
    {
        get
        {
            return Rows[row];
        }
    }

    public DataTable()
    {
        Columns = new List<string>();
        Rows = new List<DataRow>();
    }

    public void AddRow(object[] values)
    {
        // Values are matched to Columns by position, so a 2-column table takes exactly 2 values;
        // if a column name repeats, only the later value is kept.
        if (values.Length != Columns.Count)
        {
            throw new IndexOutOfRangeException("The number of values in the row must match the number of column");
        }

        var dataInsert = new DataRow();
        for (int i = 0; i < values.Length; i++)
        {
            dataInsert[Columns[i]] = values[i];
        }
        Rows.Add(dataInsert);
    } 
}
