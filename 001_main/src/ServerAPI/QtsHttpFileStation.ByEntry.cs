/*
 * Sends file-station commands for creating a folder, copying an entry and deleting a share link to
 * the server described by ServerInfo. Each method checks HasLogin, fills a RequestCTX with
 * connection settings, the session id and the operation's parameters, then wraps it in an
 * FSRequest and awaits Send. The methods without a callback wait for completion and throw on
 * failure, and they remove their request from FSRequestList in a finally block. The callback
 * variants set bAsync, hand the response to an AsyncResponseCallback and return the FSRequest, or
 * null, without removing it from the list. Every change to the shared FSRequestList is made under
 * LockingVar.
 */
using QnException = QtsHttp.Comm.QnException;
using QtsHttp.Common;
using QtsHttp.Comm;
using QtsHttp.FileStaion;
using QtsHttp.FileStation.Request;
using QtsHttp.FileStationNasSystem;
using QtsHttp.FileStationNasSystem.RequestCTX;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace QtsHttp.ServerAPI
{
    using System = global::System;
    public partial class QtsHttpFileStation : QtsHttp.FileStaion.IQtsHttpFileStation
    {
        /// <summary>
        /// Waits for the folder to be created. It throws QNnotAuthorizationException when not
        /// logged in and QNAPIResultFailException when Send returns anything other than Success.
        /// </summary>
        public async Task CreateFolder(FileEntry parentFolderEntry, string strCreateFolderName, CancellationTokenSource reqCancellation)
        {
            APIResult result = APIResult.Failure;
            // The login check comes first because Sid, sent as "sid" below, only has meaning after
            // a login.
            if (!HasLogin) throw new QnException.QNnotAuthorizationException();

            RequestCTX requestCTX = new RequestCTX();

            // bAsync false and null callbacks mark a request whose outcome is read here from
            // Send's result, not delivered through a callback.
            requestCTX.bAsync = false;
            requestCTX.lOperation = QTSHTTPOperationFS.CreateFolder;
            requestCTX.lPortNum = ServerInfo.PortNumber;
            requestCTX.strHostName = ServerInfo.HostName;
            requestCTX.strUserName = ServerInfo.UserName;
            requestCTX.strPassword = ServerInfo.Password;
            requestCTX.bIsSecureConn = ServerInfo.IsSecureMode;

            requestCTX.strRequestAgentName = AgentName;
            requestCTX.nTimeOutMilliseconds = TimeOutMillSec;
            // The caller's token source is attached, so the caller can cancel this request while
            // it is in flight.
            requestCTX.cancellationToken = reqCancellation;

            requestCTX.RequestParam = new Dictionary<string, string>();
            requestCTX.RequestParam.Add("sid", Sid);
            // The entry passed in is the parent folder itself, so its full path is built from both
            // parts. For example, FilePath "/Public" and FileName "docs" give "/Public/docs".
            requestCTX.RequestParam.Add("parentfolderpath", parentFolderEntry.FilePath + "/" + parentFolderEntry.FileName);
            requestCTX.RequestParam.Add("createfoldername", strCreateFolderName);
            requestCTX.RequestParam.Add("computername", ServerInfo.ComputerName);

            // RequestParam1 carries numeric parameters; it is created even though this operation
            // sends none.
            requestCTX.RequestParam1 = new Dictionary<string, ulong>();


            requestCTX.objExtData = null;

            requestCTX.HttpFSSyncProgressCallback = null;
            requestCTX.HttpFSResponseCallback = null;

            FSRequest fsReq = new FSRequest(requestCTX);

            // The request is registered before sending and stays in the shared list while Send is
            // awaited.
            lock (LockingVar)
            {
                FSRequestList.Add(fsReq);
            }

            try
            {
                result = await fsReq.Send();
                if (result != APIResult.Success) throw new QnException.QNAPIResultFailException();
            }
            catch (System.Exception e)
            {
                throw e;
            }
            finally
            {
                // Removal is in finally, so the request leaves the list on success, on a failed
                // result and on any exception. The loop matches by reference and breaks right
                // after Remove, so enumeration never continues over the changed collection.
                if (fsReq != null)
                {
                    lock (LockingVar)
                    {
                        foreach (IRequestBase reqItr in FSRequestList)
                        {
                            if (reqItr == fsReq)
                            {
                                FSRequestList.Remove((FSRequest)reqItr);
                                fsReq = null;
                                break;
                            }
                        }
                    }
                }
            }

        }

        /// <summary>
        /// Callback variant of CreateFolder. It returns null instead of throwing when not logged in
        /// or when Send does not return Success. objExtData and pfHttpFSCallback travel with the
        /// context for the response handling.
        /// </summary>
        public async Task<IRequestBase> CreateFolder(FileEntry parentFolderEntry, string strCreateFolderName, object objExtData, AsyncResponseCallback pfHttpFSCallback)
        {
            APIResult result = APIResult.Failure;

            if (!HasLogin) return null;

            RequestCTX requestCTX = new RequestCTX();

            requestCTX.bAsync = true;
            requestCTX.lOperation = QTSHTTPOperationFS.CreateFolder;
            requestCTX.lPortNum = ServerInfo.PortNumber;
            requestCTX.strHostName = ServerInfo.HostName;
            requestCTX.strUserName = ServerInfo.UserName;
            requestCTX.strPassword = ServerInfo.Password;
            requestCTX.bIsSecureConn = ServerInfo.IsSecureMode;

            requestCTX.strRequestAgentName = AgentName;
            requestCTX.nTimeOutMilliseconds = TimeOutMillSec;
            // The caller supplies no token here, so each request gets its own new source.
            requestCTX.cancellationToken = new CancellationTokenSource();

            requestCTX.RequestParam = new Dictionary<string, string>();
            requestCTX.RequestParam.Add("sid", Sid);
            requestCTX.RequestParam.Add("parentfolderpath", parentFolderEntry.FilePath + "/" + parentFolderEntry.FileName);
            requestCTX.RequestParam.Add("createfoldername", strCreateFolderName);
            requestCTX.RequestParam.Add("computername", ServerInfo.ComputerName);

            requestCTX.RequestParam1 = new Dictionary<string, ulong>();


            requestCTX.objExtData = objExtData;

            requestCTX.HttpFSSyncProgressCallback = null;
            requestCTX.HttpFSResponseCallback = pfHttpFSCallback;

            FSRequest fsReq = new FSRequest(requestCTX);

            lock (LockingVar)
            {
                FSRequestList.Add(fsReq);
            }

            result = await fsReq.Send();

            // On success the caller gets the FSRequest as its handle. In either case the request
            // is left in FSRequestList by this method.
            return result == APIResult.Success ? fsReq : null;
        }
        /// <summary>
        /// Waits for a copy of one entry into strToPath and reports progress through
        /// pfHttpFSCallback. Like CreateFolder, it throws on a missing login and on a non-success
        /// result.
        /// </summary>
        public async Task Copy(FileEntry fromEntry, string strToPath, int nMode, object objExtData, SyncProgressCallback pfHttpFSCallback, CancellationTokenSource reqCancellation)
        {
            APIResult result = APIResult.Failure;
            if (!HasLogin) throw new QnException.QNnotAuthorizationException();
            // Receives the server's process id from the request once the copy succeeds.
            string strPid = "";

            RequestCTX requestCTX = new RequestCTX();

            requestCTX.bAsync = false;
            requestCTX.lOperation = QTSHTTPOperationFS.Copy;
            requestCTX.lPortNum = ServerInfo.PortNumber;
            requestCTX.strHostName = ServerInfo.HostName;
            requestCTX.strUserName = ServerInfo.UserName;
            requestCTX.strPassword = ServerInfo.Password;
            requestCTX.bIsSecureConn = ServerInfo.IsSecureMode;

            requestCTX.strRequestAgentName = AgentName;
            requestCTX.nTimeOutMilliseconds = TimeOutMillSec;
            requestCTX.cancellationToken = reqCancellation;
            requestCTX.RequestParam = new Dictionary<string, string>();
            requestCTX.RequestParam.Add("sid", Sid);
            // Unlike CreateFolder, the entry's path and name are sent as two separate parameters,
            // and the destination is a plain path string.
            requestCTX.RequestParam.Add("sourcepath", fromEntry.FilePath);
            requestCTX.RequestParam.Add("sourcefilename", fromEntry.FileName);
            requestCTX.RequestParam.Add("destpath", strToPath);

            requestCTX.RequestParam1 = new Dictionary<string, ulong>();
            // nMode is sent as a numeric parameter. The cast is unchecked, so a negative value
            // wraps; for example, -1 becomes 18446744073709551615.
            requestCTX.RequestParam1.Add("mode", (ulong)nMode);


            requestCTX.objExtData = objExtData;

            // Only the progress callback is set. The final outcome still comes from Send's return
            // value.
            requestCTX.HttpFSSyncProgressCallback = pfHttpFSCallback;
            requestCTX.HttpFSResponseCallback = null;

            FSRequest fsReq = new FSRequest(requestCTX);
            lock (LockingVar)
            {
                FSRequestList.Add(fsReq);
            }

            try
            {
                result = await fsReq.Send();
                if (result == APIResult.Success)
                {
                    // FSProcessid is read only after a Success result.
                    strPid = fsReq.FSProcessid;
                }
                else
                {
                    throw new QnException.QNAPIResultFailException();
                }
            }
            catch (System.Exception e)
            {
                throw e;
            }
            finally
            {
                // Same cleanup as in CreateFolder: the request is removed by reference under the
                // lock, whatever the outcome.
                if (fsReq != null)
                {
                    lock (LockingVar)
                    {
                        foreach (IRequestBase reqItr in FSRequestList)
                        {
                            if (reqItr == fsReq)
                            {
                                FSRequestList.Remove((FSRequest)reqItr);
                                fsReq = null;
                                break;
                            }
                        }
                    }
                }
            }

        }

        /// <summary>
        /// Callback variant of Copy with the same parameters except progress. It returns the
        /// FSRequest on success and null when not logged in or on failure.
        /// </summary>
        public async Task<IRequestBase> Copy(FileEntry fromEntry, string strToPath, int nMode, object objExtData, AsyncResponseCallback pfHttpFSCallback)
        {
            APIResult result = APIResult.Failure;

            if (!HasLogin) return null;
            RequestCTX requestCTX = new RequestCTX();

            requestCTX.bAsync = true;
            requestCTX.lOperation = QTSHTTPOperationFS.Copy;
            requestCTX.lPortNum = ServerInfo.PortNumber;
            requestCTX.strHostName = ServerInfo.HostName;
            requestCTX.strUserName = ServerInfo.UserName;
            requestCTX.strPassword = ServerInfo.Password;
            requestCTX.bIsSecureConn = ServerInfo.IsSecureMode;

            requestCTX.strRequestAgentName = AgentName;
            requestCTX.nTimeOutMilliseconds = TimeOutMillSec;
            requestCTX.cancellationToken = new CancellationTokenSource();
            requestCTX.RequestParam = new Dictionary<string, string>();
            requestCTX.RequestParam.Add("sid", Sid);
            requestCTX.RequestParam.Add("sourcepath", fromEntry.FilePath);
            requestCTX.RequestParam.Add("sourcefilename", fromEntry.FileName);
            requestCTX.RequestParam.Add("destpath", strToPath);

            requestCTX.RequestParam1 = new Dictionary<string, ulong>();
            requestCTX.RequestParam1.Add("mode", (ulong)nMode);


            requestCTX.objExtData = objExtData;

            // No progress callback is used here. The response goes to pfHttpFSCallback together
            // with objExtData.
            requestCTX.HttpFSSyncProgressCallback = null;
            requestCTX.HttpFSResponseCallback = pfHttpFSCallback;

            FSRequest fsReq = new FSRequest(requestCTX);

            lock (LockingVar)
            {
                FSRequestList.Add(fsReq);
            }

            // Send is awaited even in this mode, so the returned task completes only after Send
            // gives its result.
            result = await fsReq.Send();

            if (result == APIResult.Success)
            {
                return fsReq;
            }
            else
            {
                return null;
            }

        }

        /// <summary>
        /// Removes a share link, identified by its file name and URL. Only this callback form is
        /// present. It returns the FSRequest on success and null otherwise.
        /// </summary>
        public async Task<IRequestBase> DeleteShareLink(ShareLink ShareLink, object objExtData, AsyncResponseCallback pfHttpFSCallback)
        {
            APIResult result = APIResult.Failure;

            if (!HasLogin) return null;

            RequestCTX requestCTX = new RequestCTX();

            requestCTX.bAsync = true;
            requestCTX.lOperation = QTSHTTPOperationFS.DeleteShareLink;
            requestCTX.lPortNum = ServerInfo.PortNumber;
            requestCTX.strHostName = ServerInfo.HostName;
            requestCTX.strUserName = ServerInfo.UserName;
            requestCTX.strPassword = ServerInfo.Password;
            requestCTX.bIsSecureConn = ServerInfo.IsSecureMode;

            requestCTX.strRequestAgentName = AgentName;
            requestCTX.nTimeOutMilliseconds = TimeOutMillSec;
            requestCTX.cancellationToken = new CancellationTokenSource();

            requestCTX.RequestParam = new Dictionary<string, string>();
            requestCTX.RequestParam.Add("sid", Sid);
            requestCTX.RequestParam.Add("filename", ShareLink.FileName);
            // The link's URL is sent as "sharelink" beside its file name, so both fields of
            // ShareLink must be set.
            requestCTX.RequestParam.Add("sharelink", ShareLink.URL);


            // Empty numeric parameter set, created as in the other methods.
            requestCTX.RequestParam1 = new Dictionary<string, ulong>();


            requestCTX.objExtData = objExtData;

            requestCTX.HttpFSSyncProgressCallback = null;
            requestCTX.HttpFSResponseCallback = pfHttpFSCallback;

            FSRequest fsReq = new FSRequest(requestCTX);

            // Registered in the shared list under LockingVar and, as in the other callback
            // variants, not removed here.
            lock (LockingVar)
            {
                FSRequestList.Add(fsReq);
            }

            result = await fsReq.Send();
            // A non-success result becomes null instead of an exception, matching the other
            // callback variants.
            if (result == APIResult.Success)
            {
                return fsReq;
            }
            else
            {
                return null;
            }
        }
    }
}
