namespace DownloadManager.UI.DCAssistantService {
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public class DCAssistantServiceClient : System.ServiceModel.ClientBase<IDCAssistantService>, IDCAssistantService {
        
        public DCAssistantServiceClient() {
        }
        
        public DCAssistantServiceClient(string endpointConfigurationName) : 
                base(endpointConfigurationName) {
        }
        
        public DCAssistantServiceClient(string endpointConfigurationName, string remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public DCAssistantServiceClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public DCAssistantServiceClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
        
        public string RunasAdmin(string code) {
            return base.Channel.RunasAdmin(code);
        }
        
        public int RunProcess(string fullPath, string args) {
            return base.Channel.RunProcess(fullPath, args);
        }
        
        public bool CopyFiles(string[] files, string src, string dest) {
            return base.Channel.CopyFiles(files, src, dest);
        }
    }
}
