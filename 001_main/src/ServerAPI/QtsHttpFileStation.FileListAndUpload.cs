using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
//PLATFORM DEPENDENCY PORTIONS [BEGIN] ///////////////////////////////
using System.Net.Http;
//PLATFORM DEPENDENCY PORTIONS [END] /////////////////////////////////
using System.Security.Cryptography;
using System.Threading.Tasks;

using QtsHttp.Comm;
using QtsHttp.Comm.QnException;
using QtsHttp.FileStation.Request;
using QtsHttp.FileStation.WebFileManDataStructure;
using QtsHttp.FileStaion;
using QtsHttp.FileStationNasSystem.RequestCTX;


namespace QtsHttp.ServerAPI
{
    public partial class QtsHttpFileStation : FileStaion.IQtsHttpFileStation
    {
        /// <summary>
        /// Get File List Count
        /// </summary>
        /// <param name="strPath">Share Folder Path</param>
        /// <param name="objExtData">Object External Data</param>
        /// <param name="pfHttpFSCallback">Delegate Callback function</param>
        /// <returns>Task IRequestBase, Failure return null</returns>
        public async Task<IRequestBase> GetFileListCount(string strPath, object objExtData, AsyncResponseCallback pfHttpFSCallback)
        {
            // Callback-style, like GetFileList. It returns null when not logged in or when Send
            // fails. On success the FSRequest is returned and stays in FSRequestList.
            APIResult        response       = APIResult.Failure;
            // The request starts at index 0 with a limit of 1, so the listing part of the reply
            // holds at most one entry.
            ulong nStartIndex    = 0, nLimit = 1;
            RequestCTX       reqInfo        = null;
            FSRequest        req            = null;

            //set inquire file (or folder) statistic data (number of files or folders inside a folder) argument information
            if (false == this.HasLogin) return null;
            reqInfo                 = new RequestCTX();
            reqInfo.bAsync          = true;
            reqInfo.lOperation      = QTSHTTPOperationFS.GetFileListCount;
            reqInfo.lPortNum        = this.ServerInfo.PortNumber;
            reqInfo.strHostName     = this.ServerInfo.HostName;
            reqInfo.strUserName     = this.ServerInfo.UserName;
            reqInfo.strPassword     = this.ServerInfo.Password;
            reqInfo.bIsSecureConn   = this.ServerInfo.IsSecureMode;
            reqInfo.strRequestAgentName = this.AgentName;
            reqInfo.nTimeOutMilliseconds = this.TimeOutMillSec;
            reqInfo.cancellationToken  = new CancellationTokenSource();
            //set inquire file statistic request parameter
            reqInfo.RequestParam = new Dictionary<string, string>();
            reqInfo.RequestParam.Add("sid", this.Sid);
            reqInfo.RequestParam.Add("folderpath", strPath);
            // pathName "*" is sent only by this count request. GetFileList and getFileList leave
            // it out.
            reqInfo.RequestParam.Add("pathName", "*");
            // Same sort direction and field as GetFileList and getFileList.
            reqInfo.RequestParam.Add("SortDir", "ASC");
            reqInfo.RequestParam.Add("SortField", "filename");
            //set inquire file statistic request parameter1
            reqInfo.RequestParam1 = new Dictionary<string, ulong>();
            reqInfo.RequestParam1.Add("startIndex", nStartIndex);
            reqInfo.RequestParam1.Add("limit", nLimit);
            // OR-ing the two node flags asks for folders and files together.
            reqInfo.RequestParam1.Add("PathType", DsGetShareLink.WFM_NODE_TYPE_FOLDER | DsGetShareLink.WFM_NODE_TYPE_FILE);
            reqInfo.RequestParam1.Add("PathInfoFlags", DsGetPathFolderInformation.WFM_PATH_INFO_ALL);
            //set qtshttp inquire file (or folder) statistic data External Data
            reqInfo.objExtData = objExtData;
            //set qtshttp inquire file (or folder) statistic data delegate function handle
            reqInfo.HttpFSSyncProgressCallback = null;
            reqInfo.HttpFSResponseCallback = pfHttpFSCallback;
            //create the file list count request
            req = new FSRequest(reqInfo);
            //add the request in the HTTP request list
            lock (LockingVar)
            {
                this.FSRequestList.Add(req);
            }
            //send the http request
            response = await req.Send();

            if (response == APIResult.Success)
                return req;
            else
                return null;
        }

