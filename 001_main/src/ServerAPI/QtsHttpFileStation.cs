using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Net.Http;
using System.Net.Http.Headers;
using System.IO;
using System.Threading;
using System.Diagnostics;
using System.Xml.Serialization;
using System.Net;
using QtsHttp;
using QtsHttp.Comm;
using QtsHttp.FileStation.Request;
using QtsHttp.FileStaion;
using QtsHttp.System.Request;
using QtsHttp.FileStationNasSystem.RequestCTX;

namespace QtsHttp.ServerAPI
{
    public partial class QtsHttpFileStation : QtsHttp.FileStaion.IQtsHttpFileStation
    {
        #region Private Members
        private bool HasLogin { get; set; }
        private string Sid { get; set; }
        private bool IsAdmin { get; set; }
        private ServerInfo ServerInfo { get; set; }
        private List<FSRequest> FSRequestList { get; set; }
        private List<SYSRequest> SYSRequestList { get; set; }
        #endregion
        #region Public Members
        public string AgentName { get; set; }
        public int TimeOutMillSec { get; set; }
        #endregion
        public QtsHttpFileStation()
        {
            this.HasLogin = false;
            this.IsAdmin = false;

            this.ServerInfo = new ServerInfo();
            this.ServerInfo.HostName = string.Empty;
            this.ServerInfo.PortNumber = 0;
            this.ServerInfo.UserName = string.Empty;
            this.ServerInfo.Password = string.Empty;
            this.ServerInfo.IsSecureMode = false;
            this.ServerInfo.ComputerName = string.Empty;

            this.AgentName = "ZENRATECQtsHttpC#SDKforWindowsStore1.0.0";//Default value
            // The timeout is in milliseconds, so 30000 means 30 seconds per request unless the
            // caller changes it.
            this.TimeOutMillSec = 30000;//Default value
            this.FSRequestList = new List<FSRequest>();

        }
        /// <summary>
        /// This function is for fetching server firmware version
        /// </summary>
        /// <returns>Firmware version</returns>
        public async Task<string> GetFirmwareVersion(CancellationTokenSource reqCancellation)
        {
            // The blocking form throws when not logged in, while GetFirmwareVersionAsync returns
            // null for the same case.
            if (!HasLogin)
                throw new QtsHttp.Comm.QnException.QNnotAuthorizationException();

            FSRequest req = new FSRequest(this.NewFirmwareVersionCTX(false, null, null, reqCancellation));
            // FSRequestList is shared with other requests, so every add and remove goes through
            // LockingVar.
            lock (LockingVar)
            {
                this.FSRequestList.Add(req);
            }
            try
            {
                if (await req.Send() != APIResult.Success)
                    throw new QtsHttp.Comm.QnException.QNAPIResultFailException();
                return req.ResponseFirmwareVersion();
            }
            finally
            {
                // Removal sits in finally, so the request leaves the list on success, on a failed
                // result and on a cancellation or network exception alike.
                lock (LockingVar)
                {
                    this.FSRequestList.Remove(req);
                }
            }
        }
        public async Task<IRequestBase> GetFirmwareVersionAsync(object objExtData, AsyncResponseCallback fsCallback)
        {
            if (!HasLogin)
                return null;

            // No token is supplied by the caller here, so a new CancellationTokenSource is created
            // for the request.
            FSRequest req = new FSRequest(this.NewFirmwareVersionCTX(true, objExtData, fsCallback, new CancellationTokenSource()));
            lock (LockingVar)
            {
                this.FSRequestList.Add(req);
            }
            // A non-success send gives null, and the caller cannot tell it apart from the
            // not-logged-in case.
            if (await req.Send() == APIResult.Success)
                return req;

            return null;
        }
        /// <summary>
        /// The host, port, credentials, agent name and timeout are copied into the context when it
        /// is built. Later changes to ServerInfo or TimeOutMillSec do not affect a request that is
        /// already created.
        /// </summary>
        private RequestCTX NewFirmwareVersionCTX(bool bAsync, object objExtData, AsyncResponseCallback fsCallback, CancellationTokenSource reqCancellation)
        {
            RequestCTX ctx = new RequestCTX();
            ctx.bAsync = bAsync;
            ctx.lOperation = QTSHTTPOperationFS.GetFirmwareVersion;
            ctx.lPortNum = this.ServerInfo.PortNumber;
            ctx.strHostName = this.ServerInfo.HostName;
            ctx.strUserName = this.ServerInfo.UserName;
            ctx.strPassword = this.ServerInfo.Password;
            ctx.bIsSecureConn = this.ServerInfo.IsSecureMode;
            ctx.strRequestAgentName = this.AgentName;
            ctx.nTimeOutMilliseconds = this.TimeOutMillSec;
            ctx.cancellationToken = reqCancellation;
            ctx.RequestParam = new Dictionary<string, string>();
            // The session id from login goes with every request. Before login this is still unset,
            // which is why the public callers check HasLogin first.
            ctx.RequestParam.Add("sid", this.Sid);
            ctx.RequestParam1 = new Dictionary<string, ulong>();
            ctx.objExtData = objExtData;
            // No progress callback applies to a firmware query; only the response callback is
            // used, and only when bAsync is true.
            ctx.HttpFSSyncProgressCallback = null;
            ctx.HttpFSResponseCallback = fsCallback;
            return ctx;
        }

