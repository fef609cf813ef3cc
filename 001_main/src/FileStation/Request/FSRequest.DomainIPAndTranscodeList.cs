/*
 * Sends file-station CGI requests to the NAS to get its domain and IP details, to start a video
 * transcode and to list transcoded files, each as a method of the partial FSRequest class. Each
 * method reads its inputs from RequestParam (and RequestParam1 for the file count). It then builds
 * a base from scheme, HostName and PortNum, with the scheme chosen by IsSecureConn, fills a URL
 * template from HttpRequestWebFileManCGI and sends it through QtsWebSocket. The outcome is copied
 * from QtsWebSocket.RequestOperation into OperationResult. Task-returning variants signal failure
 * by returning early or throwing, while the async void variants report through
 * HttpFSResponseCallback with a ResponseCTX.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using System.Collections.Generic;
using QtsHttp.FileStaion;
using QtsHttp.TransBridge;
using QtsHttp.Comm.QnException;
using QtsHttp.FileStation.RequestBase;
using QtsHttp.FileStation.JsonResponse;
using QtsHttp.FileStation.WebFileManCGI;
using QtsHttp.Json.Parser;
using QtsHttp.Comm;
using System.Text;
using System.IO;
namespace QtsHttp.FileStation.Request
{
    public partial class FSRequest:FSRequestBase
    {
        #region Implementation
        #region Get Domain IP List
        /// <summary>
        /// Fills NasInfo with the NAS cloud host name and its external, local and host IPs. On a
        /// network timeout, abort or failure it returns with OperationResult holding that code and
        /// NasInfo untouched; on an unparsable reply it throws QNAPIResultFailException.
        /// </summary>
        public async Task GetDomainIPList()
        {
            OperationResult = APIResult.Success;

            string requestUri    = string.Empty;
            string schemeHostPort = string.Empty;
            string responseValue = string.Empty;
            string strSessionId      = string.Empty;
            
            // A missing sid leaves strSessionId empty, so the request is still sent, with an empty
            // session value.
            if (this.RequestParam.ContainsKey("sid"))
                strSessionId = this.RequestParam["sid"];

            HttpRequestWebFileManCGI httpRequest = new HttpRequestWebFileManCGI();
            
            // Both branches differ only in scheme. HOSTNAME_PORT is a template taking scheme, host
            // and port, and its result fills slot 0 of the request template, with the CGI path and
            // sid in slots 1 and 2.
            if (this.IsSecureConn == true)
            {
                schemeHostPort  = httpRequest.HOSTNAME_PORT;
                schemeHostPort  = string.Format(schemeHostPort, "https://" ,this.HostName , this.PortNum );

                requestUri       = httpRequest.POST_GET_DOMAIN_IP_LIST;
                requestUri       = string.Format(requestUri, schemeHostPort, httpRequest.FS_REQUEST_CGI, strSessionId);
            }
            else
            {
                schemeHostPort  = httpRequest.HOSTNAME_PORT;
                schemeHostPort  = string.Format(schemeHostPort, "http://" ,this.HostName , this.PortNum );

                requestUri       = httpRequest.POST_GET_DOMAIN_IP_LIST;
                requestUri       = string.Format(requestUri, schemeHostPort, httpRequest.FS_REQUEST_CGI, strSessionId);
            }

            // Appends a fresh GUID in N format, 32 hex digits without hyphens, so no two requests
            // share the same URL.
            requestUri += "&" + Guid.NewGuid().ToString("N");
            // The body is empty and the awaited value is the response stream that is read below.
            var response = await this.QtsWebSocket.SendHttpRequestAsync("GET",
                                                                        requestUri,
                                                                        "", null);
            // The outcome comes from the socket's RequestOperation after the await, not from the
            // returned stream; the reply is read only when it is none of the three codes below.
            OperationResult = this.QtsWebSocket.RequestOperation;
            if (OperationResult == APIResult.FailureNetworkTimeout ||
                OperationResult == APIResult.SuccessAbort          ||
                OperationResult == APIResult.Failure)
                return;
            // The whole body is decoded as UTF-8 before parsing.
            using(StreamReader streamReader = new StreamReader(response, Encoding.UTF8))
            {
                responseValue = await streamReader.ReadToEndAsync();
            }

            response.Dispose();

            GetDomainIPResponse getDomainIPResponse = JsonParser.Deserialize<GetDomainIPResponse>(responseValue);
            if (getDomainIPResponse == null)
                throw new QNAPIResultFailException();
            
            // Overwrites the four NasInfo fields from the parsed reply, after which
            // OperationResult is reset to Success.
            this.NasInfo.MyCloudNasName = getDomainIPResponse.mycloudnas_hn;
            this.NasInfo.NasExternalIP  = getDomainIPResponse.external_ip;
            this.NasInfo.NasLocalIP     = getDomainIPResponse.local_ip;
            this.NasInfo.NasHostIP      = getDomainIPResponse.host_ip;

            OperationResult = APIResult.Success;
        }    
        #endregion
        
        #region Start Transcode
        /// <summary>
        /// Posts the SendBase64Data object found under Base64Data to the transcode URL and records
        /// only the request outcome; the reply stream is not read here.
        /// </summary>
        public async Task StartVideoTranscodeAsync()
        {
            OperationResult = APIResult.Success;

            string requestUri                     = string.Empty;
            string schemeHostPort                = string.Empty;
            string sid                            = string.Empty;
            string sharePath                      = string.Empty;
            string recvFilePath                   = string.Empty;
            string sendFilePath                   = string.Empty;
            string fileSize                       = string.Empty;
            SendBase64Data sendBase64Data         = null;
            
            if (this.RequestParam.ContainsKey("sid"))
                sid = this.RequestParam["sid"];
            
            if (this.RequestParam.ContainsKey("sharepath"))
                sharePath = this.RequestParam["sharepath"];

            if (this.RequestParam.ContainsKey("recvfilepath"))
                recvFilePath = this.RequestParam["recvfilepath"];

            if (this.RequestParam.ContainsKey("sendfilepath"))
                sendFilePath = this.RequestParam["sendfilepath"];

            if (this.RequestParam.ContainsKey("FileSize"))
                fileSize = this.RequestParam["FileSize"];

            // The value is cast to SendBase64Data; without this key, null is passed as the fourth
            // argument of the POST.
            if (this.RequestParam.ContainsKey("Base64Data"))
                sendBase64Data = (SendBase64Data)this.RequestParam["Base64Data"];
                

            HttpRequestWebFileManCGI httpRequest = new HttpRequestWebFileManCGI();

            if (this.IsSecureConn == true)
            {
                schemeHostPort  = httpRequest.HOSTNAME_PORT;
                schemeHostPort  = string.Format(schemeHostPort, "https://" ,this.HostName , this.PortNum );

                requestUri       = httpRequest.POST_VIDEO_TRANSCODE;
                requestUri       = string.Format(requestUri, schemeHostPort, httpRequest.FS_REQUEST_CGI, sid);
            }
            else
            {
                schemeHostPort  = httpRequest.HOSTNAME_PORT;
                schemeHostPort  = string.Format(schemeHostPort, "http://" ,this.HostName , this.PortNum );

                requestUri       = httpRequest.POST_VIDEO_TRANSCODE;
                requestUri       = string.Format(requestUri, schemeHostPort, httpRequest.FS_REQUEST_CGI, sid);
            }
            
            // Unlike the GET calls, the fourth argument here is the payload object rather than
            // null.
            var response = await this.QtsWebSocket.SendHttpRequestAsync("POST",
                                                                        requestUri,
                                                                        "", sendBase64Data);
            OperationResult = this.QtsWebSocket.RequestOperation;
        }    
        /// <summary>
        /// Sends the same request as StartVideoTranscodeAsync, but since it is async void it cannot
        /// be awaited, so its outcome is delivered by calling HttpFSResponseCallback with a
        /// ResponseCTX tagged AddVideoTranscodeFile.
        /// </summary>
        public async void StartVideoTranscode()
        {
            
            ResponseCTX responseCTX = new ResponseCTX();
            string responseValue    = string.Empty;

            OperationResult = APIResult.Success;

            string requestUri                     = string.Empty;
            string schemeHostPort                = string.Empty;
            string sid                            = string.Empty;
            string sharePath                      = string.Empty;
            string recvFilePath                   = string.Empty;
            string sendFilePath                   = string.Empty;
            string fileSize                       = string.Empty;
            SendBase64Data sendBase64Data         = null;
            
            if (this.RequestParam.ContainsKey("sid"))
                sid = this.RequestParam["sid"];
            
            if (this.RequestParam.ContainsKey("sharepath"))
                sharePath = this.RequestParam["sharepath"];

            if (this.RequestParam.ContainsKey("recvfilepath"))
                recvFilePath = this.RequestParam["recvfilepath"];

            if (this.RequestParam.ContainsKey("sendfilepath"))
                sendFilePath = this.RequestParam["sendfilepath"];

            if (this.RequestParam.ContainsKey("FileSize"))
                fileSize = this.RequestParam["FileSize"];

            if (this.RequestParam.ContainsKey("Base64Data"))
                sendBase64Data = (SendBase64Data)this.RequestParam["Base64Data"];
                

            HttpRequestWebFileManCGI httpRequest = new HttpRequestWebFileManCGI();

            if (this.IsSecureConn == true)
            {
                schemeHostPort  = httpRequest.HOSTNAME_PORT;
                schemeHostPort  = string.Format(schemeHostPort, "https://" ,this.HostName , this.PortNum );

                requestUri       = httpRequest.POST_VIDEO_TRANSCODE;
                requestUri       = string.Format(requestUri, schemeHostPort, httpRequest.FS_REQUEST_CGI, sid);
            }
            else
            {
                schemeHostPort  = httpRequest.HOSTNAME_PORT;
                schemeHostPort  = string.Format(schemeHostPort, "http://" ,this.HostName , this.PortNum );

                requestUri       = httpRequest.POST_VIDEO_TRANSCODE;
                requestUri       = string.Format(requestUri, schemeHostPort, httpRequest.FS_REQUEST_CGI, sid);
            }
            
            var response = await this.QtsWebSocket.SendHttpRequestAsync("POST",
                                                                        requestUri,
                                                                        "", sendBase64Data);
            OperationResult = this.QtsWebSocket.RequestOperation;

            // lResult carries whatever the socket reported, success or not; lpData hands ExtData
            // back to the callback receiver, and fsRequest gives it this request.
            responseCTX.lResult     = OperationResult;
            responseCTX.eAPIType    = APIType.AddVideoTranscodeFile;
            responseCTX.lpData      = this.ExtData;
            responseCTX.fsRequest   = this;
            HttpFSResponseCallback(responseCTX);
        }    
        #endregion

        #region Get Transcode File List
        /// <summary>
        /// Callback form of the transcode listing. The reply is handled inside a
        /// SendRequestCallBack passed to SendHttpRequestAsync, and every path through that callback
        /// calls HttpFSResponseCallback once with a status code rather than throwing.
        /// </summary>
        public async void GetTranscodeFileList()
        {
            OperationResult = APIResult.Success;

            string requestUri                     = string.Empty;
            string schemeHostPort                = string.Empty;
            string responseValue                  = string.Empty;
            string sid                            = string.Empty;
            string transCodeFolderPath            = string.Empty;
            string transCodeFileNameList          = string.Empty;
            ulong  totalFileNum                   = 0;
            // One ResponseCTX is created up front and filled by whichever path the callback takes.
            ResponseCTX responseCTX               = new ResponseCTX();

            if (this.RequestParam.ContainsKey("sid"))
                sid = this.RequestParam["sid"];
            
            if (this.RequestParam.ContainsKey("TranscodeFilePath"))
                transCodeFolderPath = this.RequestParam["TranscodeFilePath"];
            // Escapes the folder path for use as a query value, so /Public/My Videos becomes
            // %2FPublic%2FMy%20Videos; a missing key escapes the empty string. The file name list
            // is inserted as given.
            transCodeFolderPath = Uri.EscapeDataString(transCodeFolderPath);

            if (this.RequestParam.ContainsKey("TranscodeFileNameList"))
                transCodeFileNameList = this.RequestParam["TranscodeFileNameList"];

            // totalFileNum comes from RequestParam1, not RequestParam, and defaults to 0.
            if (this.RequestParam1.ContainsKey("totalFileNum"))
                totalFileNum = this.RequestParam1["totalFileNum"];
            
            HttpRequestWebFileManCGI httpRequest = new HttpRequestWebFileManCGI();

            if (this.IsSecureConn == true)
            {
                schemeHostPort  = httpRequest.HOSTNAME_PORT;
                schemeHostPort  = string.Format(schemeHostPort, "https://" ,this.HostName , this.PortNum );

                requestUri       = httpRequest.GET_TRANSCODE_FILES_LIST;
                // Template slots 0 to 5 take the base, CGI path, sid, escaped folder, count and
                // name list in that order.
                requestUri       = string.Format(requestUri, schemeHostPort, httpRequest.FS_REQUEST_CGI, sid, transCodeFolderPath, totalFileNum, transCodeFileNameList);
            }
            else
            {
                schemeHostPort  = httpRequest.HOSTNAME_PORT;
                schemeHostPort  = string.Format(schemeHostPort, "http://" ,this.HostName , this.PortNum );

                requestUri       = httpRequest.GET_TRANSCODE_FILES_LIST;
                requestUri       = string.Format(requestUri, schemeHostPort, httpRequest.FS_REQUEST_CGI, sid, transCodeFolderPath, totalFileNum, transCodeFileNameList);
            }
            
            requestUri += "&" + Guid.NewGuid().ToString("N");
            // Here the fourth argument is a callback rather than null, so the reply is processed
            // inside the lambda instead of from the awaited value.
            await this.QtsWebSocket.SendHttpRequestAsync(  "GET",
                                                            requestUri,
                                                            "",
                                                            new HttpSocketComponent.SendRequestCallBack(async (sender, returenResponse) =>
            {
                // Inside the callback the outcome is again read from
                // QtsWebSocket.RequestOperation.
                OperationResult = this.QtsWebSocket.RequestOperation;

                if (OperationResult == APIResult.FailureNetworkTimeout ||
                   OperationResult == APIResult.SuccessAbort          ||
                   OperationResult == APIResult.Failure)
                {
                    // Failure codes are passed straight to HttpFSResponseCallback and the stream
                    // is left unread.
                    responseCTX.lResult     = OperationResult;
                    responseCTX.eAPIType    = APIType.GetTranscodeFileList;
                    responseCTX.lpData      = this.ExtData;
                    responseCTX.fsRequest   = this;
                    HttpFSResponseCallback(responseCTX);
                    return;
                }

                using(StreamReader streamReader = new StreamReader(returenResponse, Encoding.UTF8))
                {
                    responseValue = await streamReader.ReadToEndAsync();
                }

                returenResponse.Dispose();

                GetTranscodeListResponse getTranscodeListResponse = JsonParser.Deserialize<GetTranscodeListResponse>(responseValue);
                // Maps the parse into a code: a null reply gives Failure, a total of 0 gives
                // FailureFileNotExist, and anything else gives Success after the entries are
                // copied.
                if (getTranscodeListResponse == null)
                {
                    OperationResult = APIResult.Failure;
                }
                else if (getTranscodeListResponse.total == 0)
                {
                    OperationResult = APIResult.FailureFileNotExist;
                }
                else
                {
                    // FileCount takes the server's total, which is also what decides the not-found
                    // case, rather than the number of items in datas.
                    this.FileCount = getTranscodeListResponse.total;
                    
                    foreach (TranscodeItems TranscodeItem in getTranscodeListResponse.datas)
                    {
                        FileEntry fileEntry = new FileEntry();
                        
                        // Each item yields one FileEntry holding the name and the three MP4
                        // variant fields for 240, 360 and 720.
                        fileEntry.FileName = TranscodeItem.filename;
                        fileEntry.Mp4_240  = TranscodeItem.mp4_240;
                        fileEntry.Mp4_360  = TranscodeItem.mp4_360;
                        fileEntry.Mp4_720  = TranscodeItem.mp4_720;

                        // Entries are appended to vFileList; nothing in this method clears it
                        // first.
                        this.vFileList.Add(fileEntry);
                    }

                    OperationResult = APIResult.Success;
                }

                responseCTX.lResult     = OperationResult;
                responseCTX.eAPIType    = APIType.GetTranscodeFileList;
                responseCTX.lpData      = this.ExtData;
                responseCTX.fsRequest   = this;
                HttpFSResponseCallback(responseCTX);
            }));
        }    

        /// <summary>
        /// Awaitable counterpart of GetTranscodeFileList with the same URL. Instead of callback
        /// codes, it returns early on the three failure codes, throws QNAPIResultFailException for
        /// an unparsable reply and throws QNfileNotExistException when total is 0.
        /// </summary>
        public async Task GetTranscodeFileListAsync()
        {
            OperationResult = APIResult.Success;

            string requestUri                     = string.Empty;
            string schemeHostPort                = string.Empty;
            string responseValue                  = string.Empty;
            string sid                            = string.Empty;
            string transCodeFolderPath            = string.Empty;
            string transCodeFileNameList          = string.Empty;
            ulong  totalFileNum                   = 0;

            if (this.RequestParam.ContainsKey("sid"))
                sid = this.RequestParam["sid"];
            
            if (this.RequestParam.ContainsKey("TranscodeFilePath"))
                transCodeFolderPath = this.RequestParam["TranscodeFilePath"];
            transCodeFolderPath = Uri.EscapeDataString(transCodeFolderPath);

            if (this.RequestParam.ContainsKey("TranscodeFileNameList"))
                transCodeFileNameList = this.RequestParam["TranscodeFileNameList"];

            if (this.RequestParam1.ContainsKey("totalFileNum"))
                totalFileNum = this.RequestParam1["totalFileNum"];
            
            HttpRequestWebFileManCGI httpRequest = new HttpRequestWebFileManCGI();

            if (this.IsSecureConn == true)
            {
                schemeHostPort  = httpRequest.HOSTNAME_PORT;
                schemeHostPort  = string.Format(schemeHostPort, "https://" ,this.HostName , this.PortNum );

                requestUri       = httpRequest.GET_TRANSCODE_FILES_LIST;
                requestUri       = string.Format(requestUri, schemeHostPort, httpRequest.FS_REQUEST_CGI, sid, transCodeFolderPath, totalFileNum, transCodeFileNameList);
            }
            else
            {
                schemeHostPort  = httpRequest.HOSTNAME_PORT;
                schemeHostPort  = string.Format(schemeHostPort, "http://" ,this.HostName , this.PortNum );

                requestUri       = httpRequest.GET_TRANSCODE_FILES_LIST;
                requestUri       = string.Format(requestUri, schemeHostPort, httpRequest.FS_REQUEST_CGI, sid, transCodeFolderPath, totalFileNum, transCodeFileNameList);
            }

            requestUri += "&" + Guid.NewGuid().ToString("N");
            var response = await this.QtsWebSocket.SendHttpRequestAsync("GET",
                                                                        requestUri,
                                                                        "", null);
            OperationResult = this.QtsWebSocket.RequestOperation;
            if (OperationResult == APIResult.FailureNetworkTimeout ||
                OperationResult == APIResult.SuccessAbort          ||
                OperationResult == APIResult.Failure)
                return;
            using(StreamReader streamReader = new StreamReader(response, Encoding.UTF8))
            {
                responseValue = await streamReader.ReadToEndAsync();
            }

            response.Dispose();

            GetTranscodeListResponse getTranscodeListResponse = JsonParser.Deserialize<GetTranscodeListResponse>(responseValue);
            if (getTranscodeListResponse == null)
                throw new QNAPIResultFailException();

            // A reply that parses but reports total 0 counts as missing files and leaves FileCount
            // and vFileList unchanged.
            if (getTranscodeListResponse.total == 0)
                throw new QNfileNotExistException();

            this.FileCount = getTranscodeListResponse.total;
            
            foreach (TranscodeItems TranscodeItem in getTranscodeListResponse.datas)
            {
                FileEntry fileEntry = new FileEntry();
                
                fileEntry.FileName = TranscodeItem.filename;
                fileEntry.Mp4_240  = TranscodeItem.mp4_240;
                fileEntry.Mp4_360  = TranscodeItem.mp4_360;
                fileEntry.Mp4_720  = TranscodeItem.mp4_720;

                this.vFileList.Add(fileEntry);
            }

            // Success is set only after all entries have been added, so a caller that sees it can
            // read the full list.
            OperationResult = APIResult.Success;
        }
        
        #endregion
        #endregion
    }
}
