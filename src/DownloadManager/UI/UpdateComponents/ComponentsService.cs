namespace DownloadManager.UI.UpdateComponents {
    
    /// <summary>
    /// The update server's SOAP contract.
    /// </summary>
    [System.ServiceModel.ServiceContractAttribute(Namespace="http://tempuri.org/", ConfigurationName="DownloadManager.UI.UpdateComponents.ComponentsServiceSoap, DownloadManager")]
    public interface ComponentsServiceSoap {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/GetComponentsInfoByProduct", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        ComponentsInfoResponse GetComponentsInfoByProduct(string product, ComponentsInfoRequest request);
    }
    
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://tempuri.org/")]
    public class ComponentsInfoResponse {
        
        [System.Xml.Serialization.XmlArrayAttribute(Order=0)]
        public ComponentInfo[] Components { get; set; }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=1)]
        public System.DateTime? ReleaseDateUtc { get; set; }
    }
    
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://tempuri.org/")]
    public class ComponentInfo {
        
        [System.Xml.Serialization.XmlElementAttribute(Order=0)]
        public string Version { get; set; }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=1)]
        public string Notes { get; set; }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=2)]
        public string DownloadUrl { get; set; }
    }
    
    public class ComponentsServiceSoapClient : System.ServiceModel.ClientBase<ComponentsServiceSoap>, ComponentsServiceSoap {
        
        public ComponentsServiceSoapClient() {
        }
        
        public ComponentsInfoResponse GetComponentsInfoByProduct(string product, ComponentsInfoRequest request) {
            return base.Channel.GetComponentsInfoByProduct(product, request);
        }
    }
}
