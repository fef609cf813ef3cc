/*
 * Extends FSRequest with two File Station operations, both built from HttpRequestWebFileManCGI
 * templates and sent through QtsWebSocket. HttpFSMoveAsyncRequest reads the sid, paths and mode
 * from RequestParam and RequestParam1, POSTs a move and stores the server's process id in
 * FSProcessid. When HttpFSSyncProgressCallback is set, it then polls the move status until it
 * reaches 100 percent or FSCancellation is signalled. HttpFSCreateShareLinkAsyncRequest sends a
 * first POST; its callback takes the link URL and expiry from the server and sends a second POST
 * with them, whose answer fills ShareLink and goes to HttpFSResponseCallback. Both methods read
 * the transport outcome from QtsWebSocket.RequestOperation before they touch a response stream,
 * and both leave the outcome in OperationResult.
 */
using System;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.IO;
using System.Threading.Tasks;
using System.Runtime.Serialization.Json;
using System.Net.Http;
using QtsHttp.FileStation.WebFileManCGI;
using QtsHttp.FileStation.WebFileManDataStructure;
using QtsHttp.FileStation.RequestBase;
using QtsHttp.Comm;
using QtsHttp.Comm.QnException;
using QtsHttp.FileStaion;
using QtsHttp.TransBridge;
using QtsHttp.Json.Parser;
using QtsHttp.FileStation.JsonResponse;