        #region Share Folder
        /// <summary>
        /// This function is for getting file list count from share folder of NAS
        /// </summary>
        /// <param name="reqCancellation">This is the cancellation token for canceling querying file list count from share folder of NAS</param>
        /// <param name="strPath">This is the path of share folder of NAS</param>
        /// <returns>File list count from share folder NAS</returns>
        public async Task<int> GetFileListCount(string strPath, CancellationTokenSource reqCancellation)
        {
            // The wrapper only forwards; the path and cancellation semantics are those of
            // GetShareFolderListCount.
            return await GetShareFolderListCount(strPath, reqCancellation);
        }
        public async Task<IRequestBase> GetFileListCountAsync(string strPath, object objExtData, AsyncResponseCallback pfHttpFSCallback)
        {
            return await GetFileListCount(strPath, objExtData, pfHttpFSCallback);
        }

        /// <summary>
        /// This function is for fetching file list information 
        /// </summary>
        /// <param name="reqCancellation">This is the cancellation token for canceling fetching file list information </param>
        /// <param name="strPath">This is the path of share folder of NAS</param>
        /// <returns>This is the file list from share folder of NAS. You can browse the folder by this function</returns>
        public async Task<List<FileEntry>> GetFileList(string strPath, int nStartIdx, int nFileLimit, CancellationTokenSource reqCancellation)
        {
            return await getFileList(strPath, nStartIdx, nFileLimit, reqCancellation);
        }
        public async Task<IRequestBase> GetFileListAsync(string strPath, int nStartIdx, int nFileLimit, object objExtData, AsyncResponseCallback pfHttpFSCallback)
        {
            return await GetFileList(strPath, nStartIdx, nFileLimit, objExtData, pfHttpFSCallback);
        }

