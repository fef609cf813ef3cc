/*
 * Sends three kinds of GET request to the file-manager CGI and interprets the JSON status each one
 * returns. Each method reads the session id and other values from RequestParam, fills a URL
 * template with the scheme, host and port, and adds a random GUID suffix. It then sends the URL
 * through QtsWebSocket and copies its RequestOperation into OperationResult. If that result is a
 * timeout, an abort or a failure, the body is never read. The delete-transcode method and the
 * awaited upload-id method throw typed exceptions for error statuses, while the callback variant
 * maps each outcome to an APIResult and reports it through HttpFSResponseCallback.
 */
using System;
using System.IO;
using System.Net.Sockets;
using QtsHttp.Comm;
using QtsHttp.Comm.QnException;
using QtsHttp.FileStaion;
using QtsHttp.FileStation.RequestBase;
using QtsHttp.FileStation.WebFileManCGI;
using QtsHttp.Json.Parser;
using QtsHttp.FileStation.JsonResponse;
using System.Text;
using System.Threading.Tasks;

namespace QtsHttp.FileStation.Request
{
    public partial class FSRequest : FSRequestBase
    {
        /// <summary>
        /// Awaitable delete request for a video transcode. On status Q_OK it stores the returned
        /// pid in FSProcessid. On status 2, 4 or any other non-OK status it throws. On a
        /// transport-level failure it returns normally with OperationResult set by the socket, so
        /// callers must check OperationResult after a normal return as well as catching exceptions.
        /// </summary>
        public async Task SendDeleteVideoTransRequestAsync()
        {
            // Provisional value only; it is replaced from QtsWebSocket.RequestOperation once the
            // send completes.
            OperationResult = APIResult.Success;

            String responseValue = String.Empty;
            String urlParams     = String.Empty;
            String hostnamePort  = String.Empty;

            String              sid               = String.Empty;

            // A missing key leaves the value as an empty string, so the URL is still built and
            // sent with an empty parameter rather than failing here.
            if (RequestParam.ContainsKey("sid")) sid = RequestParam["sid"];

            String DeleteVideoTranscodeFilePath = String.Empty;
            String DeleteVideoTranscodeFileName = String.Empty;

            if (RequestParam.ContainsKey("DeleteVideoTranscodeFilePath")) DeleteVideoTranscodeFilePath = RequestParam["DeleteVideoTranscodeFilePath"];
            if (RequestParam.ContainsKey("DeleteVideoTranscodeFileName")) DeleteVideoTranscodeFileName = RequestParam["DeleteVideoTranscodeFileName"];
            // Escaping keeps spaces, '&' and '/' from breaking the query string, e.g. "/Public/a
            // b.mp4" becomes "%2FPublic%2Fa%20b.mp4".
            DeleteVideoTranscodeFilePath = Uri.EscapeDataString(DeleteVideoTranscodeFilePath);
            DeleteVideoTranscodeFileName = Uri.EscapeDataString(DeleteVideoTranscodeFileName);

            HttpRequestWebFileManCGI webFileCgi = new HttpRequestWebFileManCGI();

            // Both branches are identical except for the scheme string passed into the
            // HOSTNAME_PORT template.
            if (IsSecureConn == true)
            {
                hostnamePort = webFileCgi.HOSTNAME_PORT;
                hostnamePort = String.Format(hostnamePort, "https://",
                                                           HostName, PortNum);
                urlParams = webFileCgi.GET_DELETE_VIDEOTRANSCODE_FILE;
                // Template arguments in order: scheme plus host and port, CGI path, sid, escaped
                // folder path, escaped file name.
                urlParams = String.Format(urlParams, hostnamePort,
                                                     webFileCgi.FS_REQUEST_CGI,
                                                     sid,
                                                     DeleteVideoTranscodeFilePath,
                                                     DeleteVideoTranscodeFileName);
            }
            else
            {
                hostnamePort = webFileCgi.HOSTNAME_PORT;
                hostnamePort = String.Format(hostnamePort, "http://",
                                                           HostName, PortNum);

                urlParams = webFileCgi.GET_DELETE_VIDEOTRANSCODE_FILE;
                urlParams = String.Format(urlParams, hostnamePort,
                                                     webFileCgi.FS_REQUEST_CGI,
                                                     sid,
                                                     DeleteVideoTranscodeFilePath,
                                                     DeleteVideoTranscodeFileName);
            }

            // The "N" format gives 32 hex digits with no dashes, and they are appended as a bare
            // query item with no key, so deleting the same file twice still produces two distinct
            // URLs.
            urlParams = urlParams + "&" + Guid.NewGuid().ToString("N");   //make sure eacch api url is uniue so there will be no chance to using same request Message for each api

            Stream returenResponse = await QtsWebSocket.SendHttpRequestAsync("GET", urlParams, "");
            OperationResult = this.QtsWebSocket.RequestOperation;

            // On these three results the response stream is neither read nor disposed here, and no
            // exception is raised.
            if (OperationResult == APIResult.FailureNetworkTimeout || OperationResult == APIResult.SuccessAbort ||
                OperationResult == APIResult.Failure)
            {
                return;
            }

            // The whole body is read as UTF-8 before parsing, so the JSON parser works on a
            // complete string.
            using (StreamReader responseResult = new StreamReader(returenResponse, Encoding.UTF8))
            {
                responseValue = await responseResult.ReadToEndAsync();
            }
            returenResponse.Dispose();

            // A null result, meaning the body could not be turned into a VideoTransCodeResponse,
            // is treated the same as an unrecognised status.
            VideoTransCodeResponse videoTransCodeResponse = JsonParser.Deserialize<VideoTransCodeResponse>(responseValue);

            if (videoTransCodeResponse == null)
            {
                throw (new QNAPIResultFailException());
            }

            // Only the OK status updates FSProcessid; every other branch throws, so FSProcessid
            // keeps its previous value on error.
            if (videoTransCodeResponse.status == WebFileManDataStructure.QTypeDef.Q_OK)
            {
                FSProcessid = videoTransCodeResponse.pid.ToString();
                OperationResult = APIResult.Success;
            }
            else if (videoTransCodeResponse.status == 2)  // 2 = File/folder existed
            {
                throw (new QNfileExistException());
            }
            else if (videoTransCodeResponse.status == 4)  // 4 = Permission denied
            {
                throw (new QNfilePermissionDeniedException());
            }
            else
            {
                throw (new QNAPIResultFailException());
            }
        }

