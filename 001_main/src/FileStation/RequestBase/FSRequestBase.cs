using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.IO;
using System.Threading;
using QtsHttp.Comm;
using QtsHttp.FileStationNasSystem.RequestCTX;
using QtsHttp.FileStaion;
using QtsHttp.TransBridge;


namespace QtsHttp.FileStation.RequestBase
{
    /// <summary>
    /// Request Class to be inherited for all upcoming FS requests.
    /// </summary>
	public class FSRequestBase : IRequestBase
	{
        /// <summary>
        /// Set before Send. It decides whether Send waits for the request and whether Execute or
        /// ExecuteAsync runs.
        /// </summary>
        private bool isAsync;
		/// <summary>
		/// Sets asynchrnous processing
		/// </summary>
        protected bool IsAsync { get => isAsync; set => isAsync = value; }
		/// <summary>
		/// Sets if processing should exit
		/// </summary>
        private bool bExit;
        #region Properties
        private string fsSid;
        public string FSSid { get => fsSid; set => fsSid = value; }
        private string fsProcessId;
        public string FSProcessid { get => fsProcessId; set => fsProcessId = value; }
        private ulong fsProgressErrorCode;
        public ulong FSProgressErrorCode { get => fsProgressErrorCode; set => fsProgressErrorCode = value; }
        private uint fsProgress;
        public uint FSProgress { get => fsProgress; set => fsProgress = value; }
        private bool isFsAdmin;
        public bool IsFSAdmin { get => isFsAdmin; set => isFsAdmin = value; }
        private CancellationTokenSource fsCancellation;
        public CancellationTokenSource FSCancellation { get => fsCancellation; set => fsCancellation = value; }

        private APIResult fsOperationResult;
        /// <summary>
        /// Sets response result
        /// </summary>
        protected APIResult OperationResult { get => fsOperationResult; set => fsOperationResult = value; }
        private int fsFileCount;
        /// <summary>
        /// sets processedfile count
        /// </summary>
        protected int FileCount { get => fsFileCount; set => fsFileCount = value; }
        private int fsnAbort;
        /// <summary>
        /// Unknown
        /// </summary>
        protected int nAbort { get => fsnAbort; set => fsnAbort = value; }
        private ShareLink shareLink;
        /// <summary>
        /// Gets ShareLink
        /// </summary>
        protected ShareLink ShareLink { get => shareLink; set => shareLink = value; }
        private string shareLinkURL;
        /// <summary>
        /// Gets Share LInk URL
        /// </summary>
        protected string ShareLinkURL { get => shareLinkURL; set => shareLinkURL = value; }
        private QTSHTTPOperationFS lfsOperation;
        /// <summary>
        /// Generic Request Object
        /// </summary>
        protected QTSHTTPOperationFS lOperation { get => lfsOperation; set => lfsOperation = value; }
        private string nasHostName;
        /// <summary>
        /// NAS Host
        /// </summary>
        protected string HostName { get => nasHostName; set => nasHostName = value; }
        private string nasUserName;
        /// <summary>
        /// NAS UserName
        /// </summary>
        protected string UserName { get => nasUserName; set => nasUserName = value; }
        private string fsPassword;
        /// <summary>
        /// NAS Password
        /// </summary>
        protected string Password { get => fsPassword; set => fsPassword = value; }
        private long nasPortNum;
        /// <summary>
        /// NAS Port
        /// </summary>
        protected long PortNum { get => nasPortNum; set => nasPortNum = value; }
        private bool fsIsSecureConn;
        /// <summary>
        /// Sets IsSecure
        /// </summary>
        protected bool IsSecureConn { get => fsIsSecureConn; set => fsIsSecureConn = value; }

