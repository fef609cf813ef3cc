/*
 * Builds file-download and share-link requests for a NAS file station service and sends them
 * through FSRequest. Each method checks HasLogin, fills a RequestCTX with the server connection
 * settings, the session id and its operation parameters, registers the FSRequest in the shared
 * FSRequestList under LockingVar, then awaits Send. The Async download variants set bAsync, take a
 * response callback and return the FSRequest itself on success or null otherwise. The other
 * methods take the caller's cancellation source, return a stream or ShareLink, turn header
 * control-character errors into QNunsupportFileNameFormatException and remove their request from
 * FSRequestList in a finally block.
 */
using QnException = QtsHttp.Comm.QnException;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Threading;

using System.Threading.Tasks;
using QtsHttp.Comm;
using QtsHttp.Comm.QnException;
using QtsHttp.FileStaion;
using QtsHttp.FileStation.Request;
using QtsHttp.FileStationNasSystem.RequestCTX;

namespace QtsHttp.ServerAPI
{
    using System = global::System;
    /// <summary>
    /// This class implement file station operation
    /// </summary>
    public partial class QtsHttpFileStation : IQtsHttpFileStation
    {
        #region public function
        /// <summary>
        /// Returns null, without throwing, both when not logged in and when Send reports anything
        /// but Success; on success the FSRequest is handed back as IRequestBase, and the outcome is
        /// reported through pfHttpFSCallback rather than a returned stream.
        /// </summary>
        async Task<IRequestBase> IQtsHttpFileStation.DownloadFileAsync(FileEntry downloadFileEntry, string strToFilePath, long lOffset, Object objExtData, AsyncResponseCallback pfHttpFSCallback)
        {
            APIResult apiResult = APIResult.Failure;
            // check login state first
            if (!this.HasLogin)
            {
                return null;
            }

            String strDownloadFileFilePath = downloadFileEntry.FilePath;
            String strDownloadFileFileName = downloadFileEntry.FileName;            
            ulong lDownloadFileFileSize = (ulong)downloadFileEntry.FileSize;

            // prepare RequestCTX and FSRequest
            RequestCTX requestCTX = new RequestCTX();
            // bAsync true goes with the response callback set below, while the progress callback
            // is left null.
            requestCTX.bAsync = true;
            requestCTX.lOperation = QTSHTTPOperationFS.DownloadFile;
            requestCTX.lPortNum = ServerInfo.PortNumber;
            requestCTX.strHostName = ServerInfo.HostName;
            requestCTX.strUserName = ServerInfo.UserName;
            requestCTX.strPassword = ServerInfo.Password;
            requestCTX.bIsSecureConn = ServerInfo.IsSecureMode;
            requestCTX.strRequestAgentName = AgentName;
            requestCTX.nTimeOutMilliseconds = TimeOutMillSec;
            // This overload receives no cancellation source from the caller, so a new one is
            // created for each request.
            requestCTX.cancellationToken = new CancellationTokenSource();

            // Dictionary.Add throws on a duplicate key, so each parameter name must be added only
            // once; the remote folder and name come straight from the FileEntry, and the local
            // destination is passed as given.
            requestCTX.RequestParam = new Dictionary<String, String>();
            requestCTX.RequestParam.Add("sid", Sid);
            requestCTX.RequestParam.Add("downloadfilepath", strDownloadFileFilePath);
            requestCTX.RequestParam.Add("downloadfilename", strDownloadFileFileName);
            requestCTX.RequestParam.Add("destfilepathplusname", strToFilePath);

            requestCTX.RequestParam1 = new Dictionary<String, UInt64>();
            // The signed offset is cast to ulong in the default unchecked context, so a negative
            // value wraps, for example -1 becomes 18446744073709551615.
            requestCTX.RequestParam1.Add("downloadOffset", (ulong)lOffset);

            requestCTX.objExtData = objExtData;
            requestCTX.HttpFSSyncProgressCallback = null;
            requestCTX.HttpFSResponseCallback = pfHttpFSCallback;

            FSRequest fsRequest = new FSRequest(requestCTX);
            // FSRequestList is shared by every call on this instance, so additions and removals
            // are made only while holding LockingVar.
            lock (LockingVar)
            {
                FSRequestList.Add(fsRequest);
            }

            // Only the APIResult decides what is returned; exceptions thrown by Send are not
            // caught in this method.
            apiResult = await fsRequest.Send();

            if (apiResult == APIResult.Success)
            {
                return fsRequest;
            }
            else
                return null;
        }

