/*
 * Sends GET requests that ask the server's file service to start a video transcode or to delete a
 * transcoded file, then turns the JSON reply into an APIResult. Each operation has two forms. The
 * ...Async forms are async void and report only through HttpFSResponseCallback with a ResponseCTX.
 * The ...Api forms return a Task and throw a QN exception when the reply is rejected. All four
 * read the sid and the file values from RequestParam, pick the scheme from IsSecureConn, and fill
 * URL templates from HttpRequestWebFileManCGI. On an OK status they store the reply's pid in
 * FSProcessid and update OperationResult, which is instance state shared by every call.
 */
using System;
using System.Text;
using System.Threading.Tasks;
using System.Net.Http;
using System.Net.Http.Headers;
using System.IO;

using QtsHttp.FileStation.RequestBase;
using QtsHttp.FileStation.WebFileManCGI;
using QtsHttp.FileStaion;
using QtsHttp.FileStation.JsonResponse;

using QtsHttp.Json;
using QtsHttp.Json.Parser;
using QtsHttp.Comm;
using QtsHttp.Comm.QnException;
using QtsHttp.TransBridge;

namespace QtsHttp.FileStation.Request
{
    using System = global::System;
    //FileStation api request class file.
    //This class file include following functions.
    //1. Video Station API Request: "VideoTranscodeFile", "DeleteVideoTranscodeFile"
    public partial class FSRequest : FSRequestBase
    {
        //Using video Station trandcode transcode API request to transcode 
        //media contents.
        //The "VideoTranscodeFilePath" is video file path would be transcode.
        //And the "VideoTranscodeFileName" is the file name will be used after transcode success.
        public async void AddVideoTranscodeFileAsync()
        {
            // Each call starts as Success. The callback below overwrites it first with the
            // transport outcome and then with the outcome parsed from the reply.
            OperationResult = APIResult.Success;

            // The callback lambda captures this and fills it with the whole reply body before
            // parsing.
            string ResponseValue = string.Empty;
            string RequestUrl = string.Empty;
            string HostNamePort = string.Empty;
            string SID = string.Empty;
            string VideoTranscodeFilePath = string.Empty;
            string VideoTranscodeFileName = string.Empty;

            // Created once before sending and filled by whichever callback branch runs. The
            // handler then gets the API type, the caller's ExtData and this request object.
            ResponseCTX responseCTX = new ResponseCTX();

            // A missing key leaves its value as an empty string. The URL is still built and sent,
            // and the server decides how to answer an empty sid, path or name.
            if (RequestParam.ContainsKey("sid"))
                SID = RequestParam["sid"];
            if (RequestParam.ContainsKey("VideoTranscodeFilePath"))
                VideoTranscodeFilePath = RequestParam["VideoTranscodeFilePath"];
            if (RequestParam.ContainsKey("VideoTranscodeFileName"))
                VideoTranscodeFileName = RequestParam["VideoTranscodeFileName"];
            // Percent-encodes every reserved character, slashes included, so each value goes into
            // the template as one piece. For example, "/videos/my clip.mp4" becomes
            // "%2Fvideos%2Fmy%20clip.mp4".
            VideoTranscodeFilePath = Uri.EscapeDataString(VideoTranscodeFilePath);
            VideoTranscodeFileName = Uri.EscapeDataString(VideoTranscodeFileName);

            // Supplies the URL templates. HOSTNAME_PORT takes the scheme, host and port.
            // GET_ADD_VIDEOTRANSCODE_FILE takes, in this order, the host-port prefix,
            // FS_REQUEST_CGI, the sid, the escaped path and the escaped name.
            HttpRequestWebFileManCGI RequestWebFileManCGI = new HttpRequestWebFileManCGI();

            // The two branches differ only in the scheme passed to HOSTNAME_PORT. The request
            // template and its arguments are the same in both.
            if (IsSecureConn)
            {
                HostNamePort = RequestWebFileManCGI.HOSTNAME_PORT;
                HostNamePort = string.Format(HostNamePort, "https://",  HostName, PortNum);
                
                RequestUrl = RequestWebFileManCGI.GET_ADD_VIDEOTRANSCODE_FILE;
                RequestUrl = string.Format(RequestUrl, HostNamePort, RequestWebFileManCGI.FS_REQUEST_CGI,
                                  SID, VideoTranscodeFilePath, VideoTranscodeFileName);
                
            }
            else
            {
                HostNamePort = RequestWebFileManCGI.HOSTNAME_PORT;
                HostNamePort = string.Format(HostNamePort, "http://", HostName, PortNum);
                
                RequestUrl = RequestWebFileManCGI.GET_ADD_VIDEOTRANSCODE_FILE;
                RequestUrl = string.Format(RequestUrl, HostNamePort, RequestWebFileManCGI.FS_REQUEST_CGI,
                                  SID, VideoTranscodeFilePath, VideoTranscodeFileName);
            }

            // Appends a new GUID as 32 hex digits with no hyphens (the "N" format). This keeps
            // every request URL distinct, even when all the parameters repeat.
            RequestUrl = RequestUrl + "&" + System.Guid.NewGuid().ToString("N");

            // The lambda runs when the send completes. Because this method is async void, callers
            // cannot await it and learn the outcome only through HttpFSResponseCallback.
            await QtsWebSocket.SendHttpRequestAsync("GET", RequestUrl, "", async (sender, returenResponse) =>
            {
                // The transport records its outcome in RequestOperation. In these three cases the
                // reply stream is not read at all.
                OperationResult = QtsWebSocket.RequestOperation;
                if (OperationResult == APIResult.FailureNetworkTimeout ||
                     OperationResult == APIResult.SuccessAbort ||
                     OperationResult == APIResult.Failure)
                {
                    // Reports the transport outcome directly and returns before any parsing, so
                    // the handler is called exactly once on this path.
                    responseCTX.lResult = OperationResult;
                    responseCTX.eAPIType = APIType.AddVideoTranscodeFile;
                    responseCTX.lpData = ExtData;
                    responseCTX.fsRequest = this;
                    HttpFSResponseCallback(responseCTX);
                    return;
                }

                // Reads the entire body as UTF-8 text before deserializing.
                using (StreamReader streamReader = new StreamReader(returenResponse, Encoding.UTF8))
                {
                    string content = await streamReader.ReadToEndAsync();
                    ResponseValue = content;
                }

                // Releases the reply stream once its text has been copied into ResponseValue.
                returenResponse.Dispose();

                QtsHttp.FileStation.JsonResponse.VideoTransCodeResponse JsonResponse =
                              JsonParser.Deserialize<QtsHttp.FileStation.JsonResponse.VideoTransCodeResponse>(ResponseValue);

                // JsonParser returns null when it cannot produce a VideoTransCodeResponse from the
                // body, and that case is reported as plain Failure.
                if (JsonResponse == null)
                {
                    OperationResult = APIResult.Failure;
                }
                else
                {
                    // Maps the status: Q_OK is Success, 2 is FailureFileExist, 4 is
                    // FailureFilePermissionDenied, and any other value is Failure.
                    if (JsonResponse.status == WebFileManDataStructure.QTypeDef.Q_OK)
                    {
                        // Stores the reply's pid as text on this instance, where it stays after
                        // the call returns until another successful reply replaces it.
                        FSProcessid = JsonResponse.pid.ToString();
                        OperationResult = APIResult.Success;
                    }
                    else if (JsonResponse.status == 2)
                        OperationResult = APIResult.FailureFileExist;
                    else if (JsonResponse.status == 4)
                        OperationResult = APIResult.FailureFilePermissionDenied;
                    else
                        OperationResult = APIResult.Failure;

                }

                // Every parsed outcome, success or not, ends in one callback whose context fields
                // match the early-failure branch.
                responseCTX.lResult = OperationResult;
                responseCTX.eAPIType = APIType.AddVideoTranscodeFile;
                responseCTX.lpData = ExtData;
                responseCTX.fsRequest = this;
                HttpFSResponseCallback(responseCTX);
                return;

            });

        }