        /// <summary>
        /// Callback-driven version of SendGetUploadIdRequestAsync. Because it is async void,
        /// callers cannot await it, and its outcome reaches them only through
        /// HttpFSResponseCallback with eAPIType set to GetChunkUploadID.
        /// </summary>
        public async void GetChunkedUploadIdByCallback()
        {
            String responseValue = String.Empty;
            String urlParams = String.Empty;
            String hostnamePort = String.Empty;

            // A single context object is filled on whichever path the handler takes and then
            // passed to the callback together with ExtData and this request.
            ResponseCTX responseCTX = new ResponseCTX();
            OperationResult = APIResult.Success;

            String sid = String.Empty;
            String uploadTempPath = String.Empty;

            if (RequestParam.ContainsKey("sid")) sid = RequestParam["sid"];
            if (RequestParam.ContainsKey("UploadTempPath")) uploadTempPath = RequestParam["UploadTempPath"];

            HttpRequestWebFileManCGI webFileCgi = new HttpRequestWebFileManCGI();

            if (IsSecureConn == true)
            {
                hostnamePort = webFileCgi.HOSTNAME_PORT;
                hostnamePort = String.Format(hostnamePort, "https://",
                                                           HostName, PortNum);
                urlParams = webFileCgi.GET_UPLOAD_ID;
                // Template arguments: scheme plus host and port, CGI path, sid, and the temp path
                // as given in RequestParam.
                urlParams = String.Format(urlParams, hostnamePort,
                                                     webFileCgi.FS_REQUEST_CGI,
                                                     sid, uploadTempPath);
            }
            else
            {
                hostnamePort = webFileCgi.HOSTNAME_PORT;
                hostnamePort = String.Format(hostnamePort, "http://",
                                                           HostName, PortNum);

                urlParams = webFileCgi.GET_UPLOAD_ID;
                urlParams = String.Format(urlParams, hostnamePort,
                                                     webFileCgi.FS_REQUEST_CGI,
                                                     sid, uploadTempPath);
            }

            urlParams = urlParams + "&" + Guid.NewGuid().ToString("N");   //make sure eacch api url is uniue so there will be no chance to using same request Message for each api

            // The handler itself reads RequestOperation, parses the body and raises the callback;
            // nothing after this await looks at the response.
            await QtsWebSocket.SendHttpRequestAsync("GET", urlParams, "", async (object sender, Stream returenResponse) =>
            {
                OperationResult = this.QtsWebSocket.RequestOperation;
                // A transport failure skips reading the body and reports the socket's result
                // straight away, then returns so the callback is not raised a second time below.
                if (OperationResult == APIResult.FailureNetworkTimeout || OperationResult == APIResult.SuccessAbort ||
                    OperationResult == APIResult.Failure)
                {
                    responseCTX.lResult = OperationResult;
                    responseCTX.eAPIType = APIType.GetChunkUploadID;
                    responseCTX.lpData = ExtData;
                    responseCTX.fsRequest = this;

                    this.HttpFSResponseCallback(responseCTX);
                    return;
                }

                using (StreamReader responseResult = new StreamReader(returenResponse, Encoding.UTF8))
                {
                    responseValue = await responseResult.ReadToEndAsync();
                }
                returenResponse.Dispose();

                GetUploadIDResponse getUploadIDResponse = JsonParser.Deserialize<GetUploadIDResponse>(responseValue);

                // Unlike the awaited version, no exception is thrown here. The outcome is mapped
                // as follows: a null parse gives Failure, status 0 stores ChunkUploadID and gives
                // Success, status 4 gives FailureFilePermissionDenied, and any other status gives
                // Failure.
                if (getUploadIDResponse == null)
                {
                    OperationResult = APIResult.Failure;
                }
                else
                {
                    if (getUploadIDResponse.status == 0)  
                    {
                        ChunkUploadID = getUploadIDResponse.upload_id;
                        OperationResult = APIResult.Success;
                    }
                    else if (getUploadIDResponse.status == 4) 
                    {
                        OperationResult = APIResult.FailureFilePermissionDenied;
                    }
                    else
                    {
                        OperationResult = APIResult.Failure;
                    }

                }

                // Every parsed or unparsable body reaches this point, so each response that gets
                // past the transport check raises the callback exactly once.
                responseCTX.lResult = OperationResult;
                responseCTX.eAPIType = APIType.GetChunkUploadID;
                responseCTX.lpData = ExtData;
                responseCTX.fsRequest = this;

                this.HttpFSResponseCallback(responseCTX);

            });

        }

