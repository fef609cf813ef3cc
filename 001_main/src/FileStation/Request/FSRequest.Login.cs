/*
 * Logs in to and out of the File Station web file manager CGI, each in two forms: one that is
 * awaited and returns a Task, and one declared async void that reports through
 * HttpFSResponseCallback with a ResponseCTX. Every method reads its inputs from RequestParam,
 * picks http or https from IsSecureConn, builds the URL from HostName and PortNum, and sends it
 * through QtsWebSocket. After the send, the socket's RequestOperation is copied into
 * OperationResult. The body is read as UTF-8 JSON and checked against QTypeDef.Q_OK only when that
 * status is not a timeout, an abort or a failure. A successful login stores the session id in
 * FSSid and the admin flag in IsFSAdmin, while logout takes its session id from
 * RequestParam["sid"] rather than from FSSid.
 */
namespace QtsHttp.FileStation.Request
{
    using global::System;
    using global::System.IO;
    using global::System.Text;
    using global::System.Threading.Tasks;

    using QtsHttp.Comm;
    using QtsHttp.Comm.QnException;
    using QtsHttp.FileStaion;
    using QtsHttp.FileStation.JsonResponse;
    using QtsHttp.FileStation.RequestBase;
    using QtsHttp.FileStation.WebFileManCGI;
    using QtsHttp.FileStation.WebFileManDataStructure;
    using QtsHttp.Json.Parser;
    using static QtsHttp.TransBridge.HttpSocketComponent;
    using System = global::System;