namespace QtsHttp.FileStation.Request
{
    public partial class FSRequest : FSRequestBase
    {
        /// <summary>
        /// Returns a Task, so the exceptions thrown for a bad or refused move reach the awaiting
        /// caller. Transport failures do not throw: they end the method early and leave the failure
        /// value in OperationResult.
        /// </summary>
        public async Task HttpFSMoveAsyncRequest()
        {
            // Starts from Success so that a run which ends without error is reported as Success.
            this.OperationResult = APIResult.Success;

            String strApiPath = string.Empty;
            String strHostNamePort = string.Empty;
            String strResponse = string.Empty;
            String strAuthSid = string.Empty;
            String strSourcePath = string.Empty;
            String strSourceFilename = string.Empty;
            String strToPath = string.Empty;
            // Stays 0 when RequestParam1 has no "mode" entry, and is then sent as 0 in the move
            // payload.
            int moveMode = 0;

            // Any key that is absent leaves its variable as an empty string, and that empty value
            // is still formatted into the URL or the payload.
            if (this.RequestParam.ContainsKey("sid"))
                strAuthSid = this.RequestParam["sid"];
            if (this.RequestParam.ContainsKey("sourcepath"))
                strSourcePath = this.RequestParam["sourcepath"];
            if (this.RequestParam.ContainsKey("sourcefilename"))
                strSourceFilename = this.RequestParam["sourcefilename"];
            if (this.RequestParam.ContainsKey("destpath"))
                strToPath = this.RequestParam["destpath"];
            if (this.RequestParam1.ContainsKey("mode"))
                moveMode = (int)this.RequestParam1["mode"];

            // Escaping makes the values fit in the form payload, so "My File.txt" is sent as
            // "My%20File.txt". The sid is not escaped and goes into the URL as it stands.
            strSourcePath = Uri.EscapeDataString(strSourcePath);
            strSourceFilename = Uri.EscapeDataString(strSourceFilename);
            strToPath = Uri.EscapeDataString(strToPath);

            HttpRequestWebFileManCGI webFileCgi = new HttpRequestWebFileManCGI();

            // The two branches differ only in the scheme passed as the first HOSTNAME_PORT
            // argument. That string is kept in strHostNamePort and used again for the progress
            // URL.
            if (this.IsSecureConn)
            {
                strHostNamePort = webFileCgi.HOSTNAME_PORT;
                strHostNamePort = String.Format(strHostNamePort, "https://", this.HostName, this.PortNum);
                strApiPath = webFileCgi.POST_MOVE_PATH;
                // Fills the move template with the scheme/host/port string, the CGI name and the
                // sid, in that order.
                strApiPath = String.Format(strApiPath, strHostNamePort, webFileCgi.FS_REQUEST_CGI, strAuthSid);
            }
            else
            {
                strHostNamePort = webFileCgi.HOSTNAME_PORT;
                strHostNamePort = String.Format(strHostNamePort, "http://", this.HostName, this.PortNum);
                strApiPath = webFileCgi.POST_MOVE_PATH;
                strApiPath = String.Format(strApiPath, strHostNamePort, webFileCgi.FS_REQUEST_CGI, strAuthSid);
            }

            String strDataPayload = webFileCgi.MOVE_DATA;
            // Argument order matters to the MOVE_DATA template: file name, source path,
            // destination path, then the numeric mode.
            strDataPayload = String.Format(strDataPayload, strSourceFilename, strSourcePath, strToPath,moveMode);

            // Appends a 32-hex-digit GUID (format "N", no hyphens), so each move request has a
            // different URL.
            strApiPath = strApiPath + "&" + Guid.NewGuid().ToString("N");

            Stream returenResponse = await this.QtsWebSocket.SendHttpRequestAsync("POST", strApiPath, strDataPayload);

            // The socket reports the outcome through RequestOperation rather than through the
            // returned stream. The three listed values mean no usable body came back, so reading
            // returenResponse is skipped.
            this.OperationResult = this.QtsWebSocket.RequestOperation;
            if (this.OperationResult == APIResult.FailureNetworkTimeout ||
               this.OperationResult == APIResult.SuccessAbort || this.OperationResult == APIResult.Failure
              )
            {
                return;
            }

            using (StreamReader streamReader = new StreamReader(returenResponse, Encoding.UTF8))
            {
                strResponse = await streamReader.ReadToEndAsync();   //Success = Async
            }

            // A body that does not parse yields null, which is treated the same as a refused
            // request.
            MoveFileResponse startMoveFileResponse = JsonParser.Deserialize<MoveFileResponse>(strResponse);

            if (startMoveFileResponse == null)
                throw new QNAPIResultFailException();

            // Only Q_OK stores the pid. Without a pid, the progress loop below cannot be entered.
            if (startMoveFileResponse.status == QTypeDef.Q_OK)
            {
                this.FSProcessid = startMoveFileResponse.pid.ToString();
                this.OperationResult = APIResult.Success;
            }
            else
            {
                // Status 2 and status 4 get their own exception types. Any other non-OK status
                // falls through to the generic failure exception.
                if (startMoveFileResponse.status == 2)
                    throw new QNfileExistException();
                if (startMoveFileResponse.status == 4)
                    throw new QNfilePermissionDeniedException();
                throw new QNAPIResultFailException();
            }

            //check the move progress if the delegate having been assigned
            if (this.HttpFSSyncProgressCallback != null && this.OperationResult == APIResult.Success && !String.IsNullOrEmpty(this.FSProcessid))
            {

                // Holds the last percentage reported. It decides, after the loop, whether the
                // callback fires.
                int percent;
                percent = 0;

                strApiPath = webFileCgi.GET_QSYNC_GET_MOVE_STATUS;
                strApiPath = String.Format(strApiPath, strHostNamePort, webFileCgi.FS_REQUEST_CGI, strAuthSid, this.FSProcessid);
                // Keeps the URL without a GUID suffix, so that each poll appends exactly one fresh
                // suffix instead of adding one more per iteration.
                var tempApiPath = strApiPath;

                // Polls back to back with no delay between requests. The loop ends only on a
                // transport failure (return), a bad status (throw), reaching 100 percent, or
                // cancellation.
                while (true)
                {
                    strApiPath = tempApiPath + "&" + Guid.NewGuid().ToString("N");

                    // A GET with an empty body. The process id is already part of the status URL.
                    Stream progressResponse = await this.QtsWebSocket.SendHttpRequestAsync("GET", strApiPath, "");

                    this.OperationResult = this.QtsWebSocket.RequestOperation;
                    if (this.OperationResult == APIResult.FailureNetworkTimeout ||
                       this.OperationResult == APIResult.SuccessAbort || this.OperationResult == APIResult.Failure
                      )
                    {
                        return;
                    }

                    using (StreamReader streamReader = new StreamReader(progressResponse, Encoding.UTF8))
                    {
                        strResponse = await streamReader.ReadToEndAsync();   //Success = Async
                        progressResponse.Dispose();
                    }

                    MoveCopyProgressInfo progressInfo = JsonParser.Deserialize<MoveCopyProgressInfo>(strResponse);

                    // A missing body or any non-OK status stops polling with an exception, even if
                    // the move is still running on the server.
                    if (progressInfo == null || progressInfo.status != QTypeDef.Q_OK)
                        throw new QNAPIResultFailException();

                    percent = progressInfo.percent;
                    this.OperationResult = APIResult.Success;

                    // Cancellation is checked only after a successful poll. It stops the local
                    // loop; nothing here sends a cancel to the server.
                    if (percent >= 100 || this.FSCancellation.IsCancellationRequested)
                        break;
                }

                // Fires only on exactly 100. A cancelled loop, or a reported value above 100, ends
                // without a callback, and no intermediate percentages are ever passed on.
                if (percent == 100)
                    this.HttpFSSyncProgressCallback(this.ExtData, percent);
            }
        }

