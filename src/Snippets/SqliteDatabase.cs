using UnityEngine;

public class SqliteException : System.Exception
{
    public SqliteException(string message)
        : base(message)
    {
    }
}