    public partial class FSRequest : FSRequestBase
    {
        /// <summary>
        /// Callback form of login: because the method is async void, the caller cannot await it or
        /// catch its exceptions, and the outcome arrives only through HttpFSResponseCallback, which
        /// the delegate calls once on each of its three normal exits.
        /// </summary>
        public async void WebFileManLoginWithCallback()
        {
            base.OperationResult = APIResult.Success;
            string username = string.Empty;
            string password = string.Empty;
            string strBase64 = string.Empty;
            string strAuthData = string.Empty;
            string strhttppath = string.Empty;
            string hostnameport = string.Empty;
            string responseValue = string.Empty;
            // Created before the send and filled inside the delegate; the success path sets only
            // lResult and fsRequest, so eAPIType and lpData keep whatever values ResponseCTX
            // starts with.
            ResponseCTX responseCTX = new ResponseCTX();
            // Missing username or password keys fall back to empty strings instead of failing, so
            // the request is still sent with empty credentials.
            if (this.RequestParam.ContainsKey("username"))
            {
                username = this.RequestParam["username"];
            }

            if (this.RequestParam.ContainsKey("password"))
            {
                password = this.RequestParam["password"];
            }

            // The user name is percent-escaped for the request body and the password is Base64
            // encoded; for example "a b" becomes "a%20b".
            username = Uri.EscapeDataString(username);
            strBase64 = QtsHttp.EncodingBase64.Base64.EncodeTo64(password);

            HttpRequestWebFileManCGI WebFileManCGI = new HttpRequestWebFileManCGI();
            strAuthData = WebFileManCGI.WEB_FILE_AUTH_DATA;
            // WEB_FILE_AUTH_DATA is formatted with the escaped user name as argument 0 and the
            // Base64 password as argument 1, and the result becomes the POST body.
            strAuthData = string.Format(strAuthData, username, strBase64);
            // The two branches differ only in the scheme passed as the first argument;
            // HOSTNAME_PORT receives the scheme, host name and port, and that result is slotted
            // into POST_WEBFILEMANLOGIN as argument 0.
            if (this.IsSecureConn)
            {
                hostnameport = WebFileManCGI.HOSTNAME_PORT;
                hostnameport = string.Format(hostnameport, "https://", this.HostName, this.PortNum);
                strhttppath = WebFileManCGI.POST_WEBFILEMANLOGIN;
                strhttppath = string.Format(strhttppath, hostnameport);
            }
            else
            {
                hostnameport = WebFileManCGI.HOSTNAME_PORT;
                hostnameport = string.Format(hostnameport, "http://", this.HostName, this.PortNum);
                strhttppath = WebFileManCGI.POST_WEBFILEMANLOGIN;
                strhttppath = string.Format(strhttppath, hostnameport);
            }

            // Runs when the socket completes; the socket status is copied first so that every
            // later check and the callback see the same value.
            SendRequestCallBack sendCallBack = async delegate(object sender, Stream returenResponse)
            {
                this.OperationResult = this.QtsWebSocket.RequestOperation;
                if (this.OperationResult == APIResult.FailureNetworkTimeout ||
                    this.OperationResult == APIResult.SuccessAbort ||
                    this.OperationResult == APIResult.Failure)
                {
                    //網路斷線，或User取消
                    responseCTX.lResult = this.OperationResult;
                    responseCTX.eAPIType = APIType.Unknow;
                    responseCTX.lpData = this.ExtData;
                    responseCTX.fsRequest = this;
                    this.HttpFSResponseCallback(responseCTX);
                    return;
                }

                // The whole body is read before parsing, and the finally block disposes the reader
                // even if the read throws.
                StreamReader readerStream = new StreamReader(returenResponse, System.Text.Encoding.UTF8);
                try
                {
                    responseValue = await readerStream.ReadToEndAsync();
                }
                finally
                {
                    if (readerStream != null)
                    {
                        readerStream.Dispose();
                    }
                }

                returenResponse.Dispose();

                LoginResponse respon = null;
                // A reply that does not deserialize, or whose status differs from Q_OK, is
                // reported as Failure, and no other field of the reply is read.
                respon = JsonParser.Deserialize<LoginResponse>(responseValue);
                if (respon == null || respon.status != QTypeDef.Q_OK)
                {
                    base.OperationResult = APIResult.Failure;
                    responseCTX.lResult = APIResult.Failure;
                    responseCTX.eAPIType = APIType.NASChangeFolder;
                    responseCTX.lpData = this.ExtData;
                    responseCTX.fsRequest = this;
                    this.HttpFSResponseCallback(responseCTX);
                    return;
                }

                // admingroup is compared as a string: "1" sets IsFSAdmin, and any other value,
                // such as "0", clears it.
                string strAdminGroup = respon.admingroup.ToString();
                if (strAdminGroup == "1")
                {
                    this.IsFSAdmin = true;
                }
                else
                {
                    this.IsFSAdmin = false;
                }

                this.FSSid = respon.sid.ToString();

                // Success is recorded only after both IsFSAdmin and FSSid are stored, so the
                // callback sees the new session state.
                base.OperationResult = APIResult.Success;
                responseCTX.lResult = APIResult.Success;
                responseCTX.fsRequest = this;
                this.HttpFSResponseCallback(responseCTX);
            };

            // The returned value is not used here; the response is handled entirely in
            // sendCallBack.
            await this.QtsWebSocket.SendHttpRequestAsync("POST", strhttppath, strAuthData, sendCallBack);
        }

