/*
 * Builds FileStation create-folder, copy, move and delete requests and sends them to the logged-in
 * server, each as an FSRequest wrapped around a RequestCTX. Every method fills the context from
 * the shared ServerInfo, AgentName, TimeOutMillSec and Sid, registers the request in FSRequestList
 * under LockingVar, and then awaits Send. The variants returning IRequestBase report failure by
 * returning null and report results through an AsyncResponseCallback. The variants returning plain
 * Task throw instead, take a SyncProgressCallback and a caller-owned CancellationTokenSource, and
 * remove their request from FSRequestList in a finally block. HasLogin must be true before any
 * call, because the session id Sid goes into every request.
 */
using System;
using System.Threading.Tasks;
using System.Collections.Generic;

using QtsHttp.Comm;

using QtsHttp.Comm.QnException;
using QtsHttp.FileStationNasSystem.RequestCTX;

using QtsHttp.FileStaion;
using QtsHttp.FileStation.Request;



namespace QtsHttp.ServerAPI
{
    using System = global::System;
    /// <summary>
    /// FileStation implementation
    /// </summary>
    public partial class QtsHttpFileStation : IQtsHttpFileStation
    {
        #region "File/Folder Operation"
        /// <summary>
        /// Async way to create folder with data and progress control
        /// </summary>
        /// <param name="strCreateFolderPath">parent folder</param> 
        /// <param name="strCreateFolderName">folder name</param> 
        /// <param name="objExtData">ext data</param> 
        /// <param name="pfHttpFSCallback">callback function</param> 
        /// <returns>status</returns> 
        public async Task<IRequestBase> CreateFolder(string strCreateFolderPath, string strCreateFolderName, object objExtData, AsyncResponseCallback pfHttpFSCallback)
        {
            APIResult eAPIResult = APIResult.Failure;

            // Without a login, the async form returns null instead of throwing, so a caller sees
            // the same null here as for a Send that did not succeed.
            if (HasLogin == false)
            {
                return null;
            }

            // The context carries everything FSRequest needs: the operation code, the host, port,
            // credentials and secure flag from ServerInfo, the agent name, the timeout and the
            // cancellation source.
            RequestCTX reqCtx = new RequestCTX();
            reqCtx.bAsync = true;
            reqCtx.lOperation = QTSHTTPOperationFS.CreateFolder;
            reqCtx.lPortNum = ServerInfo.PortNumber;
            reqCtx.strHostName = ServerInfo.HostName;

            reqCtx.strUserName = ServerInfo.UserName;
            reqCtx.strPassword = ServerInfo.Password;
            reqCtx.bIsSecureConn = ServerInfo.IsSecureMode;
            reqCtx.strRequestAgentName = AgentName;

            reqCtx.nTimeOutMilliseconds = TimeOutMillSec;
            // The async form takes no token from the caller, so it creates a fresh
            // CancellationTokenSource for this one request.
            reqCtx.cancellationToken = new System.Threading.CancellationTokenSource();

            // String parameters go in this dictionary, with the session id under "sid". The new
            // folder is given as a parent path plus a name rather than as one full path.
            reqCtx.RequestParam = new Dictionary<string, string>();
            reqCtx.RequestParam.Add("sid", Sid);
            reqCtx.RequestParam.Add("parentfolderpath", strCreateFolderPath);
            reqCtx.RequestParam.Add("createfoldername", strCreateFolderName);
            reqCtx.RequestParam.Add("computername", ServerInfo.ComputerName); 
            // Numeric parameters are kept in a separate ulong dictionary. Create-folder sends
            // none, but the dictionary is still assigned.
            reqCtx.RequestParam1 = new Dictionary<string, ulong>();

            reqCtx.objExtData = objExtData;
            reqCtx.HttpFSSyncProgressCallback = null;
            // Async requests carry only the response callback and leave the progress callback
            // null; the sync forms do the reverse.
            reqCtx.HttpFSResponseCallback = pfHttpFSCallback;

            FSRequest fsCreateFolderReq = new FSRequest(reqCtx);

            // Every add to and remove from FSRequestList in this file holds the static LockingVar,
            // so concurrent calls do not change the list at the same time.
            lock (QtsHttpFileStation.LockingVar)
            {
                FSRequestList.Add(fsCreateFolderReq);
            }

            // No try block surrounds this await, so an exception from Send propagates straight to
            // the caller.
            eAPIResult = await fsCreateFolderReq.Send();

            // On success the FSRequest itself is returned as IRequestBase. Unlike the sync forms,
            // this method does not remove it from FSRequestList.
            if (eAPIResult == APIResult.Success)
            {
                return fsCreateFolderReq;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Sync way to copy
        /// </summary>
        /// <param name="strFromPath">source file path</param> 
        /// <param name="strToPath">destination header folder path</param> 
        /// <param name="nMode">mode</param> 
        /// <param name="objExtData">ext data</param> 
        /// <param name="pfHttpFSCallback">callback function</param> 
        /// <param name="reqCancellation">Cancellation control</param> 
        /// <returns>status</returns> 
        public async Task Copy(string strFromPath, string strToPath, int nMode, object objExtData, SyncProgressCallback pfHttpFSCallback, System.Threading.CancellationTokenSource reqCancellation)
        {
            APIResult eAPIResult = APIResult.Failure;

            // The sync form throws QNnotAuthorizationException when there is no login, where the
            // async forms return null.
            if (HasLogin == false)
            {
                throw new QNnotAuthorizationException();
            }

            #region "Split SourcePath to path and file name"
            string strProcessid = string.Empty;
            // The source is split at its last '/'. For example, "/Public/docs/a.txt" gives index
            // 12, ProcPath "/Public/docs" and ProcFileName "a.txt". A path with no '/' gives -1,
            // and Substring(0, -1) then throws ArgumentOutOfRangeException before any request is
            // built. "/a.txt" gives an empty ProcPath, and a trailing '/' gives an empty file
            // name.
            int indexOfSlash = strFromPath.LastIndexOf("/");
            string ProcPath = strFromPath.Substring(0, indexOfSlash);
            // The length Length - ProcPath.Length - 1 counts the characters after the slash. For
            // the example above that is 18 - 12 - 1 = 5, which is exactly "a.txt".
            string ProcFileName = strFromPath.Substring(indexOfSlash + 1, strFromPath.Length - ProcPath.Length - 1);
            #endregion

            RequestCTX reqCtx = new RequestCTX();
            reqCtx.bAsync = false;
            reqCtx.lOperation = QTSHTTPOperationFS.Copy;
            reqCtx.lPortNum = ServerInfo.PortNumber;
            reqCtx.strHostName = ServerInfo.HostName;
            reqCtx.strUserName = ServerInfo.UserName;
            reqCtx.strPassword = ServerInfo.Password;
            reqCtx.bIsSecureConn = ServerInfo.IsSecureMode;
            reqCtx.strRequestAgentName = AgentName;
            reqCtx.nTimeOutMilliseconds = TimeOutMillSec;
            // Here the caller owns the CancellationTokenSource. It is stored in the context as
            // given rather than created by this method.
            reqCtx.cancellationToken = reqCancellation;
            reqCtx.RequestParam = new Dictionary<string, string>();
            reqCtx.RequestParam.Add("sid", Sid);
            reqCtx.RequestParam.Add("sourcepath", ProcPath);
            reqCtx.RequestParam.Add("sourcefilename", ProcFileName);
            reqCtx.RequestParam.Add("destpath", strToPath);
            reqCtx.RequestParam1 = new Dictionary<string, ulong>();
            // nMode is cast to ulong in an unchecked conversion, so a negative mode wraps around;
            // for example, -1 is sent as 18446744073709551615.
            reqCtx.RequestParam1.Add("mode", (ulong) nMode);
            reqCtx.objExtData = objExtData;
            // Sync forms pass the progress callback and leave the response callback null.
            reqCtx.HttpFSSyncProgressCallback = pfHttpFSCallback;
            reqCtx.HttpFSResponseCallback = null;

            FSRequest fsDirRenameReq = new FSRequest(reqCtx);

            lock (QtsHttpFileStation.LockingVar)
            {
                FSRequestList.Add(fsDirRenameReq);
            }

            // Any result other than Success becomes a QNAPIResultFailException. A normal return
            // from this method therefore means Send returned Success.
            try
            {
                eAPIResult = await fsDirRenameReq.Send();
                if (eAPIResult == APIResult.Success)
                {
                    strProcessid = fsDirRenameReq.FSProcessid;
                }
                else
                {
                    throw new QNAPIResultFailException();
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                // The finally block runs whether Send succeeds or throws, including the exceptions
                // thrown above, so the request is removed from FSRequestList in both cases.
                if (fsDirRenameReq != null)
                {
                    lock (QtsHttpFileStation.LockingVar)
                    {
                        // The list is searched by reference. The break right after Remove matters,
                        // because moving a standard collection's enumerator on after the
                        // collection has changed throws InvalidOperationException.
                        foreach (FSRequest fsReq in FSRequestList)
                        {
                            if (fsReq == fsDirRenameReq)
                            {
                                FSRequestList.Remove(fsReq);
                                fsDirRenameReq = null;
                                break;
                            }
                        }
                    }
                } // Remove request when finished
            }
        }

        /// <summary>
        /// Async way to Copy
        /// </summary>
        /// <param name="strFromPath">source file path</param> 
        /// <param name="strToPath">destination header folder path</param> 
        /// <param name="nMode">mode</param> 
        /// <param name="objExtData">ext data</param> 
        /// <param name="pfHttpFSCallback">callback function</param> 
        /// <returns>status</returns> 
        public async Task<IRequestBase> Copy(string strFromPath, string strToPath, int nMode, object objExtData, AsyncResponseCallback pfHttpFSCallback)
        {
            APIResult eAPIResult = APIResult.Failure;

            // As in CreateFolder, a missing login yields null rather than an exception.
            if (HasLogin == false)
            {
                return null;
            }

            #region "Split SourcePath to path and file name"
            // Same split as in the sync Copy, so a source with no '/' throws here as well, before
            // the request is registered.
            int indexOfSlash = strFromPath.LastIndexOf("/");
            string ProcPath = strFromPath.Substring(0, indexOfSlash);
            string ProcFileName = strFromPath.Substring(indexOfSlash + 1, strFromPath.Length - ProcPath.Length - 1);
            #endregion

            RequestCTX reqCtx = new RequestCTX();
            reqCtx.bAsync = true;
            reqCtx.lOperation = QTSHTTPOperationFS.Copy;
            reqCtx.lPortNum = ServerInfo.PortNumber;
            reqCtx.strHostName = ServerInfo.HostName;

            reqCtx.strUserName = ServerInfo.UserName;
            reqCtx.strPassword = ServerInfo.Password;
            reqCtx.bIsSecureConn = ServerInfo.IsSecureMode;
            reqCtx.strRequestAgentName = AgentName;

            reqCtx.nTimeOutMilliseconds = TimeOutMillSec;
            // Each async call creates its own CancellationTokenSource instead of taking one from
            // the caller.
            reqCtx.cancellationToken = new System.Threading.CancellationTokenSource();

            reqCtx.RequestParam = new Dictionary<string, string>();
            reqCtx.RequestParam.Add("sid", Sid);
            reqCtx.RequestParam.Add("sourcepath", ProcPath);
            reqCtx.RequestParam.Add("sourcefilename", ProcFileName);
            reqCtx.RequestParam.Add("destpath", strToPath);
            reqCtx.RequestParam1 = new Dictionary<string, ulong>();
            reqCtx.RequestParam1.Add("mode", (ulong)nMode);

            reqCtx.objExtData = objExtData;
            reqCtx.HttpFSSyncProgressCallback = null;
            // Only the response callback is set, so results come back through pfHttpFSCallback
            // rather than through progress reports.
            reqCtx.HttpFSResponseCallback = pfHttpFSCallback;

            FSRequest fsDirRenameReq = new FSRequest(reqCtx);

            lock (QtsHttpFileStation.LockingVar)
            {
                FSRequestList.Add(fsDirRenameReq);
            }

            // Send's result picks the return value: the FSRequest on Success, otherwise null.
            // Either way, this method leaves the request in FSRequestList.
            eAPIResult = await fsDirRenameReq.Send();

            if (eAPIResult == APIResult.Success)
            {
                return fsDirRenameReq;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Sync way to move
        /// </summary>
        /// <param name="strFromPath">source file path</param> 
        /// <param name="strToPath">destination header folder path</param> 
        /// <param name="nMode">mode</param> 
        /// <param name="objExtData">ext data</param> 
        /// <param name="pfHttpFSCallback">callback function</param> 
        /// <param name="reqCancellation">Cancellation control</param> 
        /// <returns>status</returns> 
        public async Task Move(string strFromPath, string strToPath, int nMode, object objExtData, SyncProgressCallback pfHttpFSCallback, System.Threading.CancellationTokenSource reqCancellation)
        {
            APIResult eAPIResult = APIResult.Failure;

            if (HasLogin == false)
            {
                // As in the sync Copy, a missing login throws QNnotAuthorizationException before
                // the path is parsed.
                throw new QNnotAuthorizationException();
            }

            #region "Split SourcePath to path and file name"
            string strProcessid = string.Empty;
            // The source is split at its last '/' in the same way as in Copy. For example,
            // "/Public/a.txt" sends sourcepath "/Public" and sourcefilename "a.txt".
            int indexOfSlash = strFromPath.LastIndexOf("/");
            string ProcPath = strFromPath.Substring(0, indexOfSlash);
            string ProcFileName = strFromPath.Substring(indexOfSlash + 1, strFromPath.Length - ProcPath.Length - 1);
            #endregion

            RequestCTX reqCtx = new RequestCTX();
            reqCtx.bAsync = false;
            reqCtx.lOperation = QTSHTTPOperationFS.Move;
            reqCtx.lPortNum = ServerInfo.PortNumber;
            reqCtx.strHostName = ServerInfo.HostName;
            reqCtx.strUserName = ServerInfo.UserName;
            reqCtx.strPassword = ServerInfo.Password;
            reqCtx.bIsSecureConn = ServerInfo.IsSecureMode;
            reqCtx.strRequestAgentName = AgentName;
            reqCtx.nTimeOutMilliseconds = TimeOutMillSec;
            // The caller's CancellationTokenSource is stored as given, just as in the sync Copy.
            reqCtx.cancellationToken = reqCancellation;
            reqCtx.RequestParam = new Dictionary<string, string>();
            reqCtx.RequestParam.Add("sid", Sid);
            reqCtx.RequestParam.Add("sourcepath", ProcPath);
            reqCtx.RequestParam.Add("sourcefilename", ProcFileName);
            reqCtx.RequestParam.Add("destpath", strToPath);
            reqCtx.RequestParam1 = new Dictionary<string, ulong>();
            // The same unchecked int-to-ulong cast as in Copy applies to the move mode.
            reqCtx.RequestParam1.Add("mode", (ulong)nMode);
            reqCtx.objExtData = objExtData;
            reqCtx.HttpFSSyncProgressCallback = pfHttpFSCallback;
            reqCtx.HttpFSResponseCallback = null;

            FSRequest fsDirRenameReq = new FSRequest(reqCtx);

            lock (QtsHttpFileStation.LockingVar)
            {
                FSRequestList.Add(fsDirRenameReq);
            }

            try
            {
                eAPIResult = await fsDirRenameReq.Send();
                // Unlike the sync Copy, Move reads nothing back from the request after Success.
                // Only a non-success result changes the outcome, and it becomes
                // QNAPIResultFailException.
                if (eAPIResult != APIResult.Success)
                {
                    throw new QNAPIResultFailException();
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                // Same lock, reference search and break-after-Remove as in Copy. The break keeps
                // the foreach from advancing over a list it has just changed.
                if (fsDirRenameReq != null)
                {
                    lock (QtsHttpFileStation.LockingVar)
                    {
                        foreach (FSRequest fsReq in FSRequestList)
                        {
                            if (fsReq == fsDirRenameReq)
                            {
                                FSRequestList.Remove(fsReq);
                                fsDirRenameReq = null;
                                break;
                            }
                        }
                    }
                } // Remove request when finished
            }
        }

        /// <summary>
        /// Async way to move
        /// </summary>
        /// <param name="strFromPath">source file path</param> 
        /// <param name="strToPath">destination header folder path</param> 
        /// <param name="nMode">mode</param> 
        /// <param name="objExtData">ext data</param> 
        /// <param name="pfHttpFSCallback">callback function</param> 
        /// <returns>status</returns> 
        public async Task<IRequestBase> Move(string strFromPath, string strToPath, int nMode, object objExtData, AsyncResponseCallback pfHttpFSCallback)
        {
            APIResult eAPIResult = APIResult.Failure;

            if (HasLogin == false)
            {
                // A missing login yields null here too, so no request is created or registered.
                return null;
            }

            #region "Split SourcePath to path and file name"
            string strProcessid = string.Empty;
            // The same last-'/' split as the other forms. A source with no '/' throws
            // ArgumentOutOfRangeException here, even though this form otherwise reports failure
            // through null.
            int indexOfSlash = strFromPath.LastIndexOf("/");
            string ProcPath = strFromPath.Substring(0, indexOfSlash);
            string ProcFileName = strFromPath.Substring(indexOfSlash + 1, strFromPath.Length - ProcPath.Length - 1);
            #endregion

            RequestCTX reqCtx = new RequestCTX();
            reqCtx.bAsync = true;
            reqCtx.lOperation = QTSHTTPOperationFS.Move;
            reqCtx.lPortNum = ServerInfo.PortNumber;
            reqCtx.strHostName = ServerInfo.HostName;

            reqCtx.strUserName = ServerInfo.UserName;
            reqCtx.strPassword = ServerInfo.Password;
            reqCtx.bIsSecureConn = ServerInfo.IsSecureMode;
            reqCtx.strRequestAgentName = AgentName;

            reqCtx.nTimeOutMilliseconds = TimeOutMillSec;
            // A fresh CancellationTokenSource is created here, as in the other async forms.
            reqCtx.cancellationToken = new System.Threading.CancellationTokenSource();

            reqCtx.RequestParam = new Dictionary<string, string>();
            reqCtx.RequestParam.Add("sid", Sid);
            reqCtx.RequestParam.Add("sourcepath", ProcPath);
            reqCtx.RequestParam.Add("sourcefilename", ProcFileName);
            reqCtx.RequestParam.Add("destpath", strToPath);
            reqCtx.RequestParam1 = new Dictionary<string, ulong>();
            reqCtx.RequestParam1.Add("mode", (ulong)nMode);

            reqCtx.objExtData = objExtData;
            reqCtx.HttpFSSyncProgressCallback = null;
            reqCtx.HttpFSResponseCallback = pfHttpFSCallback;

            FSRequest fsDirRenameReq = new FSRequest(reqCtx);
            lock (QtsHttpFileStation.LockingVar)
            {
                FSRequestList.Add(fsDirRenameReq);
            }

            // On Success the request is returned and left in FSRequestList; any other result
            // returns null.
            eAPIResult = await fsDirRenameReq.Send();

            if (eAPIResult == APIResult.Success)
            {
                return fsDirRenameReq;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Sync way to delete, request only for synchronous
        /// </summary>
        /// <param name="strDeletePath">delete from path</param> 
        /// <param name="reqCancellation">Cancellation control</param> 
        /// <returns>status</returns> 
        public async Task Delete(string strDeletePath, System.Threading.CancellationTokenSource reqCancellation)
        {
            APIResult eAPIResult = APIResult.Failure;

            if (HasLogin == false)
            {
                // Delete exists only in a sync form. A missing login throws
                // QNnotAuthorizationException.
                throw new QNnotAuthorizationException();
            }

            #region "Split SourcePath to path and file name"
            string strProcessid = string.Empty;
            // The delete path is split at its last '/', as copy sources are. For example,
            // "/Public/old" sends deletepath "/Public" and deletename "old". A path ending in '/'
            // sends an empty deletename.
            int indexOfSlash = strDeletePath.LastIndexOf("/");
            string ProcPath = strDeletePath.Substring(0, indexOfSlash);
            string ProcFileName = strDeletePath.Substring(indexOfSlash + 1, strDeletePath.Length - ProcPath.Length - 1);
            #endregion

            RequestCTX reqCtx = new RequestCTX();
            reqCtx.bAsync = false;
            reqCtx.lOperation = QTSHTTPOperationFS.Delete;
            reqCtx.lPortNum = ServerInfo.PortNumber;
            reqCtx.strHostName = ServerInfo.HostName;
            reqCtx.strUserName = ServerInfo.UserName;
            reqCtx.strPassword = ServerInfo.Password;
            reqCtx.bIsSecureConn = ServerInfo.IsSecureMode;
            reqCtx.strRequestAgentName = AgentName;
            reqCtx.nTimeOutMilliseconds = TimeOutMillSec;
            // The caller's CancellationTokenSource is passed through unchanged into the context.
            reqCtx.cancellationToken = reqCancellation;
            reqCtx.RequestParam = new Dictionary<string, string>();
            reqCtx.RequestParam.Add("sid", Sid);
            reqCtx.RequestParam.Add("deletepath", ProcPath);
            reqCtx.RequestParam.Add("deletename", ProcFileName);
            // Delete sends the computer name from ServerInfo, as CreateFolder does; copy and move
            // do not.
            reqCtx.RequestParam.Add("computername", ServerInfo.ComputerName);
            reqCtx.RequestParam1 = new Dictionary<string, ulong>();
            // Delete sets no extension data and assigns no callback of its own, so it reports only
            // through its return or an exception.
            reqCtx.objExtData = null;

            FSRequest fsDeleteReq = new FSRequest(reqCtx);

            lock (QtsHttpFileStation.LockingVar)
            {
                FSRequestList.Add(fsDeleteReq);
            }

            try
            {
                // A Success from Send is not enough for Delete. The response must also carry a
                // per-item status for the single name that was sent.
                eAPIResult = await fsDeleteReq.Send();
                if (eAPIResult == APIResult.Success)
                {
                    uint nStatus;
                    // The status is read from the first entry, "Deletename[0].Deletestatus", which
                    // matches the single deletename sent above. If TryGetResponseContent finds no
                    // such value, the call throws QNAPIResultFailException.
                    if (fsDeleteReq.TryGetResponseContent("Deletename[0].Deletestatus", out nStatus))
                    {
                        // Only a status of 0 counts as a completed delete. Any other value, such
                        // as 1, throws QNAPIResultFailException even though the HTTP request
                        // itself succeeded.
                        if (nStatus == 0)
                        {
                            strProcessid = fsDeleteReq.FSProcessid;
                        }
                        else
                        {
                            throw new QNAPIResultFailException();
                        }
                    }
                    else
                    {
                        throw new QNAPIResultFailException();
                    }
                }
                else
                {
                    throw new QNAPIResultFailException();
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                // The request is removed from FSRequestList whether the delete succeeded or threw.
                if (fsDeleteReq != null)
                {
                    lock (QtsHttpFileStation.LockingVar)
                    {
                        // The list is searched by reference under LockingVar. The break after
                        // Remove stops the foreach before its enumerator runs over the changed
                        // list.
                        foreach (FSRequest fsReq in FSRequestList)
                        {
                            if (fsReq == fsDeleteReq)
                            {
                                FSRequestList.Remove(fsReq);
                                fsDeleteReq = null;
                                break;
                            }
                        }
                    }
                } // Remove request when finished
            }
        }

        #endregion
    }
}
