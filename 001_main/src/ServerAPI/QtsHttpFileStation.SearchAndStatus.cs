/*
 * Issues delete, search and file-status requests to the NAS file-station service for a logged-in
 * QtsHttpFileStation, each in two forms: an awaited form that returns the result or throws, and a
 * callback form that returns the request object. Every method copies connection settings,
 * AgentName, TimeOutMillSec and Sid into a new RequestCTX, adds operation-specific parameters,
 * wraps it in an FSRequest and sends it. Requests are added to the shared FSRequestList under
 * LockingVar before sending. The awaited forms remove their own entry in a finally block once the
 * send finishes; the callback forms leave it in the list.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Threading;

using QtsHttp.FileStaion;
using QtsHttp.Comm;
using QtsHttp.Comm.QnException;
using QtsHttp.FileStation.Request;
using QtsHttp.FileStation.WebFileManDataStructure;
using QtsHttp.FileStationNasSystem.RequestCTX;

namespace QtsHttp.ServerAPI
{
    public partial class QtsHttpFileStation : IQtsHttpFileStation
    {	
		/// <summary>
		/// Deletes one remote item given its full path. It throws QNnotAuthorizationException when
		/// not logged in and QNAPIResultFailException when Send does not report Success, so a
		/// normal return means the server reported success for the delete.
		/// </summary>
		public async Task DeleteAsync(string strDeletePath, CancellationTokenSource reqCancellation)
        {
			APIResult status = APIResult.Failure;
			
			//if not login
            if (!this.HasLogin)
                throw new QNnotAuthorizationException();
			
			//Divide path into deletepath & filename
			
			int intIndex = strDeletePath.LastIndexOf("/");
			// The path is split at its last "/" into a parent folder and a name. For example,
			// "/pic/abc.jpg" gives index 4, folder "/pic" and name "abc.jpg" (length 12-4-1 = 7).
			// A path without "/" makes LastIndexOf return -1, and Substring(0, -1) then throws
			// ArgumentOutOfRangeException. "/abc.jpg" yields an empty folder, and a trailing "/"
			// yields an empty name.
			string strDeletePath2 = strDeletePath.Substring(0, intIndex);
			string strDeletename = strDeletePath.Substring((intIndex+1),strDeletePath.Length-strDeletePath2.Length-1);
			
            //Assign data member to request context
            RequestCTX ctx = new RequestCTX()
            {                
                bAsync = false,//Not use asynchronous mode
                //Operation
                lOperation = QTSHTTPOperationFS.Delete,

                //Server Info
                lPortNum = ServerInfo.PortNumber,
                strHostName = ServerInfo.HostName,
                strUserName = ServerInfo.UserName,
                strPassword = ServerInfo.Password,
                bIsSecureConn = ServerInfo.IsSecureMode,

                //Client info
                strRequestAgentName = AgentName,
                nTimeOutMilliseconds = TimeOutMillSec,
                
                //Async specific
                cancellationToken = reqCancellation,

                //Request param
                RequestParam = new Dictionary<string, string>(),
                RequestParam1 = new Dictionary<string, ulong>(),
                objExtData = null,

                //Async
                HttpFSSyncProgressCallback = null,
                HttpFSResponseCallback = null
            };

            //Auth
            ctx.RequestParam.Add("sid", Sid);
            // The server receives folder and name as separate parameters, which is why the path is
            // split above.
            ctx.RequestParam.Add("deletepath", strDeletePath2);			
			ctx.RequestParam.Add("deletename", strDeletename);
            
            FSRequest req = new FSRequest(ctx);

            // FSRequestList is shared by every call on this instance, so each add and remove is
            // done under LockingVar.
            lock (LockingVar)
            {
                FSRequestList.Add(req);
            }

            try
            {
                // A non-Success status is turned into an exception, so the caller cannot mistake a
                // failed delete for a completed one. Exceptions raised by Send are rethrown by the
                // catch and still reach the caller after the finally block below unregisters the
                // request.
                status = await req.Send();
                if (status != APIResult.Success)
                    throw new QNAPIResultFailException();
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                // Runs after success, failure or exception alike. The loop compares references,
                // removes only the first matching entry, then clears req and stops.
                if (req != null)
                {
                    lock (LockingVar)
                    {
                        for (int i = 0; i < FSRequestList.Count; i++)
                        {
                            if (FSRequestList[i] == req)
                            {
                                FSRequestList.Remove(FSRequestList[i]);
                                req = null;
                                break;
                            }
                        }
                    }
                }
            }
			
        }
        
        /// <summary>
        /// Callback form of the delete. It returns null instead of throwing when not logged in.
        /// After Send it returns the FSRequest only when the status is Success, otherwise null. It
        /// uses its own new CancellationTokenSource and passes objExtData and pfHttpFSCallback
        /// through the context.
        /// </summary>
        public async Task<IRequestBase> DeleteAsync(string strDeletePath, object objExtData, AsyncResponseCallback pfHttpFSCallback)
        {
            APIResult status = APIResult.Failure;

            if (!this.HasLogin)
                return (null);
			
			//Divide path into deletepath & filename
			
			int intIndex = strDeletePath.LastIndexOf("/");
			string strDeletePath2 = strDeletePath.Substring(0, intIndex);
			string strDeletename = strDeletePath.Substring((intIndex+1),strDeletePath.Length-strDeletePath2.Length-1);

            RequestCTX ctx = new RequestCTX()
            {                
                bAsync = true,
                //Operation
                lOperation = QTSHTTPOperationFS.Delete,

                //Server Info
                lPortNum = ServerInfo.PortNumber,
                strHostName = ServerInfo.HostName,
                strUserName = ServerInfo.UserName,
                strPassword = ServerInfo.Password,
                bIsSecureConn = ServerInfo.IsSecureMode,

                //Client info
                strRequestAgentName = AgentName,
                nTimeOutMilliseconds = TimeOutMillSec,

                //Async specific
                cancellationToken = new CancellationTokenSource(),

                //Request param
                RequestParam = new Dictionary<string, string>(),
                RequestParam1 = new Dictionary<string, ulong>(),
                objExtData = objExtData,

                //Async
                HttpFSSyncProgressCallback = null,
                HttpFSResponseCallback = pfHttpFSCallback
            };


            //RequestParam in string type
            ctx.RequestParam.Add("sid", Sid);
			ctx.RequestParam.Add("deletepath", strDeletePath2);
            ctx.RequestParam.Add("deletename", strDeletename);
			
            FSRequest req = new FSRequest(ctx);
            // Unlike the awaited form, this method never removes the request from FSRequestList,
            // whatever the status.
            lock (LockingVar)
            {
                FSRequestList.Add(req);
            }

            // Send is awaited before the method returns, so the request handed back has already
            // reported its status.
            status = await req.Send();

            if (status == APIResult.Success)
                return req;
            else
                return null;
        }

        /// <summary>
        /// Searches strPath for strQuery and returns up to nFileLimit entries starting at index 0,
        /// sorted ascending by file name. A non-Success status yields an empty list rather than an
        /// exception. Only a missing login or an exception from Send propagates.
        /// </summary>
        public async Task<List<FileEntry>> SearchAsync(string strPath, string strQuery, int nFileLimit, CancellationTokenSource reqCancellation)
        {
			APIResult status = APIResult.Failure;
			
            //if not login
            if (!this.HasLogin)
                throw new QNnotAuthorizationException();

			ulong uStart = 0;
			// The int limit becomes a ulong. In the default unchecked context a negative value
			// wraps, so -1 becomes 18446744073709551615.
			ulong uLimit = (ulong)nFileLimit;

            //Assign data member to request context
            RequestCTX ctx = new RequestCTX()
            {                
                bAsync = false,//Not use asynchronous mode
                //Operation
                lOperation = QTSHTTPOperationFS.Search,

                //Server Info
                lPortNum = ServerInfo.PortNumber,
                strHostName = ServerInfo.HostName,
                strUserName = ServerInfo.UserName,
                strPassword = ServerInfo.Password,
                bIsSecureConn = ServerInfo.IsSecureMode,

                //Client info
                strRequestAgentName = AgentName,
                nTimeOutMilliseconds = TimeOutMillSec,
                
                //Async specific
                cancellationToken = reqCancellation,

                //Request param
                RequestParam = new Dictionary<string, string>(),
                RequestParam1 = new Dictionary<string, ulong>(),
                objExtData = null,

                //Async
                HttpFSSyncProgressCallback = null,
                HttpFSResponseCallback = null
            };

            //Auth
            ctx.RequestParam.Add("sid", Sid);
            // Both search forms send the same fixed values: pathName "*", ascending sort on
            // filename, and ServerInfo.ComputerName. String values go in RequestParam; the numeric
            // paging values and PathInfoFlags go in RequestParam1.
            ctx.RequestParam.Add("folderpath", strPath);
            ctx.RequestParam.Add("keyword", strQuery);
            ctx.RequestParam.Add("pathName", "*");
            ctx.RequestParam.Add("SortDir", "ASC");
            ctx.RequestParam.Add("SortField", "filename");
            ctx.RequestParam.Add("computername", ServerInfo.ComputerName);

            ctx.RequestParam1.Add("startIndex", uStart);
            ctx.RequestParam1.Add("limit", uLimit);
            ctx.RequestParam1.Add("PathInfoFlags", DsGetPathFolderInformation.WFM_PATH_INFO_ALL);

            FSRequest req = new FSRequest(ctx);

            lock (LockingVar)
            {
                FSRequestList.Add(req);
            }

			// Starts as an empty list, so a non-Success status still returns a non-null result.
			List<FileEntry> foundFiles = new List<FileEntry>() {};
            try
            {
                status = await req.Send();

                if (status == APIResult.Success) {
                    foundFiles = req.ResponseFileList();
				}
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                if (req != null)
                {
                    lock (LockingVar)
                    {
                        for (int i = 0; i < FSRequestList.Count; i++)
                        {
                            if (FSRequestList[i] == req)
                            {
                                FSRequestList.Remove(FSRequestList[i]);
                                req = null;
                                break;
                            }
                        }
                    }
                }
            }
			
			return foundFiles;
        }

        /// <summary>
        /// Callback form of the search, with the same fixed parameters. It returns null when not
        /// logged in or when Send does not report Success; otherwise it returns the request, which
        /// is left in FSRequestList.
        /// </summary>
        public async Task<IRequestBase> SearchAsync(string strPath, string strQuery, int nFileLimit, object objExtData, AsyncResponseCallback pfHttpFSCallback)
        {
            APIResult status = APIResult.Failure;

			ulong uStart = 0;
			ulong uLimit = (ulong)nFileLimit;
            if (!this.HasLogin)
                return (null);

            RequestCTX ctx = new RequestCTX()
            {                
                bAsync = true,
                //Operation
                lOperation = QTSHTTPOperationFS.Search,

                //Server Info
                lPortNum = ServerInfo.PortNumber,
                strHostName = ServerInfo.HostName,
                strUserName = ServerInfo.UserName,
                strPassword = ServerInfo.Password,
                bIsSecureConn = ServerInfo.IsSecureMode,

                //Client info
                strRequestAgentName = AgentName,
                nTimeOutMilliseconds = TimeOutMillSec,

                //Async specific
                cancellationToken = new CancellationTokenSource(),

                //Request param
                RequestParam = new Dictionary<string, string>(),
                RequestParam1 = new Dictionary<string, ulong>(),
                objExtData = objExtData,

                //Async
                HttpFSSyncProgressCallback = null,
                HttpFSResponseCallback = pfHttpFSCallback
            };


            //RequestParam in string type
            ctx.RequestParam.Add("sid", Sid);
            ctx.RequestParam.Add("folderpath", strPath);
            ctx.RequestParam.Add("keyword", strQuery);
            ctx.RequestParam.Add("pathName", "*");
            ctx.RequestParam.Add("SortDir", "ASC");
            ctx.RequestParam.Add("SortField", "filename");
            ctx.RequestParam.Add("computername", ServerInfo.ComputerName);

            ctx.RequestParam1.Add("startIndex", uStart);
            ctx.RequestParam1.Add("limit", uLimit);
            ctx.RequestParam1.Add("PathInfoFlags", DsGetPathFolderInformation.WFM_PATH_INFO_ALL);
			
            FSRequest req = new FSRequest(ctx);
            lock (LockingVar)
            {
                FSRequestList.Add(req);
            }

            status = await req.Send();

            if (status == APIResult.Success)
                return req;
            else
                return null;
        }
		
		/// <summary>
		/// Fetches the status of one remote file. It splits the full path into folderpath and
		/// filename the same way DeleteAsync does, with the same ArgumentOutOfRangeException when
		/// the path contains no "/".
		/// </summary>
		public async Task<FileStatus> GetFileStatusAsync(string strPath, CancellationTokenSource reqCancellation)
        {
			APIResult status = APIResult.Failure;
			
			//if not login
            if (!this.HasLogin)
                throw new QNnotAuthorizationException();
			
			//Divide path into folderpath & filename
			
			int intIndex = strPath.LastIndexOf("/");
			string strPath2 = strPath.Substring(0, intIndex);
			string strFilename = strPath.Substring((intIndex+1),strPath.Length-strPath2.Length-1);
			
            //Assign data member to request context
            RequestCTX ctx = new RequestCTX()
            {                
                bAsync = false,//Not use asynchronous mode
                //Operation
                lOperation = QTSHTTPOperationFS.GetFileStatus,

                //Server Info
                lPortNum = ServerInfo.PortNumber,
                strHostName = ServerInfo.HostName,
                strUserName = ServerInfo.UserName,
                strPassword = ServerInfo.Password,
                bIsSecureConn = ServerInfo.IsSecureMode,

                //Client info
                strRequestAgentName = AgentName,
                nTimeOutMilliseconds = TimeOutMillSec,
                
                //Async specific
                cancellationToken = reqCancellation,

                //Request param
                RequestParam = new Dictionary<string, string>(),
                RequestParam1 = new Dictionary<string, ulong>(),
                objExtData = null,

                //Async
                HttpFSSyncProgressCallback = null,
                HttpFSResponseCallback = null
            };

            //Auth
            ctx.RequestParam.Add("sid", Sid);
            ctx.RequestParam.Add("folderpath", strPath2);
			ctx.RequestParam.Add("filename", strFilename);

            // PathInfoFlags is WFM_PATH_INFO_ALL, as in the searches, but no startIndex or limit
            // is sent.
            ctx.RequestParam1.Add("PathInfoFlags", DsGetPathFolderInformation.WFM_PATH_INFO_ALL);

            FSRequest req = new FSRequest(ctx);

            lock (LockingVar)
            {
                FSRequestList.Add(req);
            }

			// A default-constructed FileStatus is returned when the status is not Success. Unlike
			// DeleteAsync, no exception is raised in that case.
			FileStatus foundFileStatus = new FileStatus();
            try
            {
                status = await req.Send();

                if (status == APIResult.Success) {
                    foundFileStatus = req.ResponseFileStatus();
				}
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                // The same unregister-by-reference step as in DeleteAsync, run whether Send
                // succeeded, failed or threw.
                if (req != null)
                {
                    lock (LockingVar)
                    {
                        for (int i = 0; i < FSRequestList.Count; i++)
                        {
                            if (FSRequestList[i] == req)
                            {
                                FSRequestList.Remove(FSRequestList[i]);
                                req = null;
                                break;
                            }
                        }
                    }
                }
            }
			
			// Holds either the server's parsed status from ResponseFileStatus or the default
			// object created above.
			return foundFileStatus;
        }
    }
}
