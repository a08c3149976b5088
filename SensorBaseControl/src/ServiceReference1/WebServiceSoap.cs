namespace SensorBaseControl.ServiceReference1 {
    
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(Namespace="http://data.evrelix.com/", ConfigurationName="ServiceReference1.WebServiceSoap")]
    public interface WebServiceSoap {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://data.evrelix.com/AddUpdateRecord", ReplyAction="*")]
        SensorBaseControl.ServiceReference1.AddUpdateRecordResponse AddUpdateRecord(SensorBaseControl.ServiceReference1.AddUpdateRecordRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://data.evrelix.com/AddUpdateRecord", ReplyAction="*")]
        System.Threading.Tasks.Task<SensorBaseControl.ServiceReference1.AddUpdateRecordResponse> AddUpdateRecordAsync(SensorBaseControl.ServiceReference1.AddUpdateRecordRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://data.evrelix.com/GetCurrentEMGworksVersion", ReplyAction="*")]
        SensorBaseControl.ServiceReference1.GetCurrentEMGworksVersionResponse GetCurrentEMGworksVersion(SensorBaseControl.ServiceReference1.GetCurrentEMGworksVersionRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://data.evrelix.com/GetCurrentEMGworksVersion", ReplyAction="*")]
        System.Threading.Tasks.Task<SensorBaseControl.ServiceReference1.GetCurrentEMGworksVersionResponse> GetCurrentEMGworksVersionAsync(SensorBaseControl.ServiceReference1.GetCurrentEMGworksVersionRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://data.evrelix.com/GetCurrentUpdateToolVersion", ReplyAction="*")]
        SensorBaseControl.ServiceReference1.GetCurrentUpdateToolVersionResponse GetCurrentUpdateToolVersion(SensorBaseControl.ServiceReference1.GetCurrentUpdateToolVersionRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://data.evrelix.com/GetCurrentUpdateToolVersion", ReplyAction="*")]
        System.Threading.Tasks.Task<SensorBaseControl.ServiceReference1.GetCurrentUpdateToolVersionResponse> GetCurrentUpdateToolVersionAsync(SensorBaseControl.ServiceReference1.GetCurrentUpdateToolVersionRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://data.evrelix.com/GetCurrentTpmVersion", ReplyAction="*")]
        SensorBaseControl.ServiceReference1.GetCurrentTpmVersionResponse GetCurrentTpmVersion(SensorBaseControl.ServiceReference1.GetCurrentTpmVersionRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://data.evrelix.com/GetCurrentTpmVersion", ReplyAction="*")]
        System.Threading.Tasks.Task<SensorBaseControl.ServiceReference1.GetCurrentTpmVersionResponse> GetCurrentTpmVersionAsync(SensorBaseControl.ServiceReference1.GetCurrentTpmVersionRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://data.evrelix.com/GetCurrentBaseVersion", ReplyAction="*")]
        SensorBaseControl.ServiceReference1.GetCurrentBaseVersionResponse GetCurrentBaseVersion(SensorBaseControl.ServiceReference1.GetCurrentBaseVersionRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://data.evrelix.com/GetCurrentBaseVersion", ReplyAction="*")]
        System.Threading.Tasks.Task<SensorBaseControl.ServiceReference1.GetCurrentBaseVersionResponse> GetCurrentBaseVersionAsync(SensorBaseControl.ServiceReference1.GetCurrentBaseVersionRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://data.evrelix.com/ReportEW4Usage", ReplyAction="*")]
        SensorBaseControl.ServiceReference1.ReportEW4UsageResponse ReportEW4Usage(SensorBaseControl.ServiceReference1.ReportEW4UsageRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://data.evrelix.com/ReportEW4Usage", ReplyAction="*")]
        System.Threading.Tasks.Task<SensorBaseControl.ServiceReference1.ReportEW4UsageResponse> ReportEW4UsageAsync(SensorBaseControl.ServiceReference1.ReportEW4UsageRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://data.evrelix.com/ReportSensorUsage", ReplyAction="*")]
        SensorBaseControl.ServiceReference1.ReportSensorUsageResponse ReportSensorUsage(SensorBaseControl.ServiceReference1.ReportSensorUsageRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://data.evrelix.com/ReportSensorUsage", ReplyAction="*")]
        System.Threading.Tasks.Task<SensorBaseControl.ServiceReference1.ReportSensorUsageResponse> ReportSensorUsageAsync(SensorBaseControl.ServiceReference1.ReportSensorUsageRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://data.evrelix.com/GetCalibrationCode", ReplyAction="*")]
        SensorBaseControl.ServiceReference1.GetCalibrationCodeResponse GetCalibrationCode(SensorBaseControl.ServiceReference1.GetCalibrationCodeRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://data.evrelix.com/GetCalibrationCode", ReplyAction="*")]
        System.Threading.Tasks.Task<SensorBaseControl.ServiceReference1.GetCalibrationCodeResponse> GetCalibrationCodeAsync(SensorBaseControl.ServiceReference1.GetCalibrationCodeRequest request);
    }
}