        //Using video Station trandcode transcode API request to transcode 
        //media contents.
        //The "VideoTranscodeFilePath" is video file path would be transcode.
        //And the "VideoTranscodeFileName" is the file name will be used after transcode success.
        public async Task AddVideoTranscodeFileApi()
        {
            // Builds the same URL as AddVideoTranscodeFileAsync. It differs in two ways: it awaits
            // the reply stream directly instead of passing a callback, and it signals a rejected
            // reply by throwing.
            OperationResult = APIResult.Success;

            string ResponseValue = string.Empty;
            string RequestUrl = string.Empty;
            string HostNamePort = string.Empty;
            string SID = string.Empty;
            string VideoTranscodeFilePath = string.Empty;
            string VideoTranscodeFileName = string.Empty;

            if (RequestParam.ContainsKey("sid"))
                SID = RequestParam["sid"];
            if (RequestParam.ContainsKey("VideoTranscodeFilePath"))
                VideoTranscodeFilePath = RequestParam["VideoTranscodeFilePath"];
            if (RequestParam.ContainsKey("VideoTranscodeFileName"))
                VideoTranscodeFileName = RequestParam["VideoTranscodeFileName"];
            VideoTranscodeFilePath = Uri.EscapeDataString(VideoTranscodeFilePath);
            VideoTranscodeFileName = Uri.EscapeDataString(VideoTranscodeFileName);

            HttpRequestWebFileManCGI RequestWebFileManCGI = new HttpRequestWebFileManCGI();

            if (IsSecureConn)
            {
                HostNamePort = RequestWebFileManCGI.HOSTNAME_PORT;
                HostNamePort = string.Format(HostNamePort, "https://",  HostName, PortNum);
                
                RequestUrl = RequestWebFileManCGI.GET_ADD_VIDEOTRANSCODE_FILE;
                RequestUrl = string.Format(RequestUrl, HostNamePort, RequestWebFileManCGI.FS_REQUEST_CGI,
                                  SID, VideoTranscodeFilePath, VideoTranscodeFileName);
                
            }
            else
            {
                HostNamePort = RequestWebFileManCGI.HOSTNAME_PORT;
                HostNamePort = string.Format(HostNamePort, "http://", HostName, PortNum);
                
                RequestUrl = RequestWebFileManCGI.GET_ADD_VIDEOTRANSCODE_FILE;
                RequestUrl = string.Format(RequestUrl, HostNamePort, RequestWebFileManCGI.FS_REQUEST_CGI,
                                  SID, VideoTranscodeFilePath, VideoTranscodeFileName);
            }

            RequestUrl = RequestUrl + "&" + System.Guid.NewGuid().ToString("N");

            // With a null callback, the awaited value is the reply stream itself.
            Stream returenResponse = await QtsWebSocket.SendHttpRequestAsync("GET", RequestUrl, "", null);

            // After a timeout, abort or transport failure, OperationResult holds that value and
            // the method returns normally. Callers must check OperationResult, because no
            // exception is thrown in this case.
            OperationResult = QtsWebSocket.RequestOperation;
            if (OperationResult == APIResult.FailureNetworkTimeout ||
                     OperationResult == APIResult.SuccessAbort ||
                     OperationResult == APIResult.Failure)
            {

                return;
            }


            // Reads the full body as UTF-8 before the stream is released.
            using (StreamReader streamReader = new StreamReader(returenResponse, Encoding.UTF8))
            {
                string content = await streamReader.ReadToEndAsync();
                ResponseValue = content;
            }

            returenResponse.Dispose();

            QtsHttp.FileStation.JsonResponse.VideoTransCodeResponse JsonResponse =
                          JsonParser.Deserialize<QtsHttp.FileStation.JsonResponse.VideoTransCodeResponse>(ResponseValue);

            // If JsonParser cannot produce a VideoTransCodeResponse from the body, the method
            // raises QNAPIResultFailException.
            if (JsonResponse == null)
                throw new QNAPIResultFailException();

            // Only Q_OK completes normally and records the pid. Status 2 throws
            // QNfileExistException, 4 throws QNfilePermissionDeniedException, and any other value
            // throws QNAPIResultFailException.
            if (JsonResponse.status == WebFileManDataStructure.QTypeDef.Q_OK)
            {
                FSProcessid = JsonResponse.pid.ToString();
                OperationResult = APIResult.Success;
            }
            else if (JsonResponse.status == 2)
                throw new QNfileExistException();
            else if (JsonResponse.status == 4)
                throw new QNfilePermissionDeniedException();
            else
                throw new QNAPIResultFailException();
        }