        /// <summary>
        /// Awaitable version of the upload-id request, using the same URL as the callback method.
        /// Success leaves the id in ChunkUploadID, error statuses throw, and transport failures
        /// return with OperationResult set by the socket.
        /// </summary>
        public async Task SendGetUploadIdRequestAsync()
        {
            OperationResult = APIResult.Success;

            String responseValue = String.Empty;
            String urlParams = String.Empty;
            String hostnamePort = String.Empty;

            String sid = String.Empty;
            String uploadTempPath = String.Empty;

            if (RequestParam.ContainsKey("sid")) sid = RequestParam["sid"];
            if (RequestParam.ContainsKey("UploadTempPath")) uploadTempPath = RequestParam["UploadTempPath"];

            HttpRequestWebFileManCGI webFileCgi = new HttpRequestWebFileManCGI();

            if (IsSecureConn == true)
            {
                hostnamePort = webFileCgi.HOSTNAME_PORT;
                hostnamePort = String.Format(hostnamePort, "https://",
                                                           HostName, PortNum);
                urlParams = webFileCgi.GET_UPLOAD_ID;
                urlParams = String.Format(urlParams, hostnamePort,
                                                     webFileCgi.FS_REQUEST_CGI,
                                                     sid, uploadTempPath);
            }
            else
            {
                hostnamePort = webFileCgi.HOSTNAME_PORT;
                hostnamePort = String.Format(hostnamePort, "http://",
                                                           HostName, PortNum);

                urlParams = webFileCgi.GET_UPLOAD_ID;
                urlParams = String.Format(urlParams, hostnamePort,
                                                     webFileCgi.FS_REQUEST_CGI,
                                                     sid, uploadTempPath);
            }

            urlParams = urlParams + "&" + Guid.NewGuid().ToString("N");   //make sure eacch api url is uniue so there will be no chance to using same request Message for each api

            Stream returenResponse = await QtsWebSocket.SendHttpRequestAsync("GET", urlParams, "");
            // Taken from the socket right after the send, so a transport failure overwrites the
            // Success set at the start.
            OperationResult = this.QtsWebSocket.RequestOperation;

            if (OperationResult == APIResult.FailureNetworkTimeout || OperationResult == APIResult.SuccessAbort ||
                OperationResult == APIResult.Failure)
            {
                return;
            }

            using (StreamReader responseResult = new StreamReader(returenResponse, Encoding.UTF8))
            {
                responseValue = await responseResult.ReadToEndAsync();
            }
            returenResponse.Dispose();

            // Parsed into the same response type as the callback version, so both methods read
            // status and upload_id in the same way.
            GetUploadIDResponse getUploadIDResponse = JsonParser.Deserialize<GetUploadIDResponse>(responseValue);

            // An unparsable body becomes a generic API failure exception rather than an APIResult
            // value.
            if (getUploadIDResponse == null)
            {
                throw (new QNAPIResultFailException());
            }

            // Only status 0 updates ChunkUploadID; any earlier id stays in place if this call
            // throws.
            if (getUploadIDResponse.status == 0)  // 0 = success
            {
                ChunkUploadID = getUploadIDResponse.upload_id;
                OperationResult = APIResult.Success;
            }
            else if (getUploadIDResponse.status == 4)  // 4 = Permission denied
            {
                throw (new QNfilePermissionDeniedException());
            }
            else
            {
                throw (new QNAPIResultFailException());
            }
          
        }
     

    }
}
