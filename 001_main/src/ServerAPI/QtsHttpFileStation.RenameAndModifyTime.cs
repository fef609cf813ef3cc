/*
 * Builds and sends file-station requests that set a file's modify time, rename an entry, fetch a
 * file's status and compress a list of files into an archive. Each method first checks HasLogin,
 * fills a RequestCTX with the server's connection settings plus string parameters (RequestParam)
 * and numeric ones (RequestParam1), wraps it in an FSRequest and awaits Send. Before sending,
 * every method adds its request to the shared FSRequestList while holding LockingVar. The _ASync
 * variants hand the context a caller callback and return the request object or null. The other
 * methods block until Send completes, throw on failure and take their request back out of
 * FSRequestList in a finally block.
 */
#region

using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Runtime.Serialization.Json;
using System.Threading;
using System.Threading.Tasks;
using QtsHttp.Comm;
using QtsHttp.Comm.QnException;
using QtsHttp.FileStaion;
using QtsHttp.FileStation.Request;
using QtsHttp.FileStation.WebFileManDataStructure;
using QtsHttp.FileStationNasSystem.RequestCTX;
using Request = QtsHttp.FileStation.Request;

#endregion

namespace QtsHttp.ServerAPI
{
    using System = global::System;
    public partial class QtsHttpFileStation : QtsHttp.FileStaion.IQtsHttpFileStation
    {
        /// <summary>
        /// Returns null without sending anything when not logged in, and returns null when Send
        /// does not report success. Otherwise it returns the registered request, and
        /// pfHttpFSCallback receives the outcome along with objExtData.
        /// </summary>
        public async Task<IRequestBase> UpdateModifyTime_ASync(string strUpdateFilePath, long modifyTime, object objExtData, AsyncResponseCallback pfHttpFSCallback)
        {
            APIResult ret = APIResult.Failure;

            // Check login status.
            if (HasLogin == false)
                return null;

            // Splits the full path at its last slash, e.g. "/Public/docs/a.txt" gives index 12,
            // folderPath "/Public/docs" and fileName "a.txt" (start 13, length 18 - 12 - 1 = 5). A
            // path with no slash makes LastIndexOf return -1, and Substring then throws
            // ArgumentOutOfRangeException.
            int directoryIndex = strUpdateFilePath.LastIndexOf("/");
            string folderPath = strUpdateFilePath.Substring(startIndex: 0, length: directoryIndex);
            string fileName = strUpdateFilePath.Substring(directoryIndex + 1, strUpdateFilePath.Length - folderPath.Length - 1);

            //------------------------------------- Prepare RequestCTX ---------------------------------
            RequestCTX myReqCTX = new RequestCTX();
            myReqCTX.bAsync = true;
            myReqCTX.lOperation = QTSHTTPOperationFS.UpdateModifyTime;
            myReqCTX.lPortNum = ServerInfo.PortNumber;
            myReqCTX.strHostName = ServerInfo.HostName;
            myReqCTX.strUserName = ServerInfo.UserName;
            myReqCTX.strPassword = ServerInfo.Password;
            myReqCTX.bIsSecureConn = ServerInfo.IsSecureMode;
            myReqCTX.strRequestAgentName = AgentName;
            myReqCTX.nTimeOutMilliseconds = TimeOutMillSec;
            // Create a CancellationTokenSource for cancelling the http request if it time-out (nTimeOutMilliseconds) or calling CancelRequest() of QnAPI.
            myReqCTX.cancellationToken = new CancellationTokenSource();

            // Setup Request paramter.
            myReqCTX.RequestParam = new Dictionary<string, string>();
            // Sid is read when the method runs, so the request carries whatever session value the
            // object holds at that moment.
            myReqCTX.RequestParam.Add("sid", Sid);
            myReqCTX.RequestParam.Add("folderpath", folderPath);
            myReqCTX.RequestParam.Add("filename", fileName);

            myReqCTX.RequestParam1 = new Dictionary<string, ulong>();
            // The long is cast to ulong for the numeric parameter table; in the default unchecked
            // context a negative value wraps around, e.g. -1 becomes 18446744073709551615.
            myReqCTX.RequestParam1.Add("modifyTime", (ulong)modifyTime);
            myReqCTX.RequestParam1.Add("PathInfoFlags", DsGetPathFolderInformation.WFM_PATH_INFO_ALL);

            // The object contains your data, QnAPI will pass it to AsyncResponseCallback if the callback is not null.
            myReqCTX.objExtData = objExtData;

            // AsyncResponse callback.
            myReqCTX.HttpFSSyncProgressCallback = null; // For file upload, the value is not null.
            // objExtData above and this callback travel together in the context, so the callback
            // can tell which call it is answering.
            myReqCTX.HttpFSResponseCallback = pfHttpFSCallback;
            //------------------------------------- Prepare RequestCTX ---------------------------------

            Request.FSRequest request = new Request.FSRequest(myReqCTX);

            // The request is listed before Send under the same lock that the blocking methods use
            // when removing entries, so it appears in FSRequestList for the whole time it is in
            // flight.
            lock (LockingVar)
            {
                FSRequestList.Add(request);
            }

            // A failure here is reported only as a null return, never as an exception, so callers
            // must check for null.
            ret = await request.Send();
            if (ret == APIResult.Success)
            {
                // The response callback will do the relative parsing work.
                return request;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Sends the same modify-time request as UpdateModifyTime_ASync but without a callback, and
        /// waits for it. It throws QNnotAuthorizationException when not logged in and
        /// QNAPIResultFailException when Send fails. On success it returns the FileStatus parsed
        /// from the response; reqCancellation is passed through as given, even when null.
        /// </summary>
        public async Task<FileStatus> UpdateModifyTimeWithFileStatusResult(string strUpdateFilePath, long modifyTime, System.Threading.CancellationTokenSource reqCancellation = null)
        {
            APIResult ret = APIResult.Failure;

            // Check login status.
            if (HasLogin == false)
            {
                throw new QNnotAuthorizationException();
            }

            int directoryIndex = strUpdateFilePath.LastIndexOf("/");
            string folderPath = strUpdateFilePath.Substring(startIndex: 0, length: directoryIndex);
            string fileName = strUpdateFilePath.Substring(directoryIndex + 1, strUpdateFilePath.Length - folderPath.Length - 1);

            //------------------------------------- Prepare RequestCTX ---------------------------------
            RequestCTX myReqCTX = new RequestCTX();
            myReqCTX.bAsync = false;
            myReqCTX.lOperation = QTSHTTPOperationFS.UpdateModifyTime;
            myReqCTX.lPortNum = ServerInfo.PortNumber;
            myReqCTX.strHostName = ServerInfo.HostName;
            myReqCTX.strUserName = ServerInfo.UserName;
            myReqCTX.strPassword = ServerInfo.Password;
            myReqCTX.bIsSecureConn = ServerInfo.IsSecureMode;
            myReqCTX.strRequestAgentName = AgentName;
            myReqCTX.nTimeOutMilliseconds = TimeOutMillSec;

            // Setup a CancellationToken for cancelling the on-going request.
            myReqCTX.cancellationToken = reqCancellation;

            // Setup Request paramter.
            myReqCTX.RequestParam = new Dictionary<string, string>();
            myReqCTX.RequestParam.Add("sid", Sid);
            myReqCTX.RequestParam.Add("folderpath", folderPath);
            myReqCTX.RequestParam.Add("filename", fileName);

            myReqCTX.RequestParam1 = new Dictionary<string, ulong>();
            myReqCTX.RequestParam1.Add("modifyTime", (ulong)modifyTime);
            myReqCTX.RequestParam1.Add("PathInfoFlags", DsGetPathFolderInformation.WFM_PATH_INFO_ALL);

            // The object contains your data, QnAPI will pass it to AsyncResponseCallback if the callback is not null.
            myReqCTX.objExtData = null;

            // AsyncResponse callback.
            myReqCTX.HttpFSSyncProgressCallback = null; // For file upload, the value is not null.
            myReqCTX.HttpFSResponseCallback = null;
            //------------------------------------- Prepare RequestCTX ---------------------------------

            Request.FSRequest request = new Request.FSRequest(myReqCTX);
            lock (LockingVar)
            {
                FSRequestList.Add(request);
            }

            // The placeholder is never returned as is: on success it is replaced by
            // ResponseFileStatus, and every other path throws before reaching the return.
            FileStatus resultObj = new FileStatus();

            #region "Throw ex from callback. Always release FSRequest."

            try
            {
                ret = await request.Send();

                if (ret == APIResult.Success)
                {
                    resultObj = request.ResponseFileStatus();
                }
                else
                {
                    throw new QNAPIResultFailException();
                }
            }
            catch (Exception e)
            {
                // Rethrows whatever was caught, including the QNAPIResultFailException raised just
                // above; the finally block below still runs before the exception leaves the
                // method.
                throw e;
            }
            finally
            {
                // Removes this request from the shared list whether Send succeeded, failed or
                // threw. The loop must break right after Remove, because continuing to enumerate a
                // List after changing it throws InvalidOperationException.
                if (request != null)
                {
                    lock (LockingVar)
                    {
                        foreach (var entry in FSRequestList)
                        {
                            if (entry == request)
                            {
                                FSRequestList.Remove(entry);
                                request = null;
                                break;
                            }
                        }
                    }
                }
            }

            return resultObj;

            #endregion
        }

        /// <summary>
        /// Sends the folder path, the current name and a bare new name, so the request carries no
        /// new folder. As with the other _ASync methods, it returns null when not logged in or when
        /// Send fails, and returns the request otherwise.
        /// </summary>
        public async Task<IRequestBase> Rename_ASync(string strRenamePath, string strNewName, object objExtData, AsyncResponseCallback pfHttpFSCallback)
        {
            APIResult ret = APIResult.Failure;

            // Check login status.
            if (HasLogin == false)
                return null;

            int directoryIndex = strRenamePath.LastIndexOf("/");
            string folderPath = strRenamePath.Substring(startIndex: 0, length: directoryIndex);
            string filename = strRenamePath.Substring(directoryIndex + 1, strRenamePath.Length - folderPath.Length - 1);

            //------------------------------------- Prepare RequestCTX ---------------------------------
            RequestCTX myReqCTX = new RequestCTX();
            myReqCTX.bAsync = true;
            myReqCTX.lOperation = QTSHTTPOperationFS.Rename;
            myReqCTX.lPortNum = ServerInfo.PortNumber;
            myReqCTX.strHostName = ServerInfo.HostName;
            myReqCTX.strUserName = ServerInfo.UserName;
            myReqCTX.strPassword = ServerInfo.Password;
            myReqCTX.bIsSecureConn = ServerInfo.IsSecureMode;
            myReqCTX.strRequestAgentName = AgentName;
            myReqCTX.nTimeOutMilliseconds = TimeOutMillSec;
            // Create a CancellationTokenSource for cancelling the http request if it time-out (nTimeOutMilliseconds) or calling CancelRequest() of QnAPI.
            myReqCTX.cancellationToken = new CancellationTokenSource();

            // Setup Request paramter.
            myReqCTX.RequestParam = new Dictionary<string, string>();
            myReqCTX.RequestParam.Add("sid", Sid);
            myReqCTX.RequestParam.Add("folderpath", folderPath);
            myReqCTX.RequestParam.Add("filename", filename);
            myReqCTX.RequestParam.Add("newfilename", strNewName);

            // Rename sends no numeric parameters, so this table is created but left empty.
            myReqCTX.RequestParam1 = new Dictionary<string, ulong>();

            // The object contains your data, QnAPI will pass it to AsyncResponseCallback if the callback is not null.
            myReqCTX.objExtData = objExtData;

            // AsyncResponse callback.
            myReqCTX.HttpFSSyncProgressCallback = null; // For file upload, the value is not null.
            myReqCTX.HttpFSResponseCallback = pfHttpFSCallback;
            //------------------------------------- Prepare RequestCTX ---------------------------------

            Request.FSRequest request = new Request.FSRequest(myReqCTX);

            lock (LockingVar)
            {
                FSRequestList.Add(request);
            }

            // On success the request stays registered and is returned, and pfHttpFSCallback
            // receives the response.
            ret = await request.Send();
            if (ret == APIResult.Success)
            {
                // The response callback will do the relative parsing work.
                return request;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// This is the blocking form of Rename_ASync. It throws QNnotAuthorizationException when
        /// not logged in and QNAPIResultFailException when Send does not succeed, and returns
        /// nothing on success.
        /// </summary>
        public async Task Rename(string strRenamePath, string strNewName, System.Threading.CancellationTokenSource reqCancellation = null)
        {
            APIResult ret = APIResult.Failure;

            // Check login status.
            if (HasLogin == false)
                throw new QNnotAuthorizationException();

            int directoryIndex = strRenamePath.LastIndexOf("/");
            string folderPath = strRenamePath.Substring(startIndex: 0, length: directoryIndex);
            string filename = strRenamePath.Substring(directoryIndex + 1, strRenamePath.Length - folderPath.Length - 1);

            //------------------------------------- Prepare RequestCTX ---------------------------------
            RequestCTX myReqCTX = new RequestCTX();
            myReqCTX.bAsync = false;
            myReqCTX.lOperation = QTSHTTPOperationFS.Rename;
            myReqCTX.lPortNum = ServerInfo.PortNumber;
            myReqCTX.strHostName = ServerInfo.HostName;
            myReqCTX.strUserName = ServerInfo.UserName;
            myReqCTX.strPassword = ServerInfo.Password;
            myReqCTX.bIsSecureConn = ServerInfo.IsSecureMode;
            myReqCTX.strRequestAgentName = AgentName;
            myReqCTX.nTimeOutMilliseconds = TimeOutMillSec;

            // Setup a CancellationToken for cancelling the on-going request.
            myReqCTX.cancellationToken = reqCancellation;

            // Setup Request paramter.
            myReqCTX.RequestParam = new Dictionary<string, string>();
            myReqCTX.RequestParam.Add("sid", Sid);
            myReqCTX.RequestParam.Add("folderpath", folderPath);
            myReqCTX.RequestParam.Add("filename", filename);
            myReqCTX.RequestParam.Add("newfilename", strNewName);

            myReqCTX.RequestParam1 = new Dictionary<string, ulong>();

            // The object contains your data, QnAPI will pass it to AsyncResponseCallback if the callback is not null.
            myReqCTX.objExtData = null;

            // AsyncResponse callback.
            myReqCTX.HttpFSSyncProgressCallback = null; // For file upload, the value is not null.
            myReqCTX.HttpFSResponseCallback = null;
            //------------------------------------- Prepare RequestCTX ---------------------------------

            Request.FSRequest request = new Request.FSRequest(myReqCTX);
            lock (LockingVar)
            {
                FSRequestList.Add(request);
            }

            // Same pattern as UpdateModifyTimeWithFileStatusResult: any failure propagates to the
            // caller after the finally block has unregistered the request.
            try
            {
                ret = await request.Send();
                if (ret != APIResult.Success)
                    throw new QNAPIResultFailException();
            }
            catch (Exception e)
            {
                throw e;
            }
            finally
            {
                if (request != null)
                {
                    lock (LockingVar)
                    {
                        // Breaking right after Remove is required, since the list cannot be
                        // enumerated further once it has been modified.
                        foreach (var entry in FSRequestList)
                        {
                            if (entry == request)
                            {
                                FSRequestList.Remove(entry);
                                request = null;
                                break;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Asks for a single entry's status using the same folder and name split as the other
        /// methods, plus PathInfoFlags. The status reaches the caller only through
        /// pfHttpFSCallback; the return value is the request, or null on no login or failed Send.
        /// </summary>
        public async Task<IRequestBase> GetFileStatus_ASync(string strPath, object objExtData, AsyncResponseCallback pfHttpFSCallback)
        {
            APIResult ret = APIResult.Failure;

            // Check login status.
            if (HasLogin == false)
                return null;

            // The same split rules apply: "/a.txt" gives an empty folderPath and "a.txt", and a
            // path with no slash throws.
            int directoryIndex = strPath.LastIndexOf("/");
            string folderPath = strPath.Substring(startIndex: 0, length: directoryIndex);
            string fileName = strPath.Substring(directoryIndex + 1, strPath.Length - folderPath.Length - 1);

            //------------------------------------- Prepare RequestCTX ---------------------------------
            RequestCTX myReqCTX = new RequestCTX();
            myReqCTX.bAsync = true;
            myReqCTX.lOperation = QTSHTTPOperationFS.GetFileStatus;
            myReqCTX.lPortNum = ServerInfo.PortNumber;
            myReqCTX.strHostName = ServerInfo.HostName;
            myReqCTX.strUserName = ServerInfo.UserName;
            myReqCTX.strPassword = ServerInfo.Password;
            myReqCTX.bIsSecureConn = ServerInfo.IsSecureMode;
            myReqCTX.strRequestAgentName = AgentName;
            myReqCTX.nTimeOutMilliseconds = TimeOutMillSec;
            // Create a CancellationTokenSource for cancelling the http request if it time-out (nTimeOutMilliseconds) or calling CancelRequest() of QnAPI.
            myReqCTX.cancellationToken = new CancellationTokenSource();

            // Setup Request paramter.
            myReqCTX.RequestParam = new Dictionary<string, string>();
            myReqCTX.RequestParam.Add("sid", Sid);
            myReqCTX.RequestParam.Add("folderpath", folderPath);
            myReqCTX.RequestParam.Add("filename", fileName);

            myReqCTX.RequestParam1 = new Dictionary<string, ulong>();
            myReqCTX.RequestParam1.Add("PathInfoFlags", DsGetPathFolderInformation.WFM_PATH_INFO_ALL);

            // The object contains your data, QnAPI will pass it to AsyncResponseCallback if the callback is not null.
            myReqCTX.objExtData = objExtData;

            // AsyncResponse callback.
            myReqCTX.HttpFSSyncProgressCallback = null; // For file upload, the value is not null.
            myReqCTX.HttpFSResponseCallback = pfHttpFSCallback;
            //------------------------------------- Prepare RequestCTX ---------------------------------

            Request.FSRequest request = new Request.FSRequest(myReqCTX);

            lock (LockingVar)
            {
                FSRequestList.Add(request);
            }

            ret = await request.Send();
            if (ret == APIResult.Success)
            {
                // The response callback will do the relative parsing work.
                return request;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Blocks until the archive request finishes, throwing QNnotAuthorizationException when not
        /// logged in and QNAPIResultFailException when Send fails. Unlike the other methods it
        /// takes a file list rather than a single path, and it reports through a progress callback
        /// instead of a response callback. fileList must hold at least totalFileNum entries, or the
        /// indexing below throws ArgumentOutOfRangeException.
        /// </summary>
        public async Task Compress(string strCompressName, string compressFilePath, int totalFileNum, List<FileEntry> fileList, CompressFormatType compressFormat,
            string strPWD, CompressLevel compressLevel, CompressEncryptType encryptType, CompressUpdateMode updateMode, object objExtData, SyncProgressCallback pfHttpFSCallback, CancellationTokenSource reqCancellation = null)
        {
            APIResult ret = APIResult.Failure;

            if (!HasLogin)
                throw new QNnotAuthorizationException();

            //------------------------------------- Prepare RequestCTX ---------------------------------
            RequestCTX myReqCTX = new RequestCTX();
            myReqCTX.bAsync = false;
            myReqCTX.lOperation = QTSHTTPOperationFS.CompressFiles;
            myReqCTX.lPortNum = ServerInfo.PortNumber;
            myReqCTX.strHostName = ServerInfo.HostName;
            myReqCTX.strUserName = ServerInfo.UserName;
            myReqCTX.strPassword = ServerInfo.Password;
            myReqCTX.bIsSecureConn = ServerInfo.IsSecureMode;
            myReqCTX.strRequestAgentName = AgentName;
            myReqCTX.nTimeOutMilliseconds = TimeOutMillSec;

            // Setup a CancellationToken for cancelling the on-going request.
            myReqCTX.cancellationToken = reqCancellation;
            // Unlike Rename and UpdateModifyTimeWithFileStatusResult, this method creates a new
            // source when the caller passes none, so the context always holds a token source.
            if (reqCancellation == null)
            {
                myReqCTX.cancellationToken = new CancellationTokenSource();
            }

            // Setup Request paramter.
            myReqCTX.RequestParam = new Dictionary<string, string>();
            // When totalFileNum is 0 the loop never runs and no compressFileNameList entry is
            // created at all.
            for (int i = 0; i < totalFileNum; i++)
            {
                // Joins the escaped names into one query fragment; i == 0 starts it fresh, so
                // later iterations always read a key that already exists. For example, names "a
                // b.txt" and "c.txt" with totalFileNum 2 give
                // "compress_file=a%20b.txt&compress_file=c.txt".
                myReqCTX.RequestParam["compressFileNameList"] = (i == 0 ? "" : myReqCTX.RequestParam["compressFileNameList"] + "&") + "compress_file=" + Uri.EscapeDataString(fileList[i].FileName);
            }
            myReqCTX.RequestParam.Add("sid", Sid);
            myReqCTX.RequestParam.Add("compressName", strCompressName);
            myReqCTX.RequestParam.Add("compressFilePath", compressFilePath);
            // The invariant culture keeps the count free of culture-specific formatting.
            myReqCTX.RequestParam.Add("total_file_num", totalFileNum.ToString(System.Globalization.CultureInfo.InvariantCulture));
            // Every format other than Type_7Z is sent as "zip".
            myReqCTX.RequestParam.Add("compressFormat", compressFormat == CompressFormatType.Type_7Z ? "7z" : "zip");
            myReqCTX.RequestParam.Add("password", strPWD);
            // The level is sent as the enum member name in lower case. compressEncrypt keeps the
            // member name's casing, and compressUpdateMode is sent as the member's numeric value.
            myReqCTX.RequestParam.Add("compressLevel", compressLevel.ToString().ToLower());
            myReqCTX.RequestParam.Add("compressEncrypt", encryptType.ToString());
            myReqCTX.RequestParam.Add("compressUpdateMode", ((int)updateMode).ToString(System.Globalization.CultureInfo.InvariantCulture));

            myReqCTX.RequestParam1 = new Dictionary<string, ulong>();
            myReqCTX.RequestParam1.Add("PathInfoFlags", DsGetPathFolderInformation.WFM_PATH_INFO_ALL);
            // The file count is sent twice, once as the string total_file_num and once in the
            // numeric table.
            myReqCTX.RequestParam1.Add("totalFileNum", (ulong)totalFileNum);

            // The object contains your data, QnAPI will pass it to AsyncResponseCallback if the callback is not null.
            myReqCTX.objExtData = objExtData;

            // AsyncResponse callback.
            myReqCTX.HttpFSSyncProgressCallback = pfHttpFSCallback;
            // No response callback is set, so progress arrives through pfHttpFSCallback while the
            // method itself waits for Send to finish.
            myReqCTX.HttpFSResponseCallback = null;
            //------------------------------------- Prepare RequestCTX ---------------------------------

            Request.FSRequest request = new Request.FSRequest(myReqCTX);
            lock (LockingVar)
            {
                FSRequestList.Add(request);
            }

            try
            {
                // Any result other than Success becomes QNAPIResultFailException; the finally
                // block below still unregisters the request.
                ret = await request.Send();
                if (ret != APIResult.Success)
                    throw new QNAPIResultFailException();
            }
            catch (Exception e)
            {
                throw e;
            }
            finally
            {
                if (request != null)
                {
                    lock (LockingVar)
                    {
                        // As in the other blocking methods, the loop stops at the first match,
                        // because removing an entry during enumeration would otherwise make the
                        // next step throw.
                        foreach (var entry in FSRequestList)
                        {
                            if (entry == request)
                            {
                                FSRequestList.Remove(entry);
                                request = null;
                                break;
                            }
                        }
                    }
                }
            }
        }
    }
}
