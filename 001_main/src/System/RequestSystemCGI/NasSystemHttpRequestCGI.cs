
/*
 * Format strings for NAS system CGI URLs and login bodies, filled with `String.Format` using the
 * `HOSTNAME_PORT` prefix.
 */
namespace QtsHttp.System.RequestSystemCGI
{
	/// <summary>
	/// Has no access modifier, so it is internal to its assembly.
	/// </summary>
	class NasSystemHttpRequestCGI
	{
		public string POST_STRING = "POST";
		public string HOSTNAME_PORT = "{0}{1}:{2}";
		public string SYS_REQUEST_CGI = "cgi-bin/sys/sysRequest.cgi?";

		#region Login / Logout CGI

        public string POST_AUTHLOGIN = "{0}/cgi-bin/authLogin.cgi";
		public string AUTH_DATA = "user={0}&pwd={1}&admin=1";
        public string POST_GET_AUTHLOGOUT = "{0}/cgi-bin/authLogout.cgi?logout=1&count={1}&sid={2}";

		#endregion
		#region System CGI

		/// <summary>
		/// {1} takes `SYS_REQUEST_CGI`, whose trailing "?" puts "subfunc=" straight into the query.
		/// </summary>
		public string GET_SYSTEM_SETTING = "{0}/{1}subfunc=sys_setting&sid={2}";

		#endregion
		#region Enable File Station CGI

		/// <summary>
		/// The path is written out in full, so only the prefix and sid are filled in.
		/// </summary>
		public string GET_ENABLE_FILE_STATION = "{0}/cgi-bin/application/appRequest.cgi?subfunc=web_file_mgmt&apply=1&sid={1}&chk_Webfs=1&chk_LogoWebfs=1";

		#endregion
	}

}
