namespace FolderPoll.Core {
    using System.Xml.Serialization;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3928.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public class FolderPollSetting {
        
        private FolderPollSettingFileSystemAccess[] fileSystemAccessField;
        
        private string idField;
        
        public FolderPollSetting() {
        }
        
        [XmlElement(ElementName="FileSystemAccess")]
        public FolderPollSettingFileSystemAccess[] FileSystemAccess {
            get {
                return this.fileSystemAccessField;
            }
            set {
                this.fileSystemAccessField = value;
            }
        }
        
        [XmlAttribute()]
        public string ID {
            get {
                return this.idField;
            }
            set {
                this.idField = value;
            }
        }
    }
}
