using log4net;
using NormeRex.Common;

namespace FolderPoll.Core
{
    /// <summary>
    /// The log of the polling service, beside the application log of NormeRex.Common.
    /// </summary>
    public static class ServiceLogger
    {
        /// <summary>Gets the service log.</summary>
        public static ILog Write { get; } = LogManager.GetLogger(Logger.Write.Logger.Repository.Name, nameof(ServiceLogger));
    }
}
