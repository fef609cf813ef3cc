/*
 * Runs one File Station operation against a NAS and keeps its outcome on the request object. A
 * request context is copied into the request's fields, then Execute or ExecuteAsync switches on
 * lOperation to one handler per operation. Most awaited handlers below follow one shape: put the
 * session id into RequestParam, send through PerformEntireRequestAsync, and on a session timeout
 * log in again through QtsWebSocket, store the new sid for the server, and send once more.
 * Transport failures are read from m_ResultCode and completed replies from response_code, and
 * either becomes OperationResult. Results stay in fields that the Response* accessors hand back
 * afterwards.
 */
using System.Collections.Generic;
using System;
using System.Text;
using System.Threading.Tasks;
using QtsHttp.Comm;
using QtsHttp.FileStaion;
using QtsHttp.FileStation.RequestBase;
using System.Xml.Linq;
using System.IO;
using QtsHttp.FileStationNasSystem.RequestCTX;
using QtsHttp.FileStationNasSystem.RequestExecute;
using QtsHttp.FileStationNasSystem.ResponseExecute;

namespace QtsHttp.FileStation.Request
{
    using System = global::System;
    /// <summary>
    /// This class implement the request of fsion
    /// It can perform a async http request.
    /// </summary>
    public partial class FSRequest : FSRequestBase
    {
        /// <summary>
        /// The five duration keywords, from "oneday" up to "forever". The array is public, static
        /// and writable, so any code can replace it or change its elements, and every FSRequest
        /// sees the change.
        /// </summary>
        public static string[] gValidDurationTypes = {"oneday", "threedays", "oneweek", "onemonth", "forever"};
        /// <summary>
        /// The two link-type keywords, "direct" and "external", kept in one static array shared by
        /// all instances.
        /// </summary>
        public static string[] gDownloadLinkTypes = { "direct", "external" };
        /// <summary>
        /// Network type keywords: "lan", four "wan" entries numbered 0 to 3, and "all". Like the
        /// other g-arrays it is static and mutable.
        /// </summary>
        public static string[] gNetworkTypes = { "lan", "wan0", "wan1", "wan2", "wan3", "all" };
        /// <summary>
        /// Starts at 0. As a static field it holds one value for the whole process, not one per
        /// FSRequest instance.
        /// </summary>
        public static ulong gDownloadOffset = 0;
        /// <summary>
        /// Builds an empty request: operation UnKnown, synchronous mode, blank host and
        /// credentials, port 0, timeout 0, and no callbacks or extra data. Unlike the context
        /// constructor, it does not assign FSCancellation or create the file, share-link, extract
        /// and NAS-info containers.
        /// </summary>
        public FSRequest()
        {
            this.lOperation = QTSHTTPOperationFS.UnKnown;
            this.IsAsync = false;
            this.HostName = string.Empty;
            this.UserName = string.Empty;
            this.Password = string.Empty;
            this.PortNum = 0;
            this.IsSecureConn = false;
            // Both parameter maps start empty. RequestParam carries string values and
            // RequestParam1 carries numeric values as ulong.
            this.RequestParam = new Dictionary<string, string>();
            this.RequestParam1 = new Dictionary<string, ulong>();
            this.RequestAgentName = string.Empty;
            this.TimeOutMilliseconds = 0;
            this.ExtData = null;
            this.HttpFSSyncProgressCallback = null;
            this.HttpFSSyncProgressBytesCallback = null;
            this.HttpFSResponseCallback = null;
            // Hands the agent name, timeout, cancellation source, async flag and the three
            // callbacks to QtsWebSocket. Assignment captures the values as they are now, so
            // reassigning one of these properties later does not update QtsWebSocket unless these
            // assignments run again.
            QtsWebSocket.SendAgentName = RequestAgentName;
            QtsWebSocket.SendTimeoutMillSec = TimeOutMilliseconds;
            QtsWebSocket.RequestCancel = this.FSCancellation;
            QtsWebSocket.IsAsync = IsAsync;
            QtsWebSocket.RequestFSSyncProgressCallback = HttpFSSyncProgressCallback;
            QtsWebSocket.RequestFSSyncProgressBytesCallback = HttpFSSyncProgressBytesCallback;
            QtsWebSocket.RequestAsyncResponseCallback = HttpFSResponseCallback;
        }

        /// <summary>
        /// Builds a ready-to-run request from a RequestCTX. Connection settings, credentials,
        /// callbacks and extra data are taken directly, and both parameter maps are copied entry by
        /// entry. The context is also recorded in Actions so the session-retry path can reach it.
        /// </summary>
        public FSRequest(RequestCTX requestCTX)
        {
            this.lOperation = requestCTX.lOperation;
            this.IsAsync = requestCTX.bAsync;
            this.HostName = requestCTX.strHostName;
            this.UserName = requestCTX.strUserName;
            this.Password = requestCTX.strPassword;
            this.PortNum = requestCTX.lPortNum;
            this.IsSecureConn = requestCTX.bIsSecureConn;
            this.RequestParam = new Dictionary<string, string>();
            // Entries go into a new dictionary instead of sharing the context's one. Later writes
            // by the handlers, such as the "sid" entry, therefore land on this request's map and
            // not on the caller's context.
            foreach (var param in requestCTX.RequestParam)
            {
                RequestParam.Add(param.Key, param.Value);
            }
            this.RequestParam1 = new Dictionary<string, ulong>();
            foreach (var param in requestCTX.RequestParam1)
            {
                RequestParam1.Add(param.Key, param.Value);
            }
            this.RequestAgentName = requestCTX.strRequestAgentName;
            this.TimeOutMilliseconds = requestCTX.nTimeOutMilliseconds;
            this.ExtData = requestCTX.objExtData;
            // If the context brings no CancellationTokenSource, a new one is created, so Abort
            // always has an object to cancel after this constructor. If one is supplied, the
            // caller's source is shared, and cancelling it from either side affects this request.
            this.FSCancellation = requestCTX.cancellationToken ?? new System.Threading.CancellationTokenSource();
            this.HttpFSSyncProgressCallback = requestCTX.HttpFSSyncProgressCallback;
            this.HttpFSSyncProgressBytesCallback = requestCTX.HttpFSSyncProgressBytesCallback;
            this.HttpFSResponseCallback = requestCTX.HttpFSResponseCallback;
            // The result containers are created empty here. The list and object accessors below
            // therefore return empty lists and default objects rather than nothing when an
            // operation stores no results.
            vFileStatusList = new List<FileStatus>();
            vFileList = new List<FileEntry>();
            vShareLinksList = new List<ShareLink>();
            ShareLink = new ShareLink();
            vExtractFileList = new List<ExtractEntry>();
            NasInfo = new NASInfo();
            // The upload stream is taken by reference from the context. No code here opens,
            // rewinds or disposes it.
            UploadStream = requestCTX.UploadStream;
            // The context is recorded in Actions. On a session-timeout retry, the handlers walk
            // Actions and dispose the cancellationToken of each recorded context before resending.
            Actions.Add(requestCTX);

            // Same hand-off to QtsWebSocket as in the parameterless constructor. It runs only
            // after every field above is set, so QtsWebSocket receives the context's agent name,
            // timeout, cancellation source and callbacks, not blanks.
            QtsWebSocket.SendAgentName = RequestAgentName;
            QtsWebSocket.SendTimeoutMillSec = TimeOutMilliseconds;
            QtsWebSocket.RequestCancel = this.FSCancellation;
            QtsWebSocket.IsAsync = IsAsync;
            QtsWebSocket.RequestFSSyncProgressCallback = HttpFSSyncProgressCallback;
            QtsWebSocket.RequestFSSyncProgressBytesCallback = HttpFSSyncProgressBytesCallback;
            QtsWebSocket.RequestAsyncResponseCallback = HttpFSResponseCallback;
        }

        /// <summary>
        /// Reads the FileCount member rather than counting vFileList, so the two can differ.
        /// GetFileListCount and GetFileList both run the same list request.
        /// </summary>
        public override int ResponseFileListCount()
        {
            return this.FileCount;
        }
        /// <summary>
        /// Returns the ShareLink object itself: the one created in the context constructor, or
        /// whatever has been assigned since.
        /// </summary>
        public override ShareLink ResponseShareLink()
        {
            return this.ShareLink;
        }
        
        /// <summary>
        /// Hands back the live list, not a copy. A caller that adds or removes entries changes this
        /// request's results as well.
        /// </summary>
        public override List<ShareLink> ResponseShareLinkList()
        {
            return vShareLinksList;
        }

