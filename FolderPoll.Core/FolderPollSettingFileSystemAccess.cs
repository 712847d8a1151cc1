namespace FolderPoll.Core {
    using System.Xml.Serialization;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3928.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public class FolderPollSettingFileSystemAccess {
        
        private FolderPollSettingFileSystemAccessRight rightField;
        
        private FolderPollSettingFileSystemAccessPermission permissionField;
        
        private string identityField;
        
        public FolderPollSettingFileSystemAccess() {
        }
        
        [XmlAttribute()]
        public FolderPollSettingFileSystemAccessRight Right {
            get {
                return this.rightField;
            }
            set {
                this.rightField = value;
            }
        }
        
        [XmlAttribute()]
        public FolderPollSettingFileSystemAccessPermission Permission {
            get {
                return this.permissionField;
            }
            set {
                this.permissionField = value;
            }
        }
        
        [XmlAttribute()]
        public string Identity {
            get {
                return this.identityField;
            }
            set {
                this.identityField = value;
            }
        }
    }
}
