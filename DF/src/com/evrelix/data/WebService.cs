namespace DF.com.evrelix.data {
    using System.Diagnostics;
    using System.Web.Services;
    using System.ComponentModel;
    using System.Web.Services.Protocols;
    using System;
    using System.Xml.Serialization;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.7.3056.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Web.Services.WebServiceBindingAttribute(Name="WebServiceSoap", Namespace="http://data.evrelix.com/")]
    public partial class WebService : System.Web.Services.Protocols.SoapHttpClientProtocol {
        
        private System.Threading.SendOrPostCallback AddUpdateRecordOperationCompleted;
        
        private System.Threading.SendOrPostCallback ReportEW4UsageOperationCompleted;
        
        private System.Threading.SendOrPostCallback ReportSensorUsageOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetCalibrationCodeOperationCompleted;
        
        private bool useDefaultCredentialsSetExplicitly;
        
        public WebService() {
            this.Url = global::DF.Properties.Settings.Default.DataFlowStuff_com_evrelix_data_WebService;
            if ((this.IsLocalFileSystemWebService(this.Url) == true)) {
                this.UseDefaultCredentials = true;
                this.useDefaultCredentialsSetExplicitly = false;
            }
            else {
                this.useDefaultCredentialsSetExplicitly = true;
            }
        }

        public new string Url {
            get {
                return base.Url;
            }
            set {
                if ((((this.IsLocalFileSystemWebService(base.Url) == true) 
                            && (this.useDefaultCredentialsSetExplicitly == false)) 
                            && (this.IsLocalFileSystemWebService(value) == false))) {
                    base.UseDefaultCredentials = false;
                }
                base.Url = value;
            }
        }
        
        public new bool UseDefaultCredentials {
            get {
                return base.UseDefaultCredentials;
            }
            set {
                base.UseDefaultCredentials = value;
                this.useDefaultCredentialsSetExplicitly = true;
            }
        }
        
        public event AddUpdateRecordCompletedEventHandler AddUpdateRecordCompleted;
        
        public event ReportEW4UsageCompletedEventHandler ReportEW4UsageCompleted;
        
        public event ReportSensorUsageCompletedEventHandler ReportSensorUsageCompleted;
        
        public event GetCalibrationCodeCompletedEventHandler GetCalibrationCodeCompleted;
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://data.evrelix.com/AddUpdateRecord", RequestNamespace="http://data.evrelix.com/", ResponseNamespace="http://data.evrelix.com/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public System.Guid AddUpdateRecord(SystemType type, string firmware, long serial, [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)] System.Nullable<System.Guid> sessionID) {
            object[] results = this.Invoke("AddUpdateRecord", new object[] {
                        type,
                        firmware,
                        serial,
                        sessionID});
            return ((System.Guid)(results[0]));
        }
        
        public void AddUpdateRecordAsync(SystemType type, string firmware, long serial, System.Nullable<System.Guid> sessionID) {
            this.AddUpdateRecordAsync(type, firmware, serial, sessionID, null);
        }
        
        public void AddUpdateRecordAsync(SystemType type, string firmware, long serial, System.Nullable<System.Guid> sessionID, object userState) {
            if ((this.AddUpdateRecordOperationCompleted == null)) {
                this.AddUpdateRecordOperationCompleted = new System.Threading.SendOrPostCallback(this.OnAddUpdateRecordOperationCompleted);
            }
            this.InvokeAsync("AddUpdateRecord", new object[] {
                        type,
                        firmware,
                        serial,
                        sessionID}, this.AddUpdateRecordOperationCompleted, userState);
        }
        
        private void OnAddUpdateRecordOperationCompleted(object arg) {
            if ((this.AddUpdateRecordCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.AddUpdateRecordCompleted(this, new AddUpdateRecordCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://data.evrelix.com/ReportEW4Usage", RequestNamespace="http://data.evrelix.com/", ResponseNamespace="http://data.evrelix.com/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public void ReportEW4Usage(int version, string data) {
            this.Invoke("ReportEW4Usage", new object[] {
                        version,
                        data});
        }
        
        public void ReportEW4UsageAsync(int version, string data) {
            this.ReportEW4UsageAsync(version, data, null);
        }
        
        public void ReportEW4UsageAsync(int version, string data, object userState) {
            if ((this.ReportEW4UsageOperationCompleted == null)) {
                this.ReportEW4UsageOperationCompleted = new System.Threading.SendOrPostCallback(this.OnReportEW4UsageOperationCompleted);
            }
            this.InvokeAsync("ReportEW4Usage", new object[] {
                        version,
                        data}, this.ReportEW4UsageOperationCompleted, userState);
        }
        
        private void OnReportEW4UsageOperationCompleted(object arg) {
            if ((this.ReportEW4UsageCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.ReportEW4UsageCompleted(this, new System.ComponentModel.AsyncCompletedEventArgs(invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://data.evrelix.com/ReportSensorUsage", RequestNamespace="http://data.evrelix.com/", ResponseNamespace="http://data.evrelix.com/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public void ReportSensorUsage(string baseID, int[] sid, int[] sensorNumber, int[] powerOnCount, int[] sensorUseTimeSeconds) {
            this.Invoke("ReportSensorUsage", new object[] {
                        baseID,
                        sid,
                        sensorNumber,
                        powerOnCount,
                        sensorUseTimeSeconds});
        }
        
        public void ReportSensorUsageAsync(string baseID, int[] sid, int[] sensorNumber, int[] powerOnCount, int[] sensorUseTimeSeconds) {
            this.ReportSensorUsageAsync(baseID, sid, sensorNumber, powerOnCount, sensorUseTimeSeconds, null);
        }
        
        public void ReportSensorUsageAsync(string baseID, int[] sid, int[] sensorNumber, int[] powerOnCount, int[] sensorUseTimeSeconds, object userState) {
            if ((this.ReportSensorUsageOperationCompleted == null)) {
                this.ReportSensorUsageOperationCompleted = new System.Threading.SendOrPostCallback(this.OnReportSensorUsageOperationCompleted);
            }
            this.InvokeAsync("ReportSensorUsage", new object[] {
                        baseID,
                        sid,
                        sensorNumber,
                        powerOnCount,
                        sensorUseTimeSeconds}, this.ReportSensorUsageOperationCompleted, userState);
        }
        
        private void OnReportSensorUsageOperationCompleted(object arg) {
            if ((this.ReportSensorUsageCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.ReportSensorUsageCompleted(this, new System.ComponentModel.AsyncCompletedEventArgs(invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://data.evrelix.com/GetCalibrationCode", RequestNamespace="http://data.evrelix.com/", ResponseNamespace="http://data.evrelix.com/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string GetCalibrationCode(int sid) {
            object[] results = this.Invoke("GetCalibrationCode", new object[] {
                        sid});
            return ((string)(results[0]));
        }
        
        public void GetCalibrationCodeAsync(int sid) {
            this.GetCalibrationCodeAsync(sid, null);
        }
        
        public void GetCalibrationCodeAsync(int sid, object userState) {
            if ((this.GetCalibrationCodeOperationCompleted == null)) {
                this.GetCalibrationCodeOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGetCalibrationCodeOperationCompleted);
            }
            this.InvokeAsync("GetCalibrationCode", new object[] {
                        sid}, this.GetCalibrationCodeOperationCompleted, userState);
        }
        
        private void OnGetCalibrationCodeOperationCompleted(object arg) {
            if ((this.GetCalibrationCodeCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.GetCalibrationCodeCompleted(this, new GetCalibrationCodeCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        public new void CancelAsync(object userState) {
            base.CancelAsync(userState);
        }
        
        private bool IsLocalFileSystemWebService(string url) {
            if (((url == null) 
                        || (url == string.Empty))) {
                return false;
            }
            System.Uri wsUri = new System.Uri(url);
            if (((wsUri.Port >= 1024) 
                        && (string.Compare(wsUri.Host, "localHost", System.StringComparison.OrdinalIgnoreCase) == 0))) {
                return true;
            }
            return false;
        }
    }
}