        /// <summary>
        /// Same live-list rule as the share-link list: callers and this request share one
        /// List&lt;FileEntry&gt; instance.
        /// </summary>
        public override List<FileEntry> ResponseFileList()
        {
            return vFileList;
        }

        /// <summary>
        /// Always yields a FileStatus object. With two statuses stored, the first is returned and
        /// the second is ignored; with a null or empty list, a freshly constructed FileStatus is
        /// returned. Callers cannot tell "no status" from a default status by checking for null.
        /// </summary>
        public override FileStatus ResponseFileStatus()
        {
            if (null != vFileStatusList && 0 != vFileStatusList.Count)
            {
                return vFileStatusList[0];
            }
            else
            {
                FileStatus fileStatus = new FileStatus();
                return fileStatus;
            }
           
        }
        
        public override List<ExtractEntry> ResponseExtractFileList()
        {
            return vExtractFileList;
        }

        public override NASInfo ResponseNASInfo()
        {
            return NasInfo;
        }

        /// <summary>
        /// ChunkUploadID, DownloadStream and FirmwareVersion are returned as stored. Neither
        /// constructor assigns them, so they keep whatever value they had until an operation sets
        /// them.
        /// </summary>
        public override string ResponseChunkUploadID()
        {
            return ChunkUploadID;
        }

        /// <summary>
        /// The caller receives the same Stream object, so reading from it moves the position that
        /// any other holder of the stream sees.
        /// </summary>
        public override System.IO.Stream ResponseDownloadStream()
        {
            return DownloadStream;
        }

        public override string ResponseFirmwareVersion()
        {
            return FirmwareVersion;
        }

        /// <summary>
        /// This function implement the interface of abort
        /// </summary>
        /// <returns>Return the APIResult</returns>
        public override bool Abort()
        {
            // Signals the shared CancellationTokenSource and returns true at once, whether or not
            // an operation is running. It does not wait for the running handler to stop, so
            // OperationResult may still change after Abort returns.
            this.FSCancellation.Cancel();
            return true;
        }

        /// <summary>
        /// This function call the specific request function
        /// </summary>
        protected override void ExecuteAsync()
        {
            // Callback-style dispatch. It calls the handler for lOperation without awaiting it, so
            // completion is reported through the callbacks and not by this method returning.
            // Several operations map to differently named handlers than in Execute; for example,
            // Move calls WebFileManMoveFileAsync here but WebFileManMoveFile there.
            switch (lOperation)
            {
                case QTSHTTPOperationFS.Login:
                    WebFileManLoginWithCallback();
                    break;
                case QTSHTTPOperationFS.Logout:
                    WebFileManLogoutWithCallback();
                    break;
                case QTSHTTPOperationFS.GstShareFolderList:
                    RequestShareFolderList();
                    break;
                case QTSHTTPOperationFS.GetFileListCount:
                // GetFileListCount has no handler of its own and falls through to the same list
                // request as GetFileList.
                case QTSHTTPOperationFS.GetFileList:
                    GetFileList();
                    break;
                case QTSHTTPOperationFS.GetFileStatus:
                    RequestGetFileStatus();
                    break;
                case QTSHTTPOperationFS.Search:
                    SearchFileByCallback();
                    break;
                case QTSHTTPOperationFS.CreateFolder:
                    CreateFolder();
                    break;
                case QTSHTTPOperationFS.Delete:
                    DeleteFile();
                    break;
                case QTSHTTPOperationFS.Copy:
                    CopyFileByCallback();
                    break;
                case QTSHTTPOperationFS.Move:
                    WebFileManMoveFileAsync();
                    break;
                case QTSHTTPOperationFS.CreateShareLink:
                    HttpFSCreateShareLinkAsyncRequest();
                    break;
                case QTSHTTPOperationFS.GetShareLinkList:
                    getShareLinkList();
                    break;
                case QTSHTTPOperationFS.DeleteShareLink:
                    postDeleteShareLinks();
                    break;
                case QTSHTTPOperationFS.UploadFile:
                    LocalUploadFileAsync();
                    break;
                case QTSHTTPOperationFS.DownloadFile:
                    SendAsyncRequestToDownload();
                    break;
                case QTSHTTPOperationFS.Rename:
                    SendRenameFileRequestAsync();
                    break;
                case QTSHTTPOperationFS.UpdateModifyTime:
                    OnSetModifDateHttpRequestInBackground();
                    break;
                case QTSHTTPOperationFS.CompressFiles:
                    CompressFileByCallback();
                    break;
                case QTSHTTPOperationFS.ListContentsExtractedFile:
                    RequestListExtractDirectoryFiles();
                    break;
                case QTSHTTPOperationFS.ExtractedFile:
                    ExtractFileByCallback();
                    break;
                case QTSHTTPOperationFS.GetDomainIPList:
                    GetDomainList();
                    break;
                case QTSHTTPOperationFS.GetTranscodeList:
                    GetTranscodeFileList();
                    break;
                case QTSHTTPOperationFS.AddVideoTransCode:
                    AddVideoTranscodeFileAsync();
                    break;
                case QTSHTTPOperationFS.DeleteVideoTransCode:
                    DeleteVideoTranscodeFileAsync();
                    break;
                case QTSHTTPOperationFS.CreateChunkedUploadID:
                    GetChunkedUploadIdByCallback();
                    break;
                case QTSHTTPOperationFS.ChunkedUpload:
                    ChunkedUploadFileByCallback();
                    break;
                case QTSHTTPOperationFS.DeleteChunkedUploadFile:
                    DeleteChunkedUploadFile();
                    break;
                case QTSHTTPOperationFS.GetFirmwareVersion:
                    WebFileManGetFirmwareVersionAsync();
                    break;
                // Any operation without a case here, including QueryProgress, which only Execute
                // handles, sets FailureParameterInvalid and sends nothing.
                default:
                    OperationResult = APIResult.FailureParameterInvalid;
                    break;
            }
        }


        /// <summary>
        /// This function call the specific request function
        /// </summary>
        protected override async Task Execute()
        {
            // Awaitable dispatch. The matching handler runs to completion, including any login
            // retry, before this Task completes, so OperationResult can be read straight after
            // awaiting Execute.
            switch (lOperation)
            {
                case QTSHTTPOperationFS.Login:
                    await WebFileManLogin();
                    break;
                case QTSHTTPOperationFS.Logout:
                    await WebFileManLogout();
                    break;
                case QTSHTTPOperationFS.GstShareFolderList:
                    await WebFileManGetShareFolderList();
                    break;
                case QTSHTTPOperationFS.GetFileListCount:
                case QTSHTTPOperationFS.GetFileList:
                    await WebFileManGetFileList();
                    break;
                case QTSHTTPOperationFS.GetFileStatus:
                    await WebFileManGetFileStatus();
                    break;
                case QTSHTTPOperationFS.Search:
                    await WebFileManSearch();
                    break;
                case QTSHTTPOperationFS.CreateFolder:
                    await WebFileManCreateFolder();
                    break;
                case QTSHTTPOperationFS.Delete:
                    await WebFileManDeleteFile();
                    break;
                case QTSHTTPOperationFS.Copy:
                    await WebFileManCopyFile();
                    break;
                // QueryProgress exists only in this switch. The callback path treats it as an
                // invalid parameter.
                case QTSHTTPOperationFS.QueryProgress:
                    await WebFileManQueryProcess();
                    break;
                case QTSHTTPOperationFS.Move:
                    await WebFileManMoveFile();
                    break;
                case QTSHTTPOperationFS.CreateShareLink:
                    await WebFileManCreateShareLink();
                    break;
                case QTSHTTPOperationFS.GetShareLinkList:
                    await WebFileManGetShareLinkList();
                    break;
                case QTSHTTPOperationFS.DeleteShareLink:
                    await WebFileManDeleteShareLink();
                    break;
                case QTSHTTPOperationFS.UploadFile:
                    await WebFileManUploadFile();
                    break;
                case QTSHTTPOperationFS.DownloadFile:
                    await WebFileManDownloadFile();
                    break;
                case QTSHTTPOperationFS.Rename:
                    await WebFileManRenameFile();
                    break;
                case QTSHTTPOperationFS.UpdateModifyTime:
                    await OnSetModifDateRequestAsync();
                    break;
                case QTSHTTPOperationFS.CompressFiles:
                    await CompressFile();
                    break;
                case QTSHTTPOperationFS.ListContentsExtractedFile:
                    await RequestListExtractDirectoryFilesAsync();
                    break;
                case QTSHTTPOperationFS.ExtractedFile:
                    await RequestExtractFile();
                    break;
                case QTSHTTPOperationFS.GetDomainIPList:
                    await GetDomainIPList();
                    break;
                case QTSHTTPOperationFS.GetTranscodeList:
                    await GetTranscodeFileListAsync();
                    break;
                case QTSHTTPOperationFS.AddVideoTransCode:
                    await AddVideoTranscodeFileApi();
                    break;
                case QTSHTTPOperationFS.DeleteVideoTransCode:
                    await SendDeleteVideoTransRequestAsync();
                    break;
                case QTSHTTPOperationFS.CreateChunkedUploadID:
                    await SendGetUploadIdRequestAsync();
                    break;
                case QTSHTTPOperationFS.ChunkedUpload:
                    await UploadChunkedFileAsync();
                    break;
                case QTSHTTPOperationFS.DeleteChunkedUploadFile:
                    await RequestDeleteChunkedUploadFile();
                    break;
                case QTSHTTPOperationFS.GetFirmwareVersion:
                    await WebFileManGetFirmwareVersion();
                    break;
                // As in ExecuteAsync, an unmatched operation sets FailureParameterInvalid without
                // touching the network.
                default:
                    OperationResult = APIResult.FailureParameterInvalid;
                    break;
            }
        }

