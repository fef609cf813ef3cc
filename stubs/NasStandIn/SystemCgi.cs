// Stand-in for the QNAP-style NAS: the NAS System answers (authLogin.cgi, authLogout.cgi,
// sys/sysRequest.cgi sys_setting, application/appRequest.cgi web_file_mgmt), from its own settings.
using System.Security;

namespace NasStandIn
{
	public partial class NasServer
	{
		/// <summary>True once web_file_mgmt has switched File Station on.</summary>
		public bool FileStationEnabled;

		[Handles("/cgi-bin/authLogin.cgi")]
		void AuthLogin(NasCall call)
		{
			if (call["user"] == null)
			{
				// no credentials: the firmware version query
				call.Xml("<firmware><version>" + SecurityElement.Escape(FirmwareVersion) + "</version></firmware>");
				return;
			}
			string sid = LoginSid(call);
			if (sid == null)
			{
				// a refused login is not a QDocRoot answer: the client reads it as an authorization failure
				call.ContentType = "text/xml";
				call.Text("<authFailed><authPassed>0</authPassed></authFailed>");
				return;
			}
			call.Xml("<authPassed><![CDATA[1]]></authPassed><isAdmin><![CDATA[1]]></isAdmin><authSid><![CDATA[" + sid + "]]></authSid>");
		}

		[Handles("/cgi-bin/authLogout.cgi")]
		void AuthLogout(NasCall call)
		{
			Sessions.TryRemove(call["sid"] ?? "", out _);
			call.Xml("<authPassed><![CDATA[0]]></authPassed>");
		}

		[Handles("/cgi-bin/sys/sysRequest.cgi")]
		void SysRequest(NasCall call)
		{
			if (!IsSession(call["sid"]))
			{
				call.Xml("<authPassed><![CDATA[0]]></authPassed>");
				return;
			}
			call.Xml("<func><ownContent><system>"
				+ "<serverName><![CDATA[" + ServerName + "]]></serverName>"
				+ "<port><![CDATA[" + Port + "]]></port>"
				+ "<SSL><![CDATA[0]]></SSL>"
				+ "<SSLPort><![CDATA[" + SslPort + "]]></SSLPort>"
				+ "<SSLForce><![CDATA[0]]></SSLForce>"
				+ "</system></ownContent></func>");
		}

		[Handles("/cgi-bin/application/appRequest.cgi")]
		void AppRequest(NasCall call)
		{
			if (!IsSession(call["sid"]))
			{
				call.Xml("<authPassed><![CDATA[0]]></authPassed>");
				return;
			}
			FileStationEnabled = call["chk_Webfs"] == "1";
			call.Xml("<result><![CDATA[0]]></result>");
		}
	}
}
