namespace DF.Properties {
    
    
    /// <summary>
    /// Application settings of the DF assembly. The web service that receives the sensor usage
    /// reports is looked for on this machine, and so is the host the map pings to tell whether it
    /// is online.
    /// </summary>
    internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase {
        
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));
        
        public static Settings Default {
            get {
                return defaultInstance;
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.SpecialSettingAttribute(global::System.Configuration.SpecialSetting.WebServiceUrl)]
        [global::System.Configuration.DefaultSettingValueAttribute("http://127.0.0.1:50080/ServicePortal/WebService.asmx")]
        public string DataFlowStuff_com_evrelix_data_WebService {
            get {
                return ((string)(this["DataFlowStuff_com_evrelix_data_WebService"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("127.0.0.1")]
        public string MapPingHost {
            get {
                return ((string)(this["MapPingHost"]));
            }
        }
    }
}