        /// <summary>
        /// Get File List
        /// </summary>
        /// <param name="strPath">Share Folder Path</param>
        /// <param name="nStartIdx">Start Index</param>
        /// <param name="nFileLimit">File Limit</param>
        /// <param name="objExtData">Object External Data</param>
        /// <param name="pfHttpFSCallback">Delegate Callback function</param>
        /// <returns>Task IRequestBase, Failure return null</returns>
        public async Task<IRequestBase> GetFileList(string strPath, int nStartIdx, int nFileLimit, object objExtData, AsyncResponseCallback pfHttpFSCallback)
        {
            APIResult response = APIResult.Failure;
            // Negative arguments wrap in the cast, so nStartIdx -1 becomes 18446744073709551615.
            // Both values are expected to be zero or more.
            ulong nStartIndex = (ulong)nStartIdx, nLimit = (ulong)nFileLimit;
            RequestCTX reqInfo = null;
            FSRequest req = null;

            //set inquire file (or folder) data information
            if (false == this.HasLogin) return null;
            reqInfo                 = new RequestCTX();
            reqInfo.bAsync          = true;
            reqInfo.lOperation      = QTSHTTPOperationFS.GetFileList;
            reqInfo.lPortNum        = this.ServerInfo.PortNumber;
            reqInfo.strHostName     = this.ServerInfo.HostName;
            reqInfo.strUserName     = this.ServerInfo.UserName;
            reqInfo.strPassword     = this.ServerInfo.Password;
            reqInfo.bIsSecureConn   = this.ServerInfo.IsSecureMode;
            reqInfo.strRequestAgentName = this.AgentName;
            reqInfo.nTimeOutMilliseconds = this.TimeOutMillSec;
            // A fresh token source not linked to any caller token, so this request is not
            // cancellable through one.
            reqInfo.cancellationToken  = new CancellationTokenSource();
            //set inquire file request parameter
            reqInfo.RequestParam = new Dictionary<string, string>();
            reqInfo.RequestParam.Add("sid", this.Sid);
            reqInfo.RequestParam.Add("folderpath", strPath);
            reqInfo.RequestParam.Add("SortDir", "ASC");
            reqInfo.RequestParam.Add("SortField", "filename");
            //set inquire file request parameter1
            reqInfo.RequestParam1 = new Dictionary<string, ulong>();
            reqInfo.RequestParam1.Add("startIndex", nStartIndex);
            reqInfo.RequestParam1.Add("limit", nLimit);
            reqInfo.RequestParam1.Add("PathType", DsGetShareLink.WFM_NODE_TYPE_FOLDER | DsGetShareLink.WFM_NODE_TYPE_FILE);
            reqInfo.RequestParam1.Add("PathInfoFlags", DsGetPathFolderInformation.WFM_PATH_INFO_ALL);
            //set qtshttp inquire file External Data
            reqInfo.objExtData = objExtData;
            //set qtshttp inquire file (or folder) data delegate function handle
            reqInfo.HttpFSSyncProgressCallback = null;
            reqInfo.HttpFSResponseCallback = pfHttpFSCallback;
            //create the file list request
            req = new FSRequest(reqInfo);
            //add the request in the HTTP request list
            lock (LockingVar)
            {
                this.FSRequestList.Add(req);
            }
            //send the http request
            response = await req.Send();

            if (response == APIResult.Success)
                return req;
            else
                return null;
        }

