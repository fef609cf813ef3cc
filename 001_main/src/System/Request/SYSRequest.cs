namespace QtsHttp.System.Request
{
    using Comm.QnException;
    using FileStationNasSystem.RequestCTX;
    using RequestBase;
    using RequestSystemCGI;
    using global::System;
    using global::System.Collections.Generic;
    using global::System.Diagnostics;
    using global::System.IO;
    using global::System.Text;
    using global::System.Threading;
    using global::System.Threading.Tasks;
    using global::System.Xml.Serialization;
    using static TransBridge.HttpSocketComponent;
    using XmlResponse;

    /// <summary>
    /// 使用 API Sys Domain
    /// </summary>
    public class SYSRequest : SYSRequestBase
    {
        #region Constructor. 建構子

        /// <summary>
        /// SYSRequest 建構子
        /// </summary>
        public SYSRequest()
        {
            // Starts with an Unknown operation, empty strings, zero port and timeout, empty
            // parameter maps and no response callback. Calling Execute with no further setup
            // therefore falls to the invalid-parameter branch and sends nothing.
            this.Operation = QTSHTTPOperationSys.Unknown;
            this.IsAsync = false;
            this.HostName = string.Empty;
            this.UserName = string.Empty;
            this.Password = string.Empty;
            this.PortNum = 0;
            this.IsSecureConn = false;
            this.RequestParam = new Dictionary<string, string>();
            this.RequestParam1 = new Dictionary<string, ulong>();
            this.RequestAgentName = string.Empty;
            this.TimeOutMilliseconds = 0;
            this.ExtData = null;
            this.HttpSYSResponseCallback = null;

            // All sends below go through QtsWebSocket, so it receives the agent name, timeout,
            // cancellation source and async flag that were just set on this object.
            QtsWebSocket.SendAgentName = this.RequestAgentName;
            QtsWebSocket.SendTimeoutMillSec = this.TimeOutMilliseconds;
            QtsWebSocket.RequestCancel = this.SYSCancellation;
            QtsWebSocket.IsAsync = this.IsAsync;
        }

        /// <summary>
        /// SYSRequest 建構子
        /// </summary>
        /// <param name="requestCTX">Http Source Port request data</param>
        public SYSRequest(SysRequestCTX requestCTX)
        {
            // Connection settings come straight from the context. Login reads the user name and
            // password from RequestParam["username"] and RequestParam["password"], not from these
            // properties.
            this.Operation = requestCTX.Operation;
            this.IsAsync = requestCTX.IsAsync;
            this.HostName = requestCTX.HostName;
            this.Password = requestCTX.Password;
            this.PortNum = requestCTX.PortNum;
            this.IsSecureConn = requestCTX.IsSecureConn;

            // Copies entry by entry into a new dictionary, so later edits to the context's
            // collection don't change this request. Dictionary.Add throws ArgumentException on a
            // repeated key, and a null source collection makes the foreach throw.
            this.RequestParam = new Dictionary<string, string>();
            foreach (var keyValue in requestCTX.RequestParam)
            {
                this.RequestParam.Add(keyValue.Key, keyValue.Value);
            }

            // Same entry-by-entry copy for the ulong-valued parameters.
            this.RequestParam1 = new Dictionary<string, ulong>();
            foreach (var keyValue in requestCTX.RequestParam1)
            {
                this.RequestParam1.Add(keyValue.Key, keyValue.Value);
            }

            this.RequestAgentName = requestCTX.RequestAgentName;
            this.TimeOutMilliseconds = requestCTX.TimeOutMilliseconds;
            // A null token source from the context is replaced by a fresh CancellationTokenSource,
            // so this constructor never hands QtsWebSocket a null RequestCancel.
            this.SYSCancellation = requestCTX.cancellationToken ?? new CancellationTokenSource();
            this.ExtData = requestCTX.ObjExtData;
            this.HttpSYSResponseCallback = requestCTX.HttpSYSResponseCallback;
            // An empty SettingInfo that the GetSystemSetting paths fill in and that
            // ResponseSystemSetting hands back.
            this.GetSystemSettingInfo = new SettingInfo();

            QtsWebSocket.SendAgentName = this.RequestAgentName;
            QtsWebSocket.SendTimeoutMillSec = this.TimeOutMilliseconds;
            QtsWebSocket.RequestCancel = this.SYSCancellation;
            QtsWebSocket.IsAsync = this.IsAsync;
        }

        /// <summary>
        /// Response API SystemSetting Data
        /// </summary>
        /// <returns>Return System setting info data</returns>
        public override SettingInfo ResponseSystemSetting()
        {
            // Returns the same instance the GetSystemSetting code writes into. Read it after that
            // operation has finished; until then its fields hold whatever SettingInfo starts with.
            return this.GetSystemSettingInfo;
        }

        #endregion

        #region Method. 方法

        #region Execute 執行

        /// <summary>
        /// 非阻塞模式的 Request 行為
        /// </summary>
        /// <returns>Task[Void]</returns>
        protected override async Task Execute()
        {
            // Awaits the single operation chosen by Operation, and each handler leaves its status
            // in OperationResult. Login and GetSystemSetting can also throw when the response body
            // can't be parsed.
            switch (this.Operation)
            {
                case QTSHTTPOperationSys.Login:
                    await this._SystemLogin();
                    break;
                case QTSHTTPOperationSys.Logout:
                    await this._SystemLogout();
                    break;
                case QTSHTTPOperationSys.GetSystemSetting:
                    await this._SystemGetSystemSetting();
                    break;
                case QTSHTTPOperationSys.EnableFileStstion:
                    await this._SystemEnableFileStation();
                    break;
                // Any other Operation value, including Unknown from the default constructor, sends
                // nothing and reports FailureParameterInvalid.
                default:
                    this.OperationResult = Comm.APIResult.FailureParameterInvalid;
                    break;
            }
        }

        /// <summary>
        /// 阻塞模式的 Request 行為
        /// </summary>
        protected override void ExecuteAsync()
        {
            // Starts the callback variant of the chosen operation. Those handlers are async void,
            // so this method returns once each reaches its first await, and the outcome arrives
            // later through HttpSYSResponseCallback, not through this call.
            switch (this.Operation)
            {
                case QTSHTTPOperationSys.Login:
                    this._SystemLoginAsync();
                    break;
                case QTSHTTPOperationSys.Logout:
                    this._SystemLogoutAsync();
                    break;
                case QTSHTTPOperationSys.GetSystemSetting:
                    this._SystemGetSystemSettingAsync();
                    break;
                case QTSHTTPOperationSys.EnableFileStstion:
                    this._SystemEnableFileStationAsync();
                    break;
                // An unmatched operation only sets FailureParameterInvalid. No ResponseCTX is
                // built, and HttpSYSResponseCallback isn't invoked.
                default:
                    this.OperationResult = Comm.APIResult.FailureParameterInvalid;
                    break;
            }
        }

        #region SystemLogin 登入 ( 非同步 )

        /// <summary>
        /// SYS 登入 http request
        /// </summary>
        /// <returns>Task[ Void ]</returns>
        private async Task _SystemLogin()
        {
            // Starts as Failure. The socket's status replaces it after the send, and it becomes
            // Success only once the body deserializes.
            this.OperationResult = Comm.APIResult.Failure;

            string _userName = string.Empty;
            string _password = string.Empty;
            string _base64Password = string.Empty;
            string _partOfMessage = string.Empty;
            string _RequireURL = string.Empty;
            string _returenRsponseValue = string.Empty;
            string _hostName_port = string.Empty;

            // A missing "username" or "password" key leaves an empty string, which is still
            // formatted into the body and sent.
            if (this.RequestParam.ContainsKey("username"))
                _userName = this.RequestParam["username"];
            if (this.RequestParam.ContainsKey("password"))
                _password = this.RequestParam["password"];

            // Percent-encodes the user name for the request body; for example, "a b&c" becomes
            // "a%20b%26c".
            _userName = Uri.EscapeDataString(_userName);

            // The password goes through EncodingBase64.Base64.EncodeTo64 instead of the URI
            // escaping used for the user name.
            _base64Password = EncodingBase64.Base64.EncodeTo64(_password);

            NasSystemHttpRequestCGI tempNasSysHTTPRequestCGI = new NasSystemHttpRequestCGI();

            // AUTH_DATA is a format string, given the escaped user name and the encoded password
            // as arguments 0 and 1.
            _partOfMessage = tempNasSysHTTPRequestCGI.AUTH_DATA;
            _partOfMessage = string.Format(_partOfMessage, _userName, _base64Password);

            // The branches differ only in the scheme. HOSTNAME_PORT gets the scheme, HostName and
            // PortNum, and the result is the sole argument to POST_AUTHLOGIN.
            if (this.IsSecureConn)
            {
                _hostName_port = tempNasSysHTTPRequestCGI.HOSTNAME_PORT;
                _hostName_port = string.Format(_hostName_port, "https://", this.HostName, this.PortNum);

                _RequireURL = tempNasSysHTTPRequestCGI.POST_AUTHLOGIN;
                _RequireURL = string.Format(_RequireURL, _hostName_port);
            }
            else
            {
                _hostName_port = tempNasSysHTTPRequestCGI.HOSTNAME_PORT;
                _hostName_port = string.Format(_hostName_port, "http://", this.HostName, this.PortNum);

                _RequireURL = tempNasSysHTTPRequestCGI.POST_AUTHLOGIN;
                _RequireURL = string.Format(_RequireURL, _hostName_port);
            }

            // With a null callback, the awaited call returns the response stream directly, and
            // QtsWebSocket.RequestOperation holds the send status read on the next line.
            Stream _getResponseValue = await this.QtsWebSocket.SendHttpRequestAsync("POST", _RequireURL, _partOfMessage, null);

            this.OperationResult = this.QtsWebSocket.RequestOperation;
            // On timeout, abort or plain failure the method returns with that status and leaves
            // SYSSid and IsSYSAdmin as they were. Any other status goes on to parse the body.
            if (this.OperationResult == Comm.APIResult.FailureNetworkTimeout ||
                this.OperationResult == Comm.APIResult.SuccessAbort ||
                this.OperationResult == Comm.APIResult.Failure)
            {
                return;
            }

            // Reads the whole body as UTF-8 text, then re-encodes it into a MemoryStream for
            // XmlSerializer to deserialize as LoginResponse.
            using (StreamReader _readStream = new StreamReader(_getResponseValue, Encoding.UTF8))
            {
                _returenRsponseValue = await _readStream.ReadToEndAsync();
            }

            _getResponseValue.Dispose();

            try
            {
                byte[] responseBytes = Encoding.UTF8.GetBytes(_returenRsponseValue);
                var tempStream = new MemoryStream(responseBytes);

                XmlSerializer serializer = new XmlSerializer(typeof(LoginResponse));
                LoginResponse tempLoginResponse = (LoginResponse)serializer.Deserialize(tempStream);

                // An isAdmin value of exactly "1" marks an admin; any other value, null included,
                // marks a non-admin.
                if (tempLoginResponse.isAdmin == "1")
                    this.IsSYSAdmin = true;
                else
                    this.IsSYSAdmin = false;

                // authSid becomes the session id. Logout, GetSystemSetting and EnableFileStation
                // read their sid from RequestParam["sid"], so a caller passes this value back in
                // there.
                this.SYSSid = tempLoginResponse.authSid;

                this.OperationResult = Comm.APIResult.Success;
            }
            catch (Exception exLogin)
            {
                // Any read or deserialization error is written to debug output and surfaces as
                // QNauthorizationFailedException. The awaiting caller sees an exception, and
                // OperationResult still holds the socket status, not Success.
                Debug.WriteLine(exLogin.Message);
                throw new QNauthorizationFailedException();
            }
        }

        #endregion

        #region SystemLogin 登入 ( 阻塞 )

        /// <summary>
        /// SYS 登入 http request
        /// </summary>
        private async void _SystemLoginAsync()
        {
            // Preset to Success, unlike the awaited login; the callback overwrites it before
            // anything is reported.
            this.OperationResult = Comm.APIResult.Success;

            string _userName = string.Empty;
            string _password = string.Empty;
            string _base64Password = string.Empty;
            string _partOfMessage = string.Empty;
            string _RequireURL = string.Empty;
            string _hostName_port = string.Empty;
            string _returenRsponseValue = string.Empty;
            // One ResponseCTX per call. The callback below captures it and fills it in just before
            // invoking HttpSYSResponseCallback.
            ResponseCTX responseCTX = new ResponseCTX();

            if (this.RequestParam.ContainsKey("username"))
                _userName = this.RequestParam["username"];
            if (this.RequestParam.ContainsKey("password"))
                _password = this.RequestParam["password"];

            // Same escaping and encoding as the awaited login, for example "a b" becoming "a%20b".
            _userName = Uri.EscapeDataString(_userName);

            _base64Password = EncodingBase64.Base64.EncodeTo64(_password);

            NasSystemHttpRequestCGI tempNasSysHTTPRequestCGI = new NasSystemHttpRequestCGI();

            _partOfMessage = tempNasSysHTTPRequestCGI.AUTH_DATA;
            _partOfMessage = string.Format(_partOfMessage, _userName, _base64Password);

            if (this.IsSecureConn)
            {
                _hostName_port = tempNasSysHTTPRequestCGI.HOSTNAME_PORT;
                _hostName_port = string.Format(_hostName_port, "https://", this.HostName, this.PortNum);

                _RequireURL = tempNasSysHTTPRequestCGI.POST_AUTHLOGIN;
                _RequireURL = string.Format(_RequireURL, _hostName_port);
            }
            else
            {
                _hostName_port = tempNasSysHTTPRequestCGI.HOSTNAME_PORT;
                _hostName_port = string.Format(_hostName_port, "http://", this.HostName, this.PortNum);

                _RequireURL = tempNasSysHTTPRequestCGI.POST_AUTHLOGIN;
                _RequireURL = string.Format(_RequireURL, _hostName_port);
            }

            #region 內嵌函式

            // Runs when QtsWebSocket delivers the response. The early-failure path and the parse
            // path each end in one HttpSYSResponseCallback call carrying APIType.Login, ExtData
            // and this request, so the receiver can read SYSSid and IsSYSAdmin from sysRequest.
            SendRequestCallBack callBack = async delegate (object sender, Stream returenResponse)
            {
                this.OperationResult = this.QtsWebSocket.RequestOperation;

                // On timeout, abort or failure the status is reported at once, and the stream is
                // neither read nor disposed here.
                if (this.OperationResult == Comm.APIResult.FailureNetworkTimeout ||
                    this.OperationResult == Comm.APIResult.SuccessAbort ||
                    this.OperationResult == Comm.APIResult.Failure)
                {
                    responseCTX.lResult = this.OperationResult;
                    responseCTX.eAPIType = APIType.Login;
                    responseCTX.objExtData = this.ExtData;
                    responseCTX.sysRequest = this;

                    this.HttpSYSResponseCallback(responseCTX);
                    return;
                }

                // Reads the body as UTF-8 and re-encodes it for XmlSerializer, as the awaited
                // login does.
                using (StreamReader _readStream = new StreamReader(returenResponse, Encoding.UTF8))
                {
                    _returenRsponseValue = await _readStream.ReadToEndAsync();
                }

                returenResponse.Dispose();

                try
                {
                    byte[] responseBytes = Encoding.UTF8.GetBytes(_returenRsponseValue);

                    var tempStream = new MemoryStream(responseBytes);
                    XmlSerializer serializer = new XmlSerializer(typeof(LoginResponse));
                    LoginResponse tempLoginResponse = (LoginResponse)serializer.Deserialize(tempStream);

                    // Same mapping as the awaited path: "1" means admin, and anything else means
                    // non-admin.
                    if (tempLoginResponse.isAdmin == "1")
                        this.IsSYSAdmin = true;
                    else
                        this.IsSYSAdmin = false;

                    this.SYSSid = tempLoginResponse.authSid;

                    this.OperationResult = Comm.APIResult.Success;
                }
                catch (Exception)
                {
                    // Here a parse failure becomes FailureAuthorizationFailed in the reported
                    // result instead of an exception, so the receiver learns of it through
                    // lResult.
                    this.OperationResult = Comm.APIResult.FailureAuthorizationFailed;
                }

                responseCTX.lResult = this.OperationResult;
                responseCTX.eAPIType = APIType.Login;
                responseCTX.objExtData = this.ExtData;
                responseCTX.sysRequest = this;

                this.HttpSYSResponseCallback(responseCTX);
                return;
            };
            #endregion

            // The callback receives the response stream; nothing after this line uses the value
            // this call returns.
            await this.QtsWebSocket.SendHttpRequestAsync("POST", _RequireURL, _partOfMessage, callBack);
        }

        #endregion

        #region SystemLogout 登出 ( 非同步 )

        /// <summary>
        /// SYS 登出 http request
        /// </summary>
        /// <returns>Task[ Void ]</returns>
        private async Task _SystemLogout()
        {
            // Preset to Success and then replaced by the socket's status after the send.
            this.OperationResult = Comm.APIResult.Success;

            string _sysSID = string.Empty;
            string _partOfMessage = string.Empty;
            string _RequireURL = string.Empty;
            string _hostName_port = string.Empty;

            // Random.Next() yields a non-negative int for the logout URL, so repeated logouts with
            // the same sid produce different URLs.
            Random _random = new Random();

            // A missing "sid" key leaves an empty session id in the URL.
            if (this.RequestParam.ContainsKey("sid"))
                _sysSID = this.RequestParam["sid"];

            NasSystemHttpRequestCGI tempNasSysHTTPRequestCGI = new NasSystemHttpRequestCGI();

            if (this.IsSecureConn)
            {
                _hostName_port = tempNasSysHTTPRequestCGI.HOSTNAME_PORT;
                _hostName_port = string.Format(_hostName_port, "https://", this.HostName, this.PortNum, _sysSID);

                // POST_GET_AUTHLOGOUT receives the host-and-port string, the random number and the
                // sid as arguments 0, 1 and 2.
                _RequireURL = tempNasSysHTTPRequestCGI.POST_GET_AUTHLOGOUT;
                _RequireURL = string.Format(_RequireURL, _hostName_port, _random.Next(), _sysSID);
            }
            else
            {
                _hostName_port = tempNasSysHTTPRequestCGI.HOSTNAME_PORT;
                _hostName_port = string.Format(_hostName_port, "http://", this.HostName, this.PortNum, _sysSID);

                _RequireURL = tempNasSysHTTPRequestCGI.POST_GET_AUTHLOGOUT;
                _RequireURL = string.Format(_RequireURL, _hostName_port, _random.Next(), _sysSID);
            }

            // Sent as GET with an empty body. The response body isn't read; only the socket's
            // status becomes OperationResult.
            Stream _getResponseValue = await this.QtsWebSocket.SendHttpRequestAsync("GET", _RequireURL, _partOfMessage, null);

            this.OperationResult = this.QtsWebSocket.RequestOperation;
        }

        #endregion

        #region SystemLogout 登出 ( 阻塞 )

        /// <summary>
        /// SYS 登出 http request
        /// </summary>
        private async void _SystemLogoutAsync()
        {
            // Callback counterpart of the logout above, with the same URL construction.
            this.OperationResult = Comm.APIResult.Success;

            string _sysSID = string.Empty;
            string _partOfMessage = string.Empty;
            string _RequireURL = string.Empty;
            string _hostName_port = string.Empty;

            Random _random = new Random();

            ResponseCTX responseCTX = new ResponseCTX();

            if (this.RequestParam.ContainsKey("sid"))
                _sysSID = this.RequestParam["sid"];

            NasSystemHttpRequestCGI tempNasSysHTTPRequestCGI = new NasSystemHttpRequestCGI();

            if (this.IsSecureConn)
            {
                _hostName_port = tempNasSysHTTPRequestCGI.HOSTNAME_PORT;
                _hostName_port = string.Format(_hostName_port, "https://", this.HostName, this.PortNum, _sysSID);

                _RequireURL = tempNasSysHTTPRequestCGI.POST_GET_AUTHLOGOUT;
                // Same arguments as the awaited logout: host-and-port, a random int, then the sid.
                _RequireURL = string.Format(_RequireURL, _hostName_port, _random.Next(), _sysSID);
            }
            else
            {
                _hostName_port = tempNasSysHTTPRequestCGI.HOSTNAME_PORT;
                _hostName_port = string.Format(_hostName_port, "http://", this.HostName, this.PortNum, _sysSID);

                _RequireURL = tempNasSysHTTPRequestCGI.POST_GET_AUTHLOGOUT;
                _RequireURL = string.Format(_RequireURL, _hostName_port, _random.Next(), _sysSID);
            }

            #region 內嵌函式

            // Reports the socket status directly with APIType.Logout and never reads the returned
            // stream.
            SendRequestCallBack callBack = async delegate (object sender, Stream returenResponse)
            {
                this.OperationResult = this.QtsWebSocket.RequestOperation;

                responseCTX.lResult = this.OperationResult;
                responseCTX.eAPIType = APIType.Logout;
                responseCTX.objExtData = this.ExtData;
                responseCTX.sysRequest = this;

                this.HttpSYSResponseCallback(responseCTX);
                return;
            };
            #endregion

            await this.QtsWebSocket.SendHttpRequestAsync("GET", _RequireURL, _partOfMessage, callBack);
        }

        #endregion

        #region SYS GetSystemSetting 取得主機名稱 ( 非同步 )

        /// <summary>
        /// SYS GetSystemSetting http request
        /// </summary>
        /// <returns>Task[ Void ]</returns>
        private async Task _SystemGetSystemSetting()
        {
            // Preset to Success, then overwritten by the socket status and, on a parsed body, set
            // to Success again.
            this.OperationResult = Comm.APIResult.Success;

            string _sysSID = string.Empty;
            string _partOfMessage = string.Empty;
            string _RequireURL = string.Empty;
            string _returenRsponseValue = string.Empty;
            string _hostName_port = string.Empty;

            if (this.RequestParam.ContainsKey("sid"))
                _sysSID = this.RequestParam["sid"];

            NasSystemHttpRequestCGI tempNasSysHTTPRequestCGI = new NasSystemHttpRequestCGI();

            if (this.IsSecureConn)
            {
                _hostName_port = tempNasSysHTTPRequestCGI.HOSTNAME_PORT;
                _hostName_port = string.Format(_hostName_port, "https://", this.HostName, this.PortNum);

                _RequireURL = tempNasSysHTTPRequestCGI.GET_SYSTEM_SETTING;
                // GET_SYSTEM_SETTING receives host-and-port, SYS_REQUEST_CGI and the sid as
                // arguments 0, 1 and 2.
                _RequireURL = string.Format(_RequireURL, _hostName_port, tempNasSysHTTPRequestCGI.SYS_REQUEST_CGI, _sysSID);
            }
            else
            {
                _hostName_port = tempNasSysHTTPRequestCGI.HOSTNAME_PORT;
                _hostName_port = string.Format(_hostName_port, "http://", this.HostName, this.PortNum);

                _RequireURL = tempNasSysHTTPRequestCGI.GET_SYSTEM_SETTING;
                _RequireURL = string.Format(_RequireURL, _hostName_port, tempNasSysHTTPRequestCGI.SYS_REQUEST_CGI, _sysSID);
            }

            // Appends "&" and a GUID in "N" format, which is 32 hex digits with no hyphens, such
            // as "&3f2504e04f8941d39a0c0305e82c3301", so each settings URL differs from the last.
            _RequireURL = _RequireURL + "&" + Guid.NewGuid().ToString("N");

            Stream _getResponseValue = await this.QtsWebSocket.SendHttpRequestAsync("GET", _RequireURL, _partOfMessage, null);

            this.OperationResult = this.QtsWebSocket.RequestOperation;
            // On timeout, abort or failure the method returns early, and GetSystemSettingInfo
            // keeps any earlier values.
            if (this.OperationResult == Comm.APIResult.FailureNetworkTimeout ||
                this.OperationResult == Comm.APIResult.SuccessAbort ||
                this.OperationResult == Comm.APIResult.Failure)
            {
                return;
            }

            using (StreamReader _readStream = new StreamReader(_getResponseValue, Encoding.UTF8))
            {
                _returenRsponseValue = await _readStream.ReadToEndAsync();
            }

            _getResponseValue.Dispose();

            try
            {
                byte[] responseBytes = Encoding.UTF8.GetBytes(_returenRsponseValue);
                var tempStream = new MemoryStream(responseBytes);

                XmlSerializer serializer = new XmlSerializer(typeof(GetSYSSettingResponse));
                GetSYSSettingResponse tempLoginResponse = (GetSYSSettingResponse)serializer.Deserialize(tempStream);

                // serverName is copied as is. SSL and SSLForce map "1" to true and any other value
                // to false.
                this.GetSystemSettingInfo.GetServerName = tempLoginResponse.func.ownContent.system.serverName;

                if (tempLoginResponse.func.ownContent.system.SSL == "1")
                    this.GetSystemSettingInfo.IsSSL = true;
                else
                    this.GetSystemSettingInfo.IsSSL = false;

                if (tempLoginResponse.func.ownContent.system.SSLForce == "1")
                    this.GetSystemSettingInfo.IsSSLForce = true;
                else
                    this.GetSystemSettingInfo.IsSSLForce = false;

                // Convert.ToInt32 turns "8080" into 8080 and a null string into 0, and non-numeric
                // text throws FormatException. A missing func, ownContent or system element throws
                // NullReferenceException earlier; both exceptions land in the catch below.
                this.GetSystemSettingInfo.GetSysPort = Convert.ToInt32(tempLoginResponse.func.ownContent.system.port);
                this.GetSystemSettingInfo.GetSYSSSLPort = Convert.ToInt32(tempLoginResponse.func.ownContent.system.SSLPort);

                this.OperationResult = Comm.APIResult.Success;
            }
            catch (Exception exLogin)
            {
                // Logs the error and throws QNAPIResultFailException. Fields assigned before the
                // failing line keep their new values, so GetSystemSettingInfo can be partly
                // updated.
                Debug.WriteLine(exLogin.Message);
                throw new QNAPIResultFailException();
            }
        }

        #endregion

        #region SystemGetSystemSetting 取得主機名稱 ( 阻塞 )

        /// <summary>
        /// SYS GetSystemSetting http request
        /// </summary>
        private async void _SystemGetSystemSettingAsync()
        {
            // Callback counterpart of the settings read, with the same URL and GUID suffix.
            this.OperationResult = Comm.APIResult.Success;

            string _sysSID = string.Empty;
            string _partOfMessage = string.Empty;
            string _RequireURL = string.Empty;
            string _returenRsponseValue = string.Empty;
            string _hostName_port = string.Empty;
            ResponseCTX responseCTX = new ResponseCTX();

            if (this.RequestParam.ContainsKey("sid"))
                _sysSID = this.RequestParam["sid"];

            NasSystemHttpRequestCGI tempNasSysHTTPRequestCGI = new NasSystemHttpRequestCGI();

            if (this.IsSecureConn)
            {
                _hostName_port = tempNasSysHTTPRequestCGI.HOSTNAME_PORT;
                _hostName_port = string.Format(_hostName_port, "https://", this.HostName, this.PortNum);

                _RequireURL = tempNasSysHTTPRequestCGI.GET_SYSTEM_SETTING;
                _RequireURL = string.Format(_RequireURL, _hostName_port, tempNasSysHTTPRequestCGI.SYS_REQUEST_CGI, _sysSID);
            }
            else
            {
                _hostName_port = tempNasSysHTTPRequestCGI.HOSTNAME_PORT;
                _hostName_port = string.Format(_hostName_port, "http://", this.HostName, this.PortNum);

                _RequireURL = tempNasSysHTTPRequestCGI.GET_SYSTEM_SETTING;
                _RequireURL = string.Format(_RequireURL, _hostName_port, tempNasSysHTTPRequestCGI.SYS_REQUEST_CGI, _sysSID);
            }

            _RequireURL = _RequireURL + "&" + Guid.NewGuid().ToString("N");

            #region 內嵌函式

            // Reports through HttpSYSResponseCallback with APIType.GetSystemSetting, either
            // straight after a failed send or after parsing. The receiver reads the values through
            // sysRequest.ResponseSystemSetting().
            SendRequestCallBack callBack = async delegate (object sender, Stream returenResponse)
            {
                this.OperationResult = this.QtsWebSocket.RequestOperation;
                if (this.OperationResult == Comm.APIResult.FailureNetworkTimeout ||
                    this.OperationResult == Comm.APIResult.SuccessAbort ||
                    this.OperationResult == Comm.APIResult.Failure)
                {
                    responseCTX.lResult = this.OperationResult;
                    responseCTX.eAPIType = APIType.GetSystemSetting;
                    responseCTX.objExtData = this.ExtData;
                    responseCTX.sysRequest = this;

                    this.HttpSYSResponseCallback(responseCTX);
                    return;
                }

                using (StreamReader _readStream = new StreamReader(returenResponse, Encoding.UTF8))
                {
                    _returenRsponseValue = await _readStream.ReadToEndAsync();
                }

                returenResponse.Dispose();

                try
                {
                    byte[] responseBytes = Encoding.UTF8.GetBytes(_returenRsponseValue);
                    var tempStream = new MemoryStream(responseBytes);

                    XmlSerializer serializer = new XmlSerializer(typeof(GetSYSSettingResponse));
                    GetSYSSettingResponse tempLoginResponse = (GetSYSSettingResponse)serializer.Deserialize(tempStream);

                    this.GetSystemSettingInfo.GetServerName = tempLoginResponse.func.ownContent.system.serverName;

                    if (tempLoginResponse.func.ownContent.system.SSL == "1")
                        this.GetSystemSettingInfo.IsSSL = true;
                    else
                        this.GetSystemSettingInfo.IsSSL = false;

                    if (tempLoginResponse.func.ownContent.system.SSLForce == "1")
                        this.GetSystemSettingInfo.IsSSLForce = true;
                    else
                        this.GetSystemSettingInfo.IsSSLForce = false;

                    // Same conversion rules as the awaited path: a null string gives 0, and bad
                    // text throws into the catch.
                    this.GetSystemSettingInfo.GetSysPort = Convert.ToInt32(tempLoginResponse.func.ownContent.system.port);
                    this.GetSystemSettingInfo.GetSYSSSLPort = Convert.ToInt32(tempLoginResponse.func.ownContent.system.SSLPort);

                    this.OperationResult = Comm.APIResult.Success;
                }
                catch (Exception)
                {
                    // Any parse or conversion failure is reported as FailureAuthorizationFailed,
                    // the same code the login callback uses; fields set before the failure stay
                    // set.
                    this.OperationResult = Comm.APIResult.FailureAuthorizationFailed;
                }


                responseCTX.lResult = this.OperationResult;
                responseCTX.eAPIType = APIType.GetSystemSetting;
                responseCTX.objExtData = this.ExtData;
                responseCTX.sysRequest = this;

                this.HttpSYSResponseCallback(responseCTX);
                return;
            };
            #endregion

            await this.QtsWebSocket.SendHttpRequestAsync("GET", _RequireURL, _partOfMessage, callBack);
        }

        #endregion

        #region SYSEnableFileStation 啟動 FileStation ( 非同步 )

        /// <summary>
        /// SYS EnableFileStation http request
        /// </summary>
        /// <returns>Task[ Void ]</returns>
        private async Task _SystemEnableFileStation()
        {
            // Preset to Success, then replaced by the socket status, since no body is examined.
            this.OperationResult = Comm.APIResult.Success;

            string _sysSID = string.Empty;
            string _partOfMessage = string.Empty;
            string _RequireURL = string.Empty;
            string _returenRsponseValue = string.Empty;
            string _hostName_port = string.Empty;

            if (this.RequestParam.ContainsKey("sid"))
                _sysSID = this.RequestParam["sid"];

            NasSystemHttpRequestCGI tempNasSysHTTPRequestCGI = new NasSystemHttpRequestCGI();

            if (this.IsSecureConn)
            {
                _hostName_port = tempNasSysHTTPRequestCGI.HOSTNAME_PORT;
                _hostName_port = String.Format(_hostName_port, "https://", this.HostName, this.PortNum);

                _RequireURL = tempNasSysHTTPRequestCGI.GET_ENABLE_FILE_STATION;
                // GET_ENABLE_FILE_STATION receives host-and-port and the sid as arguments 0 and 1,
                // and a GUID suffix follows.
                _RequireURL = String.Format(_RequireURL, _hostName_port, _sysSID);
            }
            else
            {
                _hostName_port = tempNasSysHTTPRequestCGI.HOSTNAME_PORT;
                _hostName_port = String.Format(_hostName_port, "http://", this.HostName, this.PortNum);

                _RequireURL = tempNasSysHTTPRequestCGI.GET_ENABLE_FILE_STATION;
                _RequireURL = String.Format(_RequireURL, _hostName_port, _sysSID);
            }

            _RequireURL = _RequireURL + "&" + Guid.NewGuid().ToString("N");


            // Only the socket's status is kept; the response stream isn't read.
            Stream _getResponseValue = await this.QtsWebSocket.SendHttpRequestAsync("GET", _RequireURL, _partOfMessage, null);

            this.OperationResult = this.QtsWebSocket.RequestOperation;
        }
        #endregion

        #region SYSEnableFileStation 啟動 FileStation ( 阻塞 )

        /// <summary>
        /// SYS EnableFileStation http request
        /// </summary>
        private async void _SystemEnableFileStationAsync()
        {
            // Callback counterpart of the FileStation request, with identical URL construction.
            this.OperationResult = Comm.APIResult.Success;

            string _sysSID = string.Empty;
            string _partOfMessage = string.Empty;
            string _RequireURL = string.Empty;
            string _returenRsponseValue = string.Empty;
            string _hostName_port = string.Empty;
            ResponseCTX responseCTX = new ResponseCTX();

            if (this.RequestParam.ContainsKey("sid"))
                _sysSID = this.RequestParam["sid"];

            NasSystemHttpRequestCGI tempNasSysHTTPRequestCGI = new NasSystemHttpRequestCGI();

            if (this.IsSecureConn)
            {
                _hostName_port = tempNasSysHTTPRequestCGI.HOSTNAME_PORT;
                _hostName_port = String.Format(_hostName_port, "https://", this.HostName, this.PortNum);

                _RequireURL = tempNasSysHTTPRequestCGI.GET_ENABLE_FILE_STATION;
                _RequireURL = String.Format(_RequireURL, _hostName_port, _sysSID);
            }
            else
            {
                _hostName_port = tempNasSysHTTPRequestCGI.HOSTNAME_PORT;
                _hostName_port = String.Format(_hostName_port, "http://", this.HostName, this.PortNum);

                _RequireURL = tempNasSysHTTPRequestCGI.GET_ENABLE_FILE_STATION;
                _RequireURL = String.Format(_RequireURL, _hostName_port, _sysSID);
            }

            _RequireURL = _RequireURL + "&" + Guid.NewGuid().ToString("N");

            #region 內嵌函式
            // Reports the socket status with APIType.EnableFileStation and never reads the
            // returned stream.
            SendRequestCallBack callBack = async delegate (object sender, Stream returenResponse)
            {
                this.OperationResult = this.QtsWebSocket.RequestOperation;

                responseCTX.lResult = this.OperationResult;
                responseCTX.eAPIType = APIType.EnableFileStation;
                responseCTX.objExtData = this.ExtData;
                responseCTX.sysRequest = this;

                this.HttpSYSResponseCallback(responseCTX);
                return;
            };

            #endregion

            // The result reaches the caller only through the callback above; this method has no
            // return value to inspect.
            await this.QtsWebSocket.SendHttpRequestAsync("GET", _RequireURL, _partOfMessage, callBack);


        }

        #endregion


        #endregion
        #endregion
    }
}