        private Dictionary<string, string> requestParam;
        /// <summary>
        /// Gets name value pair aparameters in string value
        /// </summary>
        protected Dictionary<string, string> RequestParam { get => requestParam; set => requestParam = value; }
        private Dictionary<string, ulong> requestParam1;
        /// <summary>
        /// Gets name value pair aparameters in ulong value
        /// </summary>
        protected Dictionary<string, ulong> RequestParam1 { get => requestParam1; set => requestParam1 = value; }
        private string requestAgentName;
        /// <summary>
        /// Gets the request agent name
        /// </summary>
        protected string RequestAgentName { get => requestAgentName; set => requestAgentName = value; }
        private int fsTimeOutMilliseconds;
        /// <summary>
        /// Unknown 
        /// </summary>
        protected int TimeOutMilliseconds { get => fsTimeOutMilliseconds; set => fsTimeOutMilliseconds = value; }
        private object fsExtData;
        /// <summary>
        /// Unknown
        /// </summary>
        protected object ExtData { get => fsExtData; set => fsExtData = value; }

        private List<FileStatus> fileStatusList;
        protected List<FileStatus> vFileStatusList { get => fileStatusList; set => fileStatusList = value; }
        private List<FileEntry> fileList;
        protected List<FileEntry> vFileList { get => fileList; set => fileList = value; }
        private List<ShareLink> shareLinksList;
        protected List<ShareLink> vShareLinksList { get => shareLinksList; set => shareLinksList = value; }
        private int extractFileCount;
        protected int ExtractFileCount { get => extractFileCount; set => extractFileCount = value; }
        private List<ExtractEntry> extractFileList;
        protected List<ExtractEntry> vExtractFileList { get => extractFileList; set => extractFileList = value; }
        private string chunkUploadID;
        protected string ChunkUploadID { get => chunkUploadID; set => chunkUploadID = value; }
        private Stream downloadStream;
        protected Stream DownloadStream { get => downloadStream; set => downloadStream = value; }
        private Stream uploadStream;
        protected Stream UploadStream { get => uploadStream; set => uploadStream = value; }
        private String firmwareVersion;
        protected  String FirmwareVersion { get => firmwareVersion; set => firmwareVersion = value; }

        /// <summary>
        /// Sync Progress call back to callr the caller on download or upload progress.
        /// </summary>
        protected SyncProgressCallback HttpFSSyncProgressCallback = null;
        /// <summary>
        /// Sync Progress call back to callr the caller on download or upload progress to bytes.
        /// </summary>
        protected SyncProgressBtyesCallback HttpFSSyncProgressBytesCallback = null;
        /// <summary>
        /// A callback to client
        /// </summary>
        protected AsyncResponseCallback HttpFSResponseCallback = null;
        /// <summary>
        /// NAS Information 
        /// </summary>
        protected NASInfo NasInfo = null;
        /// <summary>
        /// Socket to comunicate to NAS
        /// </summary>
        protected HttpSocketComponent QtsWebSocket = null;
        #endregion Properties

        #region -- Constructor --
        /// <summary>
        /// Every request gets its own HttpSocketComponent. Parameter dictionaries, lists, streams
        /// and connection settings stay null until a derived class assigns them.
        /// </summary>
        protected FSRequestBase()
        {
            // Only the constructor writes bExit here. While it stays false, ProcessRequest always
            // goes on to run the request.
            bExit = false;
            IsFSAdmin = false;
            FileCount = 0;
            FSProgressErrorCode = 0;
            FSProgress = 0;
            nAbort = 0;
            QtsWebSocket = new HttpSocketComponent();
        }
        #endregion Constructor
        #region -- Virtual and Abstracts -- 
        /// <summary>
        /// Execute the request remote service in an asynchrnous way.
        /// </summary>
        /// <returns>Returns the result of execution</returns>
        protected virtual async Task Execute()
        {
        }
        /// <summary>
        /// Execute the request remote service in an synchrnous way.
        /// </summary>
        protected virtual void ExecuteAsync()
        {
            //Implemented in the derived classes for more specific behaviors
        }
        /// <summary>
        /// Abort driver for the request.
        /// </summary>
        /// <returns>true if success</returns>
        public virtual bool Abort()
        {
            // The default reports success without stopping anything. A request that can really be
            // stopped has to override it.
            return true;
        }
        /// <summary>
        /// Returns the count of file if available.
        /// </summary>
        /// <returns>Count of remote file</returns>
        public virtual int ResponseFileListCount()
        {
            return 0;
        }
        /// <summary>
        /// Returns the file list for the request
        /// </summary>
        /// <returns>File list</returns>
        public virtual List<FileEntry> ResponseFileList()
        {
            // The Response defaults return empty objects rather than null, so a request type
            // without such a result still gives callers something to read.
            List<FileEntry> localFileList = new List<FileEntry>();
            return localFileList;
        }
        /// <summary>
        /// Returns the ShareLink result for the request
        /// </summary>
        /// <returns>ShareLink result</returns>
        public virtual ShareLink ResponseShareLink()
        {
            ShareLink localShareLink = new ShareLink();
            return localShareLink;
        }
        /// <summary>
        /// Returns the ShareLink list result for the request
        /// </summary>
        /// <returns>ShareLink list result</returns>
        public virtual List<ShareLink> ResponseShareLinkList()
        {
            List<ShareLink> localShareLinksList = new List<ShareLink>();
            return localShareLinksList;
        }
        