        /// <summary>
        /// Declared async void, so the caller cannot await it or catch its exceptions. The outcome
        /// is delivered only through HttpFSResponseCallback, once per send sequence.
        /// </summary>
        public async void HttpFSCreateShareLinkAsyncRequest()
        {
            this.OperationResult    = APIResult.Success;

            string urlParams        = String.Empty;
            string hostnamePort     = String.Empty;
            string responseValue    = String.Empty;
            string sid              = String.Empty;
            string password         = String.Empty;
            string hostName         = String.Empty;
            string filePath         = String.Empty;
            string fileName         = String.Empty;
            string emailAddress     = String.Empty;
            string emailSubject     = String.Empty;
            string emailContent     = String.Empty;
            // Defaults to 0. It is compared with WFM_VALID_DURATION_SPECIFIED_TIME_TYPE to decide
            // whether a date-time and an explicit expiry are sent.
            ulong  validDurationType = 0;
            // Stays 0 unless RequestParam1 supplies "useSSL". In the non-mail template it is
            // combined with IsSecureConn to produce strSSL; in the mail template it is passed as
            // the raw number.
            int    useSSL = 0;
            string strDateTime;
            string linkDataParams;
            string strDownloadType;
            string strValidDuration;
            // Never assigned anything else here, so an empty string is formatted into both
            // templates.
            string strNetwork       = String.Empty;
            string strExpireTime;
            // A single context object is shared by both callbacks. Each report sets the same four
            // fields before HttpFSResponseCallback is invoked.
            ResponseCTX responseCTX;
            string strHasPwd;
            string strSSL;
            HttpRequestWebFileManCGI webFileCgi;

            if (this.RequestParam != null && this.RequestParam.ContainsKey("sid"))
                sid = this.RequestParam["sid"];
            if (this.RequestParam1 != null && this.RequestParam1.ContainsKey("validDurationType"))
                validDurationType = (ulong)this.RequestParam1["validDurationType"];
            if (this.RequestParam1 != null && this.RequestParam1.ContainsKey("useSSL"))
                useSSL = (int)this.RequestParam1["useSSL"];

            webFileCgi = new HttpRequestWebFileManCGI();

            // Precondition: when the specified-time duration is chosen, RequestParam must be
            // non-null and hold "datetime", or the indexer throws before any request is sent. For
            // other durations strDateTime is empty.
            strDateTime = validDurationType == DsGetShareLink.WFM_VALID_DURATION_SPECIFIED_TIME_TYPE ? String.Format(webFileCgi.GET_LINK_DATA_WITH_DATETIME, Uri.EscapeDataString(this.RequestParam["datetime"])) : String.Empty;

            if (this.RequestParam != null && this.RequestParam.ContainsKey("password"))
                password = this.RequestParam["password"];                                                       //Password Maybe Is Null
            if(this.RequestParam != null &&  this.RequestParam.ContainsKey("hostName"))
                hostName = this.RequestParam["hostName"];
            if (this.RequestParam != null && this.RequestParam.ContainsKey("filePath"))
                filePath = this.RequestParam["filePath"];

            if (this.RequestParam != null && this.RequestParam.ContainsKey("fileName")) //Must To Check From Response Data
                fileName = this.RequestParam["fileName"];                               

            if (this.RequestParam != null && this.RequestParam.ContainsKey("emailaddressee"))
                emailAddress = this.RequestParam["emailaddressee"];

            if (this.RequestParam != null && this.RequestParam.ContainsKey("emailsubject"))
                emailSubject = this.RequestParam["emailsubject"];

            if (this.RequestParam != null && this.RequestParam.ContainsKey("emailcontent"))
                emailContent = this.RequestParam["emailcontent"];

            // Requires RequestParam1 to be non-null. A missing key defaults to 1, and the value is
            // shifted to a zero-based index, so downloadtype 2 selects gDownloadLinkTypes[1]. The
            // key "validdurationtype" on the next line is separate from "validDurationType" read
            // above.
            strDownloadType     = gDownloadLinkTypes[(this.RequestParam1.ContainsKey("downloadtype") ? this.RequestParam1["downloadtype"] : 1) - 1];       //Network/P2P/HTTP
            strValidDuration    = gValidDurationTypes[(this.RequestParam1.ContainsKey("validdurationtype") ? this.RequestParam1["validdurationtype"] : 1) - 1];  //1H/1D/1W/1M/Permanently/Specific

            // Computed before the escaping below, so a null password still yields "false" and does
            // not reach EscapeDataString.
            strHasPwd           = (password == null || password == string.Empty) ? "false" : "true";
            strSSL              = useSSL == 0 && this.IsSecureConn == true ? "&_sc_hdr_x-forwarded_proto=https" : "";  //Forward HTTPS Connection

            // The null-coalescing fallback is needed because "password" may be present with a null
            // value, and EscapeDataString would throw on null.
            password            = Uri.EscapeDataString(password ?? string.Empty);
            hostName            = Uri.EscapeDataString(hostName);
            filePath            = Uri.EscapeDataString(filePath);
            fileName            = Uri.EscapeDataString(fileName);
            emailAddress        = Uri.EscapeDataString(emailAddress);
            emailSubject        = Uri.EscapeDataString(emailSubject);
            emailContent        = Uri.EscapeDataString(emailContent);
            
            // For a specified time, the expiry comes from ShareLink.ExpireTime, so ShareLink must
            // already be set. Every other duration sends "&expire_time=0".
            if (validDurationType == DsGetShareLink.WFM_VALID_DURATION_SPECIFIED_TIME_TYPE )
            {         
                strExpireTime = webFileCgi.GET_LINK_DATA_WITH_EXPIRETIME;
                strExpireTime = String.Format(strExpireTime, this.ShareLink.ExpireTime);
            }
            else
                strExpireTime = "&expire_time=0";

            // The test runs on the escaped address; an empty address stays empty after escaping
            // and selects the plain template.
            if (emailAddress != string.Empty && emailAddress.Length > 0)
            {
                 linkDataParams = webFileCgi.CREATE_LINK_DATA_WITH_MAIL;
                 // The mail template takes more arguments: strHasPwd and strDateTime each appear
                 // twice, and useSSL is passed as its number rather than as strSSL. The index
                 // positions must match CREATE_LINK_DATA_WITH_MAIL.
                 linkDataParams = String.Format(linkDataParams,
                                               strDownloadType,
                                               emailAddress,
                                               emailSubject,
                                               emailContent,
                                               strValidDuration,
                                               strDateTime,
                                               password,
                                               strHasPwd,
                                               hostName,
                                               useSSL,
                                               strHasPwd,
                                               fileName,
                                               filePath,
                                               strNetwork,
                                               this.ShareLink.URL,
                                               strDateTime,
                                               strExpireTime);
            }
            else
            {
                // Here the link URL argument is the current ShareLink.URL. The callback later
                // rebuilds the same parameters with the URL returned by the server.
                linkDataParams = webFileCgi.CREATE_LINK_DATA;
                linkDataParams = String.Format(linkDataParams,
                                               strDownloadType,
                                               strValidDuration,
                                               strDateTime,
                                               password,
                                               strHasPwd,
                                               hostName,
                                               strSSL,
                                               fileName,
                                               filePath,
                                               strNetwork,
                                               this.ShareLink.URL,
                                               strExpireTime);
            } 


            // In the HTTPS branch the link parameters are also appended to the URL's query. In the
            // HTTP branch they travel only as the POST body (linkDataParams).
            if (this.IsSecureConn)
            {
                hostnamePort = webFileCgi.HOSTNAME_PORT;
                hostnamePort = String.Format(hostnamePort, "https://", this.HostName, this.PortNum);
                urlParams = webFileCgi.POST_CREATE_LINK_LIST;
                urlParams = String.Format(urlParams, hostnamePort,webFileCgi.FS_REQUEST_CGI,sid);
                urlParams = urlParams + "&" + linkDataParams;
            }
            else
            {
                hostnamePort = webFileCgi.HOSTNAME_PORT;
                hostnamePort = String.Format(hostnamePort, "http://", this.HostName, this.PortNum);
                urlParams = webFileCgi.POST_CREATE_LINK_LIST;
                urlParams = String.Format(urlParams, hostnamePort, webFileCgi.FS_REQUEST_CGI, sid);
            }


            // Created once and captured by both lambdas, so each report overwrites the same
            // instance.
            responseCTX = new ResponseCTX();

            // Runs when the first POST completes. It captures and reassigns the method's locals
            // (strExpireTime, fileName, linkDataParams, urlParams, responseValue), so the second
            // request is built from values changed here.
            HttpSocketComponent.SendRequestCallBack processCallback = async (sender, returenResponse) =>
            {
                // Reset to null on each run of processCallback, so the check further down always
                // builds a new handler.
                HttpSocketComponent.SendRequestCallBack activeCallback = null;

                // Transport failure on the first POST is reported straight to
                // HttpFSResponseCallback, and no second request is made.
                this.OperationResult = this.QtsWebSocket.RequestOperation;
                if (this.OperationResult == APIResult.FailureNetworkTimeout ||
                    this.OperationResult == APIResult.SuccessAbort || this.OperationResult == APIResult.Failure
                  )
                {
                    responseCTX.lResult = this.OperationResult;
                    responseCTX.eAPIType = APIType.CreateShareLink;
                    responseCTX.lpData = this.ExtData;
                    responseCTX.fsRequest = this;

                    this.HttpFSResponseCallback(responseCTX);

                    return;
                }

                using (StreamReader streamReader = new StreamReader(returenResponse, Encoding.UTF8))
                {
                    responseValue = await streamReader.ReadToEndAsync();   //Success = Async
                }

                returenResponse.Dispose();

                // A missing body or any non-OK status only sets Failure, which is reported at the
                // end of this callback without throwing.
                var shareLinkResponse = JsonParser.Deserialize<CreShareLinkResponse>(responseValue);
                if (shareLinkResponse == null || shareLinkResponse.status != QTypeDef.Q_OK)
                {
                    this.OperationResult = APIResult.Failure;
                }
                else
                {
                    // Keeps the server's expire_time as text, for use in the rebuilt expiry
                    // parameter.
                    strExpireTime = shareLinkResponse.expire_time.ToString();
                    // Each entry overwrites the previous one, so with several links the last
                    // entry's URL and filename win. With no entries, ShareLinkURL keeps whatever
                    // value it already had.
                    foreach (CreShareLinksInfo shareLink in shareLinkResponse.links)
                    {
                        this.ShareLinkURL = shareLink.link_url;
                        fileName = shareLink.filename;
                        // The filename is escaped here because it goes back into the form payload
                        // of the second request.
                        fileName = Uri.EscapeDataString(fileName ?? string.Empty);
                    }

                    this.OperationResult = APIResult.Success;
                }

                // A second request is sent only after a successful first response with a non-empty
                // link URL. Otherwise control reaches the single failure or success report at the
                // bottom.
                if (this.OperationResult == APIResult.Success && !string.IsNullOrEmpty(this.ShareLinkURL))
                {
                    // Unlike the first request, the specified-time expiry now uses the server's
                    // expire_time instead of ShareLink.ExpireTime.
                    if (validDurationType == DsGetShareLink.WFM_VALID_DURATION_SPECIFIED_TIME_TYPE)
                        strExpireTime = String.Format(webFileCgi.GET_LINK_DATA_WITH_EXPIRETIME, strExpireTime);
                    else
                        strExpireTime = "&expire_time=0";

                    // Same template choice and argument order as before the first request. Only
                    // the link URL (now ShareLinkURL), the filename and the expiry can differ.
                    if (emailAddress != string.Empty && emailAddress.Length > 0)
                    {
                        linkDataParams = String.Format(webFileCgi.CREATE_LINK_DATA_WITH_MAIL,
                                                       strDownloadType,
                                                       emailAddress,
                                                       emailSubject,
                                                       emailContent,
                                                       strValidDuration,
                                                       strDateTime,
                                                       password,
                                                       strHasPwd,
                                                       hostName,
                                                       useSSL,
                                                       strHasPwd,
                                                       fileName,
                                                       filePath,
                                                       strNetwork,
                                                       this.ShareLinkURL,
                                                       strDateTime,
                                                       strExpireTime);
                    }
                    else
                    {
                        linkDataParams = String.Format(webFileCgi.CREATE_LINK_DATA,
                                                       strDownloadType,
                                                       strValidDuration,
                                                       strDateTime,
                                                       password,
                                                       strHasPwd,
                                                       hostName,
                                                       strSSL,
                                                       fileName,
                                                       filePath,
                                                       strNetwork,
                                                       this.ShareLinkURL,
                                                       strExpireTime);
                    }

                    // Same URL construction as for the first request, including the query copy of
                    // linkDataParams on HTTPS only.
                    if (this.IsSecureConn)
                    {
                        hostnamePort = webFileCgi.HOSTNAME_PORT;
                        hostnamePort = String.Format(hostnamePort, "https://", this.HostName, this.PortNum);
                        urlParams = webFileCgi.POST_CREATE_LINK_LIST;
                        urlParams = String.Format(urlParams, hostnamePort, webFileCgi.FS_REQUEST_CGI, sid);
                        urlParams = urlParams + "&" + linkDataParams;
                    }
                    else
                    {
                        hostnamePort = webFileCgi.HOSTNAME_PORT;
                        hostnamePort = String.Format(hostnamePort, "http://", this.HostName, this.PortNum);
                        urlParams = webFileCgi.POST_CREATE_LINK_LIST;
                        urlParams = String.Format(urlParams, hostnamePort, webFileCgi.FS_REQUEST_CGI, sid);
                    }


                    if (activeCallback == null)
                    {
                        // Handles the second POST. Its result, not the first one's, fills
                        // ShareLink and is the value reported.
                        activeCallback = async (senderActive, activeReturenResponse) =>
                        {
                            // A transport failure on the second POST is reported with the failure
                            // value, and ShareLink is left untouched.
                            this.OperationResult = this.QtsWebSocket.RequestOperation;
                            if (this.OperationResult == APIResult.FailureNetworkTimeout ||
                                this.OperationResult == APIResult.SuccessAbort || this.OperationResult == APIResult.Failure
                              )
                            {
                                responseCTX.lResult = this.OperationResult;
                                responseCTX.eAPIType = APIType.CreateShareLink;
                                responseCTX.lpData = this.ExtData;
                                responseCTX.fsRequest = this;
                                this.HttpFSResponseCallback(responseCTX);

                                return;
                            }

                            using (StreamReader activeStreamReader = new StreamReader(activeReturenResponse, Encoding.UTF8))
                            {
                                responseValue = await activeStreamReader.ReadToEndAsync();   //Success = Async
                            }

                            activeReturenResponse.Dispose();

                            CreShareLinkResponse activeShareLinkResponse =
                                        JsonParser.Deserialize<CreShareLinkResponse>(responseValue);
                            if (activeShareLinkResponse == null || activeShareLinkResponse.status != QTypeDef.Q_OK)
                            {
                                this.OperationResult = APIResult.Failure;
                            }
                            else
                            {
                                // ShareLink receives the expiry, URL and filename from this second
                                // response. The filename is stored unescaped, unlike the local
                                // fileName.
                                this.ShareLink.ExpireTime = activeShareLinkResponse.expire_time.ToString();

                                // As in the first callback, the last entry in links decides the
                                // stored URL and filename.
                                foreach (CreShareLinksInfo activeShareLink in activeShareLinkResponse.links)
                                {
                                    this.ShareLink.URL = activeShareLink.link_url;
                                    this.ShareLink.FileName = activeShareLink.filename;
                                }

                                this.OperationResult = APIResult.Success;
                            }

                            // the answer of the second request is the result
                            responseCTX.lResult = this.OperationResult;
                            responseCTX.eAPIType = APIType.CreateShareLink;
                            responseCTX.lpData = this.ExtData;
                            responseCTX.fsRequest = this;
                            this.HttpFSResponseCallback(responseCTX);
                        };
                    }

                    // Chains the second request from inside the first callback.
                    // HttpFSResponseCallback is then called by activeCallback, not here.
                    await this.QtsWebSocket.SendHttpRequestAsync("POST", urlParams, linkDataParams, activeCallback);
                    // Returning here keeps the report below from firing a second time for the same
                    // call.
                    return;
                }

                // Reached when the first response failed, or when it succeeded but produced no
                // link URL; in both cases this is the only report.
                responseCTX.lResult = this.OperationResult;
                responseCTX.eAPIType = APIType.CreateShareLink;
                responseCTX.lpData = this.ExtData;
                responseCTX.fsRequest = this;

                this.HttpFSResponseCallback(responseCTX);
            };

            // Starts the sequence; the method finishes once this send returns, and every result
            // after that is handled in processCallback.
            await this.QtsWebSocket.SendHttpRequestAsync("POST", urlParams, linkDataParams, processCallback);
        }
    }   //public partial class FSRequest : FSRequestBase

}   //namespace QtsHttp.FileStation.Request
