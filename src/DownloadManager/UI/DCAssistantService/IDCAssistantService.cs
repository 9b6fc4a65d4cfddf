namespace DownloadManager.UI.DCAssistantService {
    
    /// <summary>
    /// The assistant service that runs tasks for the companion with administrator rights.
    /// </summary>
    [System.ServiceModel.ServiceContractAttribute(ConfigurationName="DownloadManager.UI.DCAssistantService.IDCAssistantService, DownloadManager")]
    public interface IDCAssistantService {
        
        [System.ServiceModel.OperationContractAttribute()]
        string RunasAdmin(string code);
        
        [System.ServiceModel.OperationContractAttribute()]
        int RunProcess(string fullPath, string args);
        
        [System.ServiceModel.OperationContractAttribute()]
        bool CopyFiles(string[] files, string src, string dest);
    }
}
