/*
 * Starts a copy of one file on the server through the web file manager CGI and then follows the
 * copy until it finishes, in two forms: one driven by callbacks and one that can be awaited. Both
 * forms read sid, source path, file name and destination path from RequestParam and mode from
 * RequestParam1. They build the URL with http or https according to IsSecureConn and POST the
 * COPY_DATA body. A Q_OK reply yields a process id in FSProcessid, which is then polled through
 * GET_QSYNC_GET_COPY_STATUS until it reports 100 percent, a poll fails, or FSCancellation is
 * requested. Both forms write the instance fields OperationResult and FSProcessid as they go.
 */
using QtsHttp.Comm;
using QtsHttp.FileStation.JsonResponse;
using QtsHttp.FileStation.RequestBase;
using QtsHttp.FileStation.WebFileManCGI;
using QtsHttp.FileStaion;
using QtsHttp.Json.Parser;
using QtsHttp.TransBridge;
using System;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using QnException = QtsHttp.Comm.QnException;

namespace QtsHttp.FileStation.Request
{
    public partial class FSRequest : FSRequestBase
    {
        /// <summary>
        /// Callback form of the copy. Being async void, a caller cannot await it, so every outcome,
        /// including progress, reaches the caller only through HttpFSResponseCallback.
        /// </summary>
        private async void CopyFileByCallback()
        {
            string sid;
            string sourcepath, sourcefilename, destpath;
            string urlParams;
            string postData;
            string hostnamePort;
            string responseValue;
            int mode;
            int nPercent;
            ResponseCTX responseCTX;
            HttpRequestWebFileManCGI webFileCgi;

            // Reset so that a result left over from an earlier request on this instance does not
            // decide the checks below.
            OperationResult = APIResult.Success;
            urlParams = String.Empty;
            hostnamePort = String.Empty;
            postData = String.Empty;
            responseValue = String.Empty;
            sid = String.Empty;
            sourcepath = String.Empty;
            sourcefilename = String.Empty;
            destpath = String.Empty;
            mode = 0;
            nPercent = 0;
            // One context object is reused for every report in this run. Its fields are
            // overwritten before each invoke, so a value such as nProgress stays set from an
            // earlier report unless it is assigned again.
            responseCTX = new ResponseCTX();

            if (RequestParam.ContainsKey("sid"))
                sid = RequestParam["sid"];

            if (RequestParam.ContainsKey("sourcepath"))
                sourcepath = RequestParam["sourcepath"];

            if (RequestParam.ContainsKey("sourcefilename"))
                sourcefilename = RequestParam["sourcefilename"];

            if (RequestParam.ContainsKey("destpath"))
                destpath = RequestParam["destpath"];

            // When mode is absent it stays 0, and that 0 is still formatted into the body.
            if (RequestParam1.ContainsKey("mode"))
                mode = (int)RequestParam1["mode"];

            // Escaping keeps separators and spaces from breaking the form fields. For example,
            // "/Public/a b" becomes "%2FPublic%2Fa%20b".
            sourcepath = Uri.EscapeDataString(sourcepath);
            sourcefilename = Uri.EscapeDataString(sourcefilename);
            destpath = Uri.EscapeDataString(destpath);

            webFileCgi = new HttpRequestWebFileManCGI();

            /* URI Construction */
            if (IsSecureConn == true)
            {
                // The host template is filled with scheme, HostName and PortNum in that order. The
                // two branches differ only in the scheme string.
                hostnamePort = webFileCgi.HOSTNAME_PORT;
                hostnamePort = String.Format(hostnamePort,
                                             "https://",
                                             HostName,
                                             PortNum);
                // The copy path template takes the base address, the CGI name and the sid, in that
                // order.
                urlParams = webFileCgi.POST_COPY_PATH;
                urlParams = String.Format(
                    urlParams,
                    hostnamePort,
                    webFileCgi.FS_REQUEST_CGI,
                    sid);
            }
            else
            {
                hostnamePort = webFileCgi.HOSTNAME_PORT;
                hostnamePort = String.Format(hostnamePort,
                                             "http://",
                                             HostName,
                                             PortNum);
                urlParams = webFileCgi.POST_COPY_PATH;
                urlParams = String.Format(
                    urlParams,
                    hostnamePort,
                    webFileCgi.FS_REQUEST_CGI,
                    sid);
            }

            // postData
            postData = webFileCgi.COPY_DATA;

            // The argument order (file name, source path, destination path, mode) must match the
            // placeholders in COPY_DATA.
            postData = String.Format(
                postData,
                sourcefilename,
                sourcepath,
                destpath,
                mode);

            // Appends a 32-hex-digit GUID with no dashes ("N" format), so no two requests share
            // the same URL.
            urlParams += "&" + Guid.NewGuid().ToString("N");
            await QtsWebSocket.SendHttpRequestAsync(
                "POST",
                urlParams,
                postData,
                async (sender, returenResponse) =>
                {
                    // The transport outcome is read from QtsWebSocket.RequestOperation rather than
                    // from the lambda arguments. On timeout, abort or failure, the stream is not
                    // read, and the result is reported straight away.
                    OperationResult = QtsWebSocket.RequestOperation;
                    if (OperationResult == APIResult.FailureNetworkTimeout ||
                        OperationResult == APIResult.SuccessAbort ||
                        OperationResult == APIResult.Failure)
                    {
                        responseCTX.lResult = OperationResult;
                        responseCTX.eAPIType = APIType.CopyFile;
                        responseCTX.lpData = ExtData;
                        responseCTX.fsRequest = this;
                        HttpFSResponseCallback?.Invoke(responseCTX);
                        return;
                    }

                    using (StreamReader reader = new StreamReader(returenResponse, Encoding.UTF8))
                    {
                        responseValue = await reader.ReadToEndAsync();
                    }

                    // The status is mapped as follows: Q_OK starts tracking, 2 becomes
                    // FailureFileExist, 4 becomes FailurePermissionDenied, and any other status or
                    // an unparsable body becomes Failure.
                    CopyFileResponse jsonResp = JsonParser.Deserialize<CopyFileResponse>(responseValue);
                    if (jsonResp == null)
                    {
                        OperationResult = APIResult.Failure;
                    }
                    else if (jsonResp.status == WebFileManDataStructure.QTypeDef.Q_OK)
                    {
                        // The process id is kept on the instance because the status URL below is
                        // built from it. An empty id skips polling.
                        FSProcessid = jsonResp.pid.ToString();
                        OperationResult = APIResult.Success;
                    }
                    else if (jsonResp.status == 2)
                    {
                        OperationResult = APIResult.FailureFileExist;
                    }
                    else if (jsonResp.status == 4)
                    {
                        OperationResult = APIResult.FailureFilePermissionDenied;
                    }
                    else
                    {
                        OperationResult = APIResult.Failure;
                    }

                    // Polling runs only when a callback exists. Without one, execution falls
                    // through to the final null-safe invoke, which then does nothing.
                    if (HttpFSResponseCallback != null &&
                             OperationResult == APIResult.Success &&
                             !String.IsNullOrEmpty(FSProcessid))
                    {
                        /* 
                        * Moving or Copying files is 
                        * carried out in the background. 
                        * Wait for copying to be completed. 
                        */
                        urlParams = webFileCgi.GET_QSYNC_GET_COPY_STATUS;
                        urlParams = String.Format(urlParams,
                                                  hostnamePort,
                                                  webFileCgi.FS_REQUEST_CGI,
                                                  sid,
                                                  FSProcessid
                                                  );

                        // The base status URL is kept so that each pass appends exactly one fresh
                        // GUID instead of piling them up.
                        string gCopyStatusUrl = urlParams;
                        do
                        {
                            urlParams = gCopyStatusUrl;
                            urlParams += "&" + Guid.NewGuid().ToString("N");
                            // The loop condition depends on the nPercent and OperationResult
                            // values this lambda writes, so every pass's decision rests on the
                            // reply to that pass.
                            await QtsWebSocket.SendHttpRequestAsync("GET", urlParams, "", async (statusSender, copyResponse) =>
                            {
                                OperationResult = QtsWebSocket.RequestOperation;
                                if (OperationResult == APIResult.FailureNetworkTimeout ||
                                    OperationResult == APIResult.SuccessAbort ||
                                    OperationResult == APIResult.Failure)
                                {
                                    responseCTX.lResult = OperationResult;
                                    responseCTX.eAPIType = APIType.CopyFile;
                                    responseCTX.lpData = ExtData;
                                    responseCTX.fsRequest = this;
                                    // The callback was checked for null before polling began.
                                    // After this return, OperationResult is not Success, which
                                    // ends the loop.
                                    HttpFSResponseCallback(responseCTX);
                                    return;
                                }
                                else
                                {
                                    OperationResult = QtsWebSocket.RequestOperation;
                                }

                                using (StreamReader reader = new StreamReader(copyResponse, Encoding.UTF8))
                                {
                                    responseValue = await reader.ReadToEndAsync();
                                    copyResponse.Dispose();
                                }

                                MoveCopyProgressInfo progressResp = JsonParser.Deserialize<MoveCopyProgressInfo>(responseValue);
                                // An unparsable body or a non-Q_OK status is reported as Failure.
                                // Failure also fails the loop condition, so polling stops after
                                // this pass.
                                if (progressResp == null || progressResp.status != WebFileManDataStructure.QTypeDef.Q_OK)
                                {
                                    OperationResult = APIResult.Failure;
                                    responseCTX.lResult = OperationResult;
                                    responseCTX.eAPIType = APIType.CopyFile;
                                    responseCTX.lpData = ExtData;
                                    responseCTX.fsRequest = this;
                                    HttpFSResponseCallback(responseCTX);
                                }
                                else
                                {
                                    // Only a good reply updates the percentage. The loop goes on
                                    // while the percentage is below 100.
                                    nPercent = progressResp.percent;
                                    OperationResult = APIResult.Success;
                                }

                                /* Progress Reporting */
                                if (HttpFSResponseCallback != null && nPercent > 0 && nPercent < 100)
                                {
                                    responseCTX.lResult = APIResult.SuccessInprogress;
                                    responseCTX.nProgress = nPercent;
                                    responseCTX.eAPIType = APIType.CopyFile;
                                    responseCTX.lpData = ExtData;
                                    responseCTX.fsRequest = this;

                                    HttpFSResponseCallback(responseCTX);
                                }
                            });
                        } while (nPercent < 100 && OperationResult == APIResult.Success && FSCancellation.IsCancellationRequested == false);

                        // The final Success is sent only for exactly 100. For example, polls
                        // returning 30, 70 and 100 give two progress reports and then one Success
                        // with nProgress 100. A loop ended by cancellation sends nothing further.
                        if (HttpFSResponseCallback != null &&
                            nPercent == 100)
                        {
                            responseCTX.lResult = APIResult.Success;
                            responseCTX.nProgress = nPercent;
                            responseCTX.eAPIType = APIType.CopyFile;
                            responseCTX.lpData = ExtData;
                            responseCTX.fsRequest = this;

                            HttpFSResponseCallback(responseCTX);
                        }

                        // Returning here prevents the general report below from sending a second
                        // result for the same copy.
                        return;
                    }

                    /*
                     * Otherwise report the result 
                     * and that is it. 
                     */
                    responseCTX.lResult = OperationResult;
                    // Reached for a failed or unparsable start reply, or for a success without a
                    // callback or pid. No polling ran, so nPercent is still 0.
                    responseCTX.nProgress = nPercent;
                    responseCTX.eAPIType = APIType.CopyFile;
                    responseCTX.lpData = ExtData;
                    responseCTX.fsRequest = this;

                    HttpFSResponseCallback?.Invoke(responseCTX);
                });
        }

