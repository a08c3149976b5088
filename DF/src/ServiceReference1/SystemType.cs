using System.CodeDom.Compiler;
using System.Runtime.Serialization;

namespace DF.ServiceReference1
{
	[DataContract(Name = "SystemType", Namespace = "http://data.evrelix.com/")]
	[GeneratedCode("System.Runtime.Serialization", "4.0.0.0")]
	public enum SystemType : int
	{
		[EnumMember]
		Trigno,
		[EnumMember]
		EMGworks,
		[EnumMember]
		Sensor
	}
}