        /// <summary>
        /// This function implement the login request
        /// This function is suitable to NAS
        /// </summary>
        private async void WebFileManLoginAsync()
        {
           // async void wrapper: control returns to the caller at the first incomplete await. The
           // caller gets no Task to await or observe, so an exception is raised on the
           // synchronization context rather than returned. The outcome is visible only through
           // OperationResult and the result fields.
           await WebFileManLogin();
        }
        
        /// <summary>
        /// This function implement the logout request
        /// This function is suitable to NAS
        /// </summary>
        private async void WebFileManLogoutAsync()
        {
            await WebFileManLogout();
        }

        /// <summary>
        /// This function implement the get share folder request
        /// This function is suitable to NAS
        /// </summary>
        private async void WebFileManGetShareFolderListAsync()
        {
            await this.WebFileManGetShareFolderList();
        }
        
        /// <summary>
        /// Lists share folders. The sid is written with the indexer, so it overwrites any "sid"
        /// entry copied from the context instead of failing on a duplicate key. The request is sent
        /// once and, on a session timeout, at most once more after a fresh login. Beyond success,
        /// no server code is told apart.
        /// </summary>
        private async Task WebFileManGetShareFolderList()
        {
            // addition request param
            RequestParam["sid"] = SessionId;

            // A true result means the exchange completed and response_code holds the server's
            // answer. On false, the branches below read m_ResultCode to separate a session timeout
            // or a plain timeout from other failures.
            bool bRet = await PerformEntireRequestAsync();
            // Only a failed send whose code is Result_SessionTimeout starts the re-login path.
            // Every other failure skips straight to the timeout/unknown mapping at the end.
            if (false == bRet && ResultCode.Result_SessionTimeout == m_ResultCode)
            {
                // CheckLoginStatus receives this request and an operation tag string. A null or
                // empty reply ends the call with FailureUserIsNotLoggedIn, and no second send is
                // made.
                string response = await QtsWebSocket.CheckLoginStatus(this, "WebFileManGetShareFolderListFunction");
                if (string.IsNullOrEmpty(response))
                {
                    OperationResult = APIResult.FailureUserIsNotLoggedIn;
                    return;
                }

                // ParseLoginSid extracts the new session id from the login reply. A reply that
                // yields no sid is treated the same as a failed login.
                string sid = ResultCode.ParseLoginSid(response);
                if (false == string.IsNullOrEmpty(sid))
                {
                    bRet = false;
                    // Before the resend, the cancellationToken of every context recorded in
                    // Actions is disposed. This affects each recorded context, not only the first.
                    foreach (var item in Actions)
                    {
                        item.cancellationToken.Dispose();
                    }
                    // The new sid is stored in QtsWebSocket.SID under a key built from HostName
                    // and PortNum. Two servers, or two ports on one host, therefore keep separate
                    // session ids.
                    QtsWebSocket.SID[CommonFunction.ServerUniqueID(HostName, PortNum)] = sid;
                    // Exactly one resend; its result replaces bRet. A second session timeout is
                    // not retried. It falls through to the failure branch, where only
                    // Result_Timeout has its own value, so it becomes UnKnown.
                    bRet = await PerformEntireRequestAsync();
                }
                else
                {
                    OperationResult = APIResult.FailureUserIsNotLoggedIn;
                    // the request fail
                    return;
                }
            }

            // success
            if (true == bRet)
            {
                // check the result code
                if (ResultCode.Result_Success == response_code)
                {
                    // Success is reported only when the server code equals Result_Success.
                    OperationResult = APIResult.Success;
                }
                else
                {
                    // For the share-folder list, any other server code, whatever its value, is
                    // reported as UnKnown.
                    OperationResult = APIResult.UnKnown;
                }
            }
            // the request fail
            else
            {
                // There is a timeout
                if (ResultCode.Result_Timeout == m_ResultCode)
                {
                    // Result_Timeout is the only transport code mapped to its own result here.
                    OperationResult = APIResult.FailureTimeOut;
                }
                // fail
                else
                {
                    // Covers every other transport failure, including a session timeout that
                    // survived the retry, and a cancellation if PerformEntireRequestAsync reports
                    // one as a false result.
                    OperationResult = APIResult.UnKnown;
                }
            }
        }

        /// <summary>
        /// This function implement the get file List request
        /// This function is suitable to NAS
        /// </summary>
        private async void WebFileManGetFileListAsync()
        {
            await this.WebFileManGetFileList();
        }

        /// <summary>
        /// Runs the folder listing for both GetFileList and GetFileListCount, with the same sid,
        /// send and single re-login retry as the share-folder request. Beyond success, it
        /// recognises only two server codes, both about the requested path.
        /// </summary>
        private async Task WebFileManGetFileList()
        {
            // addition request param
            RequestParam["sid"] = SessionId;

            bool bRet = await PerformEntireRequestAsync();
            if (false == bRet && ResultCode.Result_SessionTimeout == m_ResultCode)
            {
                string response = await QtsWebSocket.CheckLoginStatus(this, "WebFileManGetFileListFunction");
                if (string.IsNullOrEmpty(response))
                {
                    OperationResult = APIResult.FailureUserIsNotLoggedIn;
                    return;
                }

                string sid = ResultCode.ParseLoginSid(response);
                if (false == string.IsNullOrEmpty(sid))
                {
                    bRet = false;
                    foreach (var item in Actions)
                    {
                        item.cancellationToken.Dispose();
                    }
                    QtsWebSocket.SID[CommonFunction.ServerUniqueID(HostName, PortNum)] = sid;
                    bRet = await PerformEntireRequestAsync();
                }
                else
                {
                    OperationResult = APIResult.FailureUserIsNotLoggedIn;
                    // the request fail
                    return;
                }
            }

            // success
            if (true == bRet)
            {
                // check the result code
                if (ResultCode.Result_Success == response_code)
                {
                    OperationResult = APIResult.Success;
                }
                else if (ResultCode.Result_PathOutOfRange == response_code)
                {
                    // The server's path-out-of-range code is reported to callers as
                    // FailurePathDoesNotExist.
                    OperationResult = APIResult.FailurePathDoesNotExist;
                }
                else if (ResultCode.Result_PathCanNotBeAccessed == response_code)
                {
                    // An existing but unreadable path gets its own result,
                    // FailurePathCanNotBeAccessed, separate from the missing-path case above.
                    OperationResult = APIResult.FailurePathCanNotBeAccessed;
                }
                else
                {
                    OperationResult = APIResult.UnKnown;
                }
            }
            // the request fail
            else
            {
                // There is a timeout
                if (ResultCode.Result_Timeout == m_ResultCode)
                {
                    OperationResult = APIResult.FailureTimeOut;
                }
                // fail
                else
                {
                    OperationResult = APIResult.UnKnown;
                }
            }
        }

        /// <summary>
        /// This function implement the get file status request
        /// This function is suitable to NAS
        /// </summary>
        private async void WebFileManGetFileStatusAsync()
        {
            await this.WebFileManGetFileStatus();
        }

