using System.Windows;
using NormeRex.ContextSensitiveHelper;

namespace CastHelpers
{
    /// <summary>Gets the application as the Manager's <see cref="App" />.</summary>
    internal static class ObjectCastHelperC
    {
        public static App Cast(Application application) => (App)application;
    }

    /// <summary>Tells the Print operation.</summary>
    internal static class ExtractorTryCast
    {
        public static PrintOperation TryCast(object item) => item as PrintOperation;
    }

    /// <summary>Tells the operations with a target folder.</summary>
    internal static class SafeCastHelperC
    {
        public static FolderActionViewModel TryCast(object item) => item as FolderActionViewModel;
    }

    /// <summary>Tells the Launch operation.</summary>
    internal static class SafeCastHelperB
    {
        public static LaunchOperation TryCast(object item) => item as LaunchOperation;
    }

    /// <summary>Tells the operations that launch a protocol.</summary>
    internal static class NamedPollItemTryCast
    {
        public static AssayProtocolViewModel TryCast(object item) => item as AssayProtocolViewModel;
    }

    /// <summary>The help of the Manager.</summary>
    internal static class HelpProvider
    {
        /// <summary>Gets the help of Folder Poll, the context the application injects at start.</summary>
        public static HelpContext FolderPollHelper => HelpContext.Instance;
    }
}