        /// <summary>
        /// Awaitable login that sends the same request as the callback form. Network statuses end
        /// the method normally and leave that status in OperationResult, but an unusable reply
        /// throws QNauthorizationFailedException, so callers have to check both.
        /// </summary>
        public async Task WebFileManLogin()
        {
            // If the send throws before the socket status is copied, OperationResult is left at
            // Failure rather than at a stale success.
            base.OperationResult = APIResult.Failure;
            string username = string.Empty;
            string password = string.Empty;
            string strBase64 = string.Empty;
            string strAuthData = string.Empty;
            string strhttppath = string.Empty;
            string hostnameport = string.Empty;
            string responseValue = string.Empty;
            if (this.RequestParam.ContainsKey("username"))
            {
                username = this.RequestParam["username"];
            }

            if (this.RequestParam.ContainsKey("password"))
            {
                password = this.RequestParam["password"];
            }

            username = Uri.EscapeDataString(username);
            strBase64 = QtsHttp.EncodingBase64.Base64.EncodeTo64(password);

            HttpRequestWebFileManCGI WebFileManCGI = new HttpRequestWebFileManCGI();
            strAuthData = WebFileManCGI.WEB_FILE_AUTH_DATA;
            strAuthData = string.Format(strAuthData, username, strBase64);
            if (this.IsSecureConn)
            {
                hostnameport = WebFileManCGI.HOSTNAME_PORT;
                hostnameport = string.Format(hostnameport, "https://", this.HostName, this.PortNum);
                strhttppath = WebFileManCGI.POST_WEBFILEMANLOGIN;
                strhttppath = string.Format(strhttppath, hostnameport);
            }
            else
            {
                hostnameport = WebFileManCGI.HOSTNAME_PORT;
                hostnameport = string.Format(hostnameport, "http://", this.HostName, this.PortNum);
                strhttppath = WebFileManCGI.POST_WEBFILEMANLOGIN;
                strhttppath = string.Format(strhttppath, hostnameport);
            }

            // With no callback passed, the stream returned by the awaited call is read directly
            // below.
            Stream returenResponse = await this.QtsWebSocket.SendHttpRequestAsync("POST", strhttppath, strAuthData, null);

            // Timeout, abort and generic failure end the method without an exception; the caller
            // sees only OperationResult.
            this.OperationResult = this.QtsWebSocket.RequestOperation;
            if (this.OperationResult == APIResult.FailureNetworkTimeout ||
                this.OperationResult == APIResult.SuccessAbort ||
                this.OperationResult == APIResult.Failure)
            {
                //網路斷線，或User取消
                return;
            }

            StreamReader readerStream = new StreamReader(returenResponse, System.Text.Encoding.UTF8);
            try
            {
                responseValue = await readerStream.ReadToEndAsync();
            }
            finally
            {
                if (readerStream != null)
                {
                    readerStream.Dispose();
                }
            }

            returenResponse.Dispose();

            LoginResponse respon = null;
            respon = JsonParser.Deserialize<LoginResponse>(responseValue);
            // A null or non-Q_OK reply throws before FSSid or IsFSAdmin is touched, so both keep
            // the values they had before the call.
            if (respon == null || respon.status != QTypeDef.Q_OK)
            {
                throw new QNauthorizationFailedException();
            }

            string strAdminGroup = respon.admingroup.ToString();
            if (strAdminGroup == "1")
            {
                this.IsFSAdmin = true;
            }
            else
            {
                this.IsFSAdmin = false;
            }

            this.FSSid = respon.sid.ToString();
            // Set last, after the session id and admin flag have both been stored.
            this.OperationResult = APIResult.Success;

            return;
        }

        /// <summary>
        /// Callback form of logout: the session id comes from RequestParam, an empty string is used
        /// when the key is missing, and it is sent in a GET request with no body.
        /// </summary>
        public async void WebFileManLogoutWithCallback()
        {
            base.OperationResult = APIResult.Success;
            string sid = string.Empty;
            string strhttppath = string.Empty;
            string hostnameport = string.Empty;
            string responseValue = string.Empty;
            ResponseCTX responseCTX = new ResponseCTX();
            if (this.RequestParam.ContainsKey("sid"))
            {
                sid = this.RequestParam["sid"];
            }

            HttpRequestWebFileManCGI WebFileManCGI = new HttpRequestWebFileManCGI();
            if (this.IsSecureConn)
            {
                hostnameport = WebFileManCGI.HOSTNAME_PORT;
                // POST_GET_WEBFILEMANLOGOUT receives the host prefix as argument 0 and the session
                // id as argument 1.
                hostnameport = string.Format(hostnameport, "https://", this.HostName, this.PortNum, sid);
                strhttppath = WebFileManCGI.POST_GET_WEBFILEMANLOGOUT;
                strhttppath = string.Format(strhttppath, hostnameport, sid);
            }
            else
            {
                hostnameport = WebFileManCGI.HOSTNAME_PORT;
                hostnameport = string.Format(hostnameport, "http://", this.HostName, this.PortNum, sid);
                strhttppath = WebFileManCGI.POST_GET_WEBFILEMANLOGOUT;
                strhttppath = string.Format(strhttppath, hostnameport, sid);
            }

            // The network check matches the one in the login delegate; past it, the reply is
            // parsed as a LogoutResponse.
            SendRequestCallBack sendCallBack = async delegate(object sender, Stream returenResponse)
            {
                this.OperationResult = this.QtsWebSocket.RequestOperation;
                if (this.OperationResult == APIResult.FailureNetworkTimeout ||
                    this.OperationResult == APIResult.SuccessAbort ||
                    this.OperationResult == APIResult.Failure)
                {
                    //網路斷線，或User取消
                    responseCTX.lResult = this.OperationResult;
                    responseCTX.eAPIType = APIType.Unknow;
                    responseCTX.lpData = this.ExtData;
                    responseCTX.fsRequest = this;
                    this.HttpFSResponseCallback(responseCTX);
                    return;
                }

                StreamReader readerStream = new StreamReader(returenResponse, System.Text.Encoding.UTF8);
                try
                {
                    responseValue = await readerStream.ReadToEndAsync();
                }
                finally
                {
                    if (readerStream != null)
                    {
                        readerStream.Dispose();
                    }
                }

                LogoutResponse respon = null;
                respon = JsonParser.Deserialize<LogoutResponse>(responseValue);
                // Unlike login, a bad reply is not an early exit: the code stores Failure or
                // Success, and a single callback at the end reports it with eAPIType left unset.
                if (respon == null || respon.status != QTypeDef.Q_OK)
                {
                    this.OperationResult = APIResult.Failure;
                }
                else
                {
                    this.OperationResult = APIResult.Success;
                }

                responseCTX.lResult = this.OperationResult;
                responseCTX.lpData = this.ExtData;
                responseCTX.fsRequest = this;
                this.HttpFSResponseCallback(responseCTX);
            };

            // GET with an empty body, so all logout data travels in the URL built above.
            await this.QtsWebSocket.SendHttpRequestAsync("GET", strhttppath, "", sendCallBack);
        }