        /// <summary>
        /// Get File List
        /// </summary>
        /// <param name="strPath">Share Folder Path</param>
        /// <param name="nStartIdx">Start Index</param>
        /// <param name="nFileLimit">File Limit</param>
        /// <param name="reqCancellation">CancellationTokenSource</param>
        /// <returns>Task List{FileEntry}, Failure return an empty List{FileEntry} </returns>
        private async Task<List<FileEntry>> getFileList(string strPath, int nStartIdx, int nFileLimit, CancellationTokenSource reqCancellation)
        {
            // Throws QNnotAuthorizationException when not logged in. It returns an empty list, not
            // null, when Send reports failure. Exceptions from Send propagate only after the
            // request is unregistered in finally.
            APIResult response = APIResult.Failure;
            ulong nStartIndex = (ulong)nStartIdx, nLimit = (ulong)nFileLimit;
            RequestCTX reqInfo = null;
            FSRequest req = null;

            //set inquire file (or folder) data information
            if (false == this.HasLogin)
                throw new QNnotAuthorizationException();
            reqInfo                 = new RequestCTX();
            reqInfo.bAsync          = false;
            reqInfo.lOperation      = QTSHTTPOperationFS.GetFileList;
            reqInfo.lPortNum        = this.ServerInfo.PortNumber;
            reqInfo.strHostName     = this.ServerInfo.HostName;
            reqInfo.strUserName     = this.ServerInfo.UserName;
            reqInfo.strPassword     = this.ServerInfo.Password;
            reqInfo.bIsSecureConn   = this.ServerInfo.IsSecureMode;
            reqInfo.strRequestAgentName = this.AgentName;
            reqInfo.nTimeOutMilliseconds = this.TimeOutMillSec;
            reqInfo.cancellationToken  = reqCancellation;
            //set inquire file request parameter
            reqInfo.RequestParam = new Dictionary<string, string>();
            reqInfo.RequestParam.Add("sid", this.Sid);
            reqInfo.RequestParam.Add("folderpath", strPath);
            reqInfo.RequestParam.Add("SortDir", "ASC");
            reqInfo.RequestParam.Add("SortField", "filename");
            //set inquire file request parameter1
            reqInfo.RequestParam1 = new Dictionary<string, ulong>();
            reqInfo.RequestParam1.Add("startIndex", nStartIndex);
            reqInfo.RequestParam1.Add("limit", nLimit);
            reqInfo.RequestParam1.Add("PathType", DsGetShareLink.WFM_NODE_TYPE_FOLDER | DsGetShareLink.WFM_NODE_TYPE_FILE);
            reqInfo.RequestParam1.Add("PathInfoFlags", DsGetPathFolderInformation.WFM_PATH_INFO_ALL);
            //set qtshttp inquire file External Data
            reqInfo.objExtData = null;
            //set qtshttp inquire file (or folder) data delegate function handle
            reqInfo.HttpFSSyncProgressCallback = null;
            // No external data or callbacks are set. The result is read straight from the request
            // through ResponseFileList.
            reqInfo.HttpFSResponseCallback = null;
            //create the file list request
            req = new FSRequest(reqInfo);
            //add the request in the HTTP request list
            lock (LockingVar)
            {
                this.FSRequestList.Add(req);
            }

            // Starts empty, so a non-success Send yields an empty list rather than null.
            List<FileEntry> fileList = new List<FileEntry>();
            try
            {
                //send the http request
                response = await req.Send();

                if (response == APIResult.Success)
                    fileList = req.ResponseFileList();
            }
            catch (Exception e)
            {
                throw e;
            }
            finally
            {
                if (req != null)
                {
                    lock (LockingVar)
                    {
                        // The loop must break right after Remove. Continuing a foreach over a
                        // modified List<T> throws InvalidOperationException.
                        foreach (FSRequest httpItem in this.FSRequestList)
                        {
                            if (httpItem == req)
                            {
                                this.FSRequestList.Remove(httpItem);
                                req = null;
                                break;
                            }
                        }
                    }
                }
            }

            return fileList;
        }