        /// <summary>
        /// Throws QNnotAuthorizationException when not logged in; returns the stream from
        /// ResponseDownloadStream when Send reports Success, and null when Send returns any other
        /// result without throwing.
        /// </summary>
        async Task<Stream> IQtsHttpFileStation.DownloadFile(FileEntry downloadFileEntry, string strToFilePath, long lOffset, Object objExtData, SyncProgressCallback pfHttpFSCallback, CancellationTokenSource reqCancellation)
        {
            APIResult apiResult = APIResult.Failure;
            // check login state first
            if (!this.HasLogin)
                throw new QnException.QNnotAuthorizationException();

            String strDownloadFileFilePath = downloadFileEntry.FilePath;
            String strDownloadFileFileName = downloadFileEntry.FileName;
            Stream response = null;

            // prepare RequestCTX and FSRequest
            RequestCTX requestCTX = new RequestCTX();
            // bAsync false pairs with the progress callback set below and a null response
            // callback.
            requestCTX.bAsync = false;
            requestCTX.lOperation = QTSHTTPOperationFS.DownloadFile;
            requestCTX.lPortNum = ServerInfo.PortNumber;
            requestCTX.strHostName = ServerInfo.HostName;
            requestCTX.strUserName = ServerInfo.UserName;
            requestCTX.strPassword = ServerInfo.Password;
            requestCTX.bIsSecureConn = ServerInfo.IsSecureMode;
            requestCTX.strRequestAgentName = AgentName;
            requestCTX.nTimeOutMilliseconds = TimeOutMillSec;
            // The caller's token source is stored unchanged, which lets the caller cancel this
            // download.
            requestCTX.cancellationToken = reqCancellation;

            requestCTX.RequestParam = new Dictionary<String, String>();
            requestCTX.RequestParam.Add("sid", Sid);
            requestCTX.RequestParam.Add("downloadfilepath", strDownloadFileFilePath);
            requestCTX.RequestParam.Add("downloadfilename", strDownloadFileFileName);
            requestCTX.RequestParam.Add("destfilepathplusname", strToFilePath);
           
            requestCTX.RequestParam1 = new Dictionary<String, UInt64>();
            requestCTX.RequestParam1.Add("downloadOffset", (ulong)lOffset);

            requestCTX.objExtData = objExtData;
            requestCTX.HttpFSSyncProgressCallback = pfHttpFSCallback;
            requestCTX.HttpFSResponseCallback = null;

            FSRequest fsRequest = new FSRequest(requestCTX);
            lock (LockingVar)
            {
                FSRequestList.Add(fsRequest);
            }

            // The try block exists so that the finally block removes the request from
            // FSRequestList whether Send succeeds, fails or throws.
            try
            {
                apiResult = await fsRequest.Send();

                if (apiResult == APIResult.Success)
                {
                    response = fsRequest.ResponseDownloadStream();
                }
            }
            catch (Exception ex)
            {
                if (ex.InnerException != null)
                {
                    // Only the inner exception is inspected, and the match is a plain substring
                    // search on its message text, so the translation happens only when that
                    // message contains the resource key for invalid control characters in a
                    // header.
                    if (ex.InnerException.Message.IndexOf("net_WebHeaderInvalidControlChars") != -1)
                    {
                        throw new QnException.QNunsupportFileNameFormatException();
                    }
                    else
                    {
                        // Any other failure propagates as the same exception object.
                        throw ex;
                    }
                }
                else
                {
                    throw ex;
                }
            }
            finally
            {
                // The list is scanned under the lock for this exact reference; the loop breaks
                // right after Remove, because changing a List during foreach would throw on the
                // next iteration.
                if (fsRequest != null)
                {
                    lock (LockingVar)
                    {
                        foreach (FSRequest rd in FSRequestList)
                        {
                            if (rd == fsRequest)
                            {
                                FSRequestList.Remove(rd);
                                fsRequest = null;
                                break;
                            }
                        }
                    }
                }
            }
            // Null here means Send returned a non-Success result without throwing.
            return response;
        }

