// Stand-in for UnityEngine.Debug: log lines go to the console and to Player.log in the data folder
// (the previous run's log is kept as Player-prev.log), and to Application.logMessageReceived.
using System;
using System.IO;

namespace UnityEngine
{
    public enum LogType
    {
        Error = 0,
        Assert = 1,
        Warning = 2,
        Log = 3,
        Exception = 4
    }

    public static class Debug
    {
        static readonly object s_Lock = new object();
        static StreamWriter s_File;

        /// <summary>
        /// Always false in this stub, unlike Unity, where it is true in development builds.
        /// </summary>
        public static bool isDebugBuild => false;

        public static void Log(object message) => Write(LogType.Log, message);

        /// <summary>
        /// The context object is ignored here, unlike Unity, where it links the message to that
        /// object.
        /// </summary>
        public static void Log(object message, Object context) => Write(LogType.Log, message);

        public static void LogFormat(string format, params object[] args) => Write(LogType.Log, string.Format(format, args));

        public static void LogWarning(object message) => Write(LogType.Warning, message);

        public static void LogWarning(object message, Object context) => Write(LogType.Warning, message);

        public static void LogWarningFormat(string format, params object[] args) => Write(LogType.Warning, string.Format(format, args));

        public static void LogError(object message) => Write(LogType.Error, message);

        public static void LogError(object message, Object context) => Write(LogType.Error, message);

        public static void LogErrorFormat(string format, params object[] args) => Write(LogType.Error, string.Format(format, args));

        public static void LogException(Exception exception) => Write(LogType.Exception, exception);

        public static void LogException(Exception exception, Object context) => Write(LogType.Exception, exception);

        public static void Assert(bool condition)
        {
            if (!condition) Write(LogType.Assert, "Assertion failed");
        }

        public static void Assert(bool condition, object message)
        {
            if (!condition) Write(LogType.Assert, message);
        }

        static void Write(LogType type, object message)
        {
            string text;
            string stackTrace = string.Empty;
            if (message is Exception e)
            {
                text = $"{e.GetType().Name}: {e.Message}";
                stackTrace = e.ToString();
            }
            else
            {
                text = message?.ToString() ?? "Null";
            }
            string line = type == LogType.Log ? text : $"[{type}] {text}";
            lock (s_Lock)
            {
                var console = type == LogType.Log ? Console.Out : Console.Error;
                console.WriteLine(line);
                if (stackTrace.Length > 0) console.WriteLine(stackTrace);
                s_File?.WriteLine(line);
                if (stackTrace.Length > 0) s_File?.WriteLine(stackTrace);
                s_File?.Flush();
            }
            Application.RaiseLog(text, stackTrace, type);
        }

        internal static void OpenLogFile()
        {
            lock (s_Lock)
            {
                if (s_File != null) return;
                try
                {
                    var dir = Application.persistentDataPath;
                    var log = Path.Combine(dir, "Player.log");
                    if (System.IO.File.Exists(log))
                        System.IO.File.Copy(log, Path.Combine(dir, "Player-prev.log"), true);
                    s_File = new StreamWriter(new FileStream(log, FileMode.Create, FileAccess.Write, FileShare.ReadWrite));
                }
                catch (IOException)
                {
                    s_File = null;
                }
            }
        }

        internal static void CloseLogFile()
        {
            lock (s_Lock)
            {
                s_File?.Dispose();
                s_File = null;
            }
        }
    }
}