        /// <summary>
        /// This function is for getting file's URL
        /// </summary>
        /// <param name="strPath">This is the file and path of NAS</param>
        /// <returns>This function would return the file URL</returns>
        public string GetFileURL(string strFileFullPath)
        {
            string strURL = string.Empty;
            // The path must contain a "/"; otherwise LastIndexOf returns -1 and the Substring call
            // throws. For "/pic/001.jpg" index is 4, path is "/pic" and file is "001.jpg" (length
            // 12 - 4 - 1 = 7). For "/a.jpg" the path becomes an empty string.
            int index = strFileFullPath.LastIndexOf("/");
            string path = strFileFullPath.Substring(0, index);
            string file = strFileFullPath.Substring(index + 1, strFileFullPath.Length - path.Length - 1);
            // Folder and file name are escaped separately so the "/" separators inside the folder
            // become %2F, while the split point between folder and name survives.
            string path_encode = Uri.EscapeDataString(path); /* C# code */
            file = Uri.EscapeDataString(file);


            // The split and escaping run before this check, so a path without "/" throws even when
            // not logged in. Once the path is valid, a missing login yields an empty string, not
            // an exception.
            if (this.HasLogin == false)
                return strURL;

            // The escaped file name is passed twice, as the fourth and seventh format argument, so
            // GET_FILE_URL can place it in two spots.
            if (this.ServerInfo.IsSecureMode)
                strURL = string.Format(GET_FILE_URL, "https://", this.ServerInfo.HostName, this.ServerInfo.PortNumber, file, this.Sid, path_encode, file);
            else
                strURL = string.Format(GET_FILE_URL, "http://", this.ServerInfo.HostName, this.ServerInfo.PortNumber, file, this.Sid, path_encode, file);

            return strURL;
        }

        /// <summary>
        /// This function is for getting file URL or thumbnail file URL
        /// </summary>
        /// <param name="strPath">This is the file and path of NAS</param>
        /// <returns>The file would be voted URL string</returns>
        public string GetImgThumbURL(string strFileFullPath)
        {
            string strURL = string.Empty;
            // Same split as GetFileURL: a "/" is required, and "/pic/001.jpg" gives folder "/pic"
            // and name "001.jpg".
            int index = strFileFullPath.LastIndexOf("/");
            string path = strFileFullPath.Substring(0, index);
            string file = strFileFullPath.Substring(index + 1, strFileFullPath.Length - path.Length - 1);
            path = Uri.EscapeDataString(path);
            file = Uri.EscapeDataString(file);

            // Not logged in returns an empty string instead of throwing, unlike
            // GetFirmwareVersion.
            if (this.HasLogin == false)
                return strURL;

            if (this.ServerInfo.IsSecureMode)
                // 2F pic%2F001.jpg&type=th&size=400
                strURL = string.Format(GET_IMG_THUM_URL, "https://", this.ServerInfo.HostName, this.ServerInfo.PortNumber, this.Sid, path, file);
            else
                strURL = string.Format(GET_IMG_THUM_URL, "http://", this.ServerInfo.HostName, this.ServerInfo.PortNumber, this.Sid, path, file);

            return strURL;
        }
        #endregion
        #region File Upload
        /// <summary>
        /// This function is for uploading a file from device .
        /// </summary>
        /// <param name="reqCancellation">This is the cancellation thread ...sending http post message</param>
        /// <param name="strUploadFilePath">This is the path of the file in Pad</param>
        /// <param name="strToFilePath">This is the ....folder destination path in NAS</param>
        public async Task UploadFileByPath(string strUploadFilePath, string strToFilePath, object objExtData, global::System.IO.Stream streamUpload, SyncProgressBtyesCallback pfHttpFSCallback, CancellationTokenSource reqCancellation)
        {
            // The argument order differs from the public signature: streamUpload comes before
            // objExtData in uploadFile, so the two are swapped here on purpose.
            await uploadFile(strUploadFilePath, strToFilePath, streamUpload, objExtData, pfHttpFSCallback, reqCancellation);
        }
        /// <summary>
        /// Unlike UploadFileByPath, this overload takes streamUpload before objExtData.
        /// </summary>
        public async Task<IRequestBase> UploadFileByPathAsync(string strUploadFilePath, string strToFilePath, global::System.IO.Stream streamUpload, object objExtData, AsyncResponseCallback pfHttpFSCallback)
        {
            return await UploadFile(strUploadFilePath, strToFilePath, streamUpload, objExtData, pfHttpFSCallback);
        }
        #endregion
        #region File Download
        /// <summary>
        /// This function is for downloading file
        /// </summary>
        /// <param name="strDownloadFileFullPath">This is full file url like "http://192.168.1.1:8080/upload/blue.jpg"</param>
        /// <param name="reqCancellation">This is the cancellation</param>
        /// <param name="pFile">This is the file which would be saved in Pad</param>
        /// <param name="lByteOfStartReadFile">This is the file offset. Normally, it's default value is 0 . It depends on download type</param>
        /// <param name="strToFilePath">This is the local file surce path: "D:/aaa/bbb/blue.jpg"</param>
        /// <param name="objExtData">You can specific this object to retrieve extra data in AsyncResponseCallback.</param>
        /// <param name="pfHttpFSCallback">This is the callback. It will callback by every time received data, so you can create a progress bar by this callback. It will return you  the total size and the has transferred size only. MAX: 2147483647 . Or use UInt32 instead.</param>
        /// <returns>Stream</returns>
        public async Task<global::System.IO.Stream> DownloadFile(FileEntry downloadFileEntry, string strToFilePath, long lOffset, object objExtData, SyncProgressCallback pfHttpFSCallback, CancellationTokenSource reqCancellation)
        {
            // The cast routes the call to the explicit interface implementation. Without it, this
            // call would resolve to this same public method and recurse endlessly.
            return await ((IQtsHttpFileStation)this).DownloadFile(downloadFileEntry, strToFilePath, lOffset, objExtData, pfHttpFSCallback, reqCancellation);
        }