        /// <summary>
        /// Works like DownloadFileAsync, but the remote folder and file name are taken from a
        /// single full path string instead of a FileEntry.
        /// </summary>
        async Task<IRequestBase> IQtsHttpFileStation.DownloadFileByPathAsync(String strDownloadFileFullPath, String strToFilePath, long lOffset, Object objExtData, AsyncResponseCallback pfHttpFSCallback)
        {
            APIResult apiResult = APIResult.Failure;

            // check login state first
            if (!this.HasLogin)
            {
                return null;
            }

            // For "/Public/docs/a.txt" the last "/" is at index 12, giving folder "/Public/docs"
            // and, with length 18 - 12 - 1 = 5, name "a.txt"; "/a.txt" gives an empty folder, and
            // a path with no "/" makes LastIndexOf return -1, so Substring(0, -1) throws
            // ArgumentOutOfRangeException.
            int nLastIndex = strDownloadFileFullPath.LastIndexOf("/");
            // fodler path
            String strDownloadFolderPath = strDownloadFileFullPath.Substring(0, nLastIndex);
            // file name
            String strDownloadFileName = strDownloadFileFullPath.Substring(nLastIndex + 1, strDownloadFileFullPath.Length - strDownloadFolderPath.Length - 1);

            // prepare RequestCTX and FSRequest
            RequestCTX requestCTX = new RequestCTX();
            requestCTX.bAsync = true;
            requestCTX.lOperation = QTSHTTPOperationFS.DownloadFile;
            requestCTX.lPortNum = ServerInfo.PortNumber;
            requestCTX.strHostName = ServerInfo.HostName;
            requestCTX.strUserName = ServerInfo.UserName;
            requestCTX.strPassword = ServerInfo.Password;
            requestCTX.bIsSecureConn = ServerInfo.IsSecureMode;
            requestCTX.strRequestAgentName = AgentName;
            requestCTX.nTimeOutMilliseconds = TimeOutMillSec;
            // As in DownloadFileAsync, each request gets its own new cancellation source.
            requestCTX.cancellationToken = new CancellationTokenSource();

            requestCTX.RequestParam = new Dictionary<String, String>();
            requestCTX.RequestParam.Add("sid", Sid);
            // The split folder and name fill the same two parameters that DownloadFileAsync fills
            // from FileEntry, so the request sent is built the same way.
            requestCTX.RequestParam.Add("downloadfilepath", strDownloadFolderPath);
            requestCTX.RequestParam.Add("downloadfilename", strDownloadFileName);
            requestCTX.RequestParam.Add("destfilepathplusname", strToFilePath);

            requestCTX.RequestParam1 = new Dictionary<String, UInt64>();
            requestCTX.RequestParam1.Add("downloadOffset", (ulong)lOffset);

            requestCTX.objExtData = objExtData;
            requestCTX.HttpFSSyncProgressCallback = null;
            requestCTX.HttpFSResponseCallback = pfHttpFSCallback;

            FSRequest fsRequest = new FSRequest(requestCTX);
            lock (LockingVar)
            {
                FSRequestList.Add(fsRequest);
            }

            apiResult = await fsRequest.Send();

            if (apiResult == APIResult.Success)
            {
                return fsRequest;
            }
            else
                return null;
        }

