/*
 * Declares classes that XmlSerializer fills from QDocRoot XML replies. GetSYSSettingResponse
 * descends through func, ownContent and system to reach the server name, port and SSL settings,
 * each kept as a string.
 */
using System;
using System.Xml;
using System.Xml.Serialization;
using System.Runtime.CompilerServices;

namespace QtsHttp.System.XmlResponse
{
    /// <summary>
    /// Deserialize the login respond
    /// </summary>
    [XmlRootAttribute("QDocRoot")]
    public class LoginResponse
    {
        public string isAdmin;
        public string authSid;
    }

	[XmlRootAttribute("QDocRoot")]
	public class GetSYSSettingResponse
	{
		[XmlElement("func")] public Func func;
	}
	
	public class Func
	{
		[XmlElement("ownContent")] public OwnContent ownContent;
	}
	
	public class OwnContent
	{
		[XmlElement("system")] public System system;
	}
	
	public class System
	{
		/// <summary>
		/// Fields without attributes bind to child elements with exactly the same case-sensitive
		/// name.
		/// </summary>
		public string serverName;
		public string port;
		public string SSL;
		public string SSLPort;
		public string SSLForce;
	}
}
