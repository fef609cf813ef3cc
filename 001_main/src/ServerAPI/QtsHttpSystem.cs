/*
 * Manages one NAS session. Login sends a login SYSRequest and, if it succeeds, stores the returned
 * session id, the admin flag and the connection details. Every later call copies these into a new
 * SysRequestCTX together with a "sid" parameter. Before sending, each call adds its request to
 * SYSRequestList under a lock that all instances share. The blocking methods take the request out
 * again once Send ends, while the callback methods return the live request, which stays listed
 * until DestroyRequest receives it. Login must succeed before any other call; Logout resets the
 * stored connection details only when the server accepts it.
 */
using System;
using System.Threading.Tasks;
using QtsHttp.Comm;
using QtsHttp.FileStationNasSystem.RequestCTX;
using System.Collections.Generic;
using QtsHttp.System.Request;
using QtsHttp.System;
using System.Threading;
using QnException = QtsHttp.Comm.QnException;

namespace QtsHttp.ServerAPI
{
    public   class QtsHttpSystem   :IQtsHttpSystem   
    {
        /// <summary>
        /// The lock is static, so every QtsHttpSystem instance in the process uses the same lock
        /// object for its list edits, not just the current instance.
        /// </summary>
        private static readonly Object LockingVar = new Object();
        /// <summary>
        /// Only a successful Login sets this to true and only a successful Logout sets it back to
        /// false; every other public call checks it before building a request.
        /// </summary>
        private Boolean HasLogin { get; set; }
        /// <summary>
        /// Session id taken from the login request and sent as the "sid" parameter of every later
        /// request. Logout does not clear it.
        /// </summary>
        private String Sid { get; set; }
        private Boolean IsAdmin { get; set; }
        /// <summary>
        /// Connection details copied into each request context. The constructor starts them empty,
        /// with port 0 and no secure mode, until a login succeeds.
        /// </summary>
        private ServerInfo ServerInfo { get; set; }
        /// <summary>
        /// Requests that have been registered and not yet removed. Lookups compare by reference, so
        /// two requests with equal contents are still told apart.
        /// </summary>
        private List<SYSRequest>     SYSRequestList    { get; set; }
        public String AgentName { get; set; }
        /// <summary>
        /// Read each time a context is built, so a new value affects only requests created
        /// afterwards. The default 30000 ms is 30 seconds.
        /// </summary>
        public int TimeOutMillSec { get; set; }
        public  QtsHttpSystem()   
        {
            HasLogin = false;
            IsAdmin = false;
            this.ServerInfo                  = new ServerInfo  ();
            this.ServerInfo.HostName     = String.Empty;
            this.ServerInfo.PortNumber   = 0;
            this.ServerInfo.UserName     = String.Empty;
            this.ServerInfo.Password     = String.Empty;
            this.ServerInfo.IsSecureMode = false;
            this.ServerInfo.ComputerName = String.Empty;
            // Sent as RequestAgentName on every request; callers may replace it before making
            // calls.
            AgentName = "ZENRATECQtsHttpC#SDKforWindowsStore1.0.0";
            TimeOutMillSec = 30000;

            SYSRequestList = new List<SYSRequest>();
        }
        #region Login
        /// <summary>
        /// 登入
        /// </summary>
        /// <param name="strHostName">主機名稱，可以是 url 或 ip</param>
        /// <param name="strUsername">NAS UserName</param>
        /// <param name="strPassword">NAS Password</param>
        /// <param name="bSecureConnection">是否使用 https 來連線。</param>
        /// <param name="lPortNumber">port</param>
        /// <returns>APIResult</returns>
        public  async Task<APIResult> Login(String strHostName, String strUsername, String strPassword, Boolean bSecureConnection, long lPortNumber)
        {
            APIResult loginresult = APIResult.Failure;
            // If a session already exists, Success is returned without contacting any host, even
            // when the arguments name a different host or user. Call Logout first to switch
            // sessions.
            if (HasLogin)
            {
                return APIResult.Success;
            }
            SysRequestCTX reqCtx =   new SysRequestCTX();
            // With IsAsync false and no callback, Send is awaited in place and the outcome is read
            // back from the request object.
            reqCtx.IsAsync                              = false;
            reqCtx.Operation                            = QTSHTTPOperationSys.Login;
            reqCtx.PortNum                              = lPortNumber;
            reqCtx.HostName                             = strHostName;
            reqCtx.UserName                             = strUsername;
            reqCtx.Password                             = strPassword;
            reqCtx.IsSecureConn                         = bSecureConnection;
            reqCtx.RequestAgentName                     = AgentName;
            reqCtx.TimeOutMilliseconds                  = TimeOutMillSec;
            // This token source is created here and never given to the caller, so the login cannot
            // be cancelled from outside; only the timeout limits it.
            reqCtx.cancellationToken                    = new  CancellationTokenSource();
            reqCtx.RequestParam                         = new Dictionary<string, String>();
            // The credentials travel both in the context fields and as the "username" and
            // "password" parameters.
            reqCtx.RequestParam.Add("username",         strUsername);
            reqCtx.RequestParam.Add("password",         strPassword);
            reqCtx.RequestParam1                        = new Dictionary<string, UInt64>();
            reqCtx.ObjExtData                           = null;
            reqCtx.HttpSYSResponseCallback              =null;           
            SYSRequest          loginRequest =  new SYSRequest(reqCtx);

            // The request is registered before sending, so code that walks SYSRequestList while
            // the request is pending can see it.
            lock (QtsHttpSystem.LockingVar)
            {
                this.SYSRequestList.Add(loginRequest);
            }
            loginresult = await loginRequest.Send();
            if (loginresult == APIResult.Success)
            {
                // All of these fields are set only on success. After a failure the empty start
                // state remains, and later calls still refuse to run.
                HasLogin                    = true;
                // SYSSid and IsSYSAdmin are read after Send has finished, and they are only read
                // on the success path.
                this.Sid                    = loginRequest.SYSSid;
                this.IsAdmin                = loginRequest.IsSYSAdmin;
                this.ServerInfo.HostName    = strHostName;
                this.ServerInfo.PortNumber  = lPortNumber;
                this.ServerInfo.UserName    = strUsername;
                // The password is kept because Logout and every other call copy it into their own
                // request contexts.
                this.ServerInfo.Password    = strPassword;
                this.ServerInfo.IsSecureMode= bSecureConnection;              

            }
            // The loop breaks right after Remove. A List changed during foreach throws on the next
            // step, so the break is what makes removing inside the loop work.
            if (loginRequest != null)
            {
                lock (QtsHttpSystem.LockingVar)
                {
                    foreach (var request in SYSRequestList)
                    {
                        if (ReferenceEquals( request , loginRequest))
                        {
                            SYSRequestList.Remove(request);
                            loginRequest = null;
                            break;
                        }
                    }
                } 
            }

            return loginresult;
        }
        #endregion

