/*
 * Describes a service fault as a data contract whose type, message, stack trace and target site
 * each sit in a private backing field behind a read-write serialized property.
 */
using System;
using System.Runtime.Serialization;

namespace Telsarel.Communication.Hosting {
	[DataContract]
	public class ServiceFault {
		/// <summary>
		/// On construction the type starts as Unknown and each string starts empty, so a new fault
		/// has no null members until a setter assigns one.
		/// </summary>
		private FaultType _Type = FaultType.Unknown;
		private string _Message = "";
		private string _StackTrace = "";
		private string _TargetSite = "";

		public ServiceFault() {
		}

		[DataMember]
		public FaultType Type {
			get { return _Type; }
			set { _Type = value; }
		}

		[DataMember]
		public String Message {
			get { return _Message; }
			set { _Message = value; }
		}

		[DataMember]
		public String StackTrace {
			get { return _StackTrace; }
			set { _StackTrace = value; }
		}

		[DataMember]
		public String TargetSite {
			get { return _TargetSite; }
			set { _TargetSite = value; }
		}
	}
}
