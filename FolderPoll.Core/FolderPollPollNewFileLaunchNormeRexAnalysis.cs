namespace FolderPoll.Core {
    using System.Xml.Serialization;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3928.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public class FolderPollPollNewFileLaunchNormeRexAnalysis {
        
        private string mAnalysisField;
        
        private string usernameField;
        
        private string passwordField;
        
        private bool autoProtocolFilenameField;
        
        private bool autoProtocolFilenameFieldSpecified;
        
        private string protocolsFolderField;
        
        private ProtocolNameExtractionMethod nameExtractionMethodField;
        
        private bool nameExtractionMethodFieldSpecified;
        
        private string nameExtractionRegExField;
        
        private string protocolFilePathField;
        
        private bool extractProtocolNameField;
        
        private bool extractProtocolNameFieldSpecified;
        
        private ExtractProtocolNameXPathMethod nameExtractionXPathMethodField;
        
        private bool nameExtractionXPathMethodFieldSpecified;
        
        private string nameExtractionXPathField;
        
        private bool exitField;
        
        private bool exitFieldSpecified;
        
        private bool interactiveField;
        
        private bool interactiveFieldSpecified;
        
        private string additionalParametersField;

        public FolderPollPollNewFileLaunchNormeRexAnalysis() {
        }

        [XmlAttribute()]
        public string MAnalysis {
            get {
                return this.mAnalysisField;
            }
            set {
                this.mAnalysisField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Username {
            get {
                return this.usernameField;
            }
            set {
                this.usernameField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Password {
            get {
                return this.passwordField;
            }
            set {
                this.passwordField = value;
            }
        }

        [XmlAttribute()]
        public bool AutoProtocolFilename {
            get {
                return this.autoProtocolFilenameField;
            }
            set {
                this.autoProtocolFilenameField = value;
            }
        }
        
        [XmlIgnore()]
        public bool AutoProtocolFilenameSpecified {
            get {
                return this.autoProtocolFilenameFieldSpecified;
            }
            set {
                this.autoProtocolFilenameFieldSpecified = value;
            }
        }
        
        [XmlAttribute()]
        public string ProtocolsFolder {
            get {
                return this.protocolsFolderField;
            }
            set {
                this.protocolsFolderField = value;
            }
        }
        
        [XmlAttribute()]
        public ProtocolNameExtractionMethod NameExtractionMethod {
            get {
                return this.nameExtractionMethodField;
            }
            set {
                this.nameExtractionMethodField = value;
            }
        }
        
        [XmlIgnore()]
        public bool NameExtractionMethodSpecified {
            get {
                return this.nameExtractionMethodFieldSpecified;
            }
            set {
                this.nameExtractionMethodFieldSpecified = value;
            }
        }
        
        [XmlAttribute()]
        public string NameExtractionRegEx {
            get {
                return this.nameExtractionRegExField;
            }
            set {
                this.nameExtractionRegExField = value;
            }
        }

        [XmlAttribute()]
        public string ProtocolFilePath {
            get {
                return this.protocolFilePathField;
            }
            set {
                this.protocolFilePathField = value;
            }
        }
        
        [XmlAttribute]
        public bool ExtractProtocolName {
            get {
                return this.extractProtocolNameField;
            }
            set {
                this.extractProtocolNameField = value;
            }
        }
        
        [XmlIgnore]
        public bool ExtractProtocolNameSpecified {
            get {
                return this.extractProtocolNameFieldSpecified;
            }
            set {
                this.extractProtocolNameFieldSpecified = value;
            }
        }
        
        [XmlAttribute]
        public ExtractProtocolNameXPathMethod NameExtractionXPathMethod {
            get {
                return this.nameExtractionXPathMethodField;
            }
            set {
                this.nameExtractionXPathMethodField = value;
            }
        }
        
        [XmlIgnore]
        public bool NameExtractionXPathMethodSpecified {
            get {
                return this.nameExtractionXPathMethodFieldSpecified;
            }
            set {
                this.nameExtractionXPathMethodFieldSpecified = value;
            }
        }
        
        [XmlAttribute]
        public string NameExtractionXPath {
            get {
                return this.nameExtractionXPathField;
            }
            set {
                this.nameExtractionXPathField = value;
            }
        }
        
        [XmlAttribute]
        public bool Exit {
            get {
                return this.exitField;
            }
            set {
                this.exitField = value;
            }
        }
        
        [XmlIgnore]
        public bool ExitSpecified {
            get {
                return this.exitFieldSpecified;
            }
            set {
                this.exitFieldSpecified = value;
            }
        }
        
        [XmlAttribute]
        public bool Interactive {
            get {
                return this.interactiveField;
            }
            set {
                this.interactiveField = value;
            }
        }
        
        [XmlIgnore]
        public bool InteractiveSpecified {
            get {
                return this.interactiveFieldSpecified;
            }
            set {
                this.interactiveFieldSpecified = value;
            }
        }
        
        [XmlAttribute]
        public string AdditionalParameters {
            get {
                return this.additionalParametersField;
            }
            set {
                this.additionalParametersField = value;
            }
        }
    }
}