        /// <summary>
        /// Awaitable logout: network statuses return normally and leave that status in
        /// OperationResult, while a reply that fails to parse or lacks Q_OK throws
        /// QNAPIResultFailException instead of setting Failure.
        /// </summary>
        public async Task WebFileManLogout()
        {
            // Starts as Success, so if the send throws before the socket status is copied,
            // OperationResult still reads Success.
            base.OperationResult = APIResult.Success;
            string sid = string.Empty;
            string strhttppath = string.Empty;
            string hostnameport = string.Empty;
            string responseValue = string.Empty;
            if (this.RequestParam.ContainsKey("sid"))
            {
                sid = this.RequestParam["sid"];
            }

            HttpRequestWebFileManCGI WebFileManCGI = new HttpRequestWebFileManCGI();
            if (this.IsSecureConn)
            {
                hostnameport = WebFileManCGI.HOSTNAME_PORT;
                hostnameport = string.Format(hostnameport, "https://", this.HostName, this.PortNum, sid);
                strhttppath = WebFileManCGI.POST_GET_WEBFILEMANLOGOUT;
                strhttppath = string.Format(strhttppath, hostnameport, sid);
            }
            else
            {
                hostnameport = WebFileManCGI.HOSTNAME_PORT;
                hostnameport = string.Format(hostnameport, "http://", this.HostName, this.PortNum, sid);
                strhttppath = WebFileManCGI.POST_GET_WEBFILEMANLOGOUT;
                strhttppath = string.Format(strhttppath, hostnameport, sid);
            }

            Stream returenResponse = await this.QtsWebSocket.SendHttpRequestAsync("GET", strhttppath, "", null);

            this.OperationResult = this.QtsWebSocket.RequestOperation;
            if (this.OperationResult == APIResult.FailureNetworkTimeout ||
                this.OperationResult == APIResult.SuccessAbort ||
                this.OperationResult == APIResult.Failure)
            {
                //網路斷線，或User取消
                return;
            }

            // The body must be read in full before the JSON can be parsed; the reader is disposed
            // in finally even if the read fails.
            StreamReader readerStream = new StreamReader(returenResponse, System.Text.Encoding.UTF8);
            try
            {
                responseValue = await readerStream.ReadToEndAsync();
            }
            finally
            {
                if (readerStream != null)
                {
                    readerStream.Dispose();
                }
            }

            LogoutResponse respon = null;
            respon = JsonParser.Deserialize<LogoutResponse>(responseValue);
            if (respon == null || respon.status != QTypeDef.Q_OK)
            {
                throw new QNAPIResultFailException();
            }
            else
            {
                // Success is set only on a Q_OK reply, which overwrites the status copied from the
                // socket.
                this.OperationResult = APIResult.Success;
            }

            return;
        }
    }
}