        /// <summary>
        /// Synchronous counterpart of DownloadFileByPathAsync; it returns a stream or null, throws
        /// QNnotAuthorizationException when not logged in, and translates errors the same way
        /// DownloadFile does.
        /// </summary>
        async Task<Stream> IQtsHttpFileStation.DownloadFileByPath(String strDownloadFileFullPath, String strToFilePath, long lOffset, Object objExtData, SyncProgressCallback pfHttpFSCallback, CancellationTokenSource reqCancellation)
        {
            APIResult apiResult = APIResult.Failure;

            // check login state first
            if (!this.HasLogin)
                throw new QnException.QNnotAuthorizationException();
            
            // The same split as in DownloadFileByPathAsync: the text before the last "/" is the
            // folder and the text after it is the name, and a path without "/" throws.
            int nLastIndex = strDownloadFileFullPath.LastIndexOf("/");
            // folder path
            String strDownloadFolderPath = strDownloadFileFullPath.Substring(0, nLastIndex);
            // file name
            String strDownloadFileName = strDownloadFileFullPath.Substring(nLastIndex + 1, strDownloadFileFullPath.Length - strDownloadFolderPath.Length - 1);
            Stream response = null;

            // prepare RequestCTX and FSRequest
            RequestCTX requestCTX = new RequestCTX();
            requestCTX.bAsync = false;
            requestCTX.lOperation = QTSHTTPOperationFS.DownloadFile;
            requestCTX.lPortNum = ServerInfo.PortNumber;
            requestCTX.strHostName = ServerInfo.HostName;
            requestCTX.strUserName = ServerInfo.UserName;
            requestCTX.strPassword = ServerInfo.Password;
            requestCTX.bIsSecureConn = ServerInfo.IsSecureMode;
            requestCTX.strRequestAgentName = AgentName;
            requestCTX.nTimeOutMilliseconds = TimeOutMillSec;
            // The caller's token source is used, so cancellation is under the caller's control.
            requestCTX.cancellationToken = reqCancellation;

            requestCTX.RequestParam = new Dictionary<String, String>();
            requestCTX.RequestParam.Add("sid", Sid);
            requestCTX.RequestParam.Add("downloadfilepath", strDownloadFolderPath);
            requestCTX.RequestParam.Add("downloadfilename", strDownloadFileName);
            requestCTX.RequestParam.Add("destfilepathplusname", strToFilePath);

            requestCTX.RequestParam1 = new Dictionary<String, UInt64>();
            requestCTX.RequestParam1.Add("downloadOffset", (ulong)lOffset);

            requestCTX.objExtData = objExtData;
            requestCTX.HttpFSSyncProgressCallback = pfHttpFSCallback;
            requestCTX.HttpFSResponseCallback = null;

            FSRequest fsRequest = new FSRequest(requestCTX);
            lock (LockingVar)
            {
                FSRequestList.Add(fsRequest);
            }

            // The finally block below removes this request from FSRequestList on every exit path.
            try
            {
                apiResult = await fsRequest.Send();

                if (apiResult == APIResult.Success)
                {
                    response = fsRequest.ResponseDownloadStream();
                }
            }
            catch (Exception ex)
            {
                if (ex.InnerException != null)
                {
                    // Header errors caused by control characters are reported as an unsupported
                    // file name format; everything else is rethrown.
                    if (ex.InnerException.Message.IndexOf("net_WebHeaderInvalidControlChars") != -1)
                    {
                        throw new QnException.QNunsupportFileNameFormatException();
                    }
                    else
                    {
                        throw ex;
                    }
                }
                else
                {
                    throw ex;
                }
            }
            finally
            {
                if (fsRequest != null)
                {
                    lock (LockingVar)
                    {
                        foreach (FSRequest rd in FSRequestList)
                        {
                            if (rd == fsRequest)
                            {
                                FSRequestList.Remove(rd);
                                fsRequest = null;
                                break;
                            }
                        }
                    }
                }
            }
            return response;
        }

