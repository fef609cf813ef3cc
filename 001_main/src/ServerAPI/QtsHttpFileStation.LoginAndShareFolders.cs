/*
 * Logs a session in and out of a file-station HTTP server, and fetches its share folder list and
 * the item count of a folder. Each method fills a RequestCTX from its arguments or from the stored
 * ServerInfo and Sid, wraps it in an FSRequest, adds it to FSRequestList under LockingVar, awaits
 * Send and then reads the result from the request. Login has to succeed first. It sets HasLogin,
 * Sid, IsAdmin and ServerInfo, which every later request reads, and Logout clears HasLogin and
 * ServerInfo. The synchronous methods remove their request from the list when done and return
 * parsed data, while the two Async methods leave it registered and return it to the caller.
 */
using QtsHttp.FileStaion;
using QtsHttp.FileStation.WebFileManDataStructure;
using QtsHttp.FileStationNasSystem.RequestCTX;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace QtsHttp.ServerAPI
{
    public partial class QtsHttpFileStation: IQtsHttpFileStation
    {

        #region Log some  users
        public async Task<Comm.APIResult> Login(string strHostName, string strUsername, string strPassword, Boolean bSecureConnection,Int64 lPortNumber, string strComputerName)
        {
            Comm.APIResult eResult = Comm.APIResult.Failure;
            // If a session is already open, this returns Success without contacting the server or
            // comparing the new host or credentials, so the earlier session and ServerInfo stay in
            // place.
            if(HasLogin)
            {
                return Comm.APIResult.Success;
            }  
           
            RequestCTX ctx = new RequestCTX();
            // In synchronous mode, FSSid and IsFSAdmin are read straight off FSRequest after the
            // await, and both callbacks stay null.
            ctx.bAsync = false;
            ctx.lOperation = QTSHTTPOperationFS.Login;
            ctx.lPortNum = lPortNumber;
            ctx.strHostName = strHostName;
            ctx.strUserName = strUsername;
            ctx.strPassword = strPassword;
            ctx.bIsSecureConn = bSecureConnection;
            ctx.strRequestAgentName = AgentName;
            ctx.nTimeOutMilliseconds = TimeOutMillSec;          
            // A new token source is made for each login, so the caller has no handle with which to
            // cancel it.
            ctx.cancellationToken = new CancellationTokenSource();
            ctx.RequestParam = new Dictionary<string, string>();
            // The dictionary is new, so Add cannot hit a duplicate key here.
            ctx.RequestParam.Add("username", strUsername);
            ctx.RequestParam.Add("password", strPassword);
            // The numeric parameter map is left empty but not null, matching the other requests in
            // this class.
            ctx.RequestParam1 = new Dictionary<string, ulong>();
            ctx.objExtData = null;
            ctx.HttpFSSyncProgressCallback = null;
            ctx.HttpFSResponseCallback = null;


            FileStation.Request.FSRequest FSRequest = new FileStation.Request.FSRequest(ctx);
            // List<T> is not thread-safe, so every add and remove on FSRequestList happens under
            // LockingVar.
            lock (LockingVar)
            {
                this.FSRequestList.Add(FSRequest);
            }
            eResult =await FSRequest.Send();              
            if (eResult == Comm.APIResult.Success)
            {
                // These values feed every later call. Sid becomes the "sid" parameter, and
                // ServerInfo supplies the host, port, credentials, secure flag and computer name
                // for each new context.
                this.HasLogin = true;
                this.Sid = FSRequest.FSSid;
                this.IsAdmin = FSRequest.IsFSAdmin;           
            	this.ServerInfo.HostName = strHostName;
		        this.ServerInfo.PortNumber = lPortNumber;
		        this.ServerInfo.UserName = strUsername;
    	        this.ServerInfo.Password = strPassword;
                this.ServerInfo.IsSecureMode = bSecureConnection;
                this.ServerInfo.ComputerName = strComputerName;
            }  
            // FSRequest is still the instance added above, so the check passes. The loop finds and
            // removes it, and the break is needed because removing during foreach would make the
            // next MoveNext throw InvalidOperationException.
            if(FSRequest != null)
            {
                lock (LockingVar)
                {
                    foreach (FileStation.Request.FSRequest tmpItem in this.FSRequestList)
                    {
                        if(tmpItem == FSRequest)
                        {
                            this.FSRequestList.Remove(tmpItem);
                            FSRequest = null;
                            break;
                        }
                    }                   
                }
            }
            // The Send result is returned unchanged. On failure, HasLogin stays false and the
            // stored session fields keep their earlier values.
            return eResult;
        }
        #endregion

        #region Log out some  users
        public async Task<Comm.APIResult> Logout()
        {
            Comm.APIResult eResult = Comm.APIResult.Failure;
            // Without a session, no request is sent and FailureNotAuthorization is returned.
            if (!this.HasLogin)
            {
                return Comm.APIResult.FailureNotAuthorization;
            }

            RequestCTX ctx = new RequestCTX();
            ctx.bAsync = false;
            ctx.lOperation = QTSHTTPOperationFS.Logout;
            ctx.lPortNum = this.ServerInfo.PortNumber;
            ctx.strHostName = this.ServerInfo.HostName;
            ctx.strUserName = this.ServerInfo.UserName;
            ctx.strPassword = this.ServerInfo.Password;
            ctx.bIsSecureConn = this.ServerInfo.IsSecureMode;
            ctx.strRequestAgentName = AgentName;
            ctx.nTimeOutMilliseconds = TimeOutMillSec;
            ctx.cancellationToken = new CancellationTokenSource();
            ctx.RequestParam = new Dictionary<string, string>();
            // Only the session id is sent as a request parameter. The connection details come from
            // what Login stored.
            ctx.RequestParam.Add("sid", this.Sid);
            ctx.RequestParam1 = new Dictionary<string, ulong>();
            ctx.objExtData = null;
            ctx.HttpFSSyncProgressCallback = null;
            ctx.HttpFSResponseCallback = null;


            FileStation.Request.FSRequest FSRequest = new FileStation.Request.FSRequest(ctx);
            lock (LockingVar)
            {
                this.FSRequestList.Add(FSRequest);
            }          
            eResult = await FSRequest.Send();
            if (eResult == Comm.APIResult.Success)
            {
                // Only HasLogin and ServerInfo are reset, and Sid and IsAdmin keep their old
                // values. On failure, nothing is cleared, so HasLogin stays true and Logout can be
                // called again.
                this.HasLogin = false;
                this.ServerInfo.HostName = "";
                this.ServerInfo.PortNumber = 0;
                this.ServerInfo.UserName = "";
                this.ServerInfo.Password = "";
                this.ServerInfo.IsSecureMode = false;
                this.ServerInfo.ComputerName = "";
            }
            if (FSRequest != null)
            {
                lock (LockingVar)
                {
                    // This unregisters the request exactly as Login does, with the break
                    // protecting the enumerator after Remove.
                    foreach (FileStation.Request.FSRequest tmpItem in this.FSRequestList)
                    {
                        if (tmpItem == FSRequest)
                        {
                            this.FSRequestList.Remove(tmpItem);
                            FSRequest = null;
                            break;
                        }
                    }
                }
            }

            return eResult;
        }
        #endregion


        #region Get some info
        /// <summary>
        /// GetShareFolderList
        /// </summary>
        public async Task<List<FileEntry> > GetShareFolderList(CancellationTokenSource reqCancellation)
        {
            // Unlike Logout, this throws QNnotAuthorizationException instead of returning a result
            // code.
            if (!this.HasLogin)  throw new QtsHttp.Comm.QnException.QNnotAuthorizationException();

            Comm.APIResult eResult = Comm.APIResult.Failure;
            RequestCTX ctx = new RequestCTX();
            ctx.bAsync = false;
            ctx.lOperation = QTSHTTPOperationFS.GstShareFolderList;
            ctx.lPortNum = this.ServerInfo.PortNumber;
            ctx.strHostName = this.ServerInfo.HostName;
            ctx.strUserName = this.ServerInfo.UserName;
            ctx.strPassword = this.ServerInfo.Password;
            ctx.bIsSecureConn = this.ServerInfo.IsSecureMode;
            ctx.strRequestAgentName = AgentName;
            ctx.nTimeOutMilliseconds = TimeOutMillSec;
            // The caller's own token source is attached, so the caller can cancel this listing.
            ctx.cancellationToken = reqCancellation;
            ctx.RequestParam = new Dictionary<string, string>();
            ctx.RequestParam.Add("sid", this.Sid);
            // The fixed value share_root is sent as sharefolderpath, so the result does not depend
            // on any caller path.
            ctx.RequestParam.Add("sharefolderpath", "share_root");
            ctx.RequestParam.Add("computername", this.ServerInfo.ComputerName);
            ctx.RequestParam1 = new Dictionary<string, ulong>();
            ctx.objExtData = null;
            ctx.HttpFSSyncProgressCallback = null;
            ctx.HttpFSResponseCallback = null;
    

            FileStation.Request.FSRequest FSRequest = new FileStation.Request.FSRequest(ctx);
            lock (LockingVar)
            {
                this.FSRequestList.Add(FSRequest);
            }

            // The list starts empty, so a non-Success result returns an empty list rather than
            // null.
            List < FileEntry > Folderlist = new List<FileEntry>();
            try
            {
                // An exception from Send is rethrown to the caller, and the finally block still
                // unregisters the request.
                eResult = await FSRequest.Send();

                if (eResult == Comm.APIResult.Success)
                {
                    Folderlist = FSRequest.ResponseFileList();
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                // The finally block runs on success, on failure and on exception, so the request
                // leaves FSRequestList in every case.
                if(FSRequest != null)
                {
                    lock (LockingVar)
                    {
                        foreach (FileStation.Request.FSRequest tmpItem in this.FSRequestList)
                        {
                            if(tmpItem == FSRequest)
                            {
                                this.FSRequestList.Remove(tmpItem);
                                FSRequest = null;
                                break;
                            }
                        }                           
                    }
                }
            }  
              
              
            return Folderlist;
        }

        /// <summary>
        /// GetShareFolderListAsync
        /// </summary>
        public async Task<FileStaion.IRequestBase> GetShareFolderListAsync(
            object objExtData,
            FileStaion.AsyncResponseCallback fsCallback)
        {
            // Unlike GetShareFolderList, this returns null when there is no session instead of
            // throwing.
            if (!this.HasLogin) return null;

            Comm.APIResult eResult =  Comm.APIResult.Failure;
            RequestCTX ctx = new RequestCTX();
            // The caller's objExtData and callback are stored on the context for FSRequest, and
            // bAsync is set to true.
            ctx.bAsync = true;
            ctx.lOperation = QTSHTTPOperationFS.GstShareFolderList;
            ctx.lPortNum = this.ServerInfo.PortNumber;
            ctx.strHostName = this.ServerInfo.HostName;
            ctx.strUserName = this.ServerInfo.UserName;
            ctx.strPassword = this.ServerInfo.Password;
            ctx.bIsSecureConn = this.ServerInfo.IsSecureMode;
            ctx.strRequestAgentName = AgentName;
            ctx.nTimeOutMilliseconds = TimeOutMillSec;
            // No caller token is accepted here, so a new source is created for the request.
            ctx.cancellationToken = new CancellationTokenSource();
            ctx.RequestParam = new Dictionary<string, string>();
            ctx.RequestParam.Add("sid", this.Sid);
            ctx.RequestParam.Add("sharefolderpath", "share_root");
            ctx.RequestParam.Add("computername", this.ServerInfo.ComputerName);
            ctx.RequestParam1 = new Dictionary<string, ulong>();
            ctx.objExtData = objExtData;
            ctx.HttpFSSyncProgressCallback = null;
            ctx.HttpFSResponseCallback = fsCallback;   

            FileStation.Request.FSRequest FSRequest = new FileStation.Request.FSRequest(ctx);
            // The request is added but never removed in this method, so it stays in FSRequestList
            // after the method returns, whatever the result.
            lock (LockingVar)
            {
                this.FSRequestList.Add(FSRequest);
            }

            eResult = await FSRequest.Send();

            // Only Success returns the request as IRequestBase. Every other result gives null,
            // with no code to tell the failures apart.
            if (eResult == Comm.APIResult.Success)
            {
                return FSRequest;
            }

            return null;
        }

        public async Task<int> GetShareFolderListCount(string strPath, CancellationTokenSource reqCancellation)
        {
            // This throws when there is no session, as GetShareFolderList does.
            if (!this.HasLogin) throw new QtsHttp.Comm.QnException.QNnotAuthorizationException();

            Comm.APIResult eResult = Comm.APIResult.Failure;
            // Paging asks for one entry from index 0. The count is read from the response by
            // ResponseFileListCount rather than from the entries returned.
            UInt64 nWfmStartIndex = 0;
            UInt64 nWfmLimit = 1;
            RequestCTX ctx = new RequestCTX();
            ctx.bAsync = false;
            ctx.lOperation = QTSHTTPOperationFS.GetFileListCount;
            ctx.lPortNum = this.ServerInfo.PortNumber;
            ctx.strHostName = this.ServerInfo.HostName;
            ctx.strUserName = this.ServerInfo.UserName;
            ctx.strPassword = this.ServerInfo.Password;
            ctx.bIsSecureConn = this.ServerInfo.IsSecureMode;
            ctx.strRequestAgentName = AgentName;
            ctx.nTimeOutMilliseconds = TimeOutMillSec;
            ctx.cancellationToken = reqCancellation;
            ctx.RequestParam = new Dictionary<string, string>();
            ctx.RequestParam.Add("sid", this.Sid);
            ctx.RequestParam.Add("folderpath", strPath);
            // The filters are fixed: pathName "*" with an ascending sort on filename, and only the
            // folder path comes from the caller.
            ctx.RequestParam.Add("pathName", "*");
            ctx.RequestParam.Add("SortDir", "ASC");
            ctx.RequestParam.Add("SortField", "filename");
            ctx.RequestParam1 = new Dictionary<string, ulong>();
            ctx.RequestParam1.Add("startIndex", nWfmStartIndex);
            ctx.RequestParam1.Add("limit", nWfmLimit);
            // The folder and file type flags are ORed together, so both kinds of entry are
            // included.
            ctx.RequestParam1.Add("PathType", DsGetShareLink.WFM_NODE_TYPE_FOLDER | DsGetShareLink.WFM_NODE_TYPE_FILE);
            // The path-info flags request all information categories, with the value taken as
            // defined on DsGetPathFolderInformation.
            ctx.RequestParam1.Add("PathInfoFlags", DsGetPathFolderInformation.WFM_PATH_INFO_ALL);

            ctx.objExtData = null;
            ctx.HttpFSSyncProgressCallback = null;
            ctx.HttpFSResponseCallback = null;


            FileStation.Request.FSRequest FSRequest = new FileStation.Request.FSRequest(ctx);
            lock (LockingVar)
            {
                this.FSRequestList.Add(FSRequest);
            }
            // The count stays 0 when Send returns anything other than Success.
            int nFolderCount = 0;
            try
            {
                eResult = await FSRequest.Send();

                if (eResult == Comm.APIResult.Success)
                {
                    nFolderCount = FSRequest.ResponseFileListCount();
                }
            }
            catch (Exception ex)
            {
                // An exception is rethrown to the caller after the finally block has removed the
                // request from the list.
                throw ex;
            }
            finally
            {
                // Cleanup matches GetShareFolderList, and the break stops enumeration right after
                // Remove.
                if (FSRequest != null)
                {
                    lock (LockingVar)
                    {
                        foreach (FileStation.Request.FSRequest tmpItem in this.FSRequestList)
                        {
                            if (tmpItem == FSRequest)
                            {
                                this.FSRequestList.Remove(tmpItem);
                                FSRequest = null;
                                break;
                            }
                        }
                    }
                }
            }

            return nFolderCount;
        }

        public async Task<FileStaion.IRequestBase> GetShareFolderListCountAsync(string strPath,object objExtData,
            FileStaion.AsyncResponseCallback pfHttpFSCallback)
        {
            // Unlike GetShareFolderListAsync, this throws QNnotAuthorizationException when there
            // is no session instead of returning null.
            if (!this.HasLogin) throw new QtsHttp.Comm.QnException.QNnotAuthorizationException();

            Comm.APIResult eResult = Comm.APIResult.Failure;
            // The paging and filters match GetShareFolderListCount, but the callback and
            // objExtData are attached and a new token source is used.
            UInt64 nWfmStartIndex = 0;
            UInt64 nWfmLimit = 1;
            RequestCTX ctx = new RequestCTX();
            ctx.bAsync = true;
            ctx.lOperation = QTSHTTPOperationFS.GetFileListCount;
            ctx.lPortNum = this.ServerInfo.PortNumber;
            ctx.strHostName = this.ServerInfo.HostName;
            ctx.strUserName = this.ServerInfo.UserName;
            ctx.strPassword = this.ServerInfo.Password;
            ctx.bIsSecureConn = this.ServerInfo.IsSecureMode;
            ctx.strRequestAgentName = AgentName;
            ctx.nTimeOutMilliseconds = TimeOutMillSec;
            ctx.cancellationToken = new CancellationTokenSource();
            ctx.RequestParam = new Dictionary<string, string>();
            ctx.RequestParam.Add("sid", this.Sid);
            ctx.RequestParam.Add("folderpath", strPath);
            ctx.RequestParam.Add("pathName", "*");
            ctx.RequestParam.Add("SortDir", "ASC");
            ctx.RequestParam.Add("SortField", "filename");
            ctx.RequestParam1 = new Dictionary<string, ulong>();
            ctx.RequestParam1.Add("startIndex", nWfmStartIndex);
            ctx.RequestParam1.Add("limit", nWfmLimit);
            ctx.RequestParam1.Add("PathType", DsGetShareLink.WFM_NODE_TYPE_FOLDER | DsGetShareLink.WFM_NODE_TYPE_FILE);
            ctx.RequestParam1.Add("PathInfoFlags", DsGetPathFolderInformation.WFM_PATH_INFO_ALL);

            ctx.objExtData = objExtData;
            ctx.HttpFSSyncProgressCallback = null;
            ctx.HttpFSResponseCallback = pfHttpFSCallback;


            FileStation.Request.FSRequest FSRequest = new FileStation.Request.FSRequest(ctx);
            lock (LockingVar)
            {
                // As in GetShareFolderListAsync, the request is registered here and not removed by
                // this method.
                this.FSRequestList.Add(FSRequest);
            }

            eResult = await FSRequest.Send();

            // On Success the registered request is returned. Any other result returns null and
            // leaves the request in FSRequestList.
            if (eResult == Comm.APIResult.Success)
            {
                return FSRequest;
            }

            return null;
        }
        #endregion

    }
}
