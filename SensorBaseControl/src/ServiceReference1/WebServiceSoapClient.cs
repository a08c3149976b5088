namespace SensorBaseControl.ServiceReference1 {
    
    
    /// <remarks/>
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public partial class WebServiceSoapClient : System.ServiceModel.ClientBase<SensorBaseControl.ServiceReference1.WebServiceSoap>, SensorBaseControl.ServiceReference1.WebServiceSoap {
        
        public WebServiceSoapClient() {
        }
        
        public WebServiceSoapClient(string endpointConfigurationName) : 
                base(endpointConfigurationName) {
        }
        
        public WebServiceSoapClient(string endpointConfigurationName, string remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public WebServiceSoapClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public WebServiceSoapClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }

        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        SensorBaseControl.ServiceReference1.AddUpdateRecordResponse SensorBaseControl.ServiceReference1.WebServiceSoap.AddUpdateRecord(SensorBaseControl.ServiceReference1.AddUpdateRecordRequest request) {
            return base.Channel.AddUpdateRecord(request);
        }
        
        public System.Guid AddUpdateRecord(DF.ServiceReference1.SystemType type, string firmware, long serial, System.Nullable<System.Guid> sessionID) {
            SensorBaseControl.ServiceReference1.AddUpdateRecordRequest inValue = new SensorBaseControl.ServiceReference1.AddUpdateRecordRequest();
            inValue.Body = new SensorBaseControl.ServiceReference1.AddUpdateRecordRequestBody();
            inValue.Body.type = type;
            inValue.Body.firmware = firmware;
            inValue.Body.serial = serial;
            inValue.Body.sessionID = sessionID;
            SensorBaseControl.ServiceReference1.AddUpdateRecordResponse retVal = ((SensorBaseControl.ServiceReference1.WebServiceSoap)(this)).AddUpdateRecord(inValue);
            return retVal.Body.AddUpdateRecordResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<SensorBaseControl.ServiceReference1.AddUpdateRecordResponse> SensorBaseControl.ServiceReference1.WebServiceSoap.AddUpdateRecordAsync(SensorBaseControl.ServiceReference1.AddUpdateRecordRequest request) {
            return base.Channel.AddUpdateRecordAsync(request);
        }
        
        public System.Threading.Tasks.Task<SensorBaseControl.ServiceReference1.AddUpdateRecordResponse> AddUpdateRecordAsync(DF.ServiceReference1.SystemType type, string firmware, long serial, System.Nullable<System.Guid> sessionID) {
            SensorBaseControl.ServiceReference1.AddUpdateRecordRequest inValue = new SensorBaseControl.ServiceReference1.AddUpdateRecordRequest();
            inValue.Body = new SensorBaseControl.ServiceReference1.AddUpdateRecordRequestBody();
            inValue.Body.type = type;
            inValue.Body.firmware = firmware;
            inValue.Body.serial = serial;
            inValue.Body.sessionID = sessionID;
            return ((SensorBaseControl.ServiceReference1.WebServiceSoap)(this)).AddUpdateRecordAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        SensorBaseControl.ServiceReference1.GetCurrentEMGworksVersionResponse SensorBaseControl.ServiceReference1.WebServiceSoap.GetCurrentEMGworksVersion(SensorBaseControl.ServiceReference1.GetCurrentEMGworksVersionRequest request) {
            return base.Channel.GetCurrentEMGworksVersion(request);
        }
        
        public string GetCurrentEMGworksVersion() {
            SensorBaseControl.ServiceReference1.GetCurrentEMGworksVersionRequest inValue = new SensorBaseControl.ServiceReference1.GetCurrentEMGworksVersionRequest();
            inValue.Body = new SensorBaseControl.ServiceReference1.GetCurrentEMGworksVersionRequestBody();
            SensorBaseControl.ServiceReference1.GetCurrentEMGworksVersionResponse retVal = ((SensorBaseControl.ServiceReference1.WebServiceSoap)(this)).GetCurrentEMGworksVersion(inValue);
            return retVal.Body.GetCurrentEMGworksVersionResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<SensorBaseControl.ServiceReference1.GetCurrentEMGworksVersionResponse> SensorBaseControl.ServiceReference1.WebServiceSoap.GetCurrentEMGworksVersionAsync(SensorBaseControl.ServiceReference1.GetCurrentEMGworksVersionRequest request) {
            return base.Channel.GetCurrentEMGworksVersionAsync(request);
        }
        
        public System.Threading.Tasks.Task<SensorBaseControl.ServiceReference1.GetCurrentEMGworksVersionResponse> GetCurrentEMGworksVersionAsync() {
            SensorBaseControl.ServiceReference1.GetCurrentEMGworksVersionRequest inValue = new SensorBaseControl.ServiceReference1.GetCurrentEMGworksVersionRequest();
            inValue.Body = new SensorBaseControl.ServiceReference1.GetCurrentEMGworksVersionRequestBody();
            return ((SensorBaseControl.ServiceReference1.WebServiceSoap)(this)).GetCurrentEMGworksVersionAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        SensorBaseControl.ServiceReference1.GetCurrentUpdateToolVersionResponse SensorBaseControl.ServiceReference1.WebServiceSoap.GetCurrentUpdateToolVersion(SensorBaseControl.ServiceReference1.GetCurrentUpdateToolVersionRequest request) {
            return base.Channel.GetCurrentUpdateToolVersion(request);
        }
        
        public string GetCurrentUpdateToolVersion() {
            SensorBaseControl.ServiceReference1.GetCurrentUpdateToolVersionRequest inValue = new SensorBaseControl.ServiceReference1.GetCurrentUpdateToolVersionRequest();
            inValue.Body = new SensorBaseControl.ServiceReference1.GetCurrentUpdateToolVersionRequestBody();
            SensorBaseControl.ServiceReference1.GetCurrentUpdateToolVersionResponse retVal = ((SensorBaseControl.ServiceReference1.WebServiceSoap)(this)).GetCurrentUpdateToolVersion(inValue);
            return retVal.Body.GetCurrentUpdateToolVersionResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<SensorBaseControl.ServiceReference1.GetCurrentUpdateToolVersionResponse> SensorBaseControl.ServiceReference1.WebServiceSoap.GetCurrentUpdateToolVersionAsync(SensorBaseControl.ServiceReference1.GetCurrentUpdateToolVersionRequest request) {
            return base.Channel.GetCurrentUpdateToolVersionAsync(request);
        }
        
        public System.Threading.Tasks.Task<SensorBaseControl.ServiceReference1.GetCurrentUpdateToolVersionResponse> GetCurrentUpdateToolVersionAsync() {
            SensorBaseControl.ServiceReference1.GetCurrentUpdateToolVersionRequest inValue = new SensorBaseControl.ServiceReference1.GetCurrentUpdateToolVersionRequest();
            inValue.Body = new SensorBaseControl.ServiceReference1.GetCurrentUpdateToolVersionRequestBody();
            return ((SensorBaseControl.ServiceReference1.WebServiceSoap)(this)).GetCurrentUpdateToolVersionAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        SensorBaseControl.ServiceReference1.GetCurrentTpmVersionResponse SensorBaseControl.ServiceReference1.WebServiceSoap.GetCurrentTpmVersion(SensorBaseControl.ServiceReference1.GetCurrentTpmVersionRequest request) {
            return base.Channel.GetCurrentTpmVersion(request);
        }
        
        public string GetCurrentTpmVersion() {
            SensorBaseControl.ServiceReference1.GetCurrentTpmVersionRequest inValue = new SensorBaseControl.ServiceReference1.GetCurrentTpmVersionRequest();
            inValue.Body = new SensorBaseControl.ServiceReference1.GetCurrentTpmVersionRequestBody();
            SensorBaseControl.ServiceReference1.GetCurrentTpmVersionResponse retVal = ((SensorBaseControl.ServiceReference1.WebServiceSoap)(this)).GetCurrentTpmVersion(inValue);
            return retVal.Body.GetCurrentTpmVersionResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<SensorBaseControl.ServiceReference1.GetCurrentTpmVersionResponse> SensorBaseControl.ServiceReference1.WebServiceSoap.GetCurrentTpmVersionAsync(SensorBaseControl.ServiceReference1.GetCurrentTpmVersionRequest request) {
            return base.Channel.GetCurrentTpmVersionAsync(request);
        }
        
        public System.Threading.Tasks.Task<SensorBaseControl.ServiceReference1.GetCurrentTpmVersionResponse> GetCurrentTpmVersionAsync() {
            SensorBaseControl.ServiceReference1.GetCurrentTpmVersionRequest inValue = new SensorBaseControl.ServiceReference1.GetCurrentTpmVersionRequest();
            inValue.Body = new SensorBaseControl.ServiceReference1.GetCurrentTpmVersionRequestBody();
            return ((SensorBaseControl.ServiceReference1.WebServiceSoap)(this)).GetCurrentTpmVersionAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        SensorBaseControl.ServiceReference1.GetCurrentBaseVersionResponse SensorBaseControl.ServiceReference1.WebServiceSoap.GetCurrentBaseVersion(SensorBaseControl.ServiceReference1.GetCurrentBaseVersionRequest request) {
            return base.Channel.GetCurrentBaseVersion(request);
        }
        
        public string GetCurrentBaseVersion() {
            SensorBaseControl.ServiceReference1.GetCurrentBaseVersionRequest inValue = new SensorBaseControl.ServiceReference1.GetCurrentBaseVersionRequest();
            inValue.Body = new SensorBaseControl.ServiceReference1.GetCurrentBaseVersionRequestBody();
            SensorBaseControl.ServiceReference1.GetCurrentBaseVersionResponse retVal = ((SensorBaseControl.ServiceReference1.WebServiceSoap)(this)).GetCurrentBaseVersion(inValue);
            return retVal.Body.GetCurrentBaseVersionResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<SensorBaseControl.ServiceReference1.GetCurrentBaseVersionResponse> SensorBaseControl.ServiceReference1.WebServiceSoap.GetCurrentBaseVersionAsync(SensorBaseControl.ServiceReference1.GetCurrentBaseVersionRequest request) {
            return base.Channel.GetCurrentBaseVersionAsync(request);
        }
        
        public System.Threading.Tasks.Task<SensorBaseControl.ServiceReference1.GetCurrentBaseVersionResponse> GetCurrentBaseVersionAsync() {
            SensorBaseControl.ServiceReference1.GetCurrentBaseVersionRequest inValue = new SensorBaseControl.ServiceReference1.GetCurrentBaseVersionRequest();
            inValue.Body = new SensorBaseControl.ServiceReference1.GetCurrentBaseVersionRequestBody();
            return ((SensorBaseControl.ServiceReference1.WebServiceSoap)(this)).GetCurrentBaseVersionAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        SensorBaseControl.ServiceReference1.ReportEW4UsageResponse SensorBaseControl.ServiceReference1.WebServiceSoap.ReportEW4Usage(SensorBaseControl.ServiceReference1.ReportEW4UsageRequest request) {
            return base.Channel.ReportEW4Usage(request);
        }
        
        public void ReportEW4Usage(int version, string data) {
            SensorBaseControl.ServiceReference1.ReportEW4UsageRequest inValue = new SensorBaseControl.ServiceReference1.ReportEW4UsageRequest();
            inValue.Body = new SensorBaseControl.ServiceReference1.ReportEW4UsageRequestBody();
            inValue.Body.version = version;
            inValue.Body.data = data;
            SensorBaseControl.ServiceReference1.ReportEW4UsageResponse retVal = ((SensorBaseControl.ServiceReference1.WebServiceSoap)(this)).ReportEW4Usage(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<SensorBaseControl.ServiceReference1.ReportEW4UsageResponse> SensorBaseControl.ServiceReference1.WebServiceSoap.ReportEW4UsageAsync(SensorBaseControl.ServiceReference1.ReportEW4UsageRequest request) {
            return base.Channel.ReportEW4UsageAsync(request);
        }
        
        public System.Threading.Tasks.Task<SensorBaseControl.ServiceReference1.ReportEW4UsageResponse> ReportEW4UsageAsync(int version, string data) {
            SensorBaseControl.ServiceReference1.ReportEW4UsageRequest inValue = new SensorBaseControl.ServiceReference1.ReportEW4UsageRequest();
            inValue.Body = new SensorBaseControl.ServiceReference1.ReportEW4UsageRequestBody();
            inValue.Body.version = version;
            inValue.Body.data = data;
            return ((SensorBaseControl.ServiceReference1.WebServiceSoap)(this)).ReportEW4UsageAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        SensorBaseControl.ServiceReference1.ReportSensorUsageResponse SensorBaseControl.ServiceReference1.WebServiceSoap.ReportSensorUsage(SensorBaseControl.ServiceReference1.ReportSensorUsageRequest request) {
            return base.Channel.ReportSensorUsage(request);
        }
        
        public void ReportSensorUsage(string baseID, SensorBaseControl.ServiceReference1.ArrayOfInt sid, SensorBaseControl.ServiceReference1.ArrayOfInt sensorNumber, SensorBaseControl.ServiceReference1.ArrayOfInt powerOnCount, SensorBaseControl.ServiceReference1.ArrayOfInt sensorUseTimeSeconds) {
            SensorBaseControl.ServiceReference1.ReportSensorUsageRequest inValue = new SensorBaseControl.ServiceReference1.ReportSensorUsageRequest();
            inValue.Body = new SensorBaseControl.ServiceReference1.ReportSensorUsageRequestBody();
            inValue.Body.baseID = baseID;
            inValue.Body.sid = sid;
            inValue.Body.sensorNumber = sensorNumber;
            inValue.Body.powerOnCount = powerOnCount;
            inValue.Body.sensorUseTimeSeconds = sensorUseTimeSeconds;
            SensorBaseControl.ServiceReference1.ReportSensorUsageResponse retVal = ((SensorBaseControl.ServiceReference1.WebServiceSoap)(this)).ReportSensorUsage(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<SensorBaseControl.ServiceReference1.ReportSensorUsageResponse> SensorBaseControl.ServiceReference1.WebServiceSoap.ReportSensorUsageAsync(SensorBaseControl.ServiceReference1.ReportSensorUsageRequest request) {
            return base.Channel.ReportSensorUsageAsync(request);
        }
        
        public System.Threading.Tasks.Task<SensorBaseControl.ServiceReference1.ReportSensorUsageResponse> ReportSensorUsageAsync(string baseID, SensorBaseControl.ServiceReference1.ArrayOfInt sid, SensorBaseControl.ServiceReference1.ArrayOfInt sensorNumber, SensorBaseControl.ServiceReference1.ArrayOfInt powerOnCount, SensorBaseControl.ServiceReference1.ArrayOfInt sensorUseTimeSeconds) {
            SensorBaseControl.ServiceReference1.ReportSensorUsageRequest inValue = new SensorBaseControl.ServiceReference1.ReportSensorUsageRequest();
            inValue.Body = new SensorBaseControl.ServiceReference1.ReportSensorUsageRequestBody();
            inValue.Body.baseID = baseID;
            inValue.Body.sid = sid;
            inValue.Body.sensorNumber = sensorNumber;
            inValue.Body.powerOnCount = powerOnCount;
            inValue.Body.sensorUseTimeSeconds = sensorUseTimeSeconds;
            return ((SensorBaseControl.ServiceReference1.WebServiceSoap)(this)).ReportSensorUsageAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        SensorBaseControl.ServiceReference1.GetCalibrationCodeResponse SensorBaseControl.ServiceReference1.WebServiceSoap.GetCalibrationCode(SensorBaseControl.ServiceReference1.GetCalibrationCodeRequest request) {
            return base.Channel.GetCalibrationCode(request);
        }
        
        public string GetCalibrationCode(int sid) {
            SensorBaseControl.ServiceReference1.GetCalibrationCodeRequest inValue = new SensorBaseControl.ServiceReference1.GetCalibrationCodeRequest();
            inValue.Body = new SensorBaseControl.ServiceReference1.GetCalibrationCodeRequestBody();
            inValue.Body.sid = sid;
            SensorBaseControl.ServiceReference1.GetCalibrationCodeResponse retVal = ((SensorBaseControl.ServiceReference1.WebServiceSoap)(this)).GetCalibrationCode(inValue);
            return retVal.Body.GetCalibrationCodeResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<SensorBaseControl.ServiceReference1.GetCalibrationCodeResponse> SensorBaseControl.ServiceReference1.WebServiceSoap.GetCalibrationCodeAsync(SensorBaseControl.ServiceReference1.GetCalibrationCodeRequest request) {
            return base.Channel.GetCalibrationCodeAsync(request);
        }
        
        public System.Threading.Tasks.Task<SensorBaseControl.ServiceReference1.GetCalibrationCodeResponse> GetCalibrationCodeAsync(int sid) {
            SensorBaseControl.ServiceReference1.GetCalibrationCodeRequest inValue = new SensorBaseControl.ServiceReference1.GetCalibrationCodeRequest();
            inValue.Body = new SensorBaseControl.ServiceReference1.GetCalibrationCodeRequestBody();
            inValue.Body.sid = sid;
            return ((SensorBaseControl.ServiceReference1.WebServiceSoap)(this)).GetCalibrationCodeAsync(inValue);
        }
    }
}
