/*
 * The System-side counterpart of `RequestCTX`: a plain get/set carrier for one system request's
 * operation, connection details, credentials, parameter dictionaries, timeout, extra data and
 * cancellation source. It has no key constants, progress callbacks, download flag or upload
 * stream. No property is validated or initialised, so each stays null, false or zero until
 * assigned.
 */
using System;
using System.Collections.Generic;
using QtsHttp.System;
using System.Threading;

namespace QtsHttp.FileStationNasSystem.RequestCTX
{
	public class SysRequestCTX
	{
		/// <summary>
		/// The type is named in full so that the callback resolves to the `AsyncResponseCallback`
		/// in `QtsHttp.System`.
		/// </summary>
		public QtsHttp.System.AsyncResponseCallback HttpSYSResponseCallback;

		private QTSHTTPOperationSys Operation_;

		public QTSHTTPOperationSys Operation
		{
			get { return Operation_; }
			set { Operation_ = value; }
		}

		private bool IsAsync_;

		public bool IsAsync
		{
			get { return IsAsync_; }
			set { IsAsync_ = value; }
		}

		private String HostName_;

		public String HostName
		{
			get { return HostName_; }
			set { HostName_ = value; }
		}

		private String UserName_;

		public String UserName
		{
			get { return UserName_; }
			set { UserName_ = value; }
		}

		private String Password_;

		public String Password
		{
			get { return Password_; }
			set { Password_ = value; }
		}

		private Int64 PortNum_;

		public Int64 PortNum
		{
			get { return PortNum_; }
			set { PortNum_ = value; }
		}

		private Boolean IsSecureConn_;

		public Boolean IsSecureConn
		{
			get { return IsSecureConn_; }
			set { IsSecureConn_ = value; }
		}

		/// <summary>
		/// As in `RequestCTX`, this property hands back the caller's own dictionary instance, with
		/// string values here and `UInt64` values in `RequestParam1`.
		/// </summary>
		private Dictionary<String, String> RequestParam_;

		public Dictionary<String, String> RequestParam
		{
			get { return RequestParam_; }
			set { RequestParam_ = value; }
		}

		private Dictionary<String, UInt64> RequestParam1_;

		public Dictionary<String, UInt64> RequestParam1
		{
			get { return RequestParam1_; }
			set { RequestParam1_ = value; }
		}

		private String RequestAgentName_;

		public String RequestAgentName
		{
			get { return RequestAgentName_; }
			set { RequestAgentName_ = value; }
		}

		private Int32 TimeOutMilliseconds_;

		public Int32 TimeOutMilliseconds
		{
			get { return TimeOutMilliseconds_; }
			set { TimeOutMilliseconds_ = value; }
		}

		private Object ObjExtData_;

		public Object ObjExtData
		{
			get { return ObjExtData_; }
			set { ObjExtData_ = value; }
		}
		/// <summary>
		/// Holds a `CancellationTokenSource`, not a token.
		/// </summary>
		private CancellationTokenSource cancellationToken_;

		public CancellationTokenSource cancellationToken
		{
			get { return cancellationToken_; }
			set { cancellationToken_ = value; }
		}
	}
}
