// Stand-in for Ninject 1.x: logger contract and the do-nothing logger.
using System;

namespace Ninject.Core.Logging
{
    /// <summary>Logger injected into members and constructor parameters of type ILogger.</summary>
    public interface ILogger
    {
        bool IsDebugEnabled { get; }
        void Debug(string format, params object[] args);
        void Debug(Exception ex, string format, params object[] args);
        void Info(string format, params object[] args);
        void Warn(string format, params object[] args);
        void Warn(Exception ex, string format, params object[] args);
        void Error(string format, params object[] args);
        void Error(Exception ex, string format, params object[] args);
    }

    /// <summary>Logger used when no logging module is loaded; discards everything.</summary>
    public class NullLogger : ILogger
    {
        internal static readonly NullLogger Instance = new NullLogger();

        public bool IsDebugEnabled { get { return false; } }
        public void Debug(string format, params object[] args) { }
        public void Debug(Exception ex, string format, params object[] args) { }
        public void Info(string format, params object[] args) { }
        public void Warn(string format, params object[] args) { }
        public void Warn(Exception ex, string format, params object[] args) { }
        public void Error(string format, params object[] args) { }
        public void Error(Exception ex, string format, params object[] args) { }
    }

    internal static class LogFormat
    {
        /// <summary>string.Format that never throws: text with stray braces is kept as is.</summary>
        public static string Apply(string format, object[] args)
        {
            if (format == null) return string.Empty;
            if (args == null || args.Length == 0) return format;
            try
            {
                return string.Format(format, args);
            }
            catch (FormatException)
            {
                return format + " [" + string.Join(", ", args) + "]";
            }
        }
    }
}
