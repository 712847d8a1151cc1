using NormeRex.ContextSensitiveHelper;

namespace CastHelpers
{
    /// <summary>The help of the Manager.</summary>
    internal static class HelpProvider
    {
        /// <summary>Gets the help of Folder Poll, the context the application injects at start.</summary>
        public static HelpContext FolderPollHelper => HelpContext.Instance;
    }
}
