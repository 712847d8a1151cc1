// Stand-in for the maker's NormeRex.Common loggers (Logger, EventLogger): each hands on to a log4net ILog.
using System.Reflection;
using log4net;
using log4net.Config;

namespace NormeRex.Common
{
    /// <summary>Gets the loggers, reading the log4net section of the program's configuration first.</summary>
    internal static class LogSource
    {
        static LogSource()
        {
            var repository = LogManager.GetRepository(Assembly.GetEntryAssembly() ?? typeof(LogSource).Assembly);
            if (!repository.Configured)
            {
                XmlConfigurator.Configure(repository);
            }
        }

        public static ILog Get(System.Type type) => LogManager.GetLogger(type);
    }

    /// <summary>The application log.</summary>
    public static class Logger
    {
        /// <summary>Gets the application log.</summary>
        public static ILog Write { get; } = LogSource.Get(typeof(Logger));
    }

    /// <summary>The event log.</summary>
    public static class EventLogger
    {
        /// <summary>Gets the event log.</summary>
        public static ILog Write { get; } = LogSource.Get(typeof(EventLogger));
    }
}