        /// <summary>
        /// Fetches the status of a file with the shared send-and-retry flow. Four server codes are
        /// distinguished: missing resource names, insufficient rights, invalid parameters, and path
        /// out of range. ResponseFileStatus later returns the first stored status.
        /// </summary>
        private async Task WebFileManGetFileStatus()
        {
            // addition request param
            RequestParam["sid"] = SessionId;

            bool bRet = await PerformEntireRequestAsync();
            if (false == bRet && ResultCode.Result_SessionTimeout == m_ResultCode)
            {
                string response = await QtsWebSocket.CheckLoginStatus(this, "WebFileManGetFileStatusFunction");
                if (string.IsNullOrEmpty(response))
                {
                    OperationResult = APIResult.FailureUserIsNotLoggedIn;
                    return;
                }

                string sid = ResultCode.ParseLoginSid(response);
                if (false == string.IsNullOrEmpty(sid))
                {
                    bRet = false;
                    foreach (var item in Actions)
                    {
                        item.cancellationToken.Dispose();
                    }
                    QtsWebSocket.SID[CommonFunction.ServerUniqueID(HostName, PortNum)] = sid;
                    bRet = await PerformEntireRequestAsync();
                }
                else
                {
                    OperationResult = APIResult.FailureUserIsNotLoggedIn;
                    // the request fail
                    return;
                }
            }

            // success
            if (true == bRet)
            {
                // check the result code
                if (ResultCode.Result_Success == response_code)
                {
                    OperationResult = APIResult.Success;
                }
                else if (ResultCode.Result_ResourceNamesMissing == response_code)
                {
                    // Result_ResourceNamesMissing keeps its meaning as
                    // FailureResourceNamesMissing. Other file operations below map the same code
                    // the same way.
                    OperationResult = APIResult.FailureResourceNamesMissing;
                }
                else if (ResultCode.Result_InsufficientAccessRight == response_code)
                {
                    OperationResult = APIResult.FailureInsufficientAccessRight;
                }
                else if (ResultCode.Result_ParameterInvalid == response_code)
                {
                    // Unlike the listing handlers, status lookup reports a rejected parameter as
                    // FailureParameterInvalid instead of folding it into UnKnown.
                    OperationResult = APIResult.FailureParameterInvalid;
                }
                else if (ResultCode.Result_PathOutOfRange == response_code)
                {
                    OperationResult = APIResult.FailurePathDoesNotExist;
                }
                else
                {
                    OperationResult = APIResult.UnKnown;
                }
            }
            // the request fail
            else
            {
                // There is a timeout
                if (ResultCode.Result_Timeout == m_ResultCode)
                {
                    OperationResult = APIResult.FailureTimeOut;
                }
                // fail
                else
                {
                    OperationResult = APIResult.UnKnown;
                }
            }
        }

        /// <summary>
        /// This function implement the search file request
        /// This function is suitable to NAS
        /// </summary>

        private async void WebFileManSearchAsync()
        {
            await this.WebFileManSearch();
        }
        
        /// <summary>
        /// Runs a search with the same retry flow. The extra codes recognised are "not ready",
        /// missing resource names, and path out of range; the last maps to FailurePathDoesNotExist,
        /// as in the listing.
        /// </summary>
        private async Task WebFileManSearch()
        {
            // addition request param
            RequestParam["sid"] = SessionId;

            bool bRet = await PerformEntireRequestAsync();
            if (false == bRet && ResultCode.Result_SessionTimeout == m_ResultCode)
            {
                string response = await QtsWebSocket.CheckLoginStatus(this, "WebFileManSearchFunction");
                if (string.IsNullOrEmpty(response))
                {
                    OperationResult = APIResult.FailureUserIsNotLoggedIn;
                    return;
                }

                string sid = ResultCode.ParseLoginSid(response);
                if (false == string.IsNullOrEmpty(sid))
                {
                    bRet = false;
                    foreach (var item in Actions)
                    {
                        item.cancellationToken.Dispose();
                    }
                    QtsWebSocket.SID[CommonFunction.ServerUniqueID(HostName, PortNum)] = sid;
                    bRet = await PerformEntireRequestAsync();
                }
                else
                {
                    OperationResult = APIResult.FailureUserIsNotLoggedIn;
                    // the request fail
                    return;
                }
            }

            // success
            if (true == bRet)
            {
                // check the result code
                if (ResultCode.Result_Success == response_code)
                {
                    OperationResult = APIResult.Success;
                }
                else if (ResultCode.Result_NotReady == response_code)
                {
                    // Result_NotReady becomes FailureFSIsNotReady. The download handler uses the
                    // same mapping.
                    OperationResult = APIResult.FailureFSIsNotReady;
                }
                else if (ResultCode.Result_ResourceNamesMissing == response_code)
                {
                    OperationResult = APIResult.FailureResourceNamesMissing;
                }
                else if (ResultCode.Result_PathOutOfRange == response_code)
                {
                    OperationResult = APIResult.FailurePathDoesNotExist;
                }
                else
                {
                    OperationResult = APIResult.UnKnown;
                }
            }
            // the request fail
            else
            {
                // There is a timeout
                if (ResultCode.Result_Timeout == m_ResultCode)
                {
                    OperationResult = APIResult.FailureTimeOut;
                }
                // fail
                else
                {
                    OperationResult = APIResult.UnKnown;
                }
            }
        }

        /// <summary>
        /// This function implement the create folder request
        /// This function is suitable to NAS
        /// </summary>

        private async void WebFileManCreateFolderAsync()
        {
            await this.WebFileManCreateFolder();
        }

        /// <summary>
        /// Creates a folder and has the widest mapping of the handlers here: quota, disk capacity,
        /// secure-access, special-name clashes, delete restrictions and "not supported" each get
        /// their own result. The session retry works exactly as in the other handlers.
        /// </summary>
        private async Task WebFileManCreateFolder()
        {
            // addition request param
            RequestParam["sid"] = SessionId;

            bool bRet = await PerformEntireRequestAsync();
            if (false == bRet && ResultCode.Result_SessionTimeout == m_ResultCode)
            {
                string response = await QtsWebSocket.CheckLoginStatus(this, "WebFileManCreateFolderFunction");
                if (string.IsNullOrEmpty(response))
                {
                    OperationResult = APIResult.FailureUserIsNotLoggedIn;
                    return;
                }

                string sid = ResultCode.ParseLoginSid(response);
                if (false == string.IsNullOrEmpty(sid))
                {
                    bRet = false;
                    foreach (var item in Actions)
                    {
                        item.cancellationToken.Dispose();
                    }
                    QtsWebSocket.SID[CommonFunction.ServerUniqueID(HostName, PortNum)] = sid;
                    bRet = await PerformEntireRequestAsync();
                }
                else
                {
                    OperationResult = APIResult.FailureUserIsNotLoggedIn;
                    // the request fail
                    return;
                }
            }

            // success
            if (true == bRet)
            {
                // check the result code
                if (ResultCode.Result_Success == response_code)
                {
                    OperationResult = APIResult.Success;
                }
                else if (ResultCode.Result_WriteAccessForbidden == response_code)
                {
                    // The plain write-forbidden code is tested first. The more specific
                    // write-forbidden codes below are separate values, each checked by its own
                    // branch.
                    OperationResult = APIResult.FailureWriteAccessForbidden;
                }
                else if (ResultCode.Result_WriteAccessForbiddenOfQuotaExceed == response_code)
                {
                    OperationResult = APIResult.FailureWriteAccessForbiddenOfQuotaExceed;
                }
                else if (ResultCode.Result_WriteAccessForbiddenOfDiskCapacity == response_code)
                {
                    OperationResult = APIResult.FailureWriteAccessForbiddenOfDiskCapacity;
                }
                else if (ResultCode.Result_WriteAccessForbiddenOfMONGODHealth == response_code ||
                            ResultCode.Result_WriteAccessForbiddenOfFSNotReponding == response_code ||
                            ResultCode.Result_WriteAccessForbiddenOfFSCheckingQuota == response_code
                         )
                {
                    // Three server codes collapse into one result: MONGOD health, FS not
                    // responding, and FS checking quota all become
                    // FailureWriteAccessForbiddenOfOTHER. A caller cannot tell these three apart
                    // afterwards.
                    OperationResult = APIResult.FailureWriteAccessForbiddenOfOTHER;
                }
                else if (ResultCode.Result_WriteSecureAccessForbidden == response_code)
                {
                    OperationResult = APIResult.FailureWriteSecureAccessForbidden;
                }
                else if (ResultCode.Result_WriteAccessSameNameAsSpecialShareFolder == response_code)
                {
                    OperationResult = APIResult.FailureWriteAccessSameNameAsSpecialShareFolder;
                }
                else if (ResultCode.Result_WriteAccessSameNameAsSpecialPath == response_code)
                {
                    OperationResult = APIResult.FailureWriteAccessSameNameAsSpecialPath;
                }
                else if (ResultCode.Result_WriteAccessSameNameAsNodeOfSpecialCloud == response_code)
                {
                    OperationResult = APIResult.FailureWriteAccessSameNameAsNodeOfSpecialCloud;
                }
                else if (ResultCode.Result_WriteAccessSameNameAsNodeOfSpecialPath == response_code)
                {
                    OperationResult = APIResult.FailureWriteAccessSameNameAsNodeOfSpecialPath;
                }
                else if (ResultCode.Result_WriteAccessSameNameAsSpecialNode == response_code)
                {
                    OperationResult = APIResult.FailureWriteAccessSameNameAsSpecialNode;
                }
                else if (ResultCode.Result_DeleteForbidden == response_code)
                {
                    // The delete-forbidden codes are mapped here as well, to the same results the
                    // delete handler uses, so a folder-creation reply carrying them is not
                    // reported as UnKnown.
                    OperationResult = APIResult.FailureDeleteForbidden;
                }
                else if (ResultCode.Result_DeleteForbiddenOfVirtualShareFolder == response_code)
                {
                    OperationResult = APIResult.FailureDeleteForbiddenOfVirtualShareFolder;
                }
                else if (ResultCode.Result_NotSupport == response_code)
                {
                    OperationResult = APIResult.FailureNotSupport;
                }
                else
                {
                    OperationResult = APIResult.UnKnown;
                }
            }
            // the request fail
            else
            {
                // There is a timeout
                if (ResultCode.Result_Timeout == m_ResultCode)
                {
                    OperationResult = APIResult.FailureTimeOut;
                }
                // fail
                else
                {
                    OperationResult = APIResult.UnKnown;
                }
            }
        }

