/*
 * Runs one File Station operation, chosen by lOperation, and turns its outcome into two codes.
 * m_ResultCode says whether the request got through, and response_code holds the NAS's answer,
 * which TryGetResponseContent hands out. PerformEntireRequestAsync turns the transport's async
 * mode off while the operation's own method runs and restores it afterwards. In async mode it then
 * passes the result to HttpFSResponseCallback. The file also builds the File Station login URL and
 * form data from the connection settings, and fetches the firmware version; that request's async
 * wrapper always reports through the callback.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Serialization;
using QtsHttp.Comm;
using QtsHttp.FileStaion;
using QtsHttp.FileStation.RequestBase;
using QtsHttp.FileStation.WebFileManCGI;
using QtsHttp.FileStation.XmlResponse;
using QtsHttp.FileStationNasSystem.RequestCTX;
using QtsHttp.FileStationNasSystem.ResponseExecute;

namespace QtsHttp.FileStation.Request
{
    /// <summary>
    /// The request engine of the WebFileMan* requests: it performs the current operation through the
    /// method that sends its CGI request, and keeps the result codes the WebFileMan* requests read
    /// </summary>
    public partial class FSRequest : FSRequestBase
    {
        /// <summary>
        /// The transport's result of the last request
        /// </summary>
        private int m_ResultCode = ResultCode.Result_Success;

        /// <summary>
        /// The NAS's answer code of the last request
        /// </summary>
        private int response_code = ResultCode.Result_Success;

        /// <summary>
        /// The requests this request was started for
        /// </summary>
        private readonly List<RequestCTX> Actions = new List<RequestCTX>();

        /// <summary>
        /// The session id the caller hands in
        /// </summary>
        private string SessionId
        {
            // Falls back to FSSid when the caller put no sid into RequestParam.
            get { return RequestParam.ContainsKey("sid") ? RequestParam["sid"] : FSSid; }
        }

        /// <summary>
        /// This property and the one above are empty strings, not null, when the caller left the
        /// key out.
        /// </summary>
        private string DownloadFileName
        {
            get { return RequestParam.ContainsKey("downloadfilename") ? RequestParam["downloadfilename"] : string.Empty; }
        }

        private string VirtualPath
        {
            get { return RequestParam.ContainsKey("downloadfilepath") ? RequestParam["downloadfilepath"] : string.Empty; }
        }

        private string DownloadPath { get; set; }

        private bool IsThisFileUnderThisFolder(string strFilePath, string strFolderPath)
        {
            // The trailing slash is cut and put back, so a sibling whose name only starts the same
            // does not match. Folder "/a/" or "/a" gives the prefix "/a/", so "/a/b" is under it
            // and "/ab" is not. Folder "/" gives the prefix "/", which every absolute path starts
            // with.
            return strFilePath == strFolderPath || strFilePath.StartsWith(strFolderPath.TrimEnd('/') + "/");
        }

        /// <summary>
        /// Performs the entire request of the current operation; an async request reports its result through the callback
        /// </summary>
        /// <returns>true when the request reached the NAS</returns>
        private async Task<bool> PerformEntireRequestAsync()
        {
            // the request reads the answer itself, the callback is called here
            QtsWebSocket.IsAsync = false;
            // Stays true unless an exception ends the operation in async mode.
            bool bReached = true;
            try
            {
                // Each case awaits the method that sends that operation's request, and those
                // methods set OperationResult themselves. GetFileListCount and GetFileList share
                // one method. An operation not listed is rejected as FailureParameterInvalid
                // without sending anything.
                switch (lOperation)
                {
                    case QTSHTTPOperationFS.GstShareFolderList:
                        await GetShareFolderList();
                        break;
                    case QTSHTTPOperationFS.GetFileListCount:
                    case QTSHTTPOperationFS.GetFileList:
                        await RequestFileList();
                        break;
                    case QTSHTTPOperationFS.GetFileStatus:
                        await RequestFileStatus();
                        break;
                    case QTSHTTPOperationFS.Search:
                        await RequestSearchFile();
                        break;
                    case QTSHTTPOperationFS.CreateFolder:
                        await CreateFolderAsync();
                        break;
                    case QTSHTTPOperationFS.Delete:
                        await DeleteFileAsync();
                        break;
                    case QTSHTTPOperationFS.Copy:
                        await RequestCopyFile();
                        break;
                    case QTSHTTPOperationFS.Move:
                        await HttpFSMoveAsyncRequest();
                        break;
                    case QTSHTTPOperationFS.CreateShareLink:
                        await RequestCreateShareLink(null);
                        break;
                    case QTSHTTPOperationFS.GetShareLinkList:
                        await getShareLinkListAsync();
                        break;
                    case QTSHTTPOperationFS.DeleteShareLink:
                        await LocalDeleteShareLinkAsync();
                        break;
                    case QTSHTTPOperationFS.UploadFile:
                        await LocalUploadFileSyncAsync();
                        break;
                    case QTSHTTPOperationFS.DownloadFile:
                        await SendRequestToDownload();
                        break;
                    case QTSHTTPOperationFS.Rename:
                        await SendRenameFileRequest();
                        break;
                    default:
                        OperationResult = APIResult.FailureParameterInvalid;
                        break;
                }
            }
            catch (Exception) when (IsAsync)
            {
                // An exception is caught here only in async mode; a synchronous caller gets it
                // thrown, and the finally block still restores the transport's mode. A requested
                // cancellation turns the exception into SuccessAbort rather than Failure.
                OperationResult = FSCancellation.IsCancellationRequested ? APIResult.SuccessAbort : APIResult.Failure;
                bReached = false;
            }
            finally
            {
                // Puts back the mode the caller chose, which was overridden above while the
                // operation ran.
                QtsWebSocket.IsAsync = IsAsync;
            }

            // Only a timeout, an abort or an exception counts as a transport failure; a refusal by
            // the NAS does not. For example, FailureFileExist gives m_ResultCode 0
            // (Result_Success) and response_code 12 (Result_FileAlreadyExist), and the method
            // returns true. FailureNetworkTimeout gives 2 for both codes and returns false.
            m_ResultCode = OperationResult == APIResult.FailureNetworkTimeout ? ResultCode.Result_Timeout
                         : OperationResult == APIResult.SuccessAbort || false == bReached ? ResultCode.Result_Failure
                         : ResultCode.Result_Success;
            response_code = ResultCode.FromAPIResult(OperationResult);

            // A synchronous caller reads the outcome from the return value and the two codes
            // instead.
            if (IsAsync && HttpFSResponseCallback != null)
            {
                ResponseCTX responseCTX = new ResponseCTX();
                responseCTX.lResult = OperationResult;
                responseCTX.lpData = ExtData;
                responseCTX.fsRequest = this;
                HttpFSResponseCallback(responseCTX);
            }
            return m_ResultCode == ResultCode.Result_Success;
        }

        /// <summary>
        /// Reads a status of the NAS's answer to this request, e.g. "Deletename[0].Deletestatus"; a request carries
        /// one item, so every status is the answer code of the request (ResultCode.Result_Success is 0)
        /// </summary>
        public bool TryGetResponseContent(string strKey, out uint nValue)
        {
            // The key is only checked for being non-empty and selects nothing. An empty or null
            // key returns false, while nValue still holds the code.
            nValue = (uint)response_code;
            return !string.IsNullOrEmpty(strKey);
        }

        /// <summary>
        /// The File Station login of this request's user, to check whether its session still stands
        /// </summary>
        internal string LoginStatusUrl()
        {
            HttpRequestWebFileManCGI webFileCgi = new HttpRequestWebFileManCGI();
            // HOSTNAME_PORT is filled with the scheme chosen by IsSecureConn, the host and the
            // port, and the result goes into the login URL template.
            string strHostNamePort = string.Format(webFileCgi.HOSTNAME_PORT, this.IsSecureConn ? "https://" : "http://", this.HostName, this.PortNum);
            return string.Format(webFileCgi.POST_WEBFILEMANLOGIN, strHostNamePort);
        }

        internal string LoginStatusData()
        {
            // The user name is URL-escaped and the password Base64-encoded before both go into the
            // form template; a null name or password is sent as an empty one.
            return string.Format(new HttpRequestWebFileManCGI().WEB_FILE_AUTH_DATA, Uri.EscapeDataString(this.UserName ?? string.Empty), EncodingBase64.Base64.EncodeTo64(this.Password ?? string.Empty));
        }

        /// <summary>
        /// This function implement the get firmware version request
        /// </summary>
        private async void WebFileManGetFirmwareVersionAsync()
        {
            // Any exception from the request, including the one thrown for a missing version, ends
            // up here as Failure, or as SuccessAbort once cancellation was requested.
            try
            {
                await this.WebFileManGetFirmwareVersion();
            }
            catch (Exception)
            {
                OperationResult = FSCancellation.IsCancellationRequested ? APIResult.SuccessAbort : APIResult.Failure;
            }
            // The callback is reached on every path, with the OperationResult set above.
            ResponseCTX responseCTX = new ResponseCTX();
            responseCTX.lResult = OperationResult;
            responseCTX.lpData = ExtData;
            responseCTX.fsRequest = this;
            HttpFSResponseCallback(responseCTX);
        }

        private async Task WebFileManGetFirmwareVersion()
        {
            HttpRequestWebFileManCGI webFileCgi = new HttpRequestWebFileManCGI();
            string strHostNamePort = string.Format(webFileCgi.HOSTNAME_PORT, this.IsSecureConn ? "https://" : "http://", this.HostName, this.PortNum);
            string strURL = string.Format(webFileCgi.GET_FIRMWARE_VERSION, strHostNamePort);

            // OperationResult is copied from the transport right after the call. On anything but
            // Success the method returns without reading the body and leaves FirmwareVersion as it
            // was.
            Stream response = await this.QtsWebSocket.SendHttpRequestAsync("GET", strURL, "");
            this.OperationResult = this.QtsWebSocket.RequestOperation;
            if (this.OperationResult != APIResult.Success)
                return;

            // The body is read as XML, and the stream is disposed once it has been read.
            XmlSerializer serializer = new XmlSerializer(typeof(GetFirmewareVerionResponse));
            GetFirmewareVerionResponse firmwareResponse;
            using (response)
            {
                firmwareResponse = (GetFirmewareVerionResponse)serializer.Deserialize(response);
            }
            // An answer without a firmware element, or with an empty version, is recorded as
            // Failure and thrown, so the wrapper's catch reports it.
            if (firmwareResponse.firmware == null || string.IsNullOrEmpty(firmwareResponse.firmware.version))
            {
                this.OperationResult = APIResult.Failure;
                throw new QtsHttp.Comm.QnException.QNAPIResultFailException();
            }
            this.FirmwareVersion = firmwareResponse.firmware.version;
        }
    }
}
