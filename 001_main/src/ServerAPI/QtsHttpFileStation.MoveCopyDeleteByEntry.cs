/*
 * Sends Move, Delete and CreateFolder requests to the server through FSRequest, with an awaited
 * variant and an Async variant for each operation. Every method copies connection details from
 * ServerInfo, the current Sid and its operation parameters into a new RequestCTX, wraps that in an
 * FSRequest, and adds it to the shared FSRequestList under LockingVar before awaiting Send. The
 * awaited variants use the caller's cancellation source, throw when not logged in, and remove
 * their request from the list in a finally block whether Send returns or throws. The Async
 * variants create their own cancellation source, return null when not logged in or when Send does
 * not report Success, do not remove the request from the list, and hand it back to the caller on
 * success.
 */
using System;
using System.Threading;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Runtime.Serialization.Json;
using System.Net.Http;
using System.Net.Http.Headers;

using QtsHttp.Comm;
using QtsHttp.Comm.QnException;
using QtsHttp.FileStaion;
using QtsHttp.FileStation.Request;
using QtsHttp.FileStationNasSystem.RequestCTX;

namespace QtsHttp.ServerAPI
{
    //////////////////////////////////////////////////////////////////////////////////////
    public partial class QtsHttpFileStation : IQtsHttpFileStation
    {
        //--------------------------------------------------------------------------------------------
        private async Task FileStationMove(FileEntry fromEntry, string strToPath, int nMode, object objExtData, SyncProgressCallback pfHttpFSCallback, CancellationTokenSource reqCancellation)
        {
            APIResult apiResult = APIResult.Failure;

            // Login is checked before any context is built, so no request is registered without a
            // session; the awaited variant reports this by throwing QNnotAuthorizationException.
            if (HasLogin == false)
                throw new QNnotAuthorizationException();

            String applyURL = string.Empty;

            // The context holds everything FSRequest is given: the target host and port,
            // credentials, secure flag, agent name, timeout, cancellation, parameters and
            // callbacks.
            RequestCTX qtsHttpRequctx = new RequestCTX();
            // bAsync false goes with the progress callback set below; the response callback stays
            // null on this path.
            qtsHttpRequctx.bAsync = false;
            qtsHttpRequctx.lOperation = QTSHTTPOperationFS.Move;
            qtsHttpRequctx.lPortNum = ServerInfo.PortNumber;
            qtsHttpRequctx.strHostName = ServerInfo.HostName;
            qtsHttpRequctx.strUserName = ServerInfo.UserName;
            qtsHttpRequctx.strPassword = ServerInfo.Password;
            qtsHttpRequctx.bIsSecureConn = ServerInfo.IsSecureMode;
            qtsHttpRequctx.strRequestAgentName = AgentName;
            qtsHttpRequctx.nTimeOutMilliseconds = TimeOutMillSec;
            // The caller's cancellation source is passed straight through, so the caller can
            // cancel this move while it is awaited.
            qtsHttpRequctx.cancellationToken = reqCancellation;
            qtsHttpRequctx.RequestParam = new Dictionary<string, string>();
            // Sid is read once, when the request is built, so a later change of session does not
            // alter this request's parameters.
            qtsHttpRequctx.RequestParam.Add("sid", Sid);
            // Source folder and file name both come from the entry, and the destination is a
            // folder path.
            qtsHttpRequctx.RequestParam.Add("sourcepath", fromEntry.FilePath);
            qtsHttpRequctx.RequestParam.Add("sourcefilename", fromEntry.FileName);
            qtsHttpRequctx.RequestParam.Add("destpath", strToPath);
            // Numeric parameters go in a separate dictionary. The int mode is cast to UInt64, so a
            // negative mode such as -1 becomes 18446744073709551615.
            qtsHttpRequctx.RequestParam1 = new Dictionary<string, ulong>();
            qtsHttpRequctx.RequestParam1.Add("mode", (UInt64)nMode);
            qtsHttpRequctx.objExtData = objExtData;
            qtsHttpRequctx.HttpFSSyncProgressCallback = pfHttpFSCallback;
            qtsHttpRequctx.HttpFSResponseCallback = null;

            FSRequest fsRequest = new FSRequest(qtsHttpRequctx);
            // Every add to and removal from FSRequestList in this class part is done under
            // LockingVar, so requests can be registered and removed from different threads.
            lock (LockingVar)
                FSRequestList.Add(fsRequest);

            try
            {
                // Only an exception from Send reaches the caller; a result other than Success
                // still lets this method complete normally.
                apiResult = await fsRequest.Send();
                if (apiResult == APIResult.Success)
                {
                }
            }
            catch (Exception e)
            {
                // The exception propagates to the caller, and the finally block still runs first,
                // so the request is unregistered on failure as well as success.
                throw e;
            }
            finally
            {
                if (fsRequest != null)
                {
                    lock (LockingVar)
                    {
                        // The list is scanned for the same reference, and the first match is
                        // removed. The loop breaks right after Remove, so it does not advance over
                        // a collection it has just changed.
                        foreach (FSRequest fs in FSRequestList)
                        {
                            if (fs == fsRequest)
                            {
                                FSRequestList.Remove(fs);
                                fsRequest = null;
                                break;
                            }
                        }
                    }
                }
            }
        }
        //-------------------------------------------------------------------------------------------
        private async Task<IRequestBase> FileStationMoveAsync(FileEntry fromEntry, string strToPath, int nMode, object objExtData, AsyncResponseCallback pfHttpFSCallback)
        {
            APIResult apiResult = APIResult.Failure;
            FSRequest fsRequest;

            // The Async variant reports a missing login by returning null instead of throwing, so
            // callers must null-check the result.
            if (HasLogin == false)
                return null;

            String applyURL = string.Empty;

            RequestCTX qtsHttpRequctx = new RequestCTX();
            // bAsync true goes with HttpFSResponseCallback; the progress callback is left null on
            // this path.
            qtsHttpRequctx.bAsync = true;
            qtsHttpRequctx.lOperation = QTSHTTPOperationFS.Move;
            qtsHttpRequctx.lPortNum = ServerInfo.PortNumber;
            qtsHttpRequctx.strHostName = ServerInfo.HostName;
            qtsHttpRequctx.strUserName = ServerInfo.UserName;
            qtsHttpRequctx.strPassword = ServerInfo.Password;
            qtsHttpRequctx.bIsSecureConn = ServerInfo.IsSecureMode;
            qtsHttpRequctx.strRequestAgentName = AgentName;
            qtsHttpRequctx.nTimeOutMilliseconds = TimeOutMillSec;
            // Each Async request gets a new cancellation source that is stored only in the
            // context; the caller gets no separate handle to it here.
            qtsHttpRequctx.cancellationToken = new CancellationTokenSource();
            qtsHttpRequctx.RequestParam = new Dictionary<string, string>();
            qtsHttpRequctx.RequestParam.Add("sid", Sid);
            qtsHttpRequctx.RequestParam.Add("sourcepath", fromEntry.FilePath);
            qtsHttpRequctx.RequestParam.Add("sourcefilename", fromEntry.FileName);
            qtsHttpRequctx.RequestParam.Add("destpath", strToPath);
            qtsHttpRequctx.RequestParam1 = new Dictionary<string, ulong>();
            qtsHttpRequctx.RequestParam1.Add("mode", (UInt64)nMode);
            // objExtData travels with the request alongside the response callback.
            qtsHttpRequctx.objExtData = objExtData;
            qtsHttpRequctx.HttpFSSyncProgressCallback = null;
            qtsHttpRequctx.HttpFSResponseCallback = pfHttpFSCallback;

            fsRequest = new FSRequest(qtsHttpRequctx);
            // Unlike the awaited variant, this method has no finally block, so the request stays
            // in FSRequestList after the method returns.
            lock (LockingVar)
                FSRequestList.Add(fsRequest);

            // Exceptions from Send are not caught here and pass straight to the caller.
            apiResult = await fsRequest.Send();
            // Only Success returns the request as IRequestBase. Any other result returns null, the
            // same value as for a missing login, so the return value alone does not tell the two
            // cases apart.
            if (apiResult == APIResult.Success)
                return fsRequest; 
            else
                return null;
        }
        //--------------------------------------------------------------------------------------------
        private async Task FileStationDelete(FileEntry deleteFileEntry, CancellationTokenSource reqCancellation)
        {
            APIResult apiResult = APIResult.Failure;

            if (HasLogin == false)
                throw new QNnotAuthorizationException();

            RequestCTX qtsHttpRequctx = new RequestCTX();
            qtsHttpRequctx.bAsync = false;
            // The steps match the awaited move, with the Delete operation and different parameter
            // names.
            qtsHttpRequctx.lOperation = QTSHTTPOperationFS.Delete;
            qtsHttpRequctx.lPortNum = ServerInfo.PortNumber;
            qtsHttpRequctx.strHostName = ServerInfo.HostName;
            qtsHttpRequctx.strUserName = ServerInfo.UserName;
            qtsHttpRequctx.strPassword = ServerInfo.Password;
            qtsHttpRequctx.bIsSecureConn = ServerInfo.IsSecureMode;
            qtsHttpRequctx.strRequestAgentName = AgentName;
            qtsHttpRequctx.nTimeOutMilliseconds = TimeOutMillSec;
            qtsHttpRequctx.cancellationToken = reqCancellation;
            qtsHttpRequctx.RequestParam = new Dictionary<string, string>();
            qtsHttpRequctx.RequestParam.Add("sid", Sid);
            // The folder and the file name to delete both come from the entry, sent as deletepath
            // and deletename.
            qtsHttpRequctx.RequestParam.Add("deletepath", deleteFileEntry.FilePath);
            
            qtsHttpRequctx.RequestParam.Add("deletename", deleteFileEntry.FileName);

            // Delete sends no numeric parameter, but RequestParam1 is still set to an empty
            // dictionary, as it is in every method here.
            qtsHttpRequctx.RequestParam1 = new Dictionary<string, ulong>();
            // No extra data and no callbacks: the awaited delete reports only by completing or by
            // throwing.
            qtsHttpRequctx.objExtData = null;
            qtsHttpRequctx.HttpFSSyncProgressCallback = null;
            qtsHttpRequctx.HttpFSResponseCallback = null;

            FSRequest fsRequest = new FSRequest(qtsHttpRequctx);
            lock (LockingVar)
                FSRequestList.Add(fsRequest);

            try
            {
                // A result other than Success is not turned into an exception, so only an
                // exception from Send signals failure to the caller.
                apiResult = await fsRequest.Send();
                if (apiResult == APIResult.Success)
                {
                }
            }
            catch (Exception e)
            {
                // The finally block below still unregisters the request before the exception
                // leaves this method.
                throw e;
            }
            finally
            {
                if (fsRequest != null)
                {
                    lock (LockingVar)
                    {
                        // The removal works the same way as in the awaited move: the first
                        // matching reference is removed, then the loop breaks.
                        foreach (FSRequest fs in FSRequestList)
                        {
                            if (fs == fsRequest)
                            {
                                FSRequestList.Remove(fs);
                                fsRequest = null;
                                break;
                            }
                        }
                    }
                }
            }
        }
        //-------------------------------------------------------------------------------------------
        private async Task<IRequestBase> FileStationDeleteAsync(FileEntry deleteFileEntry, object objExtData, AsyncResponseCallback pfHttpFSCallback)
        {
            APIResult apiResult = APIResult.Failure;
            FSRequest fsRequest;

            // A missing login returns null instead of throwing, like the other Async variants.
            if (HasLogin == false)
                return null;

            RequestCTX qtsHttpRequctx = new RequestCTX();
            qtsHttpRequctx.bAsync = true;
            qtsHttpRequctx.lOperation = QTSHTTPOperationFS.Delete;
            qtsHttpRequctx.lPortNum = ServerInfo.PortNumber;
            qtsHttpRequctx.strHostName = ServerInfo.HostName;
            qtsHttpRequctx.strUserName = ServerInfo.UserName;
            qtsHttpRequctx.strPassword = ServerInfo.Password;
            qtsHttpRequctx.bIsSecureConn = ServerInfo.IsSecureMode;
            qtsHttpRequctx.strRequestAgentName = AgentName;
            qtsHttpRequctx.nTimeOutMilliseconds = TimeOutMillSec;
            // A new cancellation source is created for this request, as in the Async move.
            qtsHttpRequctx.cancellationToken = new CancellationTokenSource();
            qtsHttpRequctx.RequestParam = new Dictionary<string, string>();
            qtsHttpRequctx.RequestParam.Add("sid", Sid);
            qtsHttpRequctx.RequestParam.Add("deletepath", deleteFileEntry.FilePath);
            // Same parameters as the awaited delete; only the extra data and the response callback
            // differ.
            qtsHttpRequctx.RequestParam.Add("deletename", deleteFileEntry.FileName);
            qtsHttpRequctx.RequestParam1 = new Dictionary<string, ulong>();
            qtsHttpRequctx.objExtData = objExtData;
            qtsHttpRequctx.HttpFSSyncProgressCallback = null;
            qtsHttpRequctx.HttpFSResponseCallback = pfHttpFSCallback;

            fsRequest = new FSRequest(qtsHttpRequctx);
            // The request stays registered after return, because nothing in this method removes
            // it.
            lock (LockingVar)
                FSRequestList.Add(fsRequest);

            apiResult = await fsRequest.Send();
            // A result other than Success returns null, just as a missing login does.
            if (apiResult == APIResult.Success)
                return fsRequest;
            else
                return null;
        }
        //--------------------------------------------------------------------------------------------
        private async Task FileStationCreateFolder(string strCreateFolderPath, string strCreateFolderName, CancellationTokenSource reqCancellation)
        {
            APIResult apiResult = APIResult.Failure;

            if (HasLogin == false)
                throw new QNnotAuthorizationException();

            RequestCTX qtsHttpRequctx = new RequestCTX();
            qtsHttpRequctx.bAsync = false;
            // The steps match the other awaited methods, with the CreateFolder operation.
            qtsHttpRequctx.lOperation = QTSHTTPOperationFS.CreateFolder;
            qtsHttpRequctx.lPortNum = ServerInfo.PortNumber;
            qtsHttpRequctx.strHostName = ServerInfo.HostName;
            qtsHttpRequctx.strUserName = ServerInfo.UserName;
            qtsHttpRequctx.strPassword = ServerInfo.Password;
            qtsHttpRequctx.bIsSecureConn = ServerInfo.IsSecureMode;
            qtsHttpRequctx.strRequestAgentName = AgentName;
            qtsHttpRequctx.nTimeOutMilliseconds = TimeOutMillSec;
            qtsHttpRequctx.cancellationToken = reqCancellation;
            qtsHttpRequctx.RequestParam = new Dictionary<string, string>();

            qtsHttpRequctx.RequestParam.Add("sid", Sid);
            // The new folder is named by createfoldername and created under the parentfolderpath
            // given by the caller.
            qtsHttpRequctx.RequestParam.Add("parentfolderpath", strCreateFolderPath);
            qtsHttpRequctx.RequestParam.Add("createfoldername", strCreateFolderName);

            // computername is sent only by the awaited create-folder request; the Async variant
            // does not add it.
            qtsHttpRequctx.RequestParam.Add("computername", ServerInfo.ComputerName);
            qtsHttpRequctx.RequestParam1 = new Dictionary<string, ulong>();
            qtsHttpRequctx.objExtData = null;
            qtsHttpRequctx.HttpFSSyncProgressCallback = null;
            qtsHttpRequctx.HttpFSResponseCallback = null;

            FSRequest fsRequest = new FSRequest(qtsHttpRequctx);
            lock (LockingVar)
                FSRequestList.Add(fsRequest);

            try
            {
                // Failure reaches the caller only as an exception from Send; any other result
                // completes the method normally.
                apiResult = await fsRequest.Send();
                if (apiResult == APIResult.Success)
                {
                }
            }
            catch (Exception e)
            {
                // The exception propagates only after the finally block has removed the request
                // from the list.
                throw e;
            }
            finally
            {
                if (fsRequest != null)
                {
                    lock (LockingVar)
                    {
                        // The same reference-match removal under LockingVar as in the other
                        // awaited methods.
                        foreach (FSRequest fs in FSRequestList)
                        {
                            if (fs == fsRequest)
                            {
                                FSRequestList.Remove(fs);
                                fsRequest = null;
                                break;
                            }
                        }
                    }
                }
            }
        }
        //--------------------------------------------------------------------------------------------
        private async Task<IRequestBase> FileStationCreateFolderAsync(string strCreateFolderPath, string strCreateFolderName, object objExtData, AsyncResponseCallback pfHttpFSCallback)
        {
            APIResult apiResult = APIResult.Failure;
            FSRequest fsRequest;

            // A missing login returns null here instead of throwing.
            if (HasLogin == false)
                return null;

            RequestCTX qtsHttpRequctx = new RequestCTX();
            qtsHttpRequctx.bAsync = true;
            qtsHttpRequctx.lOperation = QTSHTTPOperationFS.CreateFolder;
            qtsHttpRequctx.lPortNum = ServerInfo.PortNumber;
            qtsHttpRequctx.strHostName = ServerInfo.HostName;
            qtsHttpRequctx.strUserName = ServerInfo.UserName;
            qtsHttpRequctx.strPassword = ServerInfo.Password;
            qtsHttpRequctx.bIsSecureConn = ServerInfo.IsSecureMode;
            qtsHttpRequctx.strRequestAgentName = AgentName;
            qtsHttpRequctx.nTimeOutMilliseconds = TimeOutMillSec;
            // A new cancellation source is created for this request, like the other Async
            // variants.
            qtsHttpRequctx.cancellationToken = new CancellationTokenSource();
            qtsHttpRequctx.RequestParam = new Dictionary<string, string>();

            qtsHttpRequctx.RequestParam.Add("sid", Sid);
            qtsHttpRequctx.RequestParam.Add("parentfolderpath", strCreateFolderPath);
            // Only sid, parentfolderpath and createfoldername are sent; no computername, unlike
            // the awaited variant.
            qtsHttpRequctx.RequestParam.Add("createfoldername", strCreateFolderName);

            qtsHttpRequctx.RequestParam1 = new Dictionary<string, ulong>();
            qtsHttpRequctx.objExtData = objExtData;
            qtsHttpRequctx.HttpFSSyncProgressCallback = null;
            qtsHttpRequctx.HttpFSResponseCallback = pfHttpFSCallback;

            fsRequest = new FSRequest(qtsHttpRequctx);
            // The request stays in FSRequestList after this method returns.
            lock (LockingVar)
                FSRequestList.Add(fsRequest);

            apiResult = await fsRequest.Send();
            // Success hands the request back to the caller; any other result returns null, as a
            // missing login does.
            if (apiResult == APIResult.Success)
                return fsRequest;
            else
                return null;

        }
        //--------------------------------------------------------------------------------------------
    };

    //////////////////////////////////////////////////////////////////////////////////////
}
