namespace DF.ServiceReference1 {
    using System;
    
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(Namespace="http://data.evrelix.com/", ConfigurationName="ServiceReference1.WebServiceSoap")]
    public interface WebServiceSoap {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://data.evrelix.com/AddUpdateRecord", ReplyAction="*")]
        DF.ServiceReference1.AddUpdateRecordResponse AddUpdateRecord(DF.ServiceReference1.AddUpdateRecordRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://data.evrelix.com/AddUpdateRecord", ReplyAction="*")]
        System.Threading.Tasks.Task<DF.ServiceReference1.AddUpdateRecordResponse> AddUpdateRecordAsync(DF.ServiceReference1.AddUpdateRecordRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://data.evrelix.com/GetCurrentEMGworksVersion", ReplyAction="*")]
        DF.ServiceReference1.GetCurrentEMGworksVersionResponse GetCurrentEMGworksVersion(DF.ServiceReference1.GetCurrentEMGworksVersionRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://data.evrelix.com/GetCurrentEMGworksVersion", ReplyAction="*")]
        System.Threading.Tasks.Task<DF.ServiceReference1.GetCurrentEMGworksVersionResponse> GetCurrentEMGworksVersionAsync(DF.ServiceReference1.GetCurrentEMGworksVersionRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://data.evrelix.com/GetCurrentTpmVersion", ReplyAction="*")]
        DF.ServiceReference1.GetCurrentTpmVersionResponse GetCurrentTpmVersion(DF.ServiceReference1.GetCurrentTpmVersionRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://data.evrelix.com/GetCurrentTpmVersion", ReplyAction="*")]
        System.Threading.Tasks.Task<DF.ServiceReference1.GetCurrentTpmVersionResponse> GetCurrentTpmVersionAsync(DF.ServiceReference1.GetCurrentTpmVersionRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://data.evrelix.com/GetCurrentBaseVersion", ReplyAction="*")]
        DF.ServiceReference1.GetCurrentBaseVersionResponse GetCurrentBaseVersion(DF.ServiceReference1.GetCurrentBaseVersionRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://data.evrelix.com/GetCurrentBaseVersion", ReplyAction="*")]
        System.Threading.Tasks.Task<DF.ServiceReference1.GetCurrentBaseVersionResponse> GetCurrentBaseVersionAsync(DF.ServiceReference1.GetCurrentBaseVersionRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://data.evrelix.com/ReportEW4Usage", ReplyAction="*")]
        DF.ServiceReference1.ReportEW4UsageResponse ReportEW4Usage(DF.ServiceReference1.ReportEW4UsageRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://data.evrelix.com/ReportEW4Usage", ReplyAction="*")]
        System.Threading.Tasks.Task<DF.ServiceReference1.ReportEW4UsageResponse> ReportEW4UsageAsync(DF.ServiceReference1.ReportEW4UsageRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://data.evrelix.com/ReportSensorUsage", ReplyAction="*")]
        DF.ServiceReference1.ReportSensorUsageResponse ReportSensorUsage(DF.ServiceReference1.ReportSensorUsageRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://data.evrelix.com/ReportSensorUsage", ReplyAction="*")]
        System.Threading.Tasks.Task<DF.ServiceReference1.ReportSensorUsageResponse> ReportSensorUsageAsync(DF.ServiceReference1.ReportSensorUsageRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://data.evrelix.com/GetCalibrationCode", ReplyAction="*")]
        DF.ServiceReference1.GetCalibrationCodeResponse GetCalibrationCode(DF.ServiceReference1.GetCalibrationCodeRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://data.evrelix.com/GetCalibrationCode", ReplyAction="*")]
        System.Threading.Tasks.Task<DF.ServiceReference1.GetCalibrationCodeResponse> GetCalibrationCodeAsync(DF.ServiceReference1.GetCalibrationCodeRequest request);
    }
}
