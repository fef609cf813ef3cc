/*
 * Starts archive extraction on the NAS through the file manager CGI and, when a progress callback
 * is set, polls the extraction status until it finishes or is cancelled. It also fetches the NAS
 * domain and IP details. String parameters come from RequestParam and numeric ones from
 * RequestParam1, and outcomes are reported through OperationResult, FSProcessid, NasInfo,
 * exceptions and callbacks. FSProcessid must be taken from the extract reply before the status
 * polling or cancelExtract can run, because both put it in their URIs. Every request URI gets a
 * new GUID appended, so no two request URIs are the same.
 */
using System;
using System.IO;
using System.Runtime.Serialization.Json;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Serialization;
using QtsHttp.Comm;
using QtsHttp.FileStaion;
using QtsHttp.FileStation.JsonResponse;
using QtsHttp.Json.Parser;
using QtsHttp.FileStation.RequestBase;
using QtsHttp.FileStation.WebFileManCGI;
using QtsHttp.FileStation.WebFileManDataStructure;
using QtsHttp.Comm.QnException;

namespace QtsHttp.FileStation.Request
{
    public partial class FSRequest : FSRequestBase
    {
        /// <summary>
        /// Returns without throwing on network timeout, abort or failure, leaving the reason in
        /// OperationResult. A bad or unknown server status throws instead, so callers must handle
        /// both ways of failing.
        /// </summary>
        public async Task RequestExtractFile()
        {
            // Starting Extract File                
            this.OperationResult = APIResult.Success;
            // Only ever 0 or 100 here. The server status is mapped onto these two values, and they
            // decide both the loop exit and which callback fires.
            int ExtractedProgress = 0;
            string strUri = "";
            string hostnameAndPort = "";
            String response = string.Empty;
            String strSid = "";
            String strExtractFile = "";
            String ExtractDestPath = "";
            String strPassword = "";
            String strExtractMode = "";
            String strExtractList = "";
            String strExtractPathMode = "";
            // Unsigned counts read from the numeric parameter map. They are formatted straight
            // into the POST body.
            UInt64 partTotalfileNum = 0;
            UInt64 nOverWrite = 0;

            // A missing key leaves the empty-string default, and that empty value is still
            // formatted into the POST body.
            if (this.RequestParam.ContainsKey("sid"))
                strSid = this.RequestParam["sid"];
            if (this.RequestParam.ContainsKey("ExtractedFile"))
                strExtractFile = this.RequestParam["ExtractedFile"];
            if (this.RequestParam.ContainsKey("destPath"))
                ExtractDestPath = this.RequestParam["destPath"];
            if (this.RequestParam.ContainsKey("password"))
                strPassword = this.RequestParam["password"];
            if (this.RequestParam.ContainsKey("extractMode"))
                strExtractMode = this.RequestParam["extractMode"];
            if (this.RequestParam.ContainsKey("extractFileNameList"))
                strExtractList = this.RequestParam["extractFileNameList"];
            if (this.RequestParam.ContainsKey("extractPathMode"))
                strExtractPathMode = this.RequestParam["extractPathMode"];
            if (this.RequestParam1.ContainsKey("partTotalFileNum"))
                partTotalfileNum = this.RequestParam1["partTotalFileNum"];
            if (this.RequestParam1.ContainsKey("overWrite"))
                nOverWrite = this.RequestParam1["overWrite"];
            // Escaping keeps reserved characters from breaking the form body. For example, "a
            // b/c.zip" becomes "a%20b%2Fc.zip".
            strExtractFile = Uri.EscapeDataString(strExtractFile);
            ExtractDestPath = Uri.EscapeDataString(ExtractDestPath);
            // each name in the list is escaped where the list is built
            strPassword = Uri.EscapeDataString(strPassword ?? string.Empty);
            var webFileManCGI = new HttpRequestWebFileManCGI();
            // The two branches differ only in the scheme. The sid goes into the URI, and the
            // extract options go into the body.
            if (this.IsSecureConn)
            {
                hostnameAndPort = webFileManCGI.HOSTNAME_PORT;
                hostnameAndPort = string.Format(hostnameAndPort, "https://", this.HostName, this.PortNum);
                strUri = webFileManCGI.POST_EXTRACT_FILE;
                strUri = string.Format(strUri, hostnameAndPort, webFileManCGI.FS_REQUEST_CGI, strSid);
            }
            else
            {
                hostnameAndPort = webFileManCGI.HOSTNAME_PORT;
                hostnameAndPort = string.Format(hostnameAndPort, "http://", this.HostName, this.PortNum);
                strUri = webFileManCGI.POST_EXTRACT_FILE;
                strUri = string.Format(strUri, hostnameAndPort, webFileManCGI.FS_REQUEST_CGI, strSid);
            }

            string strPostData = webFileManCGI.EXTRACT_FILE_DATA;
            strPostData = string.Format(strPostData, strExtractFile, ExtractDestPath, strPassword, strExtractMode, nOverWrite, strExtractPathMode, partTotalfileNum, strExtractList);

            // Format "N" gives 32 hex digits with no hyphens, appended as an extra query item.
            strUri = strUri + "&" + Guid.NewGuid().ToString("N");
            var reciveData = await this.QtsWebSocket.SendHttpRequestAsync("POST", strUri, strPostData);
            this.OperationResult = this.QtsWebSocket.RequestOperation;

            // Any other result falls through to parsing the reply body.
            if (this.OperationResult == APIResult.FailureNetworkTimeout || this.OperationResult == APIResult.SuccessAbort || this.OperationResult == APIResult.Failure)
                return;

            using (var reader = new StreamReader(reciveData, Encoding.UTF8))
            {
                response = await reader.ReadToEndAsync();
            }
            reciveData.Dispose();

            // A body that does not parse is treated as a failed call and raises an exception.
            var respCGI = JsonParser.Deserialize<CompressExtractResponse>(response);
            if (respCGI == null)
            {
                throw new QNAPIResultFailException();
            }
            if (respCGI.status == QTypeDef.Q_OK)
            {
                // The pid is kept as a string so the status and cancel URIs can format it in.
                this.FSProcessid = respCGI.pid.ToString();
                this.OperationResult = APIResult.Success;
            }
            else if (respCGI.status == 2)
                throw new QNfileExistException();
            else if (respCGI.status == 4)
                throw new QNfilePermissionDeniedException();
            else
                throw new QNAPIResultFailException();

            // Without a callback, or without a pid, the method returns as soon as the extraction
            // has started and does not wait for it to finish.
            if (this.HttpFSSyncProgressCallback != null && this.OperationResult == APIResult.Success && !string.IsNullOrEmpty(this.FSProcessid))
            {
                int retCode = 0;
                strUri = webFileManCGI.GET_EXTRACT_STATUS;
                strUri = string.Format(strUri, hostnameAndPort, webFileManCGI.FS_REQUEST_CGI, strSid, this.FSProcessid);
                // Keeps the base status URI so each pass appends exactly one new GUID instead of
                // piling them up.
                string refUri = strUri;
                
                // Each pass sends one status GET. The loop exits when the status reports done or
                // when cancellation is requested between passes.
                do
                {
                    try
                    {
                        strUri = refUri;
                        strUri = strUri + "&" + Guid.NewGuid().ToString("N");
                        var reciveData1 = await this.QtsWebSocket.SendHttpRequestAsync("GET", strUri, "");
                        this.OperationResult = this.QtsWebSocket.RequestOperation;

                        using (var reader = new StreamReader(reciveData1, Encoding.UTF8))
                        {
                            response = await reader.ReadToEndAsync();
                            reciveData1.Dispose();
                        }
                        CompressExtractProgress respCGI1 = JsonParser.Deserialize<CompressExtractProgress>(response);
                        if (respCGI1 == null)
                        {
                            throw new QNAPIResultFailException();
                        }
                        retCode = respCGI1.status;
                        // Status 1 means done and status 6 means still running; anything else
                        // throws. For example, the replies 6, 6, 1 call the callback with 0 twice,
                        // then end the loop, and the final 100 is sent once after it.
                        if (retCode == 1)
                        {
                            ExtractedProgress = 100;
                            this.OperationResult = APIResult.Success;
                        }
                        else if (retCode == 6)
                        {
                            ExtractedProgress = 0;
                            this.OperationResult = APIResult.SuccessInprogress;
                        }
                        else
                            throw new QNAPIResultFailException();

                        // Only the in-progress value 0 is reported inside the loop, so 100 is
                        // never sent twice.
                        if (ExtractedProgress < 100 && !this.FSCancellation.IsCancellationRequested)
                        {
                            this.HttpFSSyncProgressCallback(this.ExtData, ExtractedProgress);
                        }
                    }
                    catch (Exception e)
                    {
                        // When cancellation has been requested, any error from the poll becomes an
                        // abort after the cancel is sent to the server. Otherwise the error
                        // propagates to the caller.
                        if (this.FSCancellation.IsCancellationRequested)
                        {
                            this.cancelExtract(strSid);
                            throw new QNSuccessAbortException();
                        }
                        else
                        {
                            throw e;
                        }
                    }

                }
                while (ExtractedProgress < 100 && !this.FSCancellation.IsCancellationRequested);

                // Cancelled while the NAS is still extracting: cancel it there too
                if (ExtractedProgress < 100)
                {
                    await this.cancelExtract(strSid);
                    // Callers see a cancelled extraction as QNSuccessAbortException rather than a
                    // failure.
                    throw new QNSuccessAbortException();
                }

                // Finish RealTime Progress Update
                if (ExtractedProgress == 100 && !this.FSCancellation.IsCancellationRequested)
                {
                    // When cancellation arrives after completion, the loop ends with no exception
                    // and no 100 report.
                    this.HttpFSSyncProgressCallback(this.ExtData, ExtractedProgress);
                }
            }
        }