        #region Logout
        /// <summary>     
        /// 登出 
        /// </summary>
        /// <returns>APIResult</returns>
        public async Task<APIResult> Logout()
        {
            APIResult logoutresult = APIResult.Failure;
            // Without a session this returns Failure and sends nothing.
            if (HasLogin)
            {
                SysRequestCTX logoutReqCtx                  = new SysRequestCTX();
                logoutReqCtx.IsAsync                        = false;        
                logoutReqCtx.Operation                      = QTSHTTPOperationSys.Logout;
                logoutReqCtx.PortNum                        = ServerInfo.PortNumber;
                logoutReqCtx.HostName                       = ServerInfo.HostName;           
                logoutReqCtx.UserName                       = ServerInfo.UserName;
                logoutReqCtx.Password                       = ServerInfo.Password;
                logoutReqCtx.IsSecureConn                   = ServerInfo.IsSecureMode;
                logoutReqCtx.RequestAgentName               = AgentName;
                logoutReqCtx.TimeOutMilliseconds            = TimeOutMillSec;
                logoutReqCtx.cancellationToken              = new CancellationTokenSource();
                logoutReqCtx.RequestParam                   = new Dictionary<String,String>();
                // The only parameter the logout request carries is the stored session id.
                logoutReqCtx.RequestParam.Add("sid",        Sid);
                logoutReqCtx.RequestParam1                  = new Dictionary<string, UInt64>();
                logoutReqCtx.ObjExtData                     = null;
                logoutReqCtx.HttpSYSResponseCallback        =null;        
                SYSRequest          logoutRequest = new SYSRequest( logoutReqCtx);

                lock (QtsHttpSystem.LockingVar)
                {
                    this.SYSRequestList.Add(logoutRequest);
                }

                logoutresult = await logoutRequest.Send();
                if (logoutresult == APIResult.Success)
                {
                    // Sid and IsAdmin keep their values; HasLogin being false is what blocks
                    // further calls.
                    HasLogin                        = false;
                    this.ServerInfo.HostName        ="";
                    this.ServerInfo.PortNumber      = 0;
                    this.ServerInfo.UserName        = "";
                    this.ServerInfo.Password        = "";
                    this.ServerInfo.IsSecureMode    = false;
                    this.ServerInfo.ComputerName    = "";
                }
                // If the logout fails, HasLogin and the stored details stay as they were, so
                // Logout can be called again.
                if (logoutRequest != null)
                {
                    lock (QtsHttpSystem.LockingVar)
                    {
                        foreach (var request in SYSRequestList)
                        {
                            if (ReferenceEquals(request, logoutRequest))
                            {
                                SYSRequestList.Remove(request);
                                logoutRequest = null;
                                break;
                            }
                        }
                    }
                }
            }
            return logoutresult;
        }
        #endregion