        /// <summary>
        /// This function implement the delete file request
        /// This function is suitable to NAS
        /// </summary>

        private async void WebFileManDeleteFileAsync()
        {
            await this.WebFileManDeleteFile();
        }
        
        /// <summary>
        /// Deletes files or folders with the shared retry flow. Its mapping covers permission, busy
        /// resource, invalid name, access rights, write and delete restrictions, secure access, a
        /// Qsync-related delete block, same source and target, and "not supported".
        /// </summary>
        private async Task WebFileManDeleteFile()
        {
            // addition request param
            RequestParam["sid"] = SessionId;

            bool bRet = await PerformEntireRequestAsync();
            if (false == bRet && ResultCode.Result_SessionTimeout == m_ResultCode)
            {
                string response = await QtsWebSocket.CheckLoginStatus(this, "WebFileManDeleteFileFunction");
                if (string.IsNullOrEmpty(response))
                {
                    OperationResult = APIResult.FailureUserIsNotLoggedIn;
                    return;
                }

                string sid = ResultCode.ParseLoginSid(response);
                if (false == string.IsNullOrEmpty(sid))
                {
                    bRet = false;
                    foreach (var item in Actions)
                    {
                        item.cancellationToken.Dispose();
                    }
                    QtsWebSocket.SID[CommonFunction.ServerUniqueID(HostName, PortNum)] = sid;
                    bRet = await PerformEntireRequestAsync();
                }
                else
                {
                    OperationResult = APIResult.FailureUserIsNotLoggedIn;
                    // the request fail
                    return;
                }
            }

            // success
            if (true == bRet)
            {
                // check the result code
                if (ResultCode.Result_Success == response_code)
                {
                    OperationResult = APIResult.Success;
                }
                else if (ResultCode.Result_PermissionDenied == response_code)
                {
                    OperationResult = APIResult.FailurePermissionDenied;
                }
                else if (ResultCode.Result_ResourceIsBusy == response_code)
                {
                    // A busy resource is reported as FailureResourceIsBusy. The rename handler
                    // maps this code the same way.
                    OperationResult = APIResult.FailureResourceIsBusy;
                }
                else if (ResultCode.Result_InvalidFileOrFolderName == response_code)
                {
                    OperationResult = APIResult.FailureInvalidFileOrFolderName;
                }
                else if (ResultCode.Result_InsufficientAccessRight == response_code)
                {
                    OperationResult = APIResult.FailureInsufficientAccessRight;
                }
                else if (ResultCode.Result_WriteAccessForbidden == response_code)
                {
                    OperationResult = APIResult.FailureWriteAccessForbidden;
                }
                else if (ResultCode.Result_DeleteForbidden == response_code)
                {
                    OperationResult = APIResult.FailureDeleteForbidden;
                }
                else if (ResultCode.Result_DeleteForbiddenOfVirtualShareFolder == response_code)
                {
                    OperationResult = APIResult.FailureDeleteForbiddenOfVirtualShareFolder;
                }
                else if (ResultCode.Result_WriteSecureAccessForbidden == response_code)
                {
                    OperationResult = APIResult.FailureWriteSecureAccessForbidden;
                }
                else if (ResultCode.Result_DeleteAccessForbiddenOfQsyncOperation == response_code)
                {
                    OperationResult = APIResult.FailureDeleteAccessForbiddenOfQsyncOperation;
                }
                else if (ResultCode.Result_TargetPathSameAsSource == response_code)
                {
                    // Delete checks Result_TargetPathSameAsSource. Rename checks a different code,
                    // Result_TargetPathSameAsSourcePath, but both end up as
                    // FailureTargetPathSameAsSource.
                    OperationResult = APIResult.FailureTargetPathSameAsSource;
                }
                else if (ResultCode.Result_NotSupport == response_code)
                {
                    OperationResult = APIResult.FailureNotSupport;
                }
                else
                {
                    OperationResult = APIResult.UnKnown;
                }
            }
            // the request fail
            else
            {
                // There is a timeout
                if (ResultCode.Result_Timeout == m_ResultCode)
                {
                    OperationResult = APIResult.FailureTimeOut;
                }
                // fail
                else
                {
                    OperationResult = APIResult.UnKnown;
                }
            }
        }


        /// <summary>
        /// This function implement the copy file request
        /// This function is suitable to NAS
        /// </summary>

        private async void WebFileManCopyFileAsync()
        {
            await this.WebFileManCopyFile();
        }

        /// <summary>
        /// Copies files with the shared retry flow. Only access denial, a file that cannot be
        /// opened, and an existing file or folder at the destination are told apart from UnKnown.
        /// </summary>
        private async Task WebFileManCopyFile()
        {
            // addition request param
            RequestParam["sid"] = SessionId;

            bool bRet = await PerformEntireRequestAsync();
            if (false == bRet && ResultCode.Result_SessionTimeout == m_ResultCode)
            {
                string response = await QtsWebSocket.CheckLoginStatus(this, "WebFileManCopyFileFunction");
                if (string.IsNullOrEmpty(response))
                {
                    OperationResult = APIResult.FailureUserIsNotLoggedIn;
                    return;
                }

                string sid = ResultCode.ParseLoginSid(response);
                if (false == string.IsNullOrEmpty(sid))
                {
                    bRet = false;
                    foreach (var item in Actions)
                    {
                        item.cancellationToken.Dispose();
                    }
                    QtsWebSocket.SID[CommonFunction.ServerUniqueID(HostName, PortNum)] = sid;
                    bRet = await PerformEntireRequestAsync();
                }
                else
                {
                    OperationResult = APIResult.FailureUserIsNotLoggedIn;
                    // the request fail
                    return;
                }
            }

            // success
            if (true == bRet)
            {
                // check the result code
                if (ResultCode.Result_Success == response_code)
                {
                    OperationResult = APIResult.Success;
                }
                else if (ResultCode.Result_AccessForbidden == response_code)
                {
                    // In copy and move, Result_AccessForbidden keeps its name as
                    // FailureAccessForbidden. The share-link handlers map the same code to
                    // FailureInsufficientAccessRight instead.
                    OperationResult = APIResult.FailureAccessForbidden;
                }
                else if (ResultCode.Result_FileNotOpenable == response_code)
                {
                    OperationResult = APIResult.FailureFileNotOpenable;
                }
                else if (ResultCode.Result_FileAlreadyExist == response_code)
                {
                    // A clash with an existing file and a clash with an existing folder are
                    // separate server codes and stay separate results, so a caller can tell which
                    // kind already exists.
                    OperationResult = APIResult.FailureFileAlreadyExist;
                }
                else if (ResultCode.Result_FolderAlreadyExist == response_code)
                {
                    OperationResult = APIResult.FailureFolderAlreadyExist;
                }
                else
                {
                    OperationResult = APIResult.UnKnown;
                }
            }
            // the request fail
            else
            {
                // There is a timeout
                if (ResultCode.Result_Timeout == m_ResultCode)
                {
                    OperationResult = APIResult.FailureTimeOut;
                }
                // fail
                else
                {
                    OperationResult = APIResult.UnKnown;
                }
            }
        }