        /// <summary>
        /// Asks the server to stop the job named by FSProcessid. The reply is read and discarded,
        /// so the outcome shows only in OperationResult.
        /// </summary>
        private async Task cancelExtract(String strSid)
        {
            // The cancel request goes out under a new token source on the socket, not the one in
            // use before.
            this.QtsWebSocket.RequestCancel = new CancellationTokenSource();
            String strUri = "";
            string hostnameAndPort = "";
            String response = string.Empty;
            var webFileManCGI = new HttpRequestWebFileManCGI();

            if (this.IsSecureConn)
            {
                hostnameAndPort = webFileManCGI.HOSTNAME_PORT;
                hostnameAndPort = string.Format(hostnameAndPort, "https://", this.HostName, this.PortNum);
            }
            else
            {
                hostnameAndPort = webFileManCGI.HOSTNAME_PORT;
                hostnameAndPort = string.Format(hostnameAndPort, "http://", this.HostName, this.PortNum);
            }

            strUri = webFileManCGI.CANCEL_EXTRACT;
            // Relies on FSProcessid from the extract start reply. If it is called before that, the
            // URI carries an empty or stale pid.
            strUri = string.Format(strUri, hostnameAndPort, webFileManCGI.FS_REQUEST_CGI, strSid, this.FSProcessid);
            strUri = strUri + "&" + Guid.NewGuid().ToString("N");
            var ReciveData = await this.QtsWebSocket.SendHttpRequestAsync("GET", strUri, "");
            this.OperationResult = this.QtsWebSocket.RequestOperation;

            using (var reader = new StreamReader(ReciveData, Encoding.UTF8))
            {
                response = await reader.ReadToEndAsync();
                ReciveData.Dispose();
            }
        }