        #region GetSystemSetting
        /// <summary>
        /// 取得系統設定
        /// </summary>
        /// <returns>SettingInfo</returns>
        public async Task<SettingInfo> GetSystemSetting(CancellationTokenSource reqCancellation)
        {
            APIResult loginresult = APIResult.Failure;
            // Unlike Logout, which returns Failure, this method throws when there is no session.
            if (HasLogin==false)
            {
                throw new QnException.QNnotAuthorizationException();
            }
            SysRequestCTX reqCtx = new SysRequestCTX();
            reqCtx.IsAsync = false;
            reqCtx.Operation = QTSHTTPOperationSys.GetSystemSetting;
            reqCtx.PortNum = ServerInfo.PortNumber;
            reqCtx.HostName = ServerInfo.HostName;
            reqCtx.UserName = ServerInfo.UserName;
            reqCtx.Password = ServerInfo.Password;
            reqCtx.IsSecureConn = ServerInfo.IsSecureMode;
            reqCtx.RequestAgentName = AgentName;
            reqCtx.TimeOutMilliseconds = TimeOutMillSec; 
            // The caller's token source is passed through, so the caller can cancel this request,
            // unlike Login and Logout.
            reqCtx.cancellationToken    = reqCancellation;
            reqCtx.RequestParam = new Dictionary<String, String>();
            reqCtx.RequestParam.Add("sid", Sid);
            reqCtx.RequestParam1 = new Dictionary<string, UInt64>();
            reqCtx.ObjExtData = null;
            reqCtx.HttpSYSResponseCallback = null;
            SYSRequest request = new SYSRequest(reqCtx);

            lock (QtsHttpSystem.LockingVar)
            {
                this.SYSRequestList.Add(request);
            }
            // This default object is replaced only on success. Every failure throws, so the
            // default is never returned.
            var settingInfo = new SettingInfo();
            try
            {
                loginresult = await request.Send();
                if (loginresult == APIResult.Success)
                {
                    settingInfo = request.ResponseSystemSetting();
                }
                else
                {
                    // A non-Success result becomes an exception. It is thrown inside the try, so
                    // the catch rethrows it and the finally still removes the request.
                    throw new QnException.QNAPIResultFailException();
                }
            }
            catch (Exception exception)
            {
                // Rethrows the same exception object to the caller; the finally block below still
                // runs before it leaves the method.
                throw exception;
            }
            finally
            {
                // The finally runs after success, after a failed result, and after any exception
                // from Send, so a blocking request never stays in the list once this method ends.
                if (request != null)
                {
                    lock (QtsHttpSystem.LockingVar)
                    {
                        foreach (var requestobj in SYSRequestList)
                        {
                            if (ReferenceEquals(requestobj, request))
                            {
                                SYSRequestList.Remove(requestobj);
                                request = null;
                                break;
                            }
                        }
                    }
                }
            }
            return settingInfo;
        }
        #endregion //GetSystemSetting