        /// <summary>
        /// Query the process for copying a file request
        /// This function is suitable to NAS
        /// </summary>
        private async Task WebFileManQueryProcess()
        {
            // addition request param
            RequestParam["sid"] = SessionId;

            // Progress queries skip the session-timeout branch entirely. A Result_SessionTimeout
            // here causes no re-login and falls through to UnKnown.
            bool bRet = await PerformEntireRequestAsync();

            // success
            if (true == bRet)
            {
                // check the result code
                if (ResultCode.Result_Success == response_code)
                {
                    OperationResult = APIResult.Success;
                }
                else if (ResultCode.Result_ParameterInvalid == response_code)
                {
                    // Besides success, the progress query recognises only a rejected parameter.
                    OperationResult = APIResult.FailureParameterInvalid;
                }
                else
                {
                    OperationResult = APIResult.UnKnown;
                }
            }
            // the request fail
            else
            {
                // There is a timeout
                if (ResultCode.Result_Timeout == m_ResultCode)
                {
                    OperationResult = APIResult.FailureTimeOut;
                }
                // fail
                else
                {
                    OperationResult = APIResult.UnKnown;
                }
            }
        }

        /// <summary>
        /// This function implement the move file request
        /// This function is suitable to NAS
        /// </summary>

        private async void WebFileManMoveFileAsync()
        {
            await this.WebFileManMoveFile();
        }
        
        /// <summary>
        /// Moves files with the same retry flow and the same five-way mapping as copy: success,
        /// access forbidden, not openable, file exists, folder exists.
        /// </summary>
        private async Task WebFileManMoveFile()
        {
            // addition request param
            RequestParam["sid"] = SessionId;

            bool bRet = await PerformEntireRequestAsync();
            if (false == bRet && ResultCode.Result_SessionTimeout == m_ResultCode)
            {
                string response = await QtsWebSocket.CheckLoginStatus(this, "WebFileManMoveFileFunction");
                if (string.IsNullOrEmpty(response))
                {
                    OperationResult = APIResult.FailureUserIsNotLoggedIn;
                    return;
                }

                string sid = ResultCode.ParseLoginSid(response);
                if (false == string.IsNullOrEmpty(sid))
                {
                    bRet = false;
                    foreach (var item in Actions)
                    {
                        item.cancellationToken.Dispose();
                    }
                    QtsWebSocket.SID[CommonFunction.ServerUniqueID(HostName, PortNum)] = sid;
                    bRet = await PerformEntireRequestAsync();
                }
                else
                {
                    OperationResult = APIResult.FailureUserIsNotLoggedIn;
                    // the request fail
                    return;
                }
            }

            // success
            if (true == bRet)
            {
                // check the result code
                if (ResultCode.Result_Success == response_code)
                {
                    OperationResult = APIResult.Success;
                }
                else if (ResultCode.Result_AccessForbidden == response_code)
                {
                    OperationResult = APIResult.FailureAccessForbidden;
                }
                else if (ResultCode.Result_FileNotOpenable == response_code)
                {
                    OperationResult = APIResult.FailureFileNotOpenable;
                }
                else if (ResultCode.Result_FileAlreadyExist == response_code)
                {
                    OperationResult = APIResult.FailureFileAlreadyExist;
                }
                else if (ResultCode.Result_FolderAlreadyExist == response_code)
                {
                    OperationResult = APIResult.FailureFolderAlreadyExist;
                }
                else
                {
                    OperationResult = APIResult.UnKnown;
                }
            }
            // the request fail
            else
            {
                // There is a timeout
                if (ResultCode.Result_Timeout == m_ResultCode)
                {
                    OperationResult = APIResult.FailureTimeOut;
                }
                // fail
                else
                {
                    OperationResult = APIResult.UnKnown;
                }
            }
        }

        /// <summary>
        /// This function implement the create ShareLink request
        /// This function is suitable to NAS
        /// </summary>

        private async void WebFileManCreateShareLinkAsync()
        {
            await this.WebFileManCreateShareLink();
        }

        /// <summary>
        /// Creates a share link with the shared retry flow. Any code other than success or access
        /// denial becomes UnKnown.
        /// </summary>
        private async Task WebFileManCreateShareLink()
        {
            // addition request param
            RequestParam["sid"] = SessionId;

            bool bRet = await PerformEntireRequestAsync();
            if (false == bRet && ResultCode.Result_SessionTimeout == m_ResultCode)
            {
                string response = await QtsWebSocket.CheckLoginStatus(this, "WebFileManCreateShareLinkFunction");
                if (string.IsNullOrEmpty(response))
                {
                    OperationResult = APIResult.FailureUserIsNotLoggedIn;
                    return;
                }

                string sid = ResultCode.ParseLoginSid(response);
                if (false == string.IsNullOrEmpty(sid))
                {
                    bRet = false;
                    foreach (var item in Actions)
                    {
                        item.cancellationToken.Dispose();
                    }
                    QtsWebSocket.SID[CommonFunction.ServerUniqueID(HostName, PortNum)] = sid;
                    bRet = await PerformEntireRequestAsync();
                }
                else
                {
                    OperationResult = APIResult.FailureUserIsNotLoggedIn;
                    // the request fail
                    return;
                }
            }

            // success
            if (true == bRet)
            {
                // check the result code
                if (ResultCode.Result_Success == response_code)
                {
                    OperationResult = APIResult.Success;
                }
                else if (ResultCode.Result_AccessForbidden == response_code)
                {
                    // An access-forbidden reply here is reported as
                    // FailureInsufficientAccessRight, not FailureAccessForbidden as in copy and
                    // move.
                    OperationResult = APIResult.FailureInsufficientAccessRight;
                }
                else
                {
                    OperationResult = APIResult.UnKnown;
                }
            }
            // the request fail
            else
            {
                // There is a timeout
                if (ResultCode.Result_Timeout == m_ResultCode)
                {
                    OperationResult = APIResult.FailureTimeOut;
                }
                // fail
                else
                {
                    OperationResult = APIResult.UnKnown;
                }
            }
        }

        /// <summary>
        /// This function implement the get ShareLink list request
        /// This function is suitable to NAS
        /// </summary>

        private async void WebFileManGetShareLinkListAsync()
        {
            await this.WebFileManGetShareLinkList();
        }

        /// <summary>
        /// Lists existing share links with the shared retry flow and the same two-case mapping as
        /// share-link creation.
        /// </summary>
        private async Task WebFileManGetShareLinkList()
        {
            // addition request param
            RequestParam["sid"] = SessionId;

            bool bRet = await PerformEntireRequestAsync();
            if (false == bRet && ResultCode.Result_SessionTimeout == m_ResultCode)
            {
                string response = await QtsWebSocket.CheckLoginStatus(this, "WebFileManGetShareLinkListFunction");
                if (string.IsNullOrEmpty(response))
                {
                    OperationResult = APIResult.FailureUserIsNotLoggedIn;
                    return;
                }

                string sid = ResultCode.ParseLoginSid(response);
                if (false == string.IsNullOrEmpty(sid))
                {
                    bRet = false;
                    foreach (var item in Actions)
                    {
                        item.cancellationToken.Dispose();
                    }
                    QtsWebSocket.SID[CommonFunction.ServerUniqueID(HostName, PortNum)] = sid;
                    bRet = await PerformEntireRequestAsync();
                }
                else
                {
                    OperationResult = APIResult.FailureUserIsNotLoggedIn;
                    // the request fail
                    return;
                }
            }

            // success
            if (true == bRet)
            {
                // check the result code
                if (ResultCode.Result_Success == response_code)
                {
                    OperationResult = APIResult.Success;
                }
                else if (ResultCode.Result_AccessForbidden == response_code)
                {
                    // Same translation as share-link creation: access forbidden is reported as
                    // insufficient access rights.
                    OperationResult = APIResult.FailureInsufficientAccessRight;
                }
                else
                {
                    OperationResult = APIResult.UnKnown;
                }
            }
            // the request fail
            else
            {
                // There is a timeout
                if (ResultCode.Result_Timeout == m_ResultCode)
                {
                    OperationResult = APIResult.FailureTimeOut;
                }
                // fail
                else
                {
                    OperationResult = APIResult.UnKnown;
                }
            }
        }