        /// <summary>
        /// Upload a file
        /// </summary>
        /// <param name="strUploadFilePath">Local upload file path</param>
        /// <param name="strToFilePath">Target(NAS) file path</param>
        /// <param name="objExtData">Object External Data</param>
        /// <param name="pfHttpFSCallback">Delegate Callback function</param>
        /// <returns>Task IRequestBase, Failure return null</returns>
        public async Task<IRequestBase> UploadFile(string strUploadFilePath, string strToFilePath, Stream streamUpload, object objExtData, AsyncResponseCallback pfHttpFSCallback)
        {
            // Callback-style upload. It returns null when not logged in or when Send fails. On
            // success the request is returned and stays in FSRequestList.
            APIResult response = APIResult.Failure;
            int nSeparatorIdx = 0;
            string strFolder = null, strFileName = null;
            RequestCTX reqInfo      = null;
            FSRequest req           = null;

            //upload file information
            if (false == this.HasLogin) return null;
            //strip folder path and file name from strToFilePath
            nSeparatorIdx = strToFilePath.LastIndexOf("/");
            // strToFilePath must contain '/', otherwise Substring(0, -1) throws. Example:
            // "/Public/up/a.bin" has its last '/' at 10, which gives destpath "/Public/up" and a
            // destfilename of length 16 - 10 - 1 = 5, "a.bin".
            strFolder = strToFilePath.Substring(0, nSeparatorIdx);
            strFileName = strToFilePath.Substring(nSeparatorIdx + 1,
                                                  strToFilePath.Length - strFolder.Length - 1);
            reqInfo                 = new RequestCTX();
            reqInfo.bAsync          = true;
            reqInfo.lOperation      = QTSHTTPOperationFS.UploadFile;
            reqInfo.lPortNum        = this.ServerInfo.PortNumber;
            reqInfo.strHostName     = this.ServerInfo.HostName;
            reqInfo.strUserName     = this.ServerInfo.UserName;
            reqInfo.strPassword     = this.ServerInfo.Password;
            reqInfo.bIsSecureConn   = this.ServerInfo.IsSecureMode;
            reqInfo.strRequestAgentName = this.AgentName;
            reqInfo.nTimeOutMilliseconds = this.TimeOutMillSec;
            reqInfo.cancellationToken  = new CancellationTokenSource();
            //set upload request parameter
            reqInfo.RequestParam = new Dictionary<string, string>();
            reqInfo.RequestParam.Add("sid", this.Sid);
            // Both the local path and the stream set below are handed to the request.
            reqInfo.RequestParam.Add("uploadfilepath", strUploadFilePath);
            reqInfo.RequestParam.Add("destpath", strFolder);
            reqInfo.RequestParam.Add("destfilename", strFileName);
            //set upload request parameter1
            reqInfo.RequestParam1 = new Dictionary<string, ulong>();
            // overwrite is always sent as 1. Callers of this method cannot change it.
            reqInfo.RequestParam1.Add("overwrite", 1);
            // set upload file stream
            reqInfo.UploadStream = streamUpload;
            //set qtshttp upload File External Data
            reqInfo.objExtData = objExtData;
            //set qtshttp upload File data delegate function handle
            reqInfo.HttpFSSyncProgressCallback = null;
            reqInfo.HttpFSResponseCallback = pfHttpFSCallback;
            //create the upload request
            req = new FSRequest(reqInfo);
            //add the upload request in the HTTP request list
            lock (LockingVar)
            {
                this.FSRequestList.Add(req);
            }
            //send the http upload request)
            response = await req.Send();

            if(response == APIResult.Success)
                return req;
            else
                return null;
        }

