/*
 * Starts a compress job on a NAS file station through the web file manager CGI and follows it
 * until it ends, in two forms. CompressFileByCallback sends every outcome to
 * HttpFSResponseCallback as a ResponseCTX. CompressFile is awaited, reports progress through
 * HttpFSSyncProgressCallback and signals errors with exceptions. Both read their inputs from
 * RequestParam and RequestParam1, build the host and URLs from HttpRequestWebFileManCGI format
 * strings, and POST the compress request. On success they keep the returned pid in FSProcessid,
 * then poll the status URL with the session id and that pid until the job finishes, fails or
 * FSCancellation is signalled.
 */
using System;
using System.Threading.Tasks;
using System.Runtime.Serialization.Json;
using System.Text;
using System.Net.Http;

using QtsHttp.Comm;
using QtsHttp.Comm.QnException;
using QtsHttp.FileStation.RequestBase;
using QtsHttp.FileStation.JsonResponse;
using QtsHttp.FileStation.WebFileManCGI;
using QtsHttp.FileStation.WebFileManDataStructure;
using QtsHttp.Json.Parser;
using QtsHttp.FileStaion;

using System.IO;
namespace QtsHttp.FileStation.Request
{
    using System = global::System;
    public partial class FSRequest : FSRequestBase
    {