        //Use video station delete trandcode file API request to delete the existed video file.
        //The "DeleteVideoTranscodeFilePath" is video file path would be deleted. 
        //And the "DeleteVideoTranscodeFileName" is the file name would be deleted.
        public async void DeleteVideoTranscodeFileAsync()
        {
            // Follows the same steps as AddVideoTranscodeFileAsync with three changes: it reads
            // DeleteVideoTranscodeFilePath and DeleteVideoTranscodeFileName, fills
            // GET_DELETE_VIDEOTRANSCODE_FILE, and tags the context with
            // APIType.DeleteVideoTranscodeFile.
            OperationResult = APIResult.Success;

            string ResponseValue = string.Empty;
            string RequestUrl = string.Empty; ;
            string HostNamePort = string.Empty;
            string SID = string.Empty;
            string DeleteVideoTranscodeFilePath = string.Empty;
            string DeleteVideoTranscodeFileName = string.Empty;

            // Shared by both callback branches, as in the transcode request.
            ResponseCTX responseCTX = new ResponseCTX();

            if (RequestParam.ContainsKey("sid"))
                SID = RequestParam["sid"];
            if (RequestParam.ContainsKey("DeleteVideoTranscodeFilePath"))
                DeleteVideoTranscodeFilePath = RequestParam["DeleteVideoTranscodeFilePath"];
            if (RequestParam.ContainsKey("DeleteVideoTranscodeFileName"))
                DeleteVideoTranscodeFileName = RequestParam["DeleteVideoTranscodeFileName"];
            // Both values are percent-encoded in full, slashes included, just as for a transcode
            // request.
            DeleteVideoTranscodeFilePath = Uri.EscapeDataString(DeleteVideoTranscodeFilePath);
            DeleteVideoTranscodeFileName = Uri.EscapeDataString(DeleteVideoTranscodeFileName);

            HttpRequestWebFileManCGI RequestWebFileManCGI = new HttpRequestWebFileManCGI();

            if (IsSecureConn)
            {
                HostNamePort = RequestWebFileManCGI.HOSTNAME_PORT;
                HostNamePort = string.Format(HostNamePort, "https://",HostName, PortNum);
                
                // The delete template takes the same five arguments in the same order as the
                // transcode template.
                RequestUrl = RequestWebFileManCGI.GET_DELETE_VIDEOTRANSCODE_FILE;
                RequestUrl = string.Format(RequestUrl, HostNamePort, RequestWebFileManCGI.FS_REQUEST_CGI,
                                  SID, DeleteVideoTranscodeFilePath, DeleteVideoTranscodeFileName);
                
            }
            else
            {
                HostNamePort = RequestWebFileManCGI.HOSTNAME_PORT;
                HostNamePort = string.Format(HostNamePort, "http://", HostName, PortNum);
                
                RequestUrl = RequestWebFileManCGI.GET_DELETE_VIDEOTRANSCODE_FILE;
                RequestUrl = string.Format(RequestUrl, HostNamePort, RequestWebFileManCGI.FS_REQUEST_CGI,
                                  SID, DeleteVideoTranscodeFilePath, DeleteVideoTranscodeFileName);
            }

            // The GUID suffix makes this delete URL distinct from every earlier one.
            RequestUrl = RequestUrl + "&" + System.Guid.NewGuid().ToString("N");

            await QtsWebSocket.SendHttpRequestAsync("GET", RequestUrl, "", async (sender, returenResponse) =>
            {
                // In these three transport cases the handler is called with the transport outcome,
                // and no parsing happens.
                OperationResult = QtsWebSocket.RequestOperation;
                if (OperationResult == APIResult.FailureNetworkTimeout ||
                     OperationResult == APIResult.SuccessAbort ||
                     OperationResult == APIResult.Failure)
                {
                    responseCTX.lResult = OperationResult;
                    responseCTX.eAPIType = APIType.DeleteVideoTranscodeFile;
                    responseCTX.lpData = ExtData;
                    responseCTX.fsRequest = this;
                    HttpFSResponseCallback(responseCTX);
                    return;
                }

                using (StreamReader streamReader = new StreamReader(returenResponse, Encoding.UTF8))
                {
                    string content = await streamReader.ReadToEndAsync();
                    ResponseValue = content;
                }

                // Releases the reply stream after its text is captured.
                returenResponse.Dispose();

                // The delete reply uses the same response type and status mapping. A successful
                // delete therefore also overwrites FSProcessid with the reply's pid.
                QtsHttp.FileStation.JsonResponse.VideoTransCodeResponse JsonResponse =
                              JsonParser.Deserialize<QtsHttp.FileStation.JsonResponse.VideoTransCodeResponse>(ResponseValue);

                if (JsonResponse == null)
                {
                    OperationResult = APIResult.Failure;
                }
                else
                {
                    // Status 2 maps to FailureFileExist here as well, by the same rule as for
                    // transcoding.
                    if (JsonResponse.status == WebFileManDataStructure.QTypeDef.Q_OK)
                    {
                        FSProcessid = JsonResponse.pid.ToString();
                        OperationResult = APIResult.Success;
                    }
                    else if (JsonResponse.status == 2)
                        OperationResult = APIResult.FailureFileExist;
                    else if (JsonResponse.status == 4)
                        OperationResult = APIResult.FailureFilePermissionDenied;
                    else
                        OperationResult = APIResult.Failure;
                }

                // Every parsed outcome ends in a single callback tagged as a delete.
                responseCTX.lResult = OperationResult;
                responseCTX.eAPIType = APIType.DeleteVideoTranscodeFile;
                responseCTX.lpData = ExtData;
                responseCTX.fsRequest = this;
                HttpFSResponseCallback(responseCTX);
                return;

            });

        }

