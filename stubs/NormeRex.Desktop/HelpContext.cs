// Stand-in for the maker's NormeRex.ContextSensitiveHelper: the help file of the application and the topics it shows.
using System;
using System.IO;
using System.Windows;

namespace NormeRex.ContextSensitiveHelper
{
    public class HelpContext
    {
        private Func<HelpContext> _factory;

        private HelpContext(string helpFile)
        {
            this.HelpFile = helpFile;
        }

        /// <summary>Gets the help context of the application.</summary>
        public static HelpContext Instance { get; } = new HelpContext(null);

        /// <summary>Gets the help file, resolved from the injected context.</summary>
        public string HelpFile { get; }

        /// <summary>Creates the factory of a help context for a help file, relative to the application folder.</summary>
        public static Func<HelpContext> FromFile(string helpFile)
        {
            return () => new HelpContext(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, helpFile));
        }

        /// <summary>Sets the context the application's help comes from.</summary>
        public void InjectContext(Func<HelpContext> factory)
        {
            _factory = factory;
        }

        /// <summary>Opens the help file of the injected context at the topic.</summary>
        public void ShowTopic(string topic, Window owner)
        {
            var helpFile = _factory?.Invoke().HelpFile;
            if (helpFile == null)
                return;

            if (string.IsNullOrEmpty(topic))
                System.Windows.Forms.Help.ShowHelp(null, helpFile);
            else
                System.Windows.Forms.Help.ShowHelp(null, helpFile, topic);
        }
    }
}
