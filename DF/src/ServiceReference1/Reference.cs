namespace DF.ServiceReference1 {
    using System.Runtime.Serialization;
    using System;
    
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://data.evrelix.com/")]
    public class AddUpdateRecordRequestBody : object {
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=0)]
        public DF.ServiceReference1.SystemType type;
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=1)]
        public string firmware;
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=2)]
        public long serial;

        [System.Runtime.Serialization.DataMemberAttribute(Order=3)]
        public System.Nullable<System.Guid> sessionID;

        public AddUpdateRecordRequestBody()
        {
        }

        public AddUpdateRecordRequestBody(DF.ServiceReference1.SystemType type, string firmware, long serial, System.Nullable<System.Guid> sessionID)
        {
            this.type = type;
            this.firmware = firmware;
            this.serial = serial;
            this.sessionID = sessionID;
        }
    }

    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://data.evrelix.com/")]
    public class ReportSensorUsageRequestBody : object {
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=0)]
        public string baseID;
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=1)]
        public DF.ServiceReference1.ArrayOfInt sid;
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=2)]
        public DF.ServiceReference1.ArrayOfInt sensorNumber;
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=3)]
        public DF.ServiceReference1.ArrayOfInt powerOnCount;
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=4)]
        public DF.ServiceReference1.ArrayOfInt sensorUseTimeSeconds;

        public ReportSensorUsageRequestBody()
        {
        }

        public ReportSensorUsageRequestBody(string baseID, DF.ServiceReference1.ArrayOfInt sid, DF.ServiceReference1.ArrayOfInt sensorNumber, DF.ServiceReference1.ArrayOfInt powerOnCount, DF.ServiceReference1.ArrayOfInt sensorUseTimeSeconds)
        {
            this.baseID = baseID;
            this.sid = sid;
            this.sensorNumber = sensorNumber;
            this.powerOnCount = powerOnCount;
            this.sensorUseTimeSeconds = sensorUseTimeSeconds;
        }
    }
}