        /// <summary>
        /// Being async void, it cannot be awaited and its exceptions do not reach the caller, so
        /// the outcome is seen through HttpFSResponseCallback and the instance's OperationResult
        /// and FSProcessid fields.
        /// </summary>
        public async void CompressFileByCallback()
        {

            // Reset so that a result left from an earlier call on this instance is not read as
            // this call's result; the network outcome overwrites it once the POST returns.
            OperationResult = APIResult.Success;


            string urlParams = string.Empty;
            string hostnamePort = string.Empty;
            string responseValue = string.Empty;

            string strSid = string.Empty;
            string strCompressName = string.Empty;
            string strCompressFormat = string.Empty;
            string strPassword = string.Empty;
            string strCompressLevel = string.Empty;
            string strCompressEncrypt = string.Empty;
            string strCompressUpdateMode = string.Empty;
            string strCompressFilePath = string.Empty;
            string strCompressFileNameList = string.Empty;
            string strPostData = string.Empty;
            UInt64 ulTotalFileNum = 0;
            // One ResponseCTX is reused for every report, so a handler that keeps the reference
            // will see later reports overwrite its fields.
            ResponseCTX responseCTX = new ResponseCTX();

            // A missing key leaves the empty default, which is still formatted into the URL or
            // body as an empty value.
            if (this.RequestParam.ContainsKey("sid"))
                strSid = this.RequestParam["sid"];

            if (this.RequestParam.ContainsKey("compressName"))
                strCompressName = this.RequestParam["compressName"];

            if (this.RequestParam.ContainsKey("compressFormat"))
                strCompressFormat = this.RequestParam["compressFormat"];

            if (this.RequestParam.ContainsKey("password"))
                strPassword = this.RequestParam["password"];

            if (this.RequestParam.ContainsKey("compressLevel"))
                strCompressLevel = this.RequestParam["compressLevel"];

            if (this.RequestParam.ContainsKey("compressEncrypt"))
                strCompressEncrypt = this.RequestParam["compressEncrypt"];

            if (this.RequestParam.ContainsKey("compressUpdateMode"))
                strCompressUpdateMode = this.RequestParam["compressUpdateMode"];

            if (this.RequestParam.ContainsKey("compressFilePath"))
                strCompressFilePath = this.RequestParam["compressFilePath"];

            if (this.RequestParam.ContainsKey("compressFileNameList"))
                strCompressFileNameList = this.RequestParam["compressFileNameList"];

            // RequestParam1 holds the numeric parameter; the file count goes into the body as a
            // number, and is 0 when the key is absent.
            if (this.RequestParam1.ContainsKey("totalFileNum"))
                ulTotalFileNum = this.RequestParam1["totalFileNum"];
            HttpRequestWebFileManCGI webFileCgi = new HttpRequestWebFileManCGI();
            // Only the scheme differs between the branches: HOSTNAME_PORT receives scheme, host
            // name and port, and that result becomes the first argument of POST_COMPRESS_FILES,
            // followed by the CGI path and the session id.
            if (this.IsSecureConn)
            {
                hostnamePort = webFileCgi.HOSTNAME_PORT;
                hostnamePort = string.Format(hostnamePort, "https://", this.HostName, this.PortNum);

                urlParams = webFileCgi.POST_COMPRESS_FILES;
                urlParams = string.Format(urlParams, hostnamePort, webFileCgi.FS_REQUEST_CGI, strSid);
            }
            else
            {
                hostnamePort = webFileCgi.HOSTNAME_PORT;
                hostnamePort = string.Format(hostnamePort, "http://", this.HostName, this.PortNum);

                urlParams = webFileCgi.POST_COMPRESS_FILES;
                urlParams = string.Format(urlParams, hostnamePort, webFileCgi.FS_REQUEST_CGI, strSid);
            }
            // each name in the list is escaped where the list is built
            strCompressFilePath = Uri.EscapeDataString(strCompressFilePath);
            // Name and password get the same percent-encoding as the path, so spaces, '&' or '='
            // reach the server as escapes; format, level, encrypt and update mode are inserted as
            // given.
            strCompressName = Uri.EscapeDataString(strCompressName);
            // The null fallback is needed because Uri.EscapeDataString throws on null.
            strPassword = Uri.EscapeDataString(strPassword ?? string.Empty);
            strPostData = webFileCgi.COMPRESS_FILES_DATA;
            // The argument order must match the placeholders of COMPRESS_FILES_DATA: name, format,
            // level, password, encrypt, path, file count, update mode, name list.
            strPostData = string.Format(strPostData, strCompressName, strCompressFormat, strCompressLevel, strPassword, strCompressEncrypt, strCompressFilePath, ulTotalFileNum, strCompressUpdateMode, strCompressFileNameList);
            // Format "N" gives 32 hex digits without hyphens, appended as a bare query item so
            // each POST URL differs.
            urlParams = urlParams + "&" + Guid.NewGuid().ToString("N");
            // All handling of the reply, including the whole status polling, runs inside this
            // handler, which receives the response stream.
            await this.QtsWebSocket.SendHttpRequestAsync("POST", urlParams, strPostData, async (sender, returenResponse) =>
            {
              try
              {
                this.OperationResult = this.QtsWebSocket.RequestOperation;
                // These three results mean there is no usable body, so the failure is reported at
                // once and the stream is never read.
                if (this.OperationResult == APIResult.FailureNetworkTimeout || this.OperationResult == APIResult.SuccessAbort || this.OperationResult == APIResult.Failure)
                {
                    responseCTX.lResult = this.OperationResult;
                    responseCTX.eAPIType = APIType.CompressFile;
                    responseCTX.lpData = ExtData;
                    responseCTX.fsRequest = this;
                    HttpFSResponseCallback(responseCTX);
                    return;
                }
                // The body is decoded as UTF-8 before parsing; the stream is disposed right after
                // reading.
                using (StreamReader sr = new StreamReader(returenResponse, Encoding.UTF8))
                {
                    responseValue = await sr.ReadToEndAsync();
                }
                returenResponse.Dispose();
                // Mapping: Q_OK stores the pid and gives Success, status 2 gives FailureFileExist,
                // 4 gives FailureFilePermissionDenied, and any other status or an unparsable reply
                // gives Failure.
                CompressExtractResponse JsonResponse = JsonParser.Deserialize<CompressExtractResponse>(responseValue);
                if (JsonResponse == null)
                {
                    OperationResult = APIResult.Failure;
                }
                else if (JsonResponse.status == QTypeDef.Q_OK)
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

                // Polling runs only when a listener exists, the job was accepted and a pid came
                // back; otherwise the else branch sends one report with progress 0.
                if (HttpFSResponseCallback != null && OperationResult == APIResult.Success && !string.IsNullOrEmpty(FSProcessid))
                {
                    int nPercent = 0;
                    int nStatus = 0;
                    urlParams = webFileCgi.GET_COMPRESS_STATUS;
                    urlParams = string.Format(urlParams, hostnamePort,
                                              webFileCgi.FS_REQUEST_CGI,
                                              strSid,
                                              this.FSProcessid);
                    // urlParams2 keeps the base status URL so that each pass appends exactly one
                    // new guid instead of stacking them.
                    string urlParams2 = urlParams;
                    do
                    {
                        urlParams = urlParams2;
                        // Add a unique guid to the api to avoid UI caching
                        urlParams = urlParams + "&" + Guid.NewGuid().ToString("N");
                        // The handler sets nPercent and OperationResult, and the loop condition
                        // reads those values after the await to decide whether to poll again.
                        await this.QtsWebSocket.SendHttpRequestAsync("GET", urlParams, "", (sender, progressResponse) =>
                        {
                            this.OperationResult = this.QtsWebSocket.RequestOperation;
                            string progressValue;
                            using (StreamReader sr = new StreamReader(progressResponse, Encoding.UTF8))
                            {
                                progressValue = sr.ReadToEnd();
                            }
                            progressResponse.Dispose();
                            // A reply that cannot be parsed throws into the outer catch, which
                            // reports Failure or SuccessAbort.
                            CompressExtractProgress progress = JsonParser.Deserialize<CompressExtractProgress>(progressValue);
                            if (progress == null)
                                throw new QNAPIResultFailException();
                            // Progress is all or nothing: Q_OK gives 100, status 6 gives 0 with
                            // SuccessInprogress, and any other status gives Failure with nPercent
                            // still 0, which ends the loop.
                            nStatus = progress.status;
                            if (nStatus == QTypeDef.Q_OK)
                            {
                                nPercent = 100;
                                OperationResult = APIResult.Success;
                            }
                            else if (nStatus == 6)
                            {
                                nPercent = 0;
                                OperationResult = APIResult.SuccessInprogress;
                            }
                            else
                                OperationResult = APIResult.Failure;

                            // In-progress and failure states are reported here, while 100 waits
                            // for the single report after the loop. For example, statuses 6, 6,
                            // Q_OK give two SuccessInprogress reports at 0, then one Success at
                            // 100.
                            if (nPercent < 100)
                            {
                                responseCTX.lResult = OperationResult;
                                responseCTX.nProgress = nPercent;
                                responseCTX.eAPIType = APIType.CompressFile;
                                responseCTX.lpData = ExtData;
                                responseCTX.fsRequest = this;
                                HttpFSResponseCallback(responseCTX);
                            }
                        });
                    } while (nPercent < 100 && !FSCancellation.IsCancellationRequested && OperationResult != APIResult.Failure);

                    // The loop can also end below 100, either on Failure, which was already
                    // reported inside the handler, or on cancellation, after which this method
                    // sends no further report.
                    if (HttpFSResponseCallback != null && nPercent == 100)
                    {
                        responseCTX.lResult = APIResult.Success;
                        responseCTX.nProgress = nPercent;
                        responseCTX.eAPIType = APIType.CompressFile;
                        responseCTX.lpData = ExtData;
                        responseCTX.fsRequest = this;
                        HttpFSResponseCallback(responseCTX);
                    }
                }
                else
                {
                    // Covers a rejected request, an unparsable reply or a missing pid; when there
                    // is no listener only the report is skipped, and OperationResult still holds
                    // the result.
                    responseCTX.lResult = OperationResult;
                    responseCTX.nProgress = 0;
                    responseCTX.eAPIType = APIType.CompressFile;
                    responseCTX.lpData = ExtData;
                    responseCTX.fsRequest = this;
                    if (HttpFSResponseCallback != null)
                        HttpFSResponseCallback(responseCTX);
                }
              }
              catch (Exception)
              {
                // a failed or cancelled request, or an answer that is no progress reply
                OperationResult = FSCancellation.IsCancellationRequested ? APIResult.SuccessAbort : APIResult.Failure;
                // The same shared ResponseCTX is filled in, and the null-conditional call skips
                // the report when no listener is set.
                responseCTX.lResult = OperationResult;
                responseCTX.eAPIType = APIType.CompressFile;
                responseCTX.lpData = ExtData;
                responseCTX.fsRequest = this;
                HttpFSResponseCallback?.Invoke(responseCTX);
              }
            });
        }