        //Use video station delete trandcode file API request to delete the existed video file.
        //The "DeleteVideoTranscodeFilePath" is video file path would be deleted. 
        //And the "DeleteVideoTranscodeFileName" is the file name would be deleted.
        public async Task DeleteVideoTranscodeFileApi()
        {
            // OperationResult is first assigned after the send, from RequestOperation. A rejected
            // reply throws instead of changing it again.
            string ResponseValue = string.Empty;
            string RequestUrl = string.Empty; ;
            string HostNamePort = string.Empty;
            string SID = string.Empty;
            string DeleteVideoTranscodeFilePath = string.Empty;
            string DeleteVideoTranscodeFileName = string.Empty;

            if (RequestParam.ContainsKey("sid"))
                SID = RequestParam["sid"];
            if (RequestParam.ContainsKey("DeleteVideoTranscodeFilePath"))
                DeleteVideoTranscodeFilePath = RequestParam["DeleteVideoTranscodeFilePath"];
            if (RequestParam.ContainsKey("DeleteVideoTranscodeFileName"))
                DeleteVideoTranscodeFileName = RequestParam["DeleteVideoTranscodeFileName"];
            DeleteVideoTranscodeFilePath = Uri.EscapeDataString(DeleteVideoTranscodeFilePath);
            DeleteVideoTranscodeFileName = Uri.EscapeDataString(DeleteVideoTranscodeFileName);

            HttpRequestWebFileManCGI RequestWebFileManCGI = new HttpRequestWebFileManCGI();

            if (IsSecureConn)
            {
                HostNamePort = RequestWebFileManCGI.HOSTNAME_PORT;
                HostNamePort = string.Format(HostNamePort, "https://",HostName, PortNum);
                
                RequestUrl = RequestWebFileManCGI.GET_DELETE_VIDEOTRANSCODE_FILE;
                RequestUrl = string.Format(RequestUrl, HostNamePort, RequestWebFileManCGI.FS_REQUEST_CGI,
                                  SID, DeleteVideoTranscodeFilePath, DeleteVideoTranscodeFileName);
                
            }
            else
            {
                HostNamePort = RequestWebFileManCGI.HOSTNAME_PORT;
                HostNamePort = string.Format(HostNamePort, "http://", HostName, PortNum);
                
                RequestUrl = RequestWebFileManCGI.GET_DELETE_VIDEOTRANSCODE_FILE;
                RequestUrl = string.Format(RequestUrl, HostNamePort, RequestWebFileManCGI.FS_REQUEST_CGI,
                                  SID, DeleteVideoTranscodeFilePath, DeleteVideoTranscodeFileName);
            }

            RequestUrl = RequestUrl + "&" + System.Guid.NewGuid().ToString("N");

            // With a null callback, the reply stream is returned directly.
            Stream returenResponse = await QtsWebSocket.SendHttpRequestAsync("GET", RequestUrl, "", null);
            OperationResult = QtsWebSocket.RequestOperation;
            // After a timeout, abort or transport failure the method returns without an exception.
            // OperationResult then holds that transport value for the caller to check.
            if (OperationResult == APIResult.FailureNetworkTimeout ||
                     OperationResult == APIResult.SuccessAbort ||
                     OperationResult == APIResult.Failure)
            {

                return;
            }

            using (StreamReader streamReader = new StreamReader(returenResponse, Encoding.UTF8))
            {
                string content = await streamReader.ReadToEndAsync();
                ResponseValue = content;
            }

            returenResponse.Dispose();

            QtsHttp.FileStation.JsonResponse.VideoTransCodeResponse JsonResponse =
                          JsonParser.Deserialize<QtsHttp.FileStation.JsonResponse.VideoTransCodeResponse>(ResponseValue);

            // If the body cannot be deserialized into VideoTransCodeResponse, the method raises
            // QNAPIResultFailException.
            if (JsonResponse == null)
                throw new QNAPIResultFailException();

            // Q_OK stores the pid and sets Success. Status 2 throws QNfileExistException, 4 throws
            // QNfilePermissionDeniedException, and any other value throws
            // QNAPIResultFailException.
            if (JsonResponse.status == WebFileManDataStructure.QTypeDef.Q_OK)
            {
                FSProcessid = JsonResponse.pid.ToString();
                OperationResult = APIResult.Success;
            }
            else if (JsonResponse.status == 2)
                throw new QNfileExistException();
            else if (JsonResponse.status == 4)
                throw new QNfilePermissionDeniedException();
            else
                throw new QNAPIResultFailException();
        }
    }
}