        /// <summary>
        /// This function implement the delete ShareLink request
        /// This function is suitable to NAS
        /// </summary>

        private async void WebFileManDeleteShareLinkAsync()
        {
            await this.WebFileManDeleteShareLink();
        }

        /// <summary>
        /// Deletes share links with the shared retry flow. It has the narrowest mapping: success,
        /// timeout, or UnKnown.
        /// </summary>
        private async Task WebFileManDeleteShareLink()
        {
            // addition request param
            RequestParam["sid"] = SessionId;

            bool bRet = await PerformEntireRequestAsync();
            if (false == bRet && ResultCode.Result_SessionTimeout == m_ResultCode)
            {
                string response = await QtsWebSocket.CheckLoginStatus(this, "WebFileManDeleteShareLinkFunction");
                if (string.IsNullOrEmpty(response))
                {
                    OperationResult = APIResult.FailureUserIsNotLoggedIn;
                    return;
                }

                string sid = ResultCode.ParseLoginSid(response);
                if (false == string.IsNullOrEmpty(sid))
                {
                    bRet = false;
                    foreach (var item in Actions)
                    {
                        item.cancellationToken.Dispose();
                    }
                    QtsWebSocket.SID[CommonFunction.ServerUniqueID(HostName, PortNum)] = sid;
                    bRet = await PerformEntireRequestAsync();
                }
                else
                {
                    OperationResult = APIResult.FailureUserIsNotLoggedIn;
                    // the request fail
                    return;
                }
            }

            // success
            if (true == bRet)
            {
                // check the result code
                if (ResultCode.Result_Success == response_code)
                {
                    OperationResult = APIResult.Success;
                }
                else
                {
                    // Every non-success server code is reported as UnKnown for share-link
                    // deletion, so a caller learns only that it failed.
                    OperationResult = APIResult.UnKnown;
                }
            }
            // the request fail
            else
            {
                // There is a timeout
                if (ResultCode.Result_Timeout == m_ResultCode)
                {
                    OperationResult = APIResult.FailureTimeOut;
                }
                // fail
                else
                {
                    OperationResult = APIResult.UnKnown;
                }
            }
        }

        /// <summary>
        /// This function implement the upload file request
        /// This function is suitable to NAS
        /// </summary>

        private async void WebFileManUploadFileAsync()
        {
            await this.WebFileManUploadFile();
        }
        
        /// <summary>
        /// Uploads a file with the shared retry flow. Its mapping matches folder creation without
        /// the delete codes, plus Result_CanNotOverwrite.
        /// </summary>
        private async Task WebFileManUploadFile()
        {
            // addition request param
            RequestParam["sid"] = SessionId;

            bool bRet = await PerformEntireRequestAsync();
            if (false == bRet && ResultCode.Result_SessionTimeout == m_ResultCode)
            {
                string response = await QtsWebSocket.CheckLoginStatus(this, "WebFileManUploadFileFunction");
                if (string.IsNullOrEmpty(response))
                {
                    OperationResult = APIResult.FailureUserIsNotLoggedIn;
                    return;
                }

                string sid = ResultCode.ParseLoginSid(response);
                if (false == string.IsNullOrEmpty(sid))
                {
                    bRet = false;
                    foreach (var item in Actions)
                    {
                        item.cancellationToken.Dispose();
                    }
                    QtsWebSocket.SID[CommonFunction.ServerUniqueID(HostName, PortNum)] = sid;
                    bRet = await PerformEntireRequestAsync();
                }
                else
                {
                    OperationResult = APIResult.FailureUserIsNotLoggedIn;
                    // the request fail
                    return;
                }
            }

            // success
            if (true == bRet)
            {
                // check the result code
                if (ResultCode.Result_Success == response_code)
                {
                    OperationResult = APIResult.Success;
                }
                else if (ResultCode.Result_WriteAccessForbidden == response_code)
                {
                    OperationResult = APIResult.FailureWriteAccessForbidden;
                }
                else if (ResultCode.Result_WriteAccessForbiddenOfQuotaExceed == response_code)
                {
                    OperationResult = APIResult.FailureWriteAccessForbiddenOfQuotaExceed;
                }
                else if (ResultCode.Result_WriteAccessForbiddenOfDiskCapacity == response_code)
                {
                    OperationResult = APIResult.FailureWriteAccessForbiddenOfDiskCapacity;
                }
                else if (ResultCode.Result_WriteAccessForbiddenOfMONGODHealth == response_code ||
                            ResultCode.Result_WriteAccessForbiddenOfFSNotReponding == response_code ||
                            ResultCode.Result_WriteAccessForbiddenOfFSCheckingQuota == response_code
                         )
                {
                    // As in folder creation, the MONGOD-health, FS-not-responding and
                    // FS-checking-quota codes share one result.
                    OperationResult = APIResult.FailureWriteAccessForbiddenOfOTHER;
                }
                else if (ResultCode.Result_WriteSecureAccessForbidden == response_code)
                {
                    OperationResult = APIResult.FailureWriteSecureAccessForbidden;
                }
                else if (ResultCode.Result_WriteAccessSameNameAsSpecialShareFolder == response_code)
                {
                    OperationResult = APIResult.FailureWriteAccessSameNameAsSpecialShareFolder;
                }
                else if (ResultCode.Result_WriteAccessSameNameAsSpecialPath == response_code)
                {
                    OperationResult = APIResult.FailureWriteAccessSameNameAsSpecialPath;
                }
                else if (ResultCode.Result_WriteAccessSameNameAsNodeOfSpecialCloud == response_code)
                {
                    OperationResult = APIResult.FailureWriteAccessSameNameAsNodeOfSpecialCloud;
                }
                else if (ResultCode.Result_WriteAccessSameNameAsNodeOfSpecialPath == response_code)
                {
                    OperationResult = APIResult.FailureWriteAccessSameNameAsNodeOfSpecialPath;
                }
                else if (ResultCode.Result_WriteAccessSameNameAsSpecialNode == response_code)
                {
                    OperationResult = APIResult.FailureWriteAccessSameNameAsSpecialNode;
                }
                else if (ResultCode.Result_NotSupport == response_code)
                {
                    OperationResult = APIResult.FailureNotSupport;
                }
                else if (ResultCode.Result_CanNotOverwrite == response_code)
                {
                    // Only upload maps Result_CanNotOverwrite, reporting it as
                    // FailureCanNotOverwrite.
                    OperationResult = APIResult.FailureCanNotOverwrite;
                }
                else
                {
                    OperationResult = APIResult.UnKnown;
                }
            }
            // the request fail
            else
            {
                // There is a timeout
                if (ResultCode.Result_Timeout == m_ResultCode)
                {
                    OperationResult = APIResult.FailureTimeOut;
                }
                // fail
                else
                {
                    OperationResult = APIResult.UnKnown;
                }
            }
        }

        /// <summary>
        /// This function implement the download file request
        /// This function is suitable to NAS
        /// </summary>

        private async void WebFileManDownloadFileAsync()
        {
            await this.WebFileManDownloadFile();
        }

