/*
 * Extends the file-station client with archive extraction, video transcode list, add and delete, a
 * three-step chunked upload (create ID, upload, delete) and a domain/IP list query. Every
 * operation is built the same way: check HasLogin, fill a fresh RequestCTX with server settings,
 * the sid and operation keys, wrap it in an FSRequest, register it in FSRequestList under
 * LockingVar, and await Send. The blocking-style methods take the caller's CancellationTokenSource
 * and remove their request from FSRequestList in a finally block. Most of them throw
 * QNAPIResultFailException when Send does not report Success. The Async twins create their own
 * token source, install an AsyncResponseCallback and return the still-registered FSRequest as
 * IRequestBase, or null. Registered requests are what AbortAllOperation aborts; of these methods,
 * only DestroyRequest removes a request handed out by an Async call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using QtsHttp.Comm;
using System.Threading;
using QtsHttp.FileStaion;
using System.IO;
using QtsHttp.FileStationNasSystem.RequestCTX;
using QtsHttp.FileStation.Request;
using QtsHttp.Comm.QnException;

namespace QtsHttp.ServerAPI
{
    using System = global::System;
    public partial class QtsHttpFileStation : IQtsHttpFileStation
    {
        #region private member

        /// <summary>
        /// Static, so one monitor guards FSRequestList for every QtsHttpFileStation instance in the
        /// process. Each add, remove, abort sweep and destroy below takes this lock before touching
        /// the list.
        /// </summary>
        static object LockingVar = new object();

        #endregion

        #region protocol format override

        /// <summary>
        /// Composite format template for the file viewer request. {0}{1}:{2} build the origin from
        /// a prefix, host and port, and {3} fills the path segment after utilRequest.cgi. {4} to
        /// {6} fill the sid, source_path and source_file query values. Any escaping of those values
        /// has to happen before formatting, because string.Format inserts arguments verbatim.
        /// </summary>
        private static string GET_FILE_URL = @"{0}{1}:{2}/cgi-bin/filemanager/utilRequest.cgi/{3}?func=get_viewer&sid={4}&source_path={5}&source_file={6}";
        /// <summary>
        /// Thumbnail template with the same origin pattern in {0}{1}:{2}. {3} to {5} fill sid, path
        /// and name, and the size query value is fixed at 80 rather than taken from an argument.
        /// </summary>
        private static string GET_IMG_THUM_URL = @"{0}{1}:{2}/cgi-bin/filemanager/utilRequest.cgi?func=get_thumb&sid={3}&path={4}&name={5}&size=80";

        #endregion
        
        /// <summary>
        /// extract files, support sync and async operation
        /// </summary>
        /// <param name="strExtractedFileFullName">the folder path contains the file for extracting</param>
        /// <param name="strToPath">destination folder</param>
        /// <param name="extractMode">current status for the file</param>
        /// <param name="strPWD">file password</param>
        /// <param name="partTotalFileSize">the total size for extracting files</param>
        /// <param name="partExtractfileList">the extract file list</param>
        /// <param name="overWrite">if cover the existing files, underlying api merely support this option</param>
        /// <param name="extractPathMode">underlying api merely support this option</param>
        /// <param name="objExtData">an extra var that be passed to underlying request</param>
        /// <param name="pfHttpFSCallback">operation progress callback</param>
        /// <param name="reqCancellation">cancellation token for aborting</param>
        public async Task ExtractFiles(string strExtractedFileFullName, string strToPath, string strPWD, ExtractMode extractMode, int partTotalFileSize, List<string> partExtractfileList, OverWrite overWrite, ExtractPathMode extractPathMode, object objExtData, SyncProgressCallback pfHttpFSCallback, CancellationTokenSource reqCancellation)
        {
            // Blocking-style extraction: builds a context for QTSHTTPOperationFS.ExtractedFile,
            // registers an FSRequest, awaits Send, and completes normally only when the server
            // reports Success. A non-success APIResult becomes QNAPIResultFailException, and
            // whatever happens the request is taken out of FSRequestList again. retCode starts as
            // Failure, so nothing counts as success until Send has replied.
            APIResult retCode = APIResult.Failure;

            #region parameter checking

            // Checked before any context is built, so an unauthenticated call throws
            // QNnotAuthorizationException without registering a request. The Async twin returns
            // null at this point instead.
            if (!HasLogin)
                throw new QNnotAuthorizationException();

            #endregion // parameter checking

            #region make CTX

            // A fresh context per call, so concurrent extractions never share parameter maps or
            // callbacks.
            RequestCTX reqCTX = new RequestCTX();

            #region internal process control parameter
            // bAsync false pairs with the SyncProgressCallback set further down. The Async twin
            // sets true and uses a response callback instead.
            reqCTX.bAsync = false;
            reqCTX.lOperation = QTSHTTPOperationFS.ExtractedFile;
            #endregion

            #region http setting
            reqCTX.strHostName = ServerInfo.HostName;
            reqCTX.lPortNum = ServerInfo.PortNumber;
            reqCTX.bIsSecureConn = ServerInfo.IsSecureMode;
            reqCTX.strRequestAgentName = AgentName;
            reqCTX.nTimeOutMilliseconds = TimeOutMillSec;
            // The caller's CancellationTokenSource is passed through unchanged, so the caller
            // keeps control of cancellation for this request. The Async twin creates its own
            // source.
            reqCTX.cancellationToken = reqCancellation;

            #endregion // http setting

            #region operation parameters
            // Two parameter maps: RequestParam carries text values and RequestParam1 carries
            // numeric ones as ulong. Dictionary.Add throws on a repeated key, so each key may
            // appear only once per request.
            reqCTX.RequestParam = new Dictionary<string, string>();
            reqCTX.RequestParam1 = new Dictionary<string, ulong>();
            // Every request in this class carries the session id under the literal key sid.
            reqCTX.RequestParam.Add("sid", Sid);
            
            reqCTX.RequestParam.Add(RequestCTX.KEYWORD_FILE_EXTRACT_FILE_NAME, strExtractedFileFullName);
            reqCTX.RequestParam.Add(RequestCTX.KEYWORD_FILE_EXTRACT_DEST_PATH, strToPath);
            reqCTX.RequestParam.Add(RequestCTX.KEYWORD_FILE_EXTRACT_PASSWORD, strPWD);
            // Only ExtractMode.ALL maps to extract_all; every other mode value is sent as
            // extract_part.
            reqCTX.RequestParam.Add(RequestCTX.KEYWORD_FILE_EXTRACT_MODE, extractMode == ExtractMode.ALL ? "extract_all" : "extract_part");
            // The int is cast to ulong with no range check. In an unchecked context 25 is sent as
            // 25, but -1 wraps to 18446744073709551615.
            reqCTX.RequestParam1.Add(RequestCTX.KEYWORD_FILE_PART_EXTRACT_TOTAL_COUNT, (ulong)partTotalFileSize);

            string pPartExtractFileSet;

            // With a null list the part-file key is left out of RequestParam entirely. With an
            // empty list the key is still added holding string.Empty, because the loop body never
            // runs.
            if (partExtractfileList != null)
            {
                // ConvertAll builds a new list of escaped names and rebinds the parameter to it,
                // so the caller's list keeps its original strings. Uri.EscapeDataString turns
                // reserved characters such as space, & and = into percent codes, so a file name
                // cannot split or add part_file pairs in the joined fragment.
                partExtractfileList = partExtractfileList.ConvertAll(strFileName => Uri.EscapeDataString(strFileName));
                pPartExtractFileSet = string.Empty;
                int nLen = partExtractfileList.Count;
                for (int i=0; i < nLen; i++)
                {
                    // The names are joined into one query-style fragment that already contains the
                    // part_file= keys. Worked example: escaped names a%20b.txt and c.txt give
                    // part_file=a%20b.txt&part_file=c.txt. The first item has no leading &, and
                    // each later item is prefixed with &part_file=.
                    if (i == 0)
                    {
                        pPartExtractFileSet = "part_file=" + partExtractfileList[i];
                        continue;
                    }
                    pPartExtractFileSet += "&part_file=";
                    pPartExtractFileSet += partExtractfileList[i];
                }
                // The whole fragment is stored as one RequestParam value, so every selected file
                // travels under this single dictionary key.
                reqCTX.RequestParam.Add(RequestCTX.KEYWORD_FILE_PART_EXTRACT_FILE_NAME, pPartExtractFileSet);
            }

             // The OverWrite enum is sent as its numeric value in RequestParam1, so renumbering
             // that enum changes what the server receives.
             reqCTX.RequestParam1.Add(RequestCTX.KEYWORD_FILE_OVERWRITE, (ulong)overWrite);
             // Only ExtractPathMode.None is sent as none; any other value is sent as full.
             reqCTX.RequestParam.Add(RequestCTX.KEYWORD_FILE_PATH_MODE, extractPathMode == ExtractPathMode.None ? "none" : "full");
            #endregion // operation control parameters

            #region asynchrous control parameters
            reqCTX.objExtData = objExtData;
            // Progress is reported through the synchronous callback. HttpFSResponseCallback is
            // cleared, so no asynchronous response callback is attached to this request.
            reqCTX.HttpFSSyncProgressCallback = pfHttpFSCallback;
            reqCTX.HttpFSResponseCallback = null;
            #endregion // asynchrous control parameters

            #endregion // init CTX

            #region make request

            // The FSRequest is built from the finished context, so every parameter has to be set
            // before this point.
            FSRequest request = new FSRequest(reqCTX);

            // Registered before Send so that AbortAllOperation and DestroyRequest can reach the
            // request while it is in flight. The lock serializes this Add with other threads using
            // the list.
            lock (LockingVar)
            {
                FSRequestList.Add(request);
            }

            try
            {
                #region response connection parameters

                #endregion // response connection parameters

                #region send request

                // Awaits the full round trip. Any APIResult other than Success becomes
                // QNAPIResultFailException, so a normal return means the server accepted the
                // extraction.
                retCode = await request.Send();
                if (retCode != APIResult.Success)
                    throw new QNAPIResultFailException();
                

                #endregion // send request

            }
            catch (Exception e)
            {
                
                // Rethrows whatever Send or the result check raised, for example
                // QNAPIResultFailException or a cancellation exception. The caller receives it
                // only after the finally block below has unregistered the request.
                throw e;
            }
            finally
            {
                // Runs on success, failure and cancellation alike, so a blocking call does not
                // leave its request in FSRequestList. The search compares references, so only this
                // exact FSRequest is removed.
                if (request != null)
                {
                    lock (LockingVar)
                    {
                        foreach (FSRequest o in FSRequestList)
                        {
                            if (o == request)
                            {
                                // The loop stops at once after Remove instead of going on
                                // enumerating a collection that has just changed.
                                FSRequestList.Remove(o);
                                request = null;
                                break;
                            }
                        }
                    }
                }
            }


            return;

            #endregion // send request
        }

        /// <summary>
        /// extract operation, support sync and async operation
        /// </summary>
        /// <param name="strExtractedFileFullName">the folder path contains the file for extracting</param>
        /// <param name="strToPath">destination folder</param>
        /// <param name="extractMode">current status for the file</param>
        /// <param name="strPWD">password</param>
        /// <param name="partTotalFileSize">the total size for extracting files</param>
        /// <param name="partExtractfileList">the extract file list</param>
        /// <param name="overWrite">if cover the existing files, underlying api merely support this option</param>
        /// <param name="extractPathMode">underlying api merely support this option</param>
        /// <param name="objExtData">an extra var that be passed to underlying request</param>
        /// <param name="pfHttpFSCallback">operation progress callback</param>
        public async Task<IRequestBase> ExtractFilesAsync(string strExtractedFileFullName, string strToPath, string strPWD, ExtractMode extractMode, int partTotalFileSize, List<string> partExtractfileList, OverWrite overWrite, ExtractPathMode extractPathMode, object objExtData, AsyncResponseCallback pfHttpFSCallback)
        {
            // Callback variant of ExtractFiles: it sends the same parameters with bAsync true and
            // a response callback. It returns the registered FSRequest as IRequestBase instead of
            // throwing on a failed result. An unauthenticated session gives null rather than an
            // exception, and so does any Send result other than Success.
            APIResult retCode = APIResult.Failure;

            #region parameter checking

            if (!HasLogin)
                return null;

            #endregion // parameter checking

            #region make CTX

            RequestCTX reqCTX = new RequestCTX();

            #region internal process control parameter
            // bAsync true, together with the HttpFSResponseCallback set below, selects callback
            // delivery for this request.
            reqCTX.bAsync = true;
            reqCTX.lOperation = QTSHTTPOperationFS.ExtractedFile;
            #endregion

            #region http setting
            reqCTX.strHostName = ServerInfo.HostName;
            reqCTX.lPortNum = ServerInfo.PortNumber;
            reqCTX.bIsSecureConn = ServerInfo.IsSecureMode;
            reqCTX.nTimeOutMilliseconds = TimeOutMillSec;
            // A new CancellationTokenSource per request, since no token is taken from the caller.
            // The caller never sees this source, so the ways to stop the request are
            // DestroyRequest on the returned handle or AbortAllOperation, both of which call
            // Abort.
            reqCTX.cancellationToken = new System.Threading.CancellationTokenSource();
            #endregion // http setting

            #region operation parameters
            reqCTX.RequestParam = new Dictionary<string, string>();
            reqCTX.RequestParam1 = new Dictionary<string, ulong>();
            reqCTX.RequestParam.Add("sid", Sid);
            
            reqCTX.RequestParam.Add(RequestCTX.KEYWORD_FILE_EXTRACT_FILE_NAME, strExtractedFileFullName);
            reqCTX.RequestParam.Add(RequestCTX.KEYWORD_FILE_EXTRACT_DEST_PATH, strToPath);
            reqCTX.RequestParam.Add(RequestCTX.KEYWORD_FILE_EXTRACT_PASSWORD, strPWD);
            reqCTX.RequestParam.Add(RequestCTX.KEYWORD_FILE_EXTRACT_MODE, extractMode == ExtractMode.ALL ? "extract_all" : "extract_part");
            reqCTX.RequestParam1.Add(RequestCTX.KEYWORD_FILE_PART_EXTRACT_TOTAL_COUNT, (ulong)partTotalFileSize);

            string pPartExtractFileSet;

            if (partExtractfileList != null)
            {
                // Same escaping and part_file joining as in ExtractFiles. The two copies must
                // change together, or the blocking and Async calls would send different fragments
                // for the same list.
                partExtractfileList = partExtractfileList.ConvertAll(strFileName => Uri.EscapeDataString(strFileName));
                pPartExtractFileSet = string.Empty;
                int nLen = partExtractfileList.Count;
                for (int i=0; i < nLen; i++)
                {
                    if (i == 0)
                    {
                        pPartExtractFileSet = "part_file=" + partExtractfileList[i];
                        continue;
                    }
                    pPartExtractFileSet += "&part_file=";
                    pPartExtractFileSet += partExtractfileList[i];
                }
                reqCTX.RequestParam.Add(RequestCTX.KEYWORD_FILE_PART_EXTRACT_FILE_NAME, pPartExtractFileSet);
            }

             reqCTX.RequestParam1.Add(RequestCTX.KEYWORD_FILE_OVERWRITE, (ulong)overWrite);
             reqCTX.RequestParam.Add(RequestCTX.KEYWORD_FILE_PATH_MODE, extractPathMode == ExtractPathMode.None ? "none" : "full");

            #endregion // operation control parameters

            #region asynchrous control parameters
            reqCTX.objExtData = objExtData;
            reqCTX.HttpFSSyncProgressCallback = null;
            // Only the response callback is installed and the progress callback is cleared, the
            // reverse of the blocking variant.
            reqCTX.HttpFSResponseCallback = pfHttpFSCallback;
            #endregion // asynchrous control parameters

            #endregion // init CTX

            #region make request

            FSRequest request = new FSRequest(reqCTX);

            lock (LockingVar)
            {
                // Unlike the blocking variant, nothing in this method removes the request again.
                // It stays in FSRequestList after return, where AbortAllOperation can reach it and
                // DestroyRequest takes it out.
                FSRequestList.Add(request);
            }

            #region send request

            // Awaited without a try block, so an exception from Send propagates straight to the
            // caller.
            retCode = await request.Send();

            if (retCode == APIResult.Success)
            {
                // Returned as IRequestBase. The caller passes this same object to DestroyRequest,
                // which finds it by reference.
                return request;
            }

            return null;
            #endregion // send request

            #endregion // make request
        }

        /// <summary>
        /// get videos transcode file list
        /// </summary>
        /// <param name="strTranscodeFilePath">target path</param>
        /// <param name="totalFileNum">total file count</param>
        /// <param name="fileList">a file object array with indicated size for caching file info</param>
        /// <param name="reqCancellation">cancellation token for aborting</param>
        public async Task<List<FileEntry>> GetTranscodeFileList(string strTranscodeFilePath, int totalFileNum, List<FileEntry> fileList, CancellationTokenSource reqCancellation)
        {
            // Fetches the transcode list for a folder and returns the entries parsed by
            // request.ResponseFileList(). Unlike most blocking calls here, a non-success result
            // does not throw; it returns null, so callers must check for null. Exceptions from
            // Send still propagate, after the request is unregistered.
            APIResult retCode = APIResult.Failure;

            #region parameter checking

            if (!HasLogin)
                throw new QNnotAuthorizationException();

            #endregion // parameter checking

            #region make CTX

            RequestCTX reqCTX = new RequestCTX();

            #region internal process control parameter
            reqCTX.bAsync = false;
            reqCTX.lOperation = QTSHTTPOperationFS.GetTranscodeList;
            #endregion

            #region http setting
            reqCTX.strHostName = ServerInfo.HostName;
            reqCTX.lPortNum = ServerInfo.PortNumber;
            reqCTX.bIsSecureConn = ServerInfo.IsSecureMode;
            reqCTX.strRequestAgentName = AgentName;
            reqCTX.nTimeOutMilliseconds = TimeOutMillSec;
            reqCTX.cancellationToken = reqCancellation;

            #endregion // http setting

            #region operation parameters
            reqCTX.RequestParam = new Dictionary<string, string>();
            reqCTX.RequestParam1 = new Dictionary<string, ulong>();
            reqCTX.RequestParam.Add("sid", Sid);

            // The folder path is sent as given. Unlike the part file names in ExtractFiles, it is
            // not escaped here.
            reqCTX.RequestParam.Add(RequestCTX.KEYWORD_FILE_PATH, strTranscodeFilePath);
            // Same unchecked int-to-ulong cast as the extraction count: a negative totalFileNum
            // becomes a very large number rather than an error.
            reqCTX.RequestParam1.Add(RequestCTX.KEYWORD_FILE_COUNT, (ulong)totalFileNum);
            #endregion // operation control parameters

            #region asynchrous control parameters
            reqCTX.HttpFSSyncProgressCallback = null;
            reqCTX.HttpFSResponseCallback = null;
            #endregion // asynchrous control parameters

            #endregion // init CTX

            #region make request

            FSRequest request = new FSRequest(reqCTX);

            lock (LockingVar)
            {
                FSRequestList.Add(request);
            }

            try
            {
                #region response connection parameters

                #endregion // response connection parameters

                #region send request

                retCode = await request.Send();

                // Only Success reads the response; any other APIResult yields null.
                if (retCode == APIResult.Success)
                {
                    // The fileList argument is rebound to the list built from the response, not
                    // filled in. The list object the caller passed is not written to, so the
                    // caller must use the return value.
                    fileList = request.ResponseFileList();
                    return fileList;
                }
                else
                {
                    return null;
                }
                #endregion // send request
            }
            catch (Exception e)
            {
                
                throw e;
            }
            finally
            {
                // Executes after the return statements above have chosen their value, so the
                // request is unregistered even on the success path before the caller gets the
                // list.
                if (request != null)
                {
                    lock (LockingVar)
                    {
                        foreach (FSRequest o in FSRequestList)
                        {
                            if (o == request)
                            {
                                FSRequestList.Remove(o);
                                request = null;
                                break;
                            }
                        }
                    }
                }
            }
            #endregion // make request
        }

        /// <summary>
        /// get videos transcode file list
        /// </summary>
        /// <param name="strTranscodeFilePath">target path</param>
        /// <param name="totalFileNum">total file count</param>
        /// <param name="fileList">a file object array with indicated size for caching file info</param>
        /// <param name="pfHttpFSCallback">operation progress callback</param>
        public async Task<IRequestBase> GetTranscodeFileListAsync(string strTranscodeFilePath, int totalFileNum, List<FileEntry> fileList, object objExtData, AsyncResponseCallback pfHttpFSCallback)
        {
            // Callback variant of GetTranscodeFileList with the same path and count parameters. It
            // returns the registered request as IRequestBase, or null when not logged in or when
            // Send fails. pfHttpFSCallback is installed as the response callback.
            APIResult retCode = APIResult.Failure;
            #region parameter checking

            if (!HasLogin)
                return null;

            #endregion // parameter checking

            #region make CTX

            RequestCTX reqCTX = new RequestCTX();

            #region internal process control parameter
            reqCTX.bAsync = true;
            reqCTX.lOperation = QTSHTTPOperationFS.GetTranscodeList;
            #endregion

            #region http setting
            reqCTX.strHostName = ServerInfo.HostName;
            reqCTX.lPortNum = ServerInfo.PortNumber;
            reqCTX.bIsSecureConn = ServerInfo.IsSecureMode;
            reqCTX.nTimeOutMilliseconds = TimeOutMillSec;
            // Each Async call gets its own token source, so nothing cancelled through this one
            // touches any other request.
            reqCTX.cancellationToken = new System.Threading.CancellationTokenSource();
            #endregion // http setting

            #region operation parameters
            reqCTX.RequestParam = new Dictionary<string, string>();
            reqCTX.RequestParam1 = new Dictionary<string, ulong>();
            reqCTX.RequestParam.Add("sid", Sid);

            reqCTX.RequestParam.Add(RequestCTX.KEYWORD_FILE_PATH, strTranscodeFilePath);
            reqCTX.RequestParam1.Add(RequestCTX.KEYWORD_FILE_COUNT, (ulong)totalFileNum);
            #endregion // operation control parameters

            #region asynchrous control parameters
            // objExtData is attached to the context here; the blocking GetTranscodeFileList takes
            // no such argument.
            reqCTX.objExtData = objExtData;
            reqCTX.HttpFSSyncProgressCallback = null;
            reqCTX.HttpFSResponseCallback = pfHttpFSCallback;
            #endregion // asynchrous control parameters

            #endregion // init CTX

            #region make request

            FSRequest request = new FSRequest(reqCTX);

            lock (LockingVar)
            {
                FSRequestList.Add(request);
            }

            #region send request

            retCode = await request.Send();

            if (retCode == APIResult.Success)
            {
                // The handle stays registered after this return until DestroyRequest removes it.
                return request;
            }

            return null;
            #endregion // send request

            #endregion // make request
        }

        /// <summary>
        /// add video transcode
        /// </summary>
        /// <param name="strVideoFileFullPath">host and absolutely path</param>
        /// <param name="reqCancellation">cancellation token for aborting</param>
        public async Task AddVideoTranscode(string strVideoFileFullPath, CancellationTokenSource reqCancellation)
        {
            // Asks the server to add a transcode for one video by splitting the full path into
            // folder and file name. It throws QNAPIResultFailException on any non-success result
            // and unregisters the request in every case.
            APIResult retCode = APIResult.Failure;

            #region parameter checking

            if (!HasLogin)
                throw new QNnotAuthorizationException();

            #endregion // parameter checking

            #region make CTX

            RequestCTX reqCTX = new RequestCTX();

            #region internal process control parameter
            reqCTX.bAsync = false;
            reqCTX.lOperation = QTSHTTPOperationFS.AddVideoTransCode;
            #endregion

            #region http setting
            reqCTX.strHostName = ServerInfo.HostName;
            reqCTX.lPortNum = ServerInfo.PortNumber;
            reqCTX.bIsSecureConn = ServerInfo.IsSecureMode;
            reqCTX.strRequestAgentName = AgentName;
            reqCTX.nTimeOutMilliseconds = TimeOutMillSec;
            reqCTX.cancellationToken = reqCancellation;

            #endregion // http setting

            #region operation parameters
            reqCTX.RequestParam = new Dictionary<string, string>();
            reqCTX.RequestParam1 = new Dictionary<string, ulong>();
            reqCTX.RequestParam.Add("sid", Sid);

            // The split is at the last slash. Worked example: /Multimedia/clip.mp4 has its last /
            // at index 11, so the folder is /Multimedia and the name is clip.mp4. A path without
            // any / gives LastIndexOf -1, and Substring(0, -1) throws ArgumentOutOfRangeException
            // before the request is registered.
            reqCTX.RequestParam.Add("VideoTranscodeFilePath", strVideoFileFullPath.Substring(0, strVideoFileFullPath.LastIndexOf("/")));
            // A trailing slash leaves the name empty, and a path such as /clip.mp4 leaves the
            // folder empty. Both are sent without any further check.
            reqCTX.RequestParam.Add("VideoTranscodeFileName", strVideoFileFullPath.Substring(strVideoFileFullPath.LastIndexOf("/") + 1));
            #endregion // operation control parameters

            #region asynchrous control parameters
            reqCTX.HttpFSSyncProgressCallback = null;
            reqCTX.HttpFSResponseCallback = null;
            #endregion // asynchrous control parameters

            #endregion // init CTX

            #region make request

            FSRequest request = new FSRequest(reqCTX);

            lock (LockingVar)
            {
                FSRequestList.Add(request);
            }

            try
            {
                #region response connection parameters

                #endregion // response connection parameters

                #region send request

                retCode = await request.Send();
                // Any result other than Success becomes QNAPIResultFailException, so a normal
                // return means the server accepted the transcode request.
                if (retCode != APIResult.Success)
                    throw new QNAPIResultFailException();

                #endregion // send request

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
                        foreach (FSRequest o in FSRequestList)
                        {
                            if (o == request)
                            {
                                FSRequestList.Remove(o);
                                request = null;
                                break;
                            }
                        }
                    }
                }
            }
            #endregion // send request
        }

        /// <summary>
        /// add video transcode, support sync and async operation
        /// </summary>
        /// <param name="strVideoFileFullPath">host and absolutely path</param>
        /// <param name="pfHttpFSCallback">operation progress callback</param>
        public async Task<IRequestBase> AddVideoTranscodeAsync(string strVideoFileFullPath, object objExtData, AsyncResponseCallback pfHttpFSCallback)
        {
            // Callback variant of AddVideoTranscode with the same folder and name split. A path
            // without / throws ArgumentOutOfRangeException here too, before anything is
            // registered.
            APIResult retCode = APIResult.Failure;

            #region parameter checking

            if (!HasLogin)
                return null;

            #endregion // parameter checking

            #region make CTX

            RequestCTX reqCTX = new RequestCTX();

            #region internal process control parameter
            reqCTX.bAsync = true;
            reqCTX.lOperation = QTSHTTPOperationFS.AddVideoTransCode;
            #endregion

            #region http setting
            reqCTX.strHostName = ServerInfo.HostName;
            reqCTX.lPortNum = ServerInfo.PortNumber;
            reqCTX.bIsSecureConn = ServerInfo.IsSecureMode;
            reqCTX.nTimeOutMilliseconds = TimeOutMillSec;
            reqCTX.cancellationToken = new System.Threading.CancellationTokenSource();
            #endregion // http setting

            #region operation parameters
            reqCTX.RequestParam = new Dictionary<string, string>();
            reqCTX.RequestParam1 = new Dictionary<string, ulong>();
            reqCTX.RequestParam.Add("sid", Sid);

            reqCTX.RequestParam.Add("VideoTranscodeFilePath", strVideoFileFullPath.Substring(0, strVideoFileFullPath.LastIndexOf("/")));
            reqCTX.RequestParam.Add("VideoTranscodeFileName", strVideoFileFullPath.Substring(strVideoFileFullPath.LastIndexOf("/") + 1));
            #endregion // operation control parameters

            #region asynchrous control parameters
            reqCTX.objExtData = objExtData;
            reqCTX.HttpFSSyncProgressCallback = null;
            reqCTX.HttpFSResponseCallback = pfHttpFSCallback;
            #endregion // asynchrous control parameters

            #endregion // init CTX

            #region make request

            FSRequest request = new FSRequest(reqCTX);

            lock (LockingVar)
            {
                FSRequestList.Add(request);
            }

            #region send request

            retCode = await request.Send();

            // Success hands back the registered request; any other result gives null.
            if (retCode == APIResult.Success)
            {
                return request;
            }

            return null;
            #endregion // send request

            #endregion // make request
        }

        /// <summary>
        /// delete video transcode
        /// </summary>
        /// <param name="strVideoFileFullPath">host and absolutely path</param>
        /// <param name="reqCancellation">cancellation token for aborting</param>
        public async Task DeleteVideoTranscode(string strVideoFileFullPath, CancellationTokenSource reqCancellation)
        {
            // Removes the transcode for one video. It follows AddVideoTranscode step for step
            // except for the operation code and the parameter keys.
            APIResult retCode = APIResult.Failure;

            #region parameter checking

            if (!HasLogin)
                throw new QNnotAuthorizationException();

            #endregion // parameter checking

            #region make CTX

            RequestCTX reqCTX = new RequestCTX();

            #region internal process control parameter
            reqCTX.bAsync = false;
            reqCTX.lOperation = QTSHTTPOperationFS.DeleteVideoTransCode;
            #endregion

            #region http setting
            reqCTX.strHostName = ServerInfo.HostName;
            reqCTX.lPortNum = ServerInfo.PortNumber;
            reqCTX.bIsSecureConn = ServerInfo.IsSecureMode;
            reqCTX.strRequestAgentName = AgentName;
            reqCTX.nTimeOutMilliseconds = TimeOutMillSec;
            reqCTX.cancellationToken = reqCancellation;

            #endregion // http setting

            #region operation parameters
            reqCTX.RequestParam = new Dictionary<string, string>();
            reqCTX.RequestParam1 = new Dictionary<string, ulong>();
            reqCTX.RequestParam.Add("sid", Sid);

            // These keys carry a Delete prefix that the add variant lacks. The split at the last /
            // works the same way, so /Multimedia/clip.mp4 again gives /Multimedia and clip.mp4.
            reqCTX.RequestParam.Add("DeleteVideoTranscodeFilePath", strVideoFileFullPath.Substring(0, strVideoFileFullPath.LastIndexOf("/")));
            reqCTX.RequestParam.Add("DeleteVideoTranscodeFileName", strVideoFileFullPath.Substring(strVideoFileFullPath.LastIndexOf("/") + 1));
            #endregion // operation control parameters

            #region asynchrous control parameters
            reqCTX.HttpFSSyncProgressCallback = null;
            reqCTX.HttpFSResponseCallback = null;
            #endregion // asynchrous control parameters

            #endregion // init CTX

            #region make request

            FSRequest request = new FSRequest(reqCTX);

            lock (LockingVar)
            {
                FSRequestList.Add(request);
            }

            try
            {
                #region response connection parameters

                #endregion // response connection parameters

                #region send request

                retCode = await request.Send();
                if (retCode != APIResult.Success)
                    throw new QNAPIResultFailException();

                #endregion // send request

            }
            catch (Exception e)
            {
                
                throw e;
            }
            finally
            {
                if (request != null)
                {
                    // Same reference search as the other blocking calls. The lock keeps a
                    // concurrent AbortAllOperation from enumerating the list while this entry is
                    // removed.
                    lock(LockingVar)
                    {
                        foreach (FSRequest o in FSRequestList)
                        {
                            if (o == request)
                            {
                                FSRequestList.Remove(o);
                                request = null;
                                break;
                            }
                        }
                    }
                }
            }
            
            #endregion // send request
        }

        /// <summary>
        /// Delete video transcode
        /// </summary>
        /// <param name="strVideoFileFullPath">host and absolutely path</param>
        /// <param name="pfHttpFSCallback">operation progress callback</param>
        public async Task<IRequestBase> DeleteVideoTranscodeAsync(string strVideoFileFullPath, object objExtData, AsyncResponseCallback pfHttpFSCallback)
        {
            // Callback variant of DeleteVideoTranscode. It returns the registered request or null,
            // and path-splitting errors are thrown before any request exists.
            APIResult retCode = APIResult.Failure;

            #region parameter checking

            if (!HasLogin)
                return null;

            #endregion // parameter checking

            #region make CTX

            RequestCTX reqCTX = new RequestCTX();

            #region internal process control parameter
            reqCTX.bAsync = true;
            reqCTX.lOperation = QTSHTTPOperationFS.DeleteVideoTransCode;
            #endregion

            #region http setting
            reqCTX.strHostName = ServerInfo.HostName;
            reqCTX.lPortNum = ServerInfo.PortNumber;
            reqCTX.bIsSecureConn = ServerInfo.IsSecureMode;
            reqCTX.nTimeOutMilliseconds = TimeOutMillSec;
            reqCTX.cancellationToken = new System.Threading.CancellationTokenSource();
            #endregion // http setting

            #region operation parameters
            reqCTX.RequestParam = new Dictionary<string, string>();
            reqCTX.RequestParam1 = new Dictionary<string, ulong>();
            reqCTX.RequestParam.Add("sid", Sid);

            reqCTX.RequestParam.Add("DeleteVideoTranscodeFilePath", strVideoFileFullPath.Substring(0, strVideoFileFullPath.LastIndexOf("/")));
            reqCTX.RequestParam.Add("DeleteVideoTranscodeFileName", strVideoFileFullPath.Substring(strVideoFileFullPath.LastIndexOf("/") + 1));
            #endregion // operation control parameters

            #region asynchrous control parameters
            reqCTX.objExtData = objExtData;
            reqCTX.HttpFSSyncProgressCallback = null;
            reqCTX.HttpFSResponseCallback = pfHttpFSCallback;
            #endregion // asynchrous control parameters

            #endregion // init CTX

            #region make request

            FSRequest request = new FSRequest(reqCTX);

            lock (LockingVar)
            {
                FSRequestList.Add(request);
            }

            #region send request

            retCode = await request.Send();

            if (retCode == APIResult.Success)
            {
                return request;
            }

            return null;
            #endregion // send request

            #endregion // make request
        }

        /// <summary>
        /// create chunked upload id
        /// </summary>
        /// <param name="strUploadTempPath">Uploaded file path</param>
        /// <param name="reqCancellation">cancellation token for aborting</param>
        public async Task<string> CreateChunkedUploadID(string strUploadTempPath, CancellationTokenSource reqCancellation)
        {
            // First step of a chunked upload: asks the server for an upload ID tied to the
            // temporary path and returns it as a string. A non-success result does not throw; it
            // returns string.Empty, so a caller has to test the ID before uploading.
            APIResult retCode = APIResult.Failure;
            #region parameter checking

            if (!HasLogin)
                throw new QNnotAuthorizationException();

            #endregion // parameter checking

            #region make CTX

            RequestCTX reqCTX = new RequestCTX();

            #region internal process control parameter
            reqCTX.bAsync = false;
            reqCTX.lOperation = QTSHTTPOperationFS.CreateChunkedUploadID;
            #endregion

            #region http setting
            reqCTX.strHostName = ServerInfo.HostName;
            reqCTX.lPortNum = ServerInfo.PortNumber;
            reqCTX.bIsSecureConn = ServerInfo.IsSecureMode;
            reqCTX.strRequestAgentName = AgentName;
            reqCTX.nTimeOutMilliseconds = TimeOutMillSec;
            reqCTX.cancellationToken = reqCancellation;

            #endregion // http setting

            #region operation parameters

            reqCTX.RequestParam = new Dictionary<string, string>();
            reqCTX.RequestParam1 = new Dictionary<string, ulong>();
            reqCTX.RequestParam.Add("sid", Sid);
            // ChunkedUploadFileByPath and DeleteChunkedUploadFile send their temporary path under
            // this same key, next to the upload ID key.
            reqCTX.RequestParam.Add(RequestCTX.KEYWORD_UPLOAD_UPLOAD_TEMP_PATH, strUploadTempPath);
            #endregion // operation control parameters

            #region asynchrous control parameters
            reqCTX.HttpFSSyncProgressCallback = null;
            reqCTX.HttpFSResponseCallback = null;
            #endregion // asynchrous control parameters

            #endregion // init CTX

            #region make request

            FSRequest request = new FSRequest(reqCTX);

            lock (LockingVar)
            {
                FSRequestList.Add(request);
            }

            // Starts empty and is replaced only on Success, which is why a failed result yields
            // string.Empty instead of an exception.
            string chunkUploadId = string.Empty;
            try
            {
                #region response connection parameters

                #endregion // response connection parameters

                #region send request

                retCode = await request.Send();

                if (retCode == APIResult.Success)
                {
                    // ResponseChunkUploadID reads the ID from the completed response. It is called
                    // only after Send has reported Success.
                    chunkUploadId = request.ResponseChunkUploadID();
                }

                #endregion // send request

            }
            catch (Exception e)
            {
                
                throw e;
            }
            finally
            {
                if (request != null)
                {
                    lock(LockingVar)
                    {
                        foreach (FSRequest o in FSRequestList)
                        {
                            if (o == request)
                            {
                                FSRequestList.Remove(o);
                                request = null;
                                break;
                            }
                        }
                    }
                }
            }

            // Returned after the finally block has already removed the request from FSRequestList.
            return chunkUploadId;

            #endregion // make request
        }

        /// <summary>
        /// Create chunked upload id
        /// </summary>
        /// <param name="strUploadTempPath">Uploaded file path</param>
        /// <param name="pfHttpFSCallback">operation progress callback</param>
        public async Task<IRequestBase> CreateChunkedUploadIDAsync(string strUploadTempPath, object objExtData, AsyncResponseCallback pfHttpFSCallback)
        {
            // Callback variant of CreateChunkedUploadID: the ID is not returned directly. The
            // caller receives the registered request, or null when there is no login or Send
            // fails.
            APIResult retCode = APIResult.Failure;

            #region parameter checking

            if (!HasLogin)
                return null;

            #endregion // parameter checking

            #region make CTX

            RequestCTX reqCTX = new RequestCTX();

            #region internal process control parameter
            reqCTX.bAsync = true;
            reqCTX.lOperation = QTSHTTPOperationFS.CreateChunkedUploadID;
            #endregion

            #region http setting
            reqCTX.strHostName = ServerInfo.HostName;
            reqCTX.lPortNum = ServerInfo.PortNumber;
            reqCTX.bIsSecureConn = ServerInfo.IsSecureMode;
            reqCTX.nTimeOutMilliseconds = TimeOutMillSec;
            reqCTX.cancellationToken = new System.Threading.CancellationTokenSource();
            #endregion // http setting

            #region operation parameters
            reqCTX.RequestParam = new Dictionary<string, string>();
            reqCTX.RequestParam1 = new Dictionary<string, ulong>();
            reqCTX.RequestParam.Add("sid", Sid);
            reqCTX.RequestParam.Add(RequestCTX.KEYWORD_UPLOAD_UPLOAD_TEMP_PATH, strUploadTempPath);
            #endregion // operation control parameters

            #region asynchrous control parameters
            reqCTX.objExtData = objExtData;
            reqCTX.HttpFSSyncProgressCallback = null;
            reqCTX.HttpFSResponseCallback = pfHttpFSCallback;
            #endregion // asynchrous control parameters

            #endregion // init CTX

            #region make request

            FSRequest request = new FSRequest(reqCTX);

            lock (LockingVar)
            {
                FSRequestList.Add(request);
            }

            #region send request

            retCode = await request.Send();

            if (retCode == APIResult.Success)
            {
                return request;
            }

            return null;
            #endregion // send request

            #endregion // make request
        }

        /// <summary>
        /// Chunked upload specified file
        /// </summary>
        /// <param name="strUploadFilePath">host and path</param>
        /// <param name="strToFilePath">Uploaded file path</param>
        /// <param name="strRenameOriDestFileName">rename file path</param>
        /// <param name="strUploadID">the ID obtained from QTS</param>
        /// <param name="strUploadTempPath">Uploaded file path</param>
        /// <param name="strMT">mime type</param>
        /// <param name="streamUpload">stream for uploading file</param>
        /// <param name="reqCancellation">cancellation token for aborting</param>
        /// <param name="pfHttpFSCallback">operation progress callback</param>
        public async Task ChunkedUploadFileByPath(string strUploadFilePath, string strToFilePath, string strRenameOriDestFileName, string strUploadID, string strUploadTempPath, string strMT, Stream streamUpload, object objExtData, SyncProgressBtyesCallback pfHttpFSCallback, CancellationTokenSource reqCancellation)
        {
            // Sends one chunked upload request carrying the upload ID, temporary path, destination
            // paths and the data stream, and reports progress in bytes through
            // SyncProgressBtyesCallback. It throws QNAPIResultFailException on any non-success
            // result, and the request is unregistered whatever the outcome.
            APIResult retCode = APIResult.Failure;

            #region parameter checking

            if (!HasLogin)
                throw new QNnotAuthorizationException();

            #endregion // parameter checking

            #region make CTX

            RequestCTX reqCTX = new RequestCTX();

            #region internal process control parameter
            reqCTX.bAsync = false;
            reqCTX.lOperation = QTSHTTPOperationFS.ChunkedUpload;
            #endregion

            #region http setting
            reqCTX.strHostName = ServerInfo.HostName;
            reqCTX.lPortNum = ServerInfo.PortNumber;
            reqCTX.bIsSecureConn = ServerInfo.IsSecureMode;
            reqCTX.strRequestAgentName = AgentName;
            reqCTX.nTimeOutMilliseconds = TimeOutMillSec;
            reqCTX.cancellationToken = reqCancellation;
            #endregion // http setting

            #region operation parameters
            reqCTX.RequestParam = new Dictionary<string, string>();
            reqCTX.RequestParam1 = new Dictionary<string, ulong>();
            reqCTX.RequestParam.Add("sid", Sid);

            // strUploadFilePath and strToFilePath go under separate keys, and
            // strRenameOriDestFileName goes under the original-destination key.
            reqCTX.RequestParam.Add(RequestCTX.KEYWORD_UPLOAD_PATH, strUploadFilePath);
            reqCTX.RequestParam.Add(RequestCTX.KEYWORD_UPLOAD_REQUEST_PATH, strToFilePath);
            reqCTX.RequestParam.Add(RequestCTX.KEYWORD_UPLOAD_ORI_DEST_PATH, strRenameOriDestFileName);
            // strUploadID and strUploadTempPath use the same keys that CreateChunkedUploadID and
            // DeleteChunkedUploadFile use for the ID and temporary path.
            reqCTX.RequestParam.Add(RequestCTX.KEYWORD_UPLOAD_UPLOAD_ID, strUploadID);
            reqCTX.RequestParam.Add(RequestCTX.KEYWORD_UPLOAD_UPLOAD_TEMP_PATH, strUploadTempPath);
            // strMT is sent under the upload file-time key.
            reqCTX.RequestParam.Add(RequestCTX.KEYWORD_UPLOAD_FILE_TIME, strMT);
            // The stream is only attached to the context. This method does not open, rewind or
            // dispose it, so its position and lifetime stay with the caller.
            reqCTX.UploadStream = streamUpload;
            
            #endregion // operation control parameters

            #region asynchrous control parameters
            reqCTX.objExtData = objExtData;
            // Only the bytes progress callback is set here. HttpFSSyncProgressCallback and
            // HttpFSResponseCallback are not assigned and keep whatever values a new RequestCTX
            // has.
            reqCTX.HttpFSSyncProgressBytesCallback = pfHttpFSCallback;
            #endregion // asynchrous control parameters

            #endregion // init CTX

            #region make request

            FSRequest request = new FSRequest(reqCTX);

            lock (LockingVar)
            {
                FSRequestList.Add(request);
            }

            try
            {
                #region response connection parameters

                #endregion // response connection parameters

                #region send request

                retCode = await request.Send();
                // A normal return means the server reported Success for this upload request.
                if (retCode != APIResult.Success)
                    throw new QNAPIResultFailException();
                

                #endregion // send request

            }
            catch (Exception e)
            {
                
                // The exception reaches the caller only after the finally block below has
                // unregistered the request.
                throw e;
            }
            finally
            {
                if (request != null)
                {
                    lock (LockingVar)
                    {
                        foreach (FSRequest o in FSRequestList)
                        {
                            if (o == request)
                            {
                                FSRequestList.Remove(o);
                                request = null;
                                break;
                            }
                        }
                    }
                }
            }

            return;

            #endregion // send request
        }

        /// <summary>
        /// chunked upload operation, support sync and async operation
        /// </summary>
        /// <param name="strUploadFilePath">host and path</param>
        /// <param name="strToFilePath">Uploaded file path</param>
        /// <param name="strRenameOriDestFileName">rename file path</param>
        /// <param name="strUploadID">the ID obtained from QTS</param>
        /// <param name="strUploadTempPath">Uploaded file path</param>
        /// <param name="strMT">mime type</param>
        /// <param name="streamUpload">stream for uploading file</param>
        /// <param name="pfHttpFSCallback">operation progress callback</param>
        public async Task<IRequestBase> ChunkedUploadFileByPathAsync(string strUploadFilePath, string strToFilePath, string strRenameOriDestFileName, string strUploadID, string strUploadTempPath, string strMT, Stream streamUpload, object lpData, AsyncResponseCallback pfHttpFSCallback)
        {
            // Callback variant of ChunkedUploadFileByPath. lpData does the job objExtData does
            // elsewhere and is stored as the context's objExtData.
            APIResult retCode = APIResult.Failure;

            #region parameter checking

            if (!HasLogin)
                return null;

            #endregion // parameter checking

            #region make CTX

            RequestCTX reqCTX = new RequestCTX();

            #region internal process control parameter
            reqCTX.bAsync = true;
            reqCTX.lOperation = QTSHTTPOperationFS.ChunkedUpload;
            #endregion

            #region http setting
            reqCTX.strHostName = ServerInfo.HostName;
            reqCTX.lPortNum = ServerInfo.PortNumber;
            reqCTX.bIsSecureConn = ServerInfo.IsSecureMode;
            reqCTX.nTimeOutMilliseconds = TimeOutMillSec;
            reqCTX.cancellationToken = new System.Threading.CancellationTokenSource();
            #endregion // http setting

            #region operation parameters
            reqCTX.RequestParam = new Dictionary<string, string>();
            reqCTX.RequestParam1 = new Dictionary<string, ulong>();
            reqCTX.RequestParam.Add("sid", Sid);

            reqCTX.RequestParam.Add(RequestCTX.KEYWORD_UPLOAD_PATH, strUploadFilePath);
            reqCTX.RequestParam.Add(RequestCTX.KEYWORD_UPLOAD_REQUEST_PATH, strToFilePath);
            reqCTX.RequestParam.Add(RequestCTX.KEYWORD_UPLOAD_ORI_DEST_PATH, strRenameOriDestFileName);
            reqCTX.RequestParam.Add(RequestCTX.KEYWORD_UPLOAD_UPLOAD_ID, strUploadID);
            reqCTX.RequestParam.Add(RequestCTX.KEYWORD_UPLOAD_UPLOAD_TEMP_PATH, strUploadTempPath);
            reqCTX.RequestParam.Add(RequestCTX.KEYWORD_UPLOAD_FILE_TIME, strMT);
            // The stream is attached unchanged, with no rewind or disposal in this method.
            reqCTX.UploadStream = streamUpload;
            #endregion // operation control parameters

            #region asynchrous control parameters
            reqCTX.objExtData = lpData;
            // The bytes progress callback is cleared and the response callback installed instead,
            // so this variant reports no byte counts through the synchronous path.
            reqCTX.HttpFSSyncProgressBytesCallback = null;
            reqCTX.HttpFSResponseCallback = pfHttpFSCallback;
            #endregion // asynchrous control parameters

            #endregion // init CTX

            #region make request

            FSRequest request = new FSRequest(reqCTX);

            lock (LockingVar)
            {
                FSRequestList.Add(request);
            }

            #region send request

            retCode = await request.Send();

            #endregion // send request

            if (retCode == APIResult.Success)
            {
                return request;
            }

            return null;

            #endregion // make request
        }

        /// <summary>
        /// delete uploaded file
        /// </summary>
        /// <param name="strUploadID">the ID obtained from QTS</param>
        /// <param name="strUploadTempPath">Uploaded file path</param>
        /// <param name="reqCancellation">cancellation token for aborting</param>
        public async Task DeleteChunkedUploadFile(string strUploadID, string strUploadTempPath, CancellationTokenSource reqCancellation)
        {
            // Deletes the chunked upload identified by the ID and temporary path. It throws
            // QNAPIResultFailException on any non-success result, and the finally block
            // unregisters the request on every path.
            APIResult retCode = APIResult.Failure;

            #region parameter checking

            if (!HasLogin)
                throw new QNnotAuthorizationException();

            #endregion // parameter checking

            #region http setting

            RequestCTX reqCTX = new RequestCTX();

            #region internal process control parameter
            reqCTX.bAsync = false;
            reqCTX.lOperation = QTSHTTPOperationFS.DeleteChunkedUploadFile;
            #endregion

            #region http setting
            reqCTX.strHostName = ServerInfo.HostName;
            reqCTX.lPortNum = ServerInfo.PortNumber;
            reqCTX.bIsSecureConn = ServerInfo.IsSecureMode;
            reqCTX.strRequestAgentName = AgentName;
            reqCTX.nTimeOutMilliseconds = TimeOutMillSec;
            reqCTX.cancellationToken = reqCancellation;

            #endregion // http setting

            #region operation parameters
            reqCTX.RequestParam = new Dictionary<string, string>();
            reqCTX.RequestParam1 = new Dictionary<string, ulong>();
            reqCTX.RequestParam.Add("sid", Sid);

            #region remainder
            reqCTX.RequestParam.Add(RequestCTX.KEYWORD_UPLOAD_UPLOAD_ID, strUploadID);
            reqCTX.RequestParam.Add(RequestCTX.KEYWORD_UPLOAD_UPLOAD_TEMP_PATH, strUploadTempPath);
            #endregion // remainder

            #endregion // operation control parameters

            #region asynchrous control parameters
            // bDownloadMode is set to false explicitly here; the other requests in this class
            // leave it at the RequestCTX initial value.
            reqCTX.bDownloadMode = false;
            reqCTX.HttpFSSyncProgressCallback = null;
            reqCTX.HttpFSResponseCallback = null;
            #endregion // asynchrous control parameters

            #endregion // init CTX

            #region make request

            FSRequest request = new FSRequest(reqCTX);

            lock (LockingVar)
            {
                FSRequestList.Add(request);
            }

            try
            {
                #region response connection parameters

                #endregion // response connection parameters

                #region send request

                retCode = await request.Send();
                // Any result other than Success throws, so a normal return means the delete was
                // accepted.
                if (retCode != APIResult.Success)
                    throw new QNAPIResultFailException();
                

                #endregion // send request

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
                        foreach (FSRequest o in FSRequestList)
                        {
                            if (o == request)
                            {
                                FSRequestList.Remove(o);
                                request = null;
                                break;
                            }
                        }
                    }
                }
            }

            return;

            #endregion // send request
        }

        /// <summary>
        /// delete uploaded file
        /// </summary>
        /// <param name="strUploadID">the ID obtained from QTS</param>
        /// <param name="strUploadTempPath">Uploaded file path</param>
        /// <param name="pfHttpFSCallback">operation progress callback</param>
        public async Task<IRequestBase> DeleteChunkedUploadFileAsync(string strUploadID, string strUploadTempPath, object objExtData, AsyncResponseCallback pfHttpFSCallback)
        {
            // Callback variant of DeleteChunkedUploadFile. bDownloadMode is not set here, so it
            // keeps the RequestCTX initial value.
            APIResult retCode = APIResult.Failure;

            #region parameter checking

            if (!HasLogin)
                return null;

            #endregion // parameter checking

            #region make CTX

            RequestCTX reqCTX = new RequestCTX();

            #region internal process control parameter
            reqCTX.bAsync = true;
            reqCTX.lOperation = QTSHTTPOperationFS.DeleteChunkedUploadFile;
            #endregion

            #region http setting
            reqCTX.strHostName = ServerInfo.HostName;
            reqCTX.lPortNum = ServerInfo.PortNumber;
            reqCTX.bIsSecureConn = ServerInfo.IsSecureMode;
            reqCTX.nTimeOutMilliseconds = TimeOutMillSec;
            reqCTX.cancellationToken = new System.Threading.CancellationTokenSource();
            #endregion // http setting

            #region operation parameters
            reqCTX.RequestParam = new Dictionary<string, string>();
            reqCTX.RequestParam1 = new Dictionary<string, ulong>();
            reqCTX.RequestParam.Add("sid", Sid);

            #region remainder
            reqCTX.RequestParam.Add(RequestCTX.KEYWORD_UPLOAD_UPLOAD_ID, strUploadID);
            reqCTX.RequestParam.Add(RequestCTX.KEYWORD_UPLOAD_UPLOAD_TEMP_PATH, strUploadTempPath);
            #endregion // remainder

            #endregion // operation control parameters

            #region asynchrous control parameters
            reqCTX.objExtData = objExtData;
            reqCTX.HttpFSSyncProgressCallback = null;
            reqCTX.HttpFSResponseCallback = pfHttpFSCallback;

            #endregion // asynchrous control parameters

            #endregion // init CTX

            #region make request

            FSRequest request = new FSRequest(reqCTX);

            lock (LockingVar)
            {
                FSRequestList.Add(request);
            }

            #region send request

            retCode = await request.Send();

            #endregion // send request

            if (retCode == APIResult.Success)
            {
                return request;
            }
            return null;

            #endregion // make request
        }

        /// <summary>
        /// Abort Thread operation
        /// </summary>
        public APIResult AbortAllOperation()
        {
            // Calls Abort on every registered request and reports Success. Without a login it
            // returns FailureNotAuthorization and touches nothing. Requests are not removed here:
            // blocking calls drop theirs in their own finally blocks, and Async handles still need
            // DestroyRequest.
            if (!HasLogin)
                return APIResult.FailureNotAuthorization;

            lock (LockingVar)
            {
                // The sweep runs under LockingVar, so no request is added or removed by these
                // methods while Abort is being called on each one.
                foreach (FSRequest o in FSRequestList)
                {
                    o.Abort();
                }
            }

            return APIResult.Success;
        }

        /// <summary>
        /// destroy request object
        /// </summary>
        /// <param name="request">request object</param>
        public bool DestroyRequest(IRequestBase request)
        {
            // when the request object is null, it indicated the request has been processed and forwared into callback
            if (request != null)
            {
                // Searches under the lock for the exact object. When the handle is not in the
                // list, nothing is aborted or removed.
                lock (LockingVar)
                {
                    foreach (FSRequest o in FSRequestList)
                    {
                        // Reference comparison between FSRequest and IRequestBase, so only the
                        // very object returned by an Async method matches.
                        if (o == request)
                        {
                            // Abort comes before Remove, so the request is stopped while it is
                            // still listed. The loop then breaks because the collection has just
                            // changed.
                            o.Abort();
                            FSRequestList.Remove(o);
                            request = null;
                            break;
                        }
                    }
                }
            }

            // Returns true in every case, including a null handle and one that was never
            // registered, so the result does not say whether anything was removed.
            return true;
        }

        /// <summary>
        /// Blocking query for the server's domain and IP list, returning the NASInfo read from the
        /// response. Unlike the other blocking calls, once the login check has passed, any
        /// exception from Send or from reading the response is caught and discarded. Both a failed
        /// result and an exception produce null.
        /// </summary>
        public async Task<NASInfo> GetDomainIPList(CancellationTokenSource reqCancellation)
        {
            APIResult retCode = APIResult.Failure;
            #region parameter checking

            if (!HasLogin)
                throw new QNnotAuthorizationException();

            #endregion // parameter checking

            #region make CTX

            RequestCTX reqCTX = new RequestCTX();

            #region internal process control parameter
            reqCTX.bAsync = false;
            reqCTX.lOperation = QTSHTTPOperationFS.GetDomainIPList;
            #endregion

            #region http setting
            reqCTX.strHostName = ServerInfo.HostName;
            reqCTX.lPortNum = ServerInfo.PortNumber;
            reqCTX.bIsSecureConn = ServerInfo.IsSecureMode;
            reqCTX.strRequestAgentName = AgentName;
            reqCTX.nTimeOutMilliseconds = TimeOutMillSec;
            reqCTX.cancellationToken = reqCancellation;

            #endregion // http setting

            #region operation parameters

            reqCTX.RequestParam = new Dictionary<string, string>();
            reqCTX.RequestParam1 = new Dictionary<string, ulong>();
            reqCTX.RequestParam.Add("sid", Sid);
            #endregion // operation control parameters

            #region asynchrous control parameters
            reqCTX.HttpFSSyncProgressCallback = null;
            reqCTX.HttpFSResponseCallback = null;
            #endregion // asynchrous control parameters

            #endregion // init CTX

            #region make request

            FSRequest request = new FSRequest(reqCTX);

            lock (LockingVar)
            {
                FSRequestList.Add(request);
            }

            // Stays null unless Send returns Success and ResponseNASInfo yields a value.
            NASInfo respNASInfo = null;
            try
            {
                #region response connection parameters

                #endregion // response connection parameters

                #region send request

                retCode = await request.Send();

                if (retCode == APIResult.Success)
                {
                    respNASInfo = request.ResponseNASInfo();
                }

                #endregion // send request

            }
            catch (Exception e)
            {
                
            }
            finally
            {
                if (request != null)
                {
                    lock (LockingVar)
                    {
                        foreach (FSRequest o in FSRequestList)
                        {
                            if (o == request)
                            {
                                FSRequestList.Remove(o);
                                request = null;
                                break;
                            }
                        }
                    }
                }
            }

            // Returned after the finally block has unregistered the request. Null covers both a
            // non-success result and a caught exception.
            return respNASInfo;

            #endregion // make request
        }

        /// <summary>
        /// Callback variant of GetDomainIPList: no operation parameters beyond sid, and it returns
        /// the registered request on Success and null otherwise. Unlike the blocking variant, an
        /// exception from Send is not caught and reaches the caller.
        /// </summary>
        public async Task<IRequestBase> GetDomainIPListAsync(object objExtData, AsyncResponseCallback pfHttpFSCallback)
        {
            APIResult retCode = APIResult.Failure;
            #region parameter checking

            if (!HasLogin)
                return null;

            #endregion // parameter checking

            #region make CTX

            RequestCTX reqCTX = new RequestCTX();

            #region internal process control parameter
            reqCTX.bAsync = true;
            reqCTX.lOperation = QTSHTTPOperationFS.GetDomainIPList;
            #endregion

            #region http setting
            reqCTX.strHostName = ServerInfo.HostName;
            reqCTX.lPortNum = ServerInfo.PortNumber;
            reqCTX.bIsSecureConn = ServerInfo.IsSecureMode;
            reqCTX.nTimeOutMilliseconds = TimeOutMillSec;
            // As with the other Async calls, this source stays inside the context; stopping the
            // request goes through DestroyRequest or AbortAllOperation.
            reqCTX.cancellationToken = new System.Threading.CancellationTokenSource();
            #endregion // http setting

            #region operation parameters
            reqCTX.RequestParam = new Dictionary<string, string>();
            reqCTX.RequestParam1 = new Dictionary<string, ulong>();
            reqCTX.RequestParam.Add("sid", Sid);
            #endregion // operation control parameters

            #region asynchrous control parameters
            reqCTX.objExtData = objExtData;
            reqCTX.HttpFSSyncProgressCallback = null;
            reqCTX.HttpFSResponseCallback = pfHttpFSCallback;
            #endregion // asynchrous control parameters

            #endregion // init CTX

            #region make request

            FSRequest request = new FSRequest(reqCTX);

            lock (LockingVar)
            {
                FSRequestList.Add(request);
            }

            #region send request

            retCode = await request.Send();

            #endregion // send request

            // Success returns the still-registered request, which the caller releases with
            // DestroyRequest.
            if (retCode == APIResult.Success)
            {
                return request;
            }

            return null;

            #endregion // make request
        }
    }
}