        /// <summary>
        /// The awaitable variant. A network failure on the POST returns quietly with
        /// OperationResult set, server rejections throw QN exceptions, and without
        /// HttpFSSyncProgressCallback it returns as soon as the job is accepted, leaving
        /// FSProcessid set without waiting for the compress to end.
        /// </summary>
        public async Task CompressFile()
        {

            // Reset so that a caller reading OperationResult after a quiet return sees this call's
            // network outcome, not an earlier one.
            OperationResult = APIResult.Success;


            string urlParams = string.Empty;
            string hostnamePort = string.Empty;
            string responseValue = string.Empty;

            string strSid = string.Empty;
            string strCompressName = string.Empty;
            string strCompressFormat = string.Empty;
            string strPassword = string.Empty;
            string strCompressLevel = string.Empty;
            string strCompressEncrypt = string.Empty;
            string strCompressUpdateMode = string.Empty;
            string strCompressFilePath = string.Empty;
            string strCompressFileNameList = string.Empty;
            string strPostData = string.Empty;
            UInt64 ulTotalFileNum = 0;

            if (this.RequestParam.ContainsKey("sid"))
                strSid = this.RequestParam["sid"];

            if (this.RequestParam.ContainsKey("compressName"))
                strCompressName = this.RequestParam["compressName"];

            if (this.RequestParam.ContainsKey("compressFormat"))
                strCompressFormat = this.RequestParam["compressFormat"];

            if (this.RequestParam.ContainsKey("password"))
                strPassword = this.RequestParam["password"];


            if (this.RequestParam.ContainsKey("compressLevel"))
                strCompressLevel = this.RequestParam["compressLevel"];

            if (this.RequestParam.ContainsKey("compressEncrypt"))
                strCompressEncrypt = this.RequestParam["compressEncrypt"];

            if (this.RequestParam.ContainsKey("compressUpdateMode"))
                strCompressUpdateMode = this.RequestParam["compressUpdateMode"];

            if (this.RequestParam.ContainsKey("compressFilePath"))
                strCompressFilePath = this.RequestParam["compressFilePath"];

            if (this.RequestParam.ContainsKey("compressFileNameList"))
                strCompressFileNameList = this.RequestParam["compressFileNameList"];

            if (this.RequestParam1.ContainsKey("totalFileNum"))
                ulTotalFileNum = this.RequestParam1["totalFileNum"];
            HttpRequestWebFileManCGI webFileCgi = new HttpRequestWebFileManCGI();
            if (this.IsSecureConn)
            {
                hostnamePort = webFileCgi.HOSTNAME_PORT;
                hostnamePort = string.Format(hostnamePort, "https://", this.HostName, this.PortNum);

                urlParams = webFileCgi.POST_COMPRESS_FILES;
                urlParams = string.Format(urlParams, hostnamePort, webFileCgi.FS_REQUEST_CGI, strSid);


            }
            else
            {

                hostnamePort = webFileCgi.HOSTNAME_PORT;
                hostnamePort = string.Format(hostnamePort, "http://", this.HostName, this.PortNum);

                urlParams = webFileCgi.POST_COMPRESS_FILES;
                urlParams = string.Format(urlParams, hostnamePort, webFileCgi.FS_REQUEST_CGI, strSid);


            }
            // each name in the list is escaped where the list is built
            strCompressFilePath = Uri.EscapeDataString(strCompressFilePath);
            strCompressName = Uri.EscapeDataString(strCompressName);
            strPassword = Uri.EscapeDataString(strPassword ?? string.Empty);
            strPostData = webFileCgi.COMPRESS_FILES_DATA;
            strPostData = string.Format(strPostData, strCompressName, strCompressFormat, strCompressLevel, strPassword, strCompressEncrypt, strCompressFilePath, ulTotalFileNum, strCompressUpdateMode, strCompressFileNameList);
            urlParams = urlParams + "&" + Guid.NewGuid().ToString("N");
            // With a null handler, the await returns the response stream itself, and the reply is
            // handled inline below.
            System.IO.Stream returenResponse = await this.QtsWebSocket.SendHttpRequestAsync("POST", urlParams, strPostData, null);

            this.OperationResult = this.QtsWebSocket.RequestOperation;
            // No exception is thrown here, so the caller must check OperationResult to tell these
            // three outcomes apart from success.
            if (this.OperationResult == APIResult.FailureNetworkTimeout || this.OperationResult == APIResult.SuccessAbort || this.OperationResult == APIResult.Failure)
            {

                return;
            }
            using (StreamReader sr = new StreamReader(returenResponse, Encoding.UTF8))
            {

                responseValue = await sr.ReadToEndAsync();
            }
            returenResponse.Dispose();
            // Unlike the callback variant, an unparsable reply or a non-OK status throws: status 2
            // gives QNfileExistException, 4 gives QNfilePermissionDeniedException, and anything
            // else gives QNAPIResultFailException.
            CompressExtractResponse JsonResponse = JsonParser.Deserialize<CompressExtractResponse>(responseValue);
            if (JsonResponse == null)
            {
                throw new QNAPIResultFailException();
            }

            if (JsonResponse.status == QTypeDef.Q_OK)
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

            // The status check depends on a listener being set; without one the method ends here
            // with FSProcessid holding the job's pid.
            if (HttpFSSyncProgressCallback != null && OperationResult == APIResult.Success && !string.IsNullOrEmpty(FSProcessid))
            {
                int nCompressPercent = 0;
                int status = 0;

                urlParams = webFileCgi.GET_COMPRESS_STATUS;
                urlParams = string.Format(urlParams, hostnamePort,
                                          webFileCgi.FS_REQUEST_CGI,
                                          strSid,
                                          this.FSProcessid);
                // Keeps the base status URL so that each pass adds exactly one fresh guid.
                string urlParams2 = urlParams;

                do
                {
                    urlParams = urlParams2;
                    // Add a unique guid to the api to avoid UI caching
                    urlParams = urlParams + "&" + Guid.NewGuid().ToString("N");

                    try
                    {
                        // Each poll is awaited before the next one starts, so status requests
                        // never overlap; nothing in this loop waits between polls apart from the
                        // round trip.
                        System.IO.Stream progressResponse = await this.QtsWebSocket.SendHttpRequestAsync("GET", urlParams, "", null);
                        this.OperationResult = this.QtsWebSocket.RequestOperation;
                        using (StreamReader sr = new StreamReader(progressResponse, Encoding.UTF8))
                        {

                            responseValue = await sr.ReadToEndAsync();
                            progressResponse.Dispose();
                        }
                        // The same all-or-nothing mapping as the callback variant, except that an
                        // unknown status throws rather than setting Failure.
                        CompressExtractProgress ProgressResponse = JsonParser.Deserialize<CompressExtractProgress>(responseValue);
                        if (ProgressResponse == null)
                        {
                            throw new QNAPIResultFailException();
                        }
                        status = ProgressResponse.status;
                        if (status == QTypeDef.Q_OK)
                        {
                            //已解壓縮或壓縮完成
                            nCompressPercent = 100;
                            OperationResult = APIResult.Success;
                        }
                        else if (status == 6)
                        {

                            //進度中
                            nCompressPercent = 0;
                            OperationResult = APIResult.SuccessInprogress;
                        }
                        else
                            throw new QNAPIResultFailException();

                        // Only 0 is ever reported from inside the loop; 100 is kept for the one
                        // call after the loop.
                        if (nCompressPercent < 100)
                        {
                            HttpFSSyncProgressCallback(ExtData, nCompressPercent);
                        }
                    }
                    catch (Exception ex)
                    {
                        //When application is cancelling let me be success abort
                        if (FSCancellation.IsCancellationRequested)
                        {
                            // When cancellation was requested, any error in this poll becomes a
                            // cancel request for the session, followed by QNSuccessAbortException,
                            // so the caller sees an abort rather than a failure.
                            RequestCompressFileCancel(strSid);
                            throw new QNSuccessAbortException();

                        }
                        // Errors that occur while no cancellation is pending reach the caller
                        // unchanged in type.
                        throw ex;
                    }
                } while (nCompressPercent < 100 && !FSCancellation.IsCancellationRequested);

                //cancelled while the NAS is still compressing: cancel it there too
                if (nCompressPercent < 100)
                {
                    // The abort exception reaches the caller only after the cancel request has
                    // returned.
                    await RequestCompressFileCancel(strSid);
                    throw new QNSuccessAbortException();
                }

                //after finish compressing send out a callback
                if (nCompressPercent == 100)
                {
                    // This is the only progress call made with 100, because the loop never reports
                    // a finished job itself.
                    HttpFSSyncProgressCallback(ExtData, nCompressPercent);
                }
            }
        }
    }
}
