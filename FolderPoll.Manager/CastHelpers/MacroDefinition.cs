/*
 * A key paired with its description, set once through the constructor. The setters are private, so
 * neither value can be changed from outside afterwards, and no change notification is raised.
 */
namespace CastHelpers {
    using FolderPoll.Manager.Annotations;
    using GalaSoft.MvvmLight;
    using System.Linq.Expressions;
    using FolderPoll.Core;
    using FolderPoll.Manager;
    using NormeRex.Common.Desktop;
    using NormeRex.PlugIns;
    using System.Media;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;


    /// <summary>
    /// Class that defines a macro "item". Used only for UI data binding.
    /// </summary>
    internal class MacroDefinition {
        private string key;
        private string description;

        /// <summary>
        /// Stores both arguments exactly as given, with no check, so a null key or description is
        /// kept as null.
        /// </summary>
        public MacroDefinition(string key, string description) {
            Key = key;
            Description = description;
        }
        
        /// <summary>
        /// Макрос/ключ.
        /// </summary>
        public string Key {
            get {
                return key;
            }
            private set {
                key = value;
            }
        }
        
        /// <summary>
        /// Описание макроса/ключа.
        /// </summary>
        public string Description {
            get {
                return description;
            }
            private set {
                description = value;
            }
        }
    }
}
