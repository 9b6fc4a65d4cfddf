namespace DownloadManager.UI.UpdateComponents {
    using System.Xml.Serialization;

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.7.3056.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://tempuri.org/")]
    public class ComponentsInfoRequest : object, System.ComponentModel.INotifyPropertyChanged {
        
        private string platformField;
        
        private string ipField;
        
        private string partnerField;
        
        private string campaignField;
        
        private string machineIdField;
        
        private string currentVersionField;
        
        private string requiredVersionField;
        
        [System.Xml.Serialization.XmlElementAttribute(Order=0)]
        public string Platform {
            get {
                return this.platformField;
            }
            set {
                this.platformField = value;
                this.RaisePropertyChanged("Platform");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=1)]
        public string Ip {
            get {
                return this.ipField;
            }
            set {
                this.ipField = value;
                this.RaisePropertyChanged("Ip");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=2)]
        public string Partner {
            get {
                return this.partnerField;
            }
            set {
                this.partnerField = value;
                this.RaisePropertyChanged("Partner");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=3)]
        public string Campaign {
            get {
                return this.campaignField;
            }
            set {
                this.campaignField = value;
                this.RaisePropertyChanged("Campaign");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=4)]
        public string MachineId {
            get {
                return this.machineIdField;
            }
            set {
                this.machineIdField = value;
                this.RaisePropertyChanged("MachineId");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=5)]
        public string CurrentVersion {
            get {
                return this.currentVersionField;
            }
            set {
                this.currentVersionField = value;
                this.RaisePropertyChanged("CurrentVersion");
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=6)]
        public string RequiredVersion {
            get {
                return this.requiredVersionField;
            }
            set {
                this.requiredVersionField = value;
                this.RaisePropertyChanged("RequiredVersion");
            }
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        protected void RaisePropertyChanged(string propertyName) {
            System.ComponentModel.PropertyChangedEventHandler propertyChanged = this.PropertyChanged;
            if ((propertyChanged != null)) {
                propertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.7.3056.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://tempuri.org/")]
    public class SignZipInstallerResponse : object, System.ComponentModel.INotifyPropertyChanged {
        
        private byte[] contentField;
        
        [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary", Order=0)]
        public byte[] Content {
            get {
                return this.contentField;
            }
            set {
                this.contentField = value;
                this.RaisePropertyChanged("Content");
            }
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        protected void RaisePropertyChanged(string propertyName) {
            System.ComponentModel.PropertyChangedEventHandler propertyChanged = this.PropertyChanged;
            if ((propertyChanged != null)) {
                propertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