        /// <summary>
        /// The caller cannot await this method. The result arrives once through
        /// HttpFSResponseCallback tagged APIType.GetDomainIpList, and the IP details are left in
        /// NasInfo.
        /// </summary>
        public async void GetDomainList()
        {
            this.OperationResult = APIResult.Success;

            string strUri = "";
            string strSid = "";
            string hostnameAndPort = "";
            string responseValue = string.Empty;

            // A single context object is filled in and handed to the callback on both the failure
            // path and the parse path.
            ResponseCTX responseCTX = new ResponseCTX();


            if (this.RequestParam.ContainsKey("sid"))
                strSid = this.RequestParam["sid"];

            var webFileManCGI = new HttpRequestWebFileManCGI();

            if (this.IsSecureConn)
            {
                hostnameAndPort = webFileManCGI.HOSTNAME_PORT;
                hostnameAndPort = string.Format(hostnameAndPort, "https://", this.HostName, this.PortNum);
                strUri = webFileManCGI.POST_GET_DOMAIN_IP_LIST;
                strUri = string.Format(strUri, hostnameAndPort, webFileManCGI.FS_REQUEST_CGI, strSid);
            }
            else
            {
                hostnameAndPort = webFileManCGI.HOSTNAME_PORT;
                hostnameAndPort = string.Format(hostnameAndPort, "http://", this.HostName, this.PortNum);
                strUri = webFileManCGI.POST_GET_DOMAIN_IP_LIST;
                strUri = string.Format(strUri, hostnameAndPort, webFileManCGI.FS_REQUEST_CGI, strSid);
            }
            strUri = strUri + "&" + Guid.NewGuid().ToString("N");

            // Runs when SendHttpRequestAsync delivers the response stream, and reads the outcome
            // from the socket's RequestOperation.
            async void OnDomainIPListResponse(object sender, Stream returenResponse)
            {
                this.OperationResult = this.QtsWebSocket.RequestOperation;
                // On these outcomes the callback gets the failure code straight away, and the body
                // is never read.
                if (this.OperationResult == APIResult.FailureNetworkTimeout || this.OperationResult == APIResult.SuccessAbort || this.OperationResult == APIResult.Failure)
                {
                    responseCTX.lResult = this.OperationResult;
                    responseCTX.eAPIType = APIType.GetDomainIpList;
                    responseCTX.lpData = this.ExtData;
                    responseCTX.fsRequest = this;
                    this.HttpFSResponseCallback(responseCTX);
                    return;
                }

                // Recive Request Response From Server
                using (var reader = new StreamReader(returenResponse, Encoding.UTF8))
                {
                    responseValue = await reader.ReadToEndAsync();
                }
                returenResponse.Dispose();

                // Convert Json String To C# Object
                var domainInfo = JsonParser.Deserialize<GetDomainIPResponse>(responseValue);
                // A body that does not parse is reported as Failure through the callback instead
                // of throwing, and NasInfo stays unchanged.
                if (domainInfo == null)
                {
                    this.OperationResult = APIResult.Failure;
                }
                else
                {
                    // The four NAS name and IP fields are copied only from a successfully parsed
                    // reply.
                    this.NasInfo.MyCloudNasName = domainInfo.mycloudnas_hn;
                    this.NasInfo.NasExternalIP = domainInfo.external_ip;
                    this.NasInfo.NasLocalIP = domainInfo.local_ip;
                    this.NasInfo.NasHostIP = domainInfo.host_ip;
                    this.OperationResult = APIResult.Success;
                }

                responseCTX.lResult = this.OperationResult;
                responseCTX.eAPIType = APIType.GetDomainIpList;
                responseCTX.lpData = this.ExtData;
                responseCTX.fsRequest = this;
                this.HttpFSResponseCallback(responseCTX);

            }

            // Hands the local handler to the send call, so all reporting happens inside it.
            await this.QtsWebSocket.SendHttpRequestAsync("GET", strUri, "", OnDomainIPListResponse);
        }
    }
}