        /// <summary>
        /// Awaitable form of the copy. A transport failure returns quietly with OperationResult
        /// set. An error status in a reply throws a QnException type. Progress goes to
        /// HttpFSSyncProgressCallback.
        /// </summary>
        private async Task RequestCopyFile()
        {
            string sid;
            string sourcepath, sourcefilename, destpath;
            string urlParams;
            string postData;
            string hostnamePort;
            string responseValue;
            int mode;

            // Reset so that the early return below leaves only this request's transport result in
            // OperationResult.
            OperationResult = APIResult.Success;
            urlParams = String.Empty;
            hostnamePort = String.Empty;
            postData = String.Empty;
            responseValue = String.Empty;
            sid = String.Empty;
            sourcepath = String.Empty;
            sourcefilename = String.Empty;
            destpath = String.Empty;
            mode = 0;

            if (RequestParam.ContainsKey("sid"))
                sid = RequestParam["sid"];

            if (RequestParam.ContainsKey("sourcepath"))
                sourcepath = RequestParam["sourcepath"];

            if (RequestParam.ContainsKey("sourcefilename"))
                sourcefilename = RequestParam["sourcefilename"];

            if (RequestParam.ContainsKey("destpath"))
                destpath = RequestParam["destpath"];

            if (RequestParam1.ContainsKey("mode"))
                mode = (int)RequestParam1["mode"];

            // The escaping and URL construction match the callback form, so a change to the
            // templates must be made in both places.
            sourcepath = Uri.EscapeDataString(sourcepath);
            sourcefilename = Uri.EscapeDataString(sourcefilename);
            destpath = Uri.EscapeDataString(destpath);

            HttpRequestWebFileManCGI webFileCgi = new HttpRequestWebFileManCGI();
            if (IsSecureConn == true)
            {
                hostnamePort = webFileCgi.HOSTNAME_PORT;
                hostnamePort = String.Format(hostnamePort, "https://", HostName, PortNum);
                urlParams = webFileCgi.POST_COPY_PATH;
                urlParams = String.Format(urlParams, hostnamePort, webFileCgi.FS_REQUEST_CGI, sid);
            }
            else
            {
                hostnamePort = webFileCgi.HOSTNAME_PORT;
                hostnamePort = String.Format(hostnamePort, "http://", HostName, PortNum);
                urlParams = webFileCgi.POST_COPY_PATH;
                urlParams = String.Format(urlParams, hostnamePort, webFileCgi.FS_REQUEST_CGI, sid);
            }

            // postData
            postData = webFileCgi.COPY_DATA;
            postData = String.Format(postData, sourcefilename, sourcepath, destpath, mode);

            urlParams += "&" + Guid.NewGuid().ToString("N");

            // With a null callback, the response stream is taken from the awaited result instead
            // of being passed to a lambda.
            Stream copyResponse = await QtsWebSocket.SendHttpRequestAsync("POST", urlParams, postData, null);
            OperationResult = QtsWebSocket.RequestOperation;
            if (OperationResult == APIResult.FailureNetworkTimeout ||
                OperationResult == APIResult.SuccessAbort ||
                OperationResult == APIResult.Failure)
            {
                // Returns without throwing, so a caller must inspect OperationResult to tell a
                // timeout, abort or failure from success.
                return;
            }

            using (StreamReader reader = new StreamReader(copyResponse, Encoding.UTF8))
            {
                responseValue = await reader.ReadToEndAsync();
            }

            /* parse result */
            CopyFileResponse jsonResp = JsonParser.Deserialize<CopyFileResponse>(responseValue);
            if (jsonResp == null)
            {
                // An unparsable reply is raised as a general API failure, the same as an
                // unrecognized status.
                throw new Comm.QnException.QNAPIResultFailException();
            }
            else if (jsonResp.status == WebFileManDataStructure.QTypeDef.Q_OK)
            {
                // OperationResult stays Success only on this path. Every other branch throws
                // before polling.
                FSProcessid = jsonResp.pid.ToString();
                OperationResult = APIResult.Success;
            }
            else if (jsonResp.status == 2)
            {
                throw new Comm.QnException.QNfileExistException();
            }
            else if (jsonResp.status == 4)
            {
                throw new Comm.QnException.QNfilePermissionDeniedException();
            }
            else
            {
                throw new Comm.QnException.QNAPIResultFailException();
            }

            /*
             * A task may be still in progress.
             * Wait until it is finished, or receive
             * the progress info.
             */
            if (HttpFSSyncProgressCallback != null &&
                OperationResult == APIResult.Success &&
                !String.IsNullOrEmpty(FSProcessid))
            {
                // Polling happens only when a progress callback is set. Otherwise the method
                // returns as soon as the server has accepted the copy, without waiting for it to
                // finish.
                int nPercent = 0;

                urlParams = webFileCgi.GET_QSYNC_GET_COPY_STATUS;
                urlParams = String.Format(urlParams,
                                          hostnamePort,
                                          webFileCgi.FS_REQUEST_CGI,
                                          sid,
                                          FSProcessid
                                          );

                string gCopyStatusUrl = urlParams;
                do
                {
                    urlParams = gCopyStatusUrl;
                    // A fresh GUID is added to the base status URL on each pass, as in the
                    // callback form.
                    urlParams += "&" + Guid.NewGuid().ToString("N");

                    copyResponse = await QtsWebSocket.SendHttpRequestAsync("GET",
                                                                urlParams,
                                                                "", null);
                    // The transport result is recorded but not checked here. The body is read
                    // regardless, and a body that does not parse as a Q_OK status throws below.
                    OperationResult = QtsWebSocket.RequestOperation;
                    using (StreamReader reader = new StreamReader(copyResponse, Encoding.UTF8))
                    {
                        responseValue = await reader.ReadToEndAsync();
                        copyResponse.Dispose();
                    }
                    MoveCopyProgressInfo jsonResp2 =
                        JsonParser.Deserialize<MoveCopyProgressInfo>(responseValue);
                    if (jsonResp2 == null || jsonResp2.status != WebFileManDataStructure.QTypeDef.Q_OK)
                    {
                        // Throwing ends both the loop and the method, so the progress callback
                        // gets no final call.
                        throw new QnException.QNAPIResultFailException();
                    }

                    nPercent = jsonResp2.percent;
                    OperationResult = APIResult.Success;

                    /* Progress Reporting */
                    if (nPercent < 100)
                    {
                        // Every value below 100 is reported here, including 0, unlike the callback
                        // form, which skips 0.
                        HttpFSSyncProgressCallback(ExtData, nPercent);
                    }
                } while (nPercent < 100 && FSCancellation.IsCancellationRequested == false);

                // For example, polls returning 0, 50 and 100 call the progress callback with 0,
                // then 50, then 100. If cancellation stops the loop at 50, there is no call for
                // 100 and the method returns normally.
                if (nPercent == 100)
                {
                    HttpFSSyncProgressCallback(ExtData, nPercent);
                }
            }
        }
    }
}
