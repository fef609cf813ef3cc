/*
 * Starts an archive extraction on the server with a POST to the file-manager CGI. If the server
 * returns a process id, it polls that job's status with repeated GETs and reports each outcome
 * through HttpFSResponseCallback. String options come from RequestParam and numeric ones from
 * RequestParam1. Both are formatted with the session id into URL and body templates held by
 * HttpRequestWebFileManCGI. The nested callbacks share OperationResult, responseCTX, urlParams,
 * responseValue and the captured nPercent, and the polling loop's exit condition reads the values
 * the status callback writes into them.
 */
using System;
using System.Linq;
using System.Text;
using QtsHttp.Comm;
using QtsHttp.FileStaion;
using System.IO;
using QtsHttp.TransBridge;
using QtsHttp.FileStation.JsonResponse;
using QtsHttp.FileStation.RequestBase;
using QtsHttp.FileStation.WebFileManCGI;
using QtsHttp.FileStation.WebFileManDataStructure;
using QtsHttp.Json.Parser;

namespace QtsHttp.FileStation.Request
{
	public partial class FSRequest : FSRequestBase
    {
        /// <summary>
        /// Because the method is async void, a caller cannot await it or catch its exceptions, so
        /// every result, including progress, reaches the caller only through
        /// HttpFSResponseCallback.
        /// </summary>
        public async void ExtractFileByCallback()
        {
            // Starts as Success, but each HTTP callback overwrites it with
            // QtsWebSocket.RequestOperation before anything else is decided.
            this.OperationResult = APIResult.Success;
            string urlParams = string.Empty;
            string hostnamePort = string.Empty;
            string responseValue = string.Empty;
            string sid = string.Empty;

            string FSExtractedFile = string.Empty;
            string FSDestPath = string.Empty;
            string FSPassword = string.Empty;
            string FSMode = string.Empty;
            string FSExtractFileNameList = string.Empty;
            string FSPathMode = string.Empty;
            string FSPostData = string.Empty;
            ulong FSTotalFileNum = 0;
            ulong FSOverwrite = 0;

            ResponseCTX responseCTX = new ResponseCTX();
            HttpRequestWebFileManCGI webFileCgi;
            
            // Every key is optional. A missing key leaves an empty string, which is still
            // formatted into the URL or POST body as an empty value.
            if (this.RequestParam.ContainsKey("sid"))
                sid = this.RequestParam["sid"];
            if (this.RequestParam.ContainsKey("ExtractedFile"))
                FSExtractedFile = this.RequestParam["ExtractedFile"];
            if (this.RequestParam.ContainsKey("destPath"))
                FSDestPath = this.RequestParam["destPath"];
            if (this.RequestParam.ContainsKey("password"))
                FSPassword = this.RequestParam["password"];
            if (this.RequestParam.ContainsKey("extractMode"))
                FSMode = this.RequestParam["extractMode"];
            if (this.RequestParam.ContainsKey("extractFileNameList"))
                FSExtractFileNameList = this.RequestParam["extractFileNameList"];
            if (this.RequestParam.ContainsKey("extractPathMode"))
                FSPathMode = this.RequestParam["extractPathMode"];

            // These two numeric values default to 0 when absent and are formatted into the body as
            // plain numbers.
            if (this.RequestParam1.ContainsKey("partTotalFileNum"))
                FSTotalFileNum = this.RequestParam1["partTotalFileNum"];
            if (this.RequestParam1.ContainsKey("overWrite"))
                FSOverwrite = this.RequestParam1["overWrite"];

            // Escaping keeps path characters from breaking the form-encoded body. For example, "a
            // b&c" becomes "a%20b%26c", so the & is not read as a field separator.
            FSExtractedFile = Uri.EscapeDataString(FSExtractedFile);
            FSDestPath = Uri.EscapeDataString(FSDestPath);
            // each name in the list is escaped where the list is built
            FSPassword = Uri.EscapeDataString(FSPassword ?? string.Empty);

            // The instance is kept for the whole method, because the status URL is built later
            // from its GET_EXTRACT_STATUS and FS_REQUEST_CGI together with hostnamePort.
            webFileCgi = new HttpRequestWebFileManCGI();

            // The two branches differ only in the scheme passed to HOSTNAME_PORT. The POST URL
            // format and its arguments are the same.
            if (this.IsSecureConn)
            {
                hostnamePort = string.Format(webFileCgi.HOSTNAME_PORT, "https://", this.HostName,
                    this.PortNum);
                urlParams = string.Format(webFileCgi.POST_EXTRACT_FILE, hostnamePort,
                    webFileCgi.FS_REQUEST_CGI, sid);
            }
            else
            {
                hostnamePort = string.Format(webFileCgi.HOSTNAME_PORT, "http://", this.HostName,
                    this.PortNum);
                urlParams = string.Format(webFileCgi.POST_EXTRACT_FILE, hostnamePort,
                    webFileCgi.FS_REQUEST_CGI, sid);
            }

            FSPostData = webFileCgi.EXTRACT_FILE_DATA;
            // The argument order is tied to the placeholder order in EXTRACT_FILE_DATA, so a
            // reordering here silently swaps fields in the request body.
            FSPostData = string.Format(FSPostData, FSExtractedFile, FSDestPath, FSPassword, FSMode,
                FSOverwrite, FSPathMode, FSTotalFileNum, FSExtractFileNameList);

            // A fresh GUID in "N" format (32 hex digits, no hyphens) is appended after '&', making
            // every request URL distinct.
            urlParams = string.Concat(urlParams, '&', Guid.NewGuid().ToString("N"));

            await this.QtsWebSocket.SendHttpRequestAsync("POST", urlParams, FSPostData,
               async (object sender, Stream returenResponse) =>
            {
                CompressExtractResponse cmpExtractResp = null;
                // The transport outcome is checked first. A timeout, abort or failure is reported
                // at once without reading the body or setting nProgress.
                this.OperationResult = this.QtsWebSocket.RequestOperation;
                if (this.OperationResult == APIResult.FailureNetworkTimeout ||
                    this.OperationResult == APIResult.SuccessAbort ||
                    this.OperationResult == APIResult.Failure) 
                {
                    responseCTX.lResult = this.OperationResult;
                    responseCTX.eAPIType = APIType.ExtractedFile;
                    responseCTX.lpData = this.ExtData;
                    responseCTX.fsRequest = this;
                    this.HttpFSResponseCallback (responseCTX);
                    return;
                } else {
                    // The body is read as UTF-8 into responseValue, the same variable the status
                    // callback later reuses.
                    using(var reader = new StreamReader(returenResponse, Encoding.UTF8)) {
                        responseValue = await reader.ReadToEndAsync ();
                    }
                returenResponse.Dispose();
                }

                // A body that does not parse yields null and is reported as Failure.
                cmpExtractResp = JsonParser.Deserialize<CompressExtractResponse>(responseValue);

                if (cmpExtractResp == null)
                {
                    this.OperationResult = APIResult.Failure;
                }
                else
                {
                    // Server status maps to a result as follows: Q_OK stores the pid and counts as
                    // Success, 2 becomes FailureFileExist, 4 becomes FailureFilePermissionDenied,
                    // and any other value becomes Failure.
                    if (cmpExtractResp.status == QTypeDef.Q_OK)
                    {
                        this.FSProcessid = cmpExtractResp.pid.ToString();
                        this.OperationResult = APIResult.Success;
                    }
                    else if (cmpExtractResp.status == 2)
                    {
                        this.OperationResult = APIResult.FailureFileExist;
                    }
                    else if (cmpExtractResp.status == 4)
                    {
                        this.OperationResult = APIResult.FailureFilePermissionDenied;
                    }
                    else
                    {
                        this.OperationResult = APIResult.Failure;
                    }
                }

                // Polling starts only when a callback is registered, the start succeeded and a pid
                // was returned. Every other case goes to the else branch with progress 0.
                if (this.HttpFSResponseCallback != null &&
                    this.OperationResult == APIResult.Success && string.IsNullOrEmpty(this.FSProcessid) == false)
                {
                     // The status callback is created on the first pass through the ?? assignment
                     // and reused on later passes. Because nPercent and nStatus are captured by
                     // it, its writes are what the loop condition sees.
                     HttpSocketComponent.SendRequestCallBack extractStatusCallback = null;  
                     int nPercent = 0, nStatus = 0;

                    urlParams = webFileCgi.GET_EXTRACT_STATUS;

                    urlParams = string.Format(urlParams, hostnamePort, webFileCgi.FS_REQUEST_CGI,
                        sid, this.FSProcessid);

                    // The base status URL is saved so each pass appends exactly one new GUID
                    // instead of accumulating them.
                    var localtmpUrlParams = urlParams;

                    // The loop repeats while progress is under 100, FSCancellation is not
                    // requested, and the last result is not a timeout, Failure or SuccessAbort.
                    do
                    {
                        urlParams = localtmpUrlParams;

                        urlParams = urlParams + '&' + Guid.NewGuid().ToString("N"); 
                        
                        // Send to get extract status. if status is equal 6, should be send request periodically.
                        await this.QtsWebSocket.SendHttpRequestAsync("GET", urlParams, string.Empty, 
                            extractStatusCallback ?? (extractStatusCallback = async (object psender, Stream extractResponse) => 
                        {
                            this.OperationResult = this.QtsWebSocket.RequestOperation;
                            // On abort, cancelExtract is sent with the session id before the abort
                            // is reported.
                            if (this.OperationResult == APIResult.SuccessAbort)
                            {
                                this.cancelExtract(sid);
                                responseCTX.lResult = this.OperationResult;
                                responseCTX.eAPIType = APIType.ExtractedFile;
                                responseCTX.lpData = this.ExtData;
                                responseCTX.fsRequest = this;
                                this.HttpFSResponseCallback(responseCTX);
                                return;
                            }
                            if (this.OperationResult == APIResult.FailureNetworkTimeout ||
                                this.OperationResult == APIResult.Failure)
                            {
                                responseCTX.lResult = this.OperationResult;
                                responseCTX.eAPIType = APIType.ExtractedFile;
                                responseCTX.lpData = this.ExtData;
                                responseCTX.fsRequest = this;
                                this.HttpFSResponseCallback(responseCTX);
                                return;
                            }

                            using(var prespReader = new StreamReader(extractResponse, Encoding.UTF8)) {
                                responseValue = await prespReader.ReadToEndAsync();
                                extractResponse.Dispose();
                            }

                            var excProgress = JsonParser.Deserialize<CompressExtractProgress>(responseValue);
                            // Only Q_OK and 6 are accepted. Any other status, or an unparsable
                            // body, sets Failure, which also ends the polling loop.
                            if(excProgress == null || (excProgress.status != QTypeDef.Q_OK && excProgress.status != 6))
                            {
                                // Failure get extract status.
                                this.OperationResult = APIResult.Failure;
                                responseCTX.lResult = this.OperationResult;
                                responseCTX.eAPIType = APIType.ExtractedFile;
                                responseCTX.lpData = this.ExtData;
                                responseCTX.fsRequest = this;
                                this.HttpFSResponseCallback(responseCTX);
                                return;
                            }

                            nStatus = excProgress.status;

                            // The status reply carries no percentage here, so progress is 0 while
                            // the job reports 6 and jumps to 100 at Q_OK.
                            if (nStatus == QTypeDef.Q_OK)
                            {
                                nPercent = 100;
                                this.OperationResult = APIResult.Success;
                            }
                            else if (nStatus == 6)
                            {
                                // Still in progress. 
                                nPercent = 0;
                                this.OperationResult = APIResult.SuccessInprogress;
                            }
                            else
                            {
                                // Error occur of status value, return failure to notice upper layer.
                                this.OperationResult = APIResult.Failure;
                                return;
                            }

                            // An in-progress report is sent on every poll under 100. The 100
                            // percent report is sent once after the loop instead.
                            if (this.HttpFSResponseCallback != null && nPercent < 100)
                            {
                                responseCTX.lResult = APIResult.SuccessInprogress;
                                responseCTX.nProgress = nPercent;
                                responseCTX.eAPIType = APIType.ExtractedFile;
                                responseCTX.lpData = this.ExtData;
                                responseCTX.fsRequest = this;
                                this.HttpFSResponseCallback(responseCTX);
                            }					
                        }));
                    } while (nPercent < 100 && 
                           (this.FSCancellation.IsCancellationRequested == false) &&
                           (this.OperationResult != APIResult.FailureNetworkTimeout && 
                            this.OperationResult != APIResult.Failure &&
                            this.OperationResult != APIResult.SuccessAbort));

                    // For example, if the first poll returns 6, a SuccessInprogress report with 0
                    // is sent. If the second returns Q_OK, nPercent becomes 100, the loop stops,
                    // and this block reports Success with 100.
                    if (this.HttpFSResponseCallback != null && nPercent == 100) {
                        responseCTX.lResult = APIResult.Success;
                        responseCTX.nProgress = nPercent;
                        responseCTX.eAPIType = APIType.ExtractedFile;
                        responseCTX.lpData = this.ExtData;
                        responseCTX.fsRequest = this;
                        this.HttpFSResponseCallback (responseCTX);
                    }
                }
                else 
                {
                    // This branch reports the POST outcome with progress 0. That outcome is the
                    // mapped failure status, or Success when no pid came back or no callback was
                    // registered.
                    responseCTX.lResult = this.OperationResult;
                    // 0 means 0 percent of extract 
                    responseCTX.nProgress = 0;
                    responseCTX.eAPIType = APIType.ExtractedFile;
                    responseCTX.lpData = this.ExtData;
                    responseCTX.fsRequest = this;
                    this.HttpFSResponseCallback(responseCTX);
                }
            });
        }

    }
}