        /// <summary>
        /// Downloads a file. Before sending, DownloadPath is chosen from VirtualPath. The send then
        /// follows the shared retry flow, and four server outcomes are told apart: success, not
        /// ready, missing resource names, and insufficient read access.
        /// </summary>
        private async Task WebFileManDownloadFile()
        {
            // addition request param
            RequestParam["sid"] = SessionId;

            // load from DownloadFileSpace
            if (DownloadFileName.Contains("./"))
            {
                // Any name containing "./" anywhere takes VirtualPath unchanged; "./a.txt" and
                // "../a.txt" both match. The default-share-folder scan is skipped.
                DownloadPath = VirtualPath;
            }
            else
            {
                // The scan walks FSConstant.FSDefaultShareFolders in order and stops at the first
                // match. If no folder matches, DownloadPath keeps the value it had before this
                // method ran.
                foreach (var sharefolder in FileStationNasSystem.RequestCTX.FSConstant.FSDefaultShareFolders)
                {
                    // Each folder name gets a leading slash before the test. For example, a list
                    // entry "Public" is checked as "/Public" against VirtualPath.
                    if (IsThisFileUnderThisFolder(VirtualPath, "/" + sharefolder))
                    {
                        // For a match, a trailing slash is appended. For example, VirtualPath
                        // "/Public/docs" becomes DownloadPath "/Public/docs/", while the "./"
                        // branch above adds no slash.
                        DownloadPath = VirtualPath + "/";
                        break;
                    }
                }
            }


            // DownloadPath is set once, before the first send. The re-login resend below reuses it
            // without recomputing.
            bool bRet = await PerformEntireRequestAsync();
            if (false == bRet && ResultCode.Result_SessionTimeout == m_ResultCode)
            {
                string response = await QtsWebSocket.CheckLoginStatus(this, "WebFileManDownloadFileFunction");
                if (string.IsNullOrEmpty(response))
                {
                    OperationResult = APIResult.FailureUserIsNotLoggedIn;
                    return;
                }

                string sid = ResultCode.ParseLoginSid(response);
                if (false == string.IsNullOrEmpty(sid))
                {
                    bRet = false;
                    foreach (var item in Actions)
                    {
                        item.cancellationToken.Dispose();
                    }
                    QtsWebSocket.SID[CommonFunction.ServerUniqueID(HostName, PortNum)] = sid;
                    bRet = await PerformEntireRequestAsync();
                }
                else
                {
                    OperationResult = APIResult.FailureUserIsNotLoggedIn;
                    // the request fail
                    return;
                }
            }

            // success
            if (true == bRet)
            {
                // check the result code
                if (ResultCode.Result_Success == response_code)
                {
                    OperationResult = APIResult.Success;
                }
                else if (ResultCode.Result_NotReady == response_code)
                {
                    OperationResult = APIResult.FailureFSIsNotReady;
                }
                else if (ResultCode.Result_ResourceNamesMissing == response_code)
                {
                    OperationResult = APIResult.FailureResourceNamesMissing;
                }
                else if (ResultCode.Result_ReadAccessForbiddenOfInsufficientAccessRight == response_code)
                {
                    // The read-specific code Result_ReadAccessForbiddenOfInsufficientAccessRight
                    // is reported as the general FailureInsufficientAccessRight.
                    OperationResult = APIResult.FailureInsufficientAccessRight;
                }
                else
                {
                    OperationResult = APIResult.UnKnown;
                }
            }
            // the request fail
            else
            {
                // There is a timeout
                if (ResultCode.Result_Timeout == m_ResultCode)
                {
                    OperationResult = APIResult.FailureTimeOut;
                }
                // fail
                else
                {
                    OperationResult = APIResult.UnKnown;
                }
            }
        }

        /// <summary>
        /// Ascii to Uniocode
        /// </summary>
        private string StringToUnicode(string srcText)
        {
            string dst = "";
            // Characters are taken one at a time, so a surrogate pair is passed to the encoder as
            // two separate one-character strings.
            char[] src = srcText.ToCharArray();
            for (int i = 0; i < src.Length; i++)
            {
                // Encoding.Unicode is UTF-16 little-endian, so one character gives two bytes with
                // the low byte first.
                byte[] bytes = Encoding.Unicode.GetBytes(src[i].ToString());
                string str = "\\u" + bytes[1].ToString("X2") + bytes[0].ToString("X2");
                dst += str;
            }
            return dst;
        }

        /// <summary>
        /// This function implement the rename file request
        /// This function is suitable to NAS
        /// </summary>

        private async void WebFileManRenameFileAsync()
        {
             await this.WebFileManRenameFile();
        }

        /// <summary>
        /// Renames a file or folder with the shared retry flow. Its mapping adds rename-specific
        /// blocks (iSCSI impact, virtual share folder, Qsync) to the general permission and write
        /// codes.
        /// </summary>
        private async Task WebFileManRenameFile()
        {
            // addition request param
            RequestParam["sid"] = SessionId;

            bool bRet = await PerformEntireRequestAsync();
            if (false == bRet && ResultCode.Result_SessionTimeout == m_ResultCode)
            {
                string response = await QtsWebSocket.CheckLoginStatus(this, "WebFileManRenameFileFunction");
                if (string.IsNullOrEmpty(response))
                {
                    OperationResult = APIResult.FailureUserIsNotLoggedIn;
                    return;
                }

                string sid = ResultCode.ParseLoginSid(response);
                if (false == string.IsNullOrEmpty(sid))
                {
                    bRet = false;
                    foreach (var item in Actions)
                    {
                        item.cancellationToken.Dispose();
                    }
                    QtsWebSocket.SID[CommonFunction.ServerUniqueID(HostName, PortNum)] = sid;
                    bRet = await PerformEntireRequestAsync();
                }
                else
                {
                    OperationResult = APIResult.FailureUserIsNotLoggedIn;
                    // the request fail
                    return;
                }
            }

            // success
            if (true == bRet)
            {
                // check the result code
                if (ResultCode.Result_Success == response_code)
                {
                    OperationResult = APIResult.Success;
                }
                else if (ResultCode.Result_ParameterInvalid == response_code)
                {
                    OperationResult = APIResult.FailureParameterInvalid;
                }
                else if (ResultCode.Result_PermissionDenied == response_code)
                {
                    OperationResult = APIResult.FailurePermissionDenied;
                }
                else if (ResultCode.Result_ResourceIsBusy == response_code)
                {
                    OperationResult = APIResult.FailureResourceIsBusy;
                }
                else if (ResultCode.Result_InvalidFileOrFolderName == response_code)
                {
                    OperationResult = APIResult.FailureInvalidFileOrFolderName;
                }
                else if (ResultCode.Result_InsufficientAccessRight == response_code)
                {
                    OperationResult = APIResult.FailureInsufficientAccessRight;
                }
                else if (ResultCode.Result_WriteAccessForbidden == response_code)
                {
                    OperationResult = APIResult.FailureWriteAccessForbidden;
                }
                else if (ResultCode.Result_RenameAccessForbiddenOfImpactOnIscsi == response_code)
                {
                    // Rename reports the iSCSI and virtual-share-folder restrictions as their own
                    // results rather than as a general write denial.
                    OperationResult = APIResult.FailureRenameAccessForbiddenOfImpactOnIscsi;
                }
                else if (ResultCode.Result_RenameAccessForbiddenOfVirtualShareFolder == response_code)
                {
                    OperationResult = APIResult.FailureRenameAccessForbiddenOfVirtualShareFolder;
                }
                else if (ResultCode.Result_TargetPathSameAsSourcePath == response_code)
                {
                    // Rename checks Result_TargetPathSameAsSourcePath, a different code from the
                    // one delete checks, but reports the same FailureTargetPathSameAsSource.
                    OperationResult = APIResult.FailureTargetPathSameAsSource;
                }
                else if (ResultCode.Result_WriteSecureAccessForbidden == response_code)
                {
                    OperationResult = APIResult.FailureWriteSecureAccessForbidden;
                }
                else if (ResultCode.Result_RenameAccessForbiddenOfQsyncOperation == response_code)
                {
                    // The Qsync-related block has separate codes for rename and delete, and each
                    // handler maps only its own.
                    OperationResult = APIResult.FailureRenameAccessForbiddenOfQsyncOperation;
                }
                else if (ResultCode.Result_NotSupport == response_code)
                {
                    OperationResult = APIResult.FailureNotSupport;
                }
                else
                {
                    OperationResult = APIResult.UnKnown;
                }
            }
            // the request fail
            else
            {
                // There is a timeout
                if (ResultCode.Result_Timeout == m_ResultCode)
                {
                    OperationResult = APIResult.FailureTimeOut;
                }
                // fail
                else
                {
                    OperationResult = APIResult.UnKnown;
                }
            }
        }

        /// <summary>
        /// This function implement the update file modify time request
        /// This function is suitable to NAS
        /// </summary>

        private async void WebFileManUpdateFileModifyTimeAsync()
        {
            // Fire-and-forget like the other async void wrappers: the caller cannot await the
            // modify-time update, and a failure surfaces only through OperationResult or as an
            // exception on the synchronization context.
            await this.WebFileManUpdateFileModifyTime();
        }
    }
}