        /// <summary>
        /// Throws QNnotAuthorizationException when not logged in; returns the ShareLink built by
        /// ResponseShareLink on Success, and null for any other result.
        /// </summary>
        async Task<ShareLink> IQtsHttpFileStation.CreateShareLink(ShareLinkInfo ShareLinkInfo, CancellationTokenSource reqCancellation)
        {
            ShareLink response = null;
            APIResult apiResult = APIResult.Failure;

            // check login state first
            if (!this.HasLogin)
                throw new QnException.QNnotAuthorizationException();

            // prepare RequestCTX and FSRequest
            RequestCTX requestCTX = new RequestCTX();
            requestCTX.bAsync = false;
            requestCTX.lOperation = QTSHTTPOperationFS.CreateShareLink;
            requestCTX.lPortNum = ServerInfo.PortNumber;
            requestCTX.strHostName = ServerInfo.HostName;
            requestCTX.strUserName = ServerInfo.UserName;
            requestCTX.strPassword = ServerInfo.Password;
            requestCTX.bIsSecureConn = ServerInfo.IsSecureMode;
            requestCTX.strRequestAgentName = AgentName;
            requestCTX.nTimeOutMilliseconds = TimeOutMillSec;
            requestCTX.cancellationToken = reqCancellation;

            requestCTX.RequestParam = new Dictionary<String, String>();
            requestCTX.RequestParam.Add("sid", Sid);
            requestCTX.RequestParam.Add("hostname", ServerInfo.HostName);
            // Split at the last "/" of ShareFilePath, so "/Public/a.txt" gives filepath "/Public"
            // and filename "a.txt"; a value without "/" makes Substring(0, -1) throw.
            requestCTX.RequestParam.Add("filepath", ShareLinkInfo.ShareFilePath.Substring(0, ShareLinkInfo.ShareFilePath.LastIndexOf("/")));
            requestCTX.RequestParam.Add("filename", ShareLinkInfo.ShareFilePath.Substring(ShareLinkInfo.ShareFilePath.LastIndexOf("/") + 1));

            /// add path paramter
            // raw json format "[\"" + strPath + "\"]"
            StringBuilder strRequestParameters = new StringBuilder();
            // The path parameter is a JSON-style array of URL-encoded entries split on ';', so
            // "/A/x;/B/y" becomes ["%2FA%2Fx", "%2FB%2Fy"]; the ", " separator is written only
            // when another entry follows.
            strRequestParameters.Append("[");
            uint idx = 0;
            foreach (var path in ShareLinkInfo.ShareFilePath.Split(';'))
            {
                strRequestParameters.Append("\"");
                strRequestParameters.Append(System.Net.WebUtility.UrlEncode(path));
                strRequestParameters.Append("\"");
                // Split is evaluated again on each pass, but its count stays the same for the
                // whole loop.
                if ((idx + 1) < ShareLinkInfo.ShareFilePath.Split(';').Length)
                {
                    strRequestParameters.Append(", ");
                }
                idx++;
            }
            strRequestParameters.Append("]");
            requestCTX.RequestParam.Add("path", strRequestParameters.ToString()); // request parameter for share link

            requestCTX.RequestParam1 = new Dictionary<String, UInt64>();
            // The SSL choice is sent as the number 1 for secure mode and 0 otherwise.
            requestCTX.RequestParam1.Add("useSSL", (ulong)(ShareLinkInfo.IsSecureMode ? 1 : 0));
            // The password parameter is added only when a non-empty password is set, so empty and
            // null both create a link without one.
            if (!String.IsNullOrEmpty(ShareLinkInfo.Password))
            {
                requestCTX.RequestParam.Add("password", ShareLinkInfo.Password);
            }
            // A DateTime string exactly equal to "0" selects the forever duration type, and any
            // other string selects the specified-time type; the string itself is sent as datetime
            // in both cases.
            requestCTX.RequestParam1.Add("validdurationtype", ShareLinkInfo.DateTime.CompareTo("0") == 0 ? QtsHttp.FileStation.WebFileManDataStructure.DsGetShareLink.WFM_VALID_DURATION_FOREVER_TYPE : QtsHttp.FileStation.WebFileManDataStructure.DsGetShareLink.WFM_VALID_DURATION_SPECIFIED_TIME_TYPE);
            requestCTX.RequestParam.Add("datetime", ShareLinkInfo.DateTime);
            // The download and network types are fixed constants from DsGetShareLink and are not
            // taken from ShareLinkInfo.
            requestCTX.RequestParam1.Add("downloadtype", QtsHttp.FileStation.WebFileManDataStructure.DsGetShareLink.WFM_CREATE_DOWNLOAD_TYPE);
            requestCTX.RequestParam1.Add("networktype", QtsHttp.FileStation.WebFileManDataStructure.DsGetShareLink.WFM_INTERNET_NETWORK_TYPE);

            FSRequest fsRequest = new FSRequest(requestCTX);
            // The request is registered like the download requests, and the finally block below
            // removes it again.
            lock (LockingVar)
            {
                FSRequestList.Add(fsRequest);
            }
            
            try
            {
                apiResult = await fsRequest.Send();

                if (apiResult == APIResult.Success)
                {
                    // The link is read from the completed request only after Send reports Success.
                    response = fsRequest.ResponseShareLink();
                }
            }
            catch (Exception ex)
            {
                if (ex.InnerException != null)
                {
                    // The same inner-message check as in the download methods maps
                    // control-character header errors to QNunsupportFileNameFormatException.
                    if (ex.InnerException.Message.IndexOf("net_WebHeaderInvalidControlChars") != -1)
                    {
                        throw new QnException.QNunsupportFileNameFormatException();
                    }
                    else
                    {
                        throw ex;
                    }
                }
                else
                {
                    throw ex;
                }
            }
            finally
            {
                // The request is removed under LockingVar with the same scan-and-break pattern,
                // whether Send succeeded or threw.
                if (fsRequest != null)
                {
                    lock (LockingVar)
                    {
                        foreach (FSRequest rd in FSRequestList)
                        {
                            if (rd == fsRequest)
                            {
                                FSRequestList.Remove(rd);
                                fsRequest = null;
                                break;
                            }
                        }
                    }
                }
            }
            return response;
        }

        #endregion

    }
}