        #region GetSystemSettingAsync
        /// <summary>
        /// Async Get 
        /// </summary>
        /// <param name="objExtData">object extend data</param>
        /// <param name="systemCallback"> SystemCallback </param>
        /// <returns>IRequestBase</returns>
        public async Task<IRequestBase> GetSystemSettingAsync(object objExtData, AsyncResponseCallback systemCallback)
        {
            APIResult loginresult = APIResult.Failure;
            // Without a session this returns null instead of throwing. Null is also returned when
            // Send does not succeed, so callers must check for null on both counts.
            if (HasLogin == false)
            {
                loginresult = APIResult.FailureNotAuthorization;
                return null;
            }

            SysRequestCTX reqCtx = new SysRequestCTX();
            // IsAsync is true here, and the caller's callback and objExtData are placed in the
            // context that the SYSRequest is built from.
            reqCtx.IsAsync = true;
            reqCtx.Operation = QTSHTTPOperationSys.GetSystemSetting;
            reqCtx.PortNum = ServerInfo.PortNumber;
            reqCtx.HostName = ServerInfo.HostName;
            reqCtx.UserName = ServerInfo.UserName;
            reqCtx.Password = ServerInfo.Password;
            reqCtx.IsSecureConn = ServerInfo.IsSecureMode;
            reqCtx.RequestAgentName = AgentName;
            reqCtx.TimeOutMilliseconds = TimeOutMillSec;
            // Uses its own token source; the caller gets the request object back rather than a
            // token.
            reqCtx.cancellationToken = new CancellationTokenSource();
            reqCtx.RequestParam = new Dictionary<String, String>();
            reqCtx.RequestParam.Add("sid", Sid);
            reqCtx.RequestParam1 = new Dictionary<string, UInt64>();
            reqCtx.ObjExtData = objExtData;
            reqCtx.HttpSYSResponseCallback = systemCallback;
            SYSRequest request = new SYSRequest(reqCtx);
          
            lock (QtsHttpSystem.LockingVar)
            {
                this.SYSRequestList.Add(request);
            }

            // The result of Send decides whether the request object is handed back.
            loginresult = await request.Send();
            if (loginresult == APIResult.Success)
            {
                // The returned request remains in SYSRequestList. Once the caller is finished with
                // it, the caller passes it to DestroyRequest.
                return request;
            }
            return null;
        }
        #endregion


        #region EnableFileStation
        /// <summary>
        /// Enable Filestation method.
        /// </summary>
        /// <returns></returns>
        public async Task EnableFileStation(CancellationTokenSource reqCancellation)
        {
            // Success is signalled by returning normally; every failure throws.
            APIResult resultReq = APIResult.Failure;
            if (HasLogin == false)
            {
                throw new QnException.QNnotAuthorizationException();
            }

            SysRequestCTX reqCtx = new SysRequestCTX();
            reqCtx.IsAsync = false;
            // Uses the same login gate and context layout as GetSystemSetting and differs only in
            // this operation value.
            reqCtx.Operation = QTSHTTPOperationSys.EnableFileStstion;
            reqCtx.PortNum = ServerInfo.PortNumber;
            reqCtx.HostName = ServerInfo.HostName;
            reqCtx.UserName = ServerInfo.UserName;
            reqCtx.Password = ServerInfo.Password;
            reqCtx.IsSecureConn = ServerInfo.IsSecureMode;
            reqCtx.RequestAgentName = AgentName;
            reqCtx.TimeOutMilliseconds = TimeOutMillSec;
            // The caller's token source is used, so the caller can cancel this request.
            reqCtx.cancellationToken = reqCancellation;
            reqCtx.RequestParam = new Dictionary<String, String>();
            reqCtx.RequestParam.Add("sid", Sid);
            reqCtx.RequestParam1 = new Dictionary<string, UInt64>();
            reqCtx.ObjExtData = null;
            reqCtx.HttpSYSResponseCallback = null;
            SYSRequest request = new SYSRequest(reqCtx);

            lock (QtsHttpSystem.LockingVar)
            {
                this.SYSRequestList.Add(request);
            }
            try
            {
                resultReq = await request.Send();
                // Any result other than Success becomes QNAPIResultFailException; the finally
                // below still removes the request from the list.
                if (resultReq != APIResult.Success)
                    throw new QnException.QNAPIResultFailException();
            }
            catch (Exception exception)
            {
                throw exception;
            }
            finally
            {
                // Removal runs on every exit path, the same way as in GetSystemSetting.
                if (request != null)
                {
                    lock (QtsHttpSystem.LockingVar)
                    {
                        foreach (var requestobj in SYSRequestList)
                        {
                            if (ReferenceEquals(requestobj, request))
                            {
                                SYSRequestList.Remove(requestobj);
                                request = null;
                                break;
                            }
                        }
                    }
                }
            }
        }   
        #endregion //EnableFileStation