        /// <summary>
        /// Upload a file
        /// </summary>
        /// <param name="strUploadFilePath">Local upload file path</param>
        /// <param name="strToFilePath">Target(NAS) file path</param>
        /// <param name="objExtData">Object External Data</param>
        /// <param name="pfHttpFSCallback">Delegate Callback function</param>
        /// <param name="reqCancellation">CancellationTokenSource</param>
        /// <returns>Task</returns>
        private async Task uploadFile(string strUploadFilePath, string strToFilePath, Stream streamUpload, object objExtData, SyncProgressBtyesCallback pfHttpFSCallback, CancellationTokenSource reqCancellation)
        {
            // Blocking upload that completes normally only on success. A non-success Send becomes
            // QNAPIResultFailException. The request is unregistered from FSRequestList in every
            // case.
            APIResult response = APIResult.Failure;
            int nSeparatorIdx = 0;
            string strFolder = null, strFileName = null;
            RequestCTX reqInfo      = null;
            FSRequest req           = null;

            //upload file information
            if (false == this.HasLogin)
                throw new QNnotAuthorizationException();
            //strip folder path and file name from strToFilePath
            nSeparatorIdx = strToFilePath.LastIndexOf("/");
            strFolder = strToFilePath.Substring(0, nSeparatorIdx);
            strFileName = strToFilePath.Substring(nSeparatorIdx + 1,
                                                  strToFilePath.Length - strFolder.Length - 1);
            reqInfo                 = new RequestCTX();
            reqInfo.bAsync          = false;
            reqInfo.lOperation      = QTSHTTPOperationFS.UploadFile;
            reqInfo.lPortNum        = this.ServerInfo.PortNumber;
            reqInfo.strHostName     = this.ServerInfo.HostName;
            reqInfo.strUserName     = this.ServerInfo.UserName;
            reqInfo.strPassword     = this.ServerInfo.Password;
            reqInfo.bIsSecureConn   = this.ServerInfo.IsSecureMode;
            reqInfo.strRequestAgentName = this.AgentName;
            reqInfo.nTimeOutMilliseconds = this.TimeOutMillSec;
            reqInfo.cancellationToken  = reqCancellation;
            //set upload request parameter
            reqInfo.RequestParam = new Dictionary<string, string>();
            reqInfo.RequestParam.Add("sid", this.Sid);
            reqInfo.RequestParam.Add("uploadfilepath", strUploadFilePath);
            reqInfo.RequestParam.Add("destpath", strFolder);
            reqInfo.RequestParam.Add("destfilename", strFileName);
            //set upload request parameter1
            reqInfo.RequestParam1 = new Dictionary<string, ulong>();
            reqInfo.RequestParam1.Add("overwrite", 1);
            // set upload file stream
            reqInfo.UploadStream = streamUpload;
            //set qtshttp upload File External Data
            reqInfo.objExtData = objExtData;
            //set qtshttp upload File data delegate function handle
            reqInfo.HttpFSSyncProgressCallback = null;
            // Progress goes through the bytes callback only. The plain sync progress callback and
            // the response callback stay null.
            reqInfo.HttpFSSyncProgressBytesCallback = pfHttpFSCallback;
            reqInfo.HttpFSResponseCallback = null;
            //create the upload request
            req = new FSRequest(reqInfo);
            //add the upload request in the HTTP request list
            lock (LockingVar)
            {
                this.FSRequestList.Add(req);
            }
            try
            {
                //send the http upload request)
                response = await req.Send();

                // The success branch is empty on purpose: returning without an exception is the
                // only success signal to the caller.
                if (response == APIResult.Success)
                {
                }
                else
                {
                    throw new QNAPIResultFailException();
                }
            }
            catch (Exception e)
            {
                throw e;
            }
            finally
            {
                if (req != null)
                {
                    lock (LockingVar)
                    {
                        // The loop must break right after Remove, because the next MoveNext on the
                        // modified List<T> would throw. Only the first matching entry is removed.
                        foreach (FSRequest httpItem in this.FSRequestList)
                        {
                            if (httpItem == req)
                            {
                                this.FSRequestList.Remove(httpItem);
                                req = null;
                                break;
                            }
                        }
                    }
                }
            }
        }
    }
}