        public virtual FileStatus ResponseFileStatus()
        {
            FileStatus localFileStatus = new FileStatus();
            return localFileStatus;
        }
        public virtual List<ExtractEntry> ResponseExtractFileList()
        {
            List<ExtractEntry> localExtractFileList = new List<ExtractEntry>();
            return localExtractFileList;
        }
        public virtual NASInfo ResponseNASInfo()
        {
            NASInfo localNasInfo = new NASInfo();
            return localNasInfo;
        }
        public virtual string ResponseChunkUploadID()
        {
            // Empty, not null, when the request has no chunked upload.
            return "";
        }
        public virtual Stream ResponseDownloadStream()
        {
            // Unlike the other defaults this returns null, so callers must check before using the
            // stream.
            return null;
        }
        public virtual string ResponseFirmwareVersion()
        {
            string localFirmwareVersion = string.Empty;
            return localFirmwareVersion;
        }
        #endregion Virtual and Abstracts 

        #region-- Send --
        /// <summary>
        /// Sends the Request to ZENRATEC Server.
        /// </summary>
        /// <returns>Operation Result API Success/ Failure</returns>
        public async Task<APIResult> Send()
        {
            // Failure is only a starting value; both branches below overwrite it.
            APIResult localOperationResult = APIResult.Failure;
            if (IsAsync == true)
            {
                // This call is not awaited. Send returns once ProcessRequest reaches its first
                // incomplete await, and Success means only that processing started. Exceptions
                // from this task never reach the caller of Send.
                ProcessRequest();
                localOperationResult = APIResult.Success;
            }
            else
            {
                // Waits for Execute to finish, then returns whatever Execute left in
                // OperationResult. If Execute never assigns it, the field's default value comes
                // back.
                await ProcessRequest();
                localOperationResult = OperationResult;
            }
            return localOperationResult;
        }
        #endregion Send

        #region -- Private --
        /// <summary>
        /// Process the request to connect to remote server
        /// </summary>
        /// <returns>Task Instance when deliever response back.</returns>
        private async Task ProcessRequest()
        {
            // With bExit set, nothing is sent. Send then returns OperationResult unchanged in sync
            // mode, or Success in async mode.
            if (bExit == false)
            {
                // ConnectServer always returns true, so this branch always runs.
                if (ConnectServer() == true)
                {
                    if (IsAsync == true)
                    {
                        // The synchronous ExecuteAsync is moved to a thread-pool thread so the
                        // caller isn't blocked. In sync mode the async Execute is awaited instead,
                        // despite the names.
                        await Task.Run(ExecuteAsync);
                    }
                    else
                    {
                        await Execute();
                    }
                    // Reached only when Execute or ExecuteAsync completes without throwing. An
                    // exception skips DisconnectServer.
                    DisconnectServer();
                }
            }
        }
        /// <summary>
        /// Connects to the server.
        /// </summary>
        /// <returns>Returns true on success connection</returns>
        private bool ConnectServer()
        {
            bool flag = true;
            return flag;
        }
        private bool DisconnectServer()
        {
            bool flag = true;
            return flag;
        }
        #endregion Private
    }
    
}