        public async Task<IRequestBase> DownloadFileAsync(FileEntry downloadFileEntry, string strToFilePath, long lOffset, object objExtData, AsyncResponseCallback pfHttpFSCallback)
        {
            return await ((IQtsHttpFileStation)this).DownloadFileAsync(downloadFileEntry, strToFilePath, lOffset, objExtData, pfHttpFSCallback);
        }

        /// <summary>
        /// This function is for downloading file
        /// </summary>
        /// <param name="strDownloadFileFullPath">This is the fully file path in remote NAS, like "/pic/abc.jpg"</param>
        /// <param name="reqCancellation">This is at the cancellation thread</param>
        /// <param name="pFile">This is the file which would be saved in Pad</param>
        /// <param name="lByteOfStartReadFile">This is the file offset. Normally, it's default value is 0 . It depends on download type</param>
        /// <param name="strToFilePath">This is the local file surce path: "D:/aaa/bbb/blue.jpg"</param>
        /// <param name="objExtData">You can specific this object to retrieve extra data in AsyncResponseCallback.</param>
        /// <param name="pfHttpFSCallback">This is the callback. It will callback by every time received data, so you can create a progress bar by this callback. It will return you  the total size and the has transferred size only. MAX: 2147483647 . Or use UInt32 instead.</param>
        /// <returns>Stream</returns>
        public async Task<global::System.IO.Stream> DownloadFileByPath(string strDownloadFileFullPath, string strToFilePath, long lOffset, object objExtData, SyncProgressCallback pfHttpFSCallback, CancellationTokenSource reqCancellation)
        {
            // Cast for the same reason as DownloadFile: it reaches the explicit interface member
            // rather than this method.
            return await ((IQtsHttpFileStation)this).DownloadFileByPath(strDownloadFileFullPath, strToFilePath, lOffset, objExtData, pfHttpFSCallback, reqCancellation);
        }
        public async Task<IRequestBase> DownloadFileByPathAsync(string strDownloadFileFullPath, string strToFilePath, long lOffset, object objExtData, AsyncResponseCallback pfHttpFSCallback)
        {
            return await ((IQtsHttpFileStation)this).DownloadFileByPathAsync(strDownloadFileFullPath, strToFilePath, lOffset, objExtData, pfHttpFSCallback);
        }
        #endregion
        #region Share Link
        public async Task<IRequestBase> DeleteShareLinkAsync(ShareLink ShareLink, object objExtData, AsyncResponseCallback pfHttpFSCallback)
        {
            return await DeleteShareLink(ShareLink, objExtData, pfHttpFSCallback);
        }
        #endregion
        #region File Management
        #endregion

    }

}