        #region EnableFileStationAsync
        /// <summary>
        /// Async EnableFileStation
        /// </summary>
        /// <param name="objExtData">object extend data</param>
        /// <param name="systemCallback"> SystemCallback </param>
        /// <returns>IRequestBase</returns>
        public async Task<IRequestBase> EnableFileStationAsync(object objExtData, AsyncResponseCallback systemCallback)
        {
            APIResult loginresult = APIResult.Failure;
            if (HasLogin == false)
            {
                // Not being logged in yields null, the same as a failed Send below.
                loginresult = APIResult.FailureNotAuthorization;
                return null;
            }

            SysRequestCTX reqCtx = new SysRequestCTX();
            reqCtx.IsAsync = true;
            // Same operation as EnableFileStation, but the outcome also travels through
            // systemCallback along with objExtData.
            reqCtx.Operation = QTSHTTPOperationSys.EnableFileStstion;
            reqCtx.PortNum = ServerInfo.PortNumber;
            reqCtx.HostName = ServerInfo.HostName;
            reqCtx.UserName = ServerInfo.UserName;
            reqCtx.Password = ServerInfo.Password;
            reqCtx.IsSecureConn = ServerInfo.IsSecureMode;
            reqCtx.RequestAgentName = AgentName;
            reqCtx.TimeOutMilliseconds = TimeOutMillSec;
            reqCtx.cancellationToken = new CancellationTokenSource();
            reqCtx.RequestParam = new Dictionary<String, String>();
            reqCtx.RequestParam.Add("sid", Sid);
            reqCtx.RequestParam1 = new Dictionary<string, UInt64>();
            reqCtx.ObjExtData = objExtData;
            reqCtx.HttpSYSResponseCallback = systemCallback;
            SYSRequest request = new SYSRequest(reqCtx);

            lock (QtsHttpSystem.LockingVar)
            {
                this.SYSRequestList.Add(request);
            }

            loginresult = await request.Send();
            if (loginresult == APIResult.Success)
            {
                // As with GetSystemSettingAsync, the request stays listed until DestroyRequest is
                // given this object.
                return request;
            }
            return null;
        }
        #endregion

        /// <summary>
        /// Removes the given request from SYSRequestList by reference under the shared lock. It
        /// returns true whether or not the request was found, including when it is null.
        /// </summary>
        public Boolean DestroyRequest(IRequestBase request)
        {
           
            if (request != null)
            {
                lock (QtsHttpSystem.LockingVar)
                {
                    foreach (var requestobj in SYSRequestList)
                    {
                        if (ReferenceEquals(requestobj, request))
                        {
                            SYSRequestList.Remove(requestobj);
                            // This only clears the local parameter; the caller's reference is
                            // unchanged.
                            request = null;
                            break;
                        }
                    }
                }   
            }

          

            return true;
        }

    }
}
