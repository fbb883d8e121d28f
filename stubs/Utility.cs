// Stand-in for the instrument maker's framework (not available): property limits, the error log,
// API session, support helpers, exceptions and the root logger.
using System;
using System.Collections.Generic;
using System.IO;

namespace Keysight.ModularInstruments.Core.Utility
{
    /// <summary>
    /// An inclusive range of valid values of a property.
    /// </summary>
    public class PropertyLimits<T> where T : IComparable
    {
        /// <summary>Creates the limits.</summary>
        public PropertyLimits(T minimum, T maximum)
        {
            Minimum = minimum;
            Maximum = maximum;
        }

        /// <summary>Smallest valid value.</summary>
        public T Minimum { get; private set; }

        /// <summary>Largest valid value.</summary>
        public T Maximum { get; private set; }

        /// <summary>True when the value lies within the limits, both ends included.</summary>
        public bool IsValid(T value)
        {
            return value.CompareTo(Minimum) >= 0 && value.CompareTo(Maximum) <= 0;
        }

        /// <summary>
        /// Refuses a value outside the limits with an ArgumentOutOfRangeException, through the
        /// log when one is given.
        /// </summary>
        public void CheckValidity(T value, string propertyName, IErrorLog log)
        {
            if (IsValid(value))
            {
                return;
            }
            var error = new ArgumentOutOfRangeException(propertyName, value,
                string.Format("{0} must be within [{1}, {2}].", propertyName, Minimum, Maximum));
            if (log == null)
            {
                throw error;
            }
            log.ThrowException(error);
        }
    }

    /// <summary>
    /// The error log of a session or module.
    /// </summary>
    public interface IErrorLog
    {
        /// <summary>Adds an information entry.</summary>
        void AddInformation(string message);

        /// <summary>Adds an error.</summary>
        void AddError(Exception error);

        /// <summary>Adds an internal error.</summary>
        void AddInternalError(string message);

        /// <summary>Adds the error and throws it.</summary>
        void ThrowException(Exception error);
    }

    /// <summary>
    /// An error log that keeps its entries in memory.
    /// </summary>
    public class ErrorLog : IErrorLog
    {
        private readonly List<string> mEntries = new List<string>();

        /// <summary>The entries, oldest first.</summary>
        public IList<string> Entries
        {
            get { lock (mEntries) return mEntries.ToArray(); }
        }

        private void Add(string entry)
        {
            lock (mEntries) mEntries.Add(entry);
        }

        /// <inheritdoc/>
        public void AddInformation(string message)
        {
            Add("Information: " + message);
        }

        /// <inheritdoc/>
        public void AddError(Exception error)
        {
            Add("Error: " + error.Message);
        }

        /// <inheritdoc/>
        public void AddInternalError(string message)
        {
            Add("Internal error: " + message);
        }

        /// <inheritdoc/>
        public void ThrowException(Exception error)
        {
            AddError(error);
            throw error;
        }
    }

    /// <summary>
    /// A session opened through the API.
    /// </summary>
    public interface IApiSession
    {
        /// <summary>The session's error log.</summary>
        IErrorLog ErrorLog { get; }
    }

    /// <summary>
    /// A plain API session with an in-memory error log.
    /// </summary>
    public class ApiSession : IApiSession
    {
        private readonly IErrorLog mErrorLog = new ErrorLog();

        /// <inheritdoc/>
        public IErrorLog ErrorLog
        {
            get { return mErrorLog; }
        }
    }

    /// <summary>
    /// Support helpers.
    /// </summary>
    public static class Support
    {
        /// <summary>
        /// Creates the folder under the user's (or, when perUser is false, the common) application
        /// data (creating that too when the machine lacks it) and returns the full path of the
        /// file in it.
        /// </summary>
        public static string CreateDirectory(bool perUser, string folder, string file)
        {
            string root = Environment.GetFolderPath(perUser
                ? Environment.SpecialFolder.LocalApplicationData
                : Environment.SpecialFolder.CommonApplicationData, Environment.SpecialFolderOption.Create);
            string directory = Path.Combine(root, folder);
            Directory.CreateDirectory(directory);
            return Path.Combine(directory, file);
        }
    }

    /// <summary>An internal error of the driver.</summary>
    public class InternalApplicationException : Exception
    {
        /// <summary>Creates the exception.</summary>
        public InternalApplicationException(string message) : base(message)
        {
        }
    }

    /// <summary>An operation the instrument refused.</summary>
    public class OperationErrorException : Exception
    {
        /// <summary>Creates the exception.</summary>
        public OperationErrorException(string message) : base(message)
        {
        }
    }

    /// <summary>A property or operation that is not supported.</summary>
    public class PropertyNotSupportedException : Exception
    {
        /// <summary>Creates the exception.</summary>
        public PropertyNotSupportedException(string message) : base(message)
        {
        }
    }
}

namespace Keysight.ModularInstruments.Core.Utility.Log
{
    /// <summary>Severity of a log event.</summary>
    public enum LogLevel
    {
        /// <summary>Debug.</summary>
        Debug,
        /// <summary>Information.</summary>
        Info,
        /// <summary>Warning.</summary>
        Warn,
        /// <summary>Error.</summary>
        Error,
    }

    /// <summary>
    /// One log event.
    /// </summary>
    public class LoggingEvent
    {
        /// <summary>Creates an event; the message is formatted with the arguments when any are given.</summary>
        public LoggingEvent(LogLevel level, string format, params object[] args)
        {
            Level = level;
            Message = args == null || args.Length == 0 ? format : string.Format(format, args);
        }

        /// <summary>Severity.</summary>
        public LogLevel Level { get; private set; }

        /// <summary>Formatted message.</summary>
        public string Message { get; private set; }
    }

    /// <summary>
    /// A logger.
    /// </summary>
    public interface ILogger
    {
        /// <summary>True when events of the level are logged.</summary>
        bool IsLoggingEnabledFor(LogLevel level);

        /// <summary>Logs the event.</summary>
        void LogAppend(LoggingEvent loggingEvent);
    }

    /// <summary>
    /// A logger that keeps the events it is given.
    /// </summary>
    public class MemoryLogger : ILogger
    {
        private readonly List<LoggingEvent> mEvents = new List<LoggingEvent>();

        /// <summary>The events, oldest first.</summary>
        public IList<LoggingEvent> Events
        {
            get { lock (mEvents) return mEvents.ToArray(); }
        }

        /// <inheritdoc/>
        public bool IsLoggingEnabledFor(LogLevel level)
        {
            return true;
        }

        /// <inheritdoc/>
        public void LogAppend(LoggingEvent loggingEvent)
        {
            lock (mEvents) mEvents.Add(loggingEvent);
        }
    }

    /// <summary>
    /// Gives the root logger.
    /// </summary>
    public static class LogManager
    {
        private static readonly MemoryLogger mRootLogger = new MemoryLogger();

        /// <summary>The root logger.</summary>
        public static ILogger RootLogger
        {
            get { return mRootLogger; }
        }
    }
}
