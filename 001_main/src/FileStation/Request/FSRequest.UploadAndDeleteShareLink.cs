using QnException = QtsHttp.Comm.QnException;
using QtsHttp.Comm;
using QtsHttp.Common.Logger;
using QtsHttp.FileStaion;
using QtsHttp.FileStation.JsonResponse;
using QtsHttp.FileStation.WebFileManCGI;
using QtsHttp.FileStation.WebFileManDataStructure;
using QtsHttp.Json.Parser;
using QtsHttp.TransBridge;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace QtsHttp.FileStation.Request
{
    using System = global::System;
    /// <summary>
    /// FileStation Request class
    /// </summary>
    public partial class FSRequest : FileStation.RequestBase.FSRequestBase
    {
        /// <summary>
        /// Delete Share link
        /// </summary>
        /// <returns></returns>
        async protected System.Threading.Tasks.Task LocalDeleteShareLinkAsync()
        {
            // Reset first so a value left over from an earlier request on this object is not seen;
            // the transport outcome overwrites it after the send.
            OperationResult = APIResult.Success;
            string strURL = string.Empty;
            string strHostName = string.Empty;
            string strResponse = string.Empty;
            string strAuth  = string.Empty;
            string strFileName = string.Empty;
            string strShareLink = string.Empty;
            string data = string.Empty;

            // A missing key leaves the value as an empty string with no error, so an absent sid is
            // formatted into the URL as nothing.
            if (RequestParam.ContainsKey(RequestCommand.sid.ToString())) strAuth = RequestParam[RequestCommand.sid.ToString()];
            if (RequestParam.ContainsKey(RequestCommand.filename.ToString())) strFileName = RequestParam[RequestCommand.filename.ToString()];
            if (RequestParam.ContainsKey(RequestCommand.sharelink.ToString())) strShareLink = RequestParam[RequestCommand.sharelink.ToString()];

            HttpRequestWebFileManCGI fileManCgi = new HttpRequestWebFileManCGI();
            // The two branches differ only in the scheme; both build the host from HOSTNAME_PORT
            // with HostName and PortNum, then pass host, CGI path and sid to
            // POST_DELETE_SHARE_LIST.
            if (IsSecureConn)
            {
                strHostName = fileManCgi.HOSTNAME_PORT;
                strHostName = string.Format(strHostName, "https://", HostName, PortNum);

                strURL = fileManCgi.POST_DELETE_SHARE_LIST;
                strURL = string.Format(strURL, strHostName, fileManCgi.FS_REQUEST_CGI, strAuth);
            }
            else
            {
                strHostName = fileManCgi.HOSTNAME_PORT;
                strHostName = string.Format(strHostName, "http://", HostName, PortNum);

                strURL = fileManCgi.POST_DELETE_SHARE_LIST;
                strURL = string.Format(strURL, strHostName, fileManCgi.FS_REQUEST_CGI, strAuth);
            }

            // The share link and file name go into the POST body, not the URL, and are formatted
            // in without the escaping that the upload and download paths get.
            data = fileManCgi.DELETE_SHARE_DATA;
            data = string.Format(data, strShareLink, strFileName);

            // Appends a new GUID in "N" format (32 hex digits, no hyphens) after an ampersand, so
            // every request URL is unique.
            strURL = strURL + "&" + System.Guid.NewGuid().ToString("N");
            Stream returenResponse = await QtsWebSocket.SendHttpRequestAsync("POST", strURL, data);

            // The transport reports its outcome through RequestOperation rather than an exception;
            // on timeout, abort or failure the method returns with that value in OperationResult
            // and leaves the response unread.
            OperationResult = QtsWebSocket.RequestOperation;
            if ((OperationResult == APIResult.FailureNetworkTimeout) || (OperationResult == APIResult.SuccessAbort) || (OperationResult == APIResult.Failure))
            {
                return;
            }

            using (StreamReader strReader = new StreamReader(returenResponse, Encoding.UTF8))
            {
                strResponse = await strReader.ReadToEndAsync();
            }

            DelShareLinkResponse deleteLinkResponse = Json.Parser.JsonParser.Deserialize<DelShareLinkResponse>(strResponse);
            // A body that fails to deserialize, or whose status is not Q_OK, raises an exception
            // while OperationResult still holds the transport outcome.
            if (deleteLinkResponse == null || deleteLinkResponse.status != QTypeDef.Q_OK)
            {
                throw new QnException.QNAPIResultFailException();
            }

            OperationResult = APIResult.Success;
        }

        /// <summary>
        /// Because this is async void, callers cannot await it or catch its exceptions; they learn
        /// the result only through HttpFSResponseCallback, which the delegate below calls exactly
        /// once in each branch.
        /// </summary>
        async protected void LocalUploadFileAsync()
        {
            OperationResult = APIResult.Success;
            string strURL = string.Empty;
            string strHostName = string.Empty;
            string strResponse = string.Empty;
            string strAuth = string.Empty;
            string destinationPath = string.Empty;
            string destinationFileName = string.Empty;
            string srcFilePath = string.Empty;

            // A single context object is captured by the response delegate and filled in by
            // whichever branch runs.
            ResponseCTX responseCTX = new ResponseCTX();

            if (RequestParam.ContainsKey(RequestCommand.sid.ToString())) strAuth = RequestParam[RequestCommand.sid.ToString()];
            if (RequestParam.ContainsKey(RequestCommand.destpath.ToString())) destinationPath = RequestParam[RequestCommand.destpath.ToString()];
            if (RequestParam.ContainsKey(RequestCommand.destfilename.ToString())) destinationFileName = RequestParam[RequestCommand.destfilename.ToString()];
            if (RequestParam.ContainsKey("uploadfilepath")) srcFilePath = RequestParam["uploadfilepath"];
            ulong nOverwriteFlag = 0;
            // The overwrite flag is read as a ulong from RequestParam1, defaults to 0 when absent,
            // and is formatted into the URL as a decimal number.
            if (RequestParam1.ContainsKey(RequestCommand.overwrite.ToString())) nOverwriteFlag = RequestParam1[RequestCommand.overwrite.ToString()];

            HttpRequestWebFileManCGI fileManCgi = new HttpRequestWebFileManCGI();
            // Only the destination path is escaped, including its slashes: "/Public/My Docs"
            // becomes "%2FPublic%2FMy%20Docs". The file name is passed to the upload call
            // separately.
            destinationPath = Uri.EscapeDataString(destinationPath);
            if (IsSecureConn)
            {
                strHostName = fileManCgi.HOSTNAME_PORT;
                strHostName = string.Format(strHostName, "https://", HostName, PortNum);

                strURL = fileManCgi.POST_UPLOAD_FILE;
                strURL = string.Format(strURL, strHostName, fileManCgi.FS_REQUEST_CGI, strAuth, destinationPath, nOverwriteFlag);
            }
            else
            {
                strHostName = fileManCgi.HOSTNAME_PORT;
                strHostName = string.Format(strHostName, "http://", HostName, PortNum);

                strURL = fileManCgi.POST_UPLOAD_FILE;
                strURL = string.Format(strURL, strHostName, fileManCgi.FS_REQUEST_CGI, strAuth, destinationPath, nOverwriteFlag);
            }

            {                
                string responseValue = string.Empty;

                // The length is captured before sending so that the success callback can report
                // total bytes; reading Length requires a stream that supports it.
                long fileStreamSize = UploadStream.Length;
                // The 0 argument and the delegate are passed to the transport, and the delegate
                // receives the response stream when the server answers.
                await QtsWebSocket.SendHttpRequestForUploadAsync("POST", strURL, UploadStream, destinationFileName, 0, async delegate (object sender, Stream returenResponse)
                {
                    OperationResult = QtsWebSocket.RequestOperation;
                    // Same transport check as the awaited methods, but here a failure is reported
                    // with progress 0 instead of by returning.
                    if ((OperationResult == APIResult.FailureNetworkTimeout) || (OperationResult == APIResult.SuccessAbort) || (OperationResult == APIResult.Failure))
                    {
                        responseCTX.lResult = this.OperationResult;
                        responseCTX.eAPIType = FileStaion.APIType.UploadFile;
                        responseCTX.lpData = ExtData;
                        responseCTX.fsRequest = this;
                        responseCTX.nProgress = 0;
                        HttpFSResponseCallback(responseCTX);
                    }
                    else {
                        using (StreamReader strReader = new StreamReader(returenResponse, Encoding.UTF8))
                        {
                            responseValue = await strReader.ReadToEndAsync();
                        }
                        returenResponse.Dispose();

                        UploadFileResponse cgiUploadStructure = Json.Parser.JsonParser.Deserialize<UploadFileResponse>(responseValue);
                        if (cgiUploadStructure == null || cgiUploadStructure.status != QTypeDef.Q_OK)
                        {
                            // A CGI status of 4 maps to FailureFilePermissionDenied; any other
                            // non-OK status, or an unparsable body, maps to Failure.
                            if (cgiUploadStructure != null && cgiUploadStructure.status == 4) OperationResult = APIResult.FailureFilePermissionDenied;
                            else OperationResult = APIResult.Failure;

                            responseCTX.lResult = this.OperationResult;
                            responseCTX.eAPIType = FileStaion.APIType.UploadFile;
                            responseCTX.lpData = ExtData;
                            responseCTX.fsRequest = this;
                            responseCTX.nProgress = 0;
                            HttpFSResponseCallback(responseCTX);
                        }
                        else
                        {
                            OperationResult = APIResult.Success;
                            responseCTX.lResult = this.OperationResult;
                            responseCTX.eAPIType = FileStaion.APIType.UploadFile;
                            responseCTX.lpData = ExtData;
                            responseCTX.fsRequest = this;
                            // On success progress is set to 100 and the byte count is set to the
                            // length captured before sending; for example, a 1048576-byte stream
                            // reports 1048576.
                            responseCTX.nProgress = 100; // Upload OK
                            responseCTX.lTotalBytesTransferred = (long)fileStreamSize;
                            HttpFSResponseCallback(responseCTX);
                        }
                    }
                });                
            }
        }

        /// <summary>
        /// Upload File
        /// </summary>
        /// <returns></returns>
        async protected System.Threading.Tasks.Task LocalUploadFileSyncAsync()
        {
            // Builds the same upload URL as LocalUploadFileAsync, but awaits the response stream
            // directly and signals CGI errors by throwing.
            OperationResult = APIResult.Success;
            string strURL = string.Empty;
            string strHostName = string.Empty;
            string strResponse = string.Empty;
            string strAuth = string.Empty;
            string destinationPath = string.Empty;
            string destinationFileName = string.Empty;
            string srcFilePath = string.Empty;
            if (RequestParam.ContainsKey(RequestCommand.sid.ToString())) strAuth = RequestParam[RequestCommand.sid.ToString()];
            if (RequestParam.ContainsKey(RequestCommand.destpath.ToString())) destinationPath = RequestParam[RequestCommand.destpath.ToString()];
            if (RequestParam.ContainsKey(RequestCommand.destfilename.ToString())) destinationFileName = RequestParam[RequestCommand.destfilename.ToString()];
            if (RequestParam.ContainsKey("uploadfilepath")) srcFilePath = RequestParam["uploadfilepath"];
            ulong nOverwriteFlag = 0;
            if (RequestParam1.ContainsKey(RequestCommand.overwrite.ToString())) nOverwriteFlag = RequestParam1[RequestCommand.overwrite.ToString()];

            long fileStreamSize = UploadStream.Length;

            HttpRequestWebFileManCGI fileManCgi = new HttpRequestWebFileManCGI();
            // Escapes the whole path, slashes included, before it is formatted into
            // POST_UPLOAD_FILE.
            destinationPath = Uri.EscapeDataString(destinationPath);
            if (IsSecureConn)
            {
                strHostName = fileManCgi.HOSTNAME_PORT;
                strHostName = string.Format(strHostName, "https://", HostName,PortNum);

                strURL = fileManCgi.POST_UPLOAD_FILE;
                strURL = string.Format(strURL, strHostName, fileManCgi.FS_REQUEST_CGI, strAuth, destinationPath, nOverwriteFlag);
            }
            else
            {
                strHostName = fileManCgi.HOSTNAME_PORT;
                strHostName = string.Format(strHostName, "http://", HostName, PortNum);

                strURL = fileManCgi.POST_UPLOAD_FILE;
                strURL = string.Format(strURL, strHostName, fileManCgi.FS_REQUEST_CGI, strAuth, destinationPath, nOverwriteFlag);
            }

            // Without a delegate the response stream is returned from the await, so the status
            // checks below run in this method's own flow.
            Stream returenResponse = await QtsWebSocket.SendHttpRequestForUploadAsync("POST", strURL, UploadStream, destinationFileName, 0);

            OperationResult = QtsWebSocket.RequestOperation;
            if ((OperationResult == APIResult.FailureNetworkTimeout) || (OperationResult == APIResult.SuccessAbort) || (OperationResult == APIResult.Failure))
            {
                return;
            }

            string responseValue = string.Empty;
            using (StreamReader strReader = new StreamReader(returenResponse, Encoding.UTF8))
            {
                responseValue = await strReader.ReadToEndAsync();
            }
            returenResponse.Dispose();

            UploadFileResponse cgiUploadStructure = Json.Parser.JsonParser.Deserialize<UploadFileResponse>(responseValue);
            if (cgiUploadStructure == null || cgiUploadStructure.status != QTypeDef.Q_OK)
            {
                // Status 4 throws the permission-denied exception; every other failure, including
                // a null parse result, throws the general failure exception.
                if (cgiUploadStructure != null && cgiUploadStructure.status == 4) throw new QnException.QNfilePermissionDeniedException();
                throw new QnException.QNAPIResultFailException();
            }
            
            // Send message to indicate the operation is completed; the progress process dialog dismiss is required.
            HttpFSSyncProgressBytesCallback(this, fileStreamSize);
        }

        /// <summary>
        /// Download File
        /// </summary>
        /// <returns></returns>
        async protected void LocalDownloadFileAsync()
        {
            OperationResult = APIResult.Success;
            string srcFileName = string.Empty;
            string srcFilePath = string.Empty;
            string strHostName = string.Empty;
            string strURL = string.Empty;
            string strAuth = string.Empty;

            ResponseCTX _FSCB = new ResponseCTX();

            // Unlike the other methods, parameters are matched by the literal keys "sid",
            // "file_name" and "file_path" while iterating, and any other key is ignored.
            foreach (KeyValuePair<string, string> item in RequestParam)
            {
                switch (item.Key)
                {
                    case "sid":
                        strAuth = item.Value;
                        break;
                    case "file_name":
                        srcFileName = item.Value;
                        break;
                    case "file_path":
                        srcFilePath = item.Value;
                        break;
                    default:
                        break;
                }
            }

            // Path and name are escaped separately and then joined with a literal "/", so that
            // separator stays unescaped: "/Public" and "a b.txt" give "%2FPublic/a%20b.txt".
            srcFilePath = Uri.EscapeDataString(srcFilePath);
            srcFileName = Uri.EscapeDataString(srcFileName);

            HttpRequestWebFileManCGI fileManCgi = new HttpRequestWebFileManCGI();
            if (IsSecureConn)
            {
                strHostName = fileManCgi.HOSTNAME_PORT;
                strHostName = string.Format(strHostName, "https://", HostName, PortNum);

                strURL = fileManCgi.POST_DOWNLOAD_FILE;
                // POST_DOWNLOAD_FILE takes the host and CGI path joined into one argument, whereas
                // the upload and delete templates take them as separate arguments.
                strURL = string.Format(strURL, (strHostName) + fileManCgi.FS_REQUEST_CGI, strAuth, srcFilePath + "/" + srcFileName);
            }
            else
            {
                strHostName = fileManCgi.HOSTNAME_PORT;
                strHostName = string.Format(strHostName, "http://", HostName, PortNum);

                strURL = fileManCgi.POST_DOWNLOAD_FILE;
                strURL = string.Format(strURL, (strHostName) + fileManCgi.FS_REQUEST_CGI, strAuth, srcFilePath + "/" + srcFileName);
            }            

            // Sent as GET with an empty UTF-8 byte body and a fixed accept string; the outcome
            // comes back only through the delegate.
            await QtsWebSocket.SendHttpRequestForDownloadAsync("GET", strURL,System.Text.Encoding.UTF8.GetBytes("")," application / octet - stream,*/*"
                , async delegate (object sender, Stream returenResponse)
            {
                OperationResult = QtsWebSocket.RequestOperation;
                // Only the download path also treats FailureUnsupportFileNameFormat as a failure
                // that ends the request before the stream is used.
                if ((OperationResult == APIResult.FailureNetworkTimeout) || (OperationResult == APIResult.SuccessAbort) || (OperationResult == APIResult.Failure) || (OperationResult == APIResult.FailureUnsupportFileNameFormat))
                {
                    _FSCB.lResult = this.OperationResult;
                    _FSCB.eAPIType = FileStaion.APIType.DownloadFile;
                    _FSCB.lpData = ExtData;
                    _FSCB.fsRequest = this;
                    HttpFSResponseCallback(_FSCB);
                    return;
                }

                // The response stream is not read or disposed here; it is handed to the callback
                // receiver through DownloadStream.
                this.DownloadStream = returenResponse;

                // The success context carries the transport result in lResult and, unlike upload,
                // sets no progress or byte count.
                _FSCB.lResult = this.OperationResult;
                _FSCB.eAPIType = FileStaion.APIType.DownloadFile;
                _FSCB.lpData = ExtData;
                _FSCB.fsRequest = this;
                HttpFSResponseCallback(_FSCB);
            });            
        }        
    }
}
