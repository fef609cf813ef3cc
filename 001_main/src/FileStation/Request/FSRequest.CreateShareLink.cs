/*
 * Asks the file-management CGI on the host to generate a share link for one file and stores the
 * result on the request object. Both methods read string options from RequestParam and numeric
 * codes from RequestParam1, percent-encode the strings and map each 1-based code to text through
 * gDownloadLinkTypes, gValidDurationTypes and gNetworkTypes. They then fill the HOSTNAME_PORT and
 * POST_GET_LINK_LIST templates, with the scheme chosen by IsSecureConn, append a random GUID, and
 * POST a form body through QtsWebSocket. CreShareLinkNetWorker handles the reply in a callback,
 * while RequestCreateShareLink awaits it and, when a link URL comes back, sends a second POST to
 * POST_CREATE_LINK_LIST. After each send, OperationResult is copied from
 * QtsWebSocket.RequestOperation, and a reply that does not parse or has a status other than Q_OK
 * raises QNAPIResultFailException.
 */
using System;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using QtsHttp.Comm;
using QtsHttp.Comm.CMDObject;
using QtsHttp.FileStation.RequestBase;
using QtsHttp.FileStation.WebFileManDataStructure;
using QtsHttp.FileStation.WebFileManCGI;
using QtsHttp.FileStation.JsonResponse;
using QtsHttp.Json.Parser;
using QtsHttp.TransBridge;
using QtsHttp.FileStaion;

namespace QtsHttp.FileStation.Request
{
    public partial class FSRequest : FSRequestBase
    {
        // 建
        public async void CreShareLinkNetWorker(CMDStrct cmd)
        {
            // Starts as Success; the response callback overwrites it with
            // QtsWebSocket.RequestOperation once the reply arrives. This method sends only the
            // first POST, and the callback writes ShareLink.ExpireTime and ShareLinkURL.
            this.OperationResult = APIResult.Success;

            string strURI= string.Empty;
            string strhostnamePort = string.Empty;
            string responseValue = string.Empty;
            string sid = string.Empty;
            string dateTime = string.Empty;
            string strLinkDatatParam = string.Empty;
            string password = string.Empty;
            string hostName = string.Empty;
            string filePath = string.Empty;
            string fileName = string.Empty;
            string emailAddress = string.Empty;
            string emailSubject = string.Empty;
            string emailContent = string.Empty;

            ulong downloadType = 0;
            ulong validDurationType = 0;
            ulong networkType = 0;

            int useSSL = 0;

            string strHasPwd = string.Empty;
            string strsecure = string.Empty;
            string strDownloadType = string.Empty;
            string strValidDuration = string.Empty;
            string strDateTime = string.Empty;
            string strMailDate = string.Empty;
            string strNetwork = string.Empty;
            string strExpireTime = string.Empty;
            QtsHttp.FileStaion.ResponseCTX responseCTX = new QtsHttp.FileStaion.ResponseCTX();
                      
            // A missing key leaves the empty-string or zero default. The casts from RequestParam1
            // are unboxing casts, so a code boxed as another numeric type (for example an int
            // stored for "downloadtype") throws InvalidCastException instead of converting.
            if (this.RequestParam.ContainsKey("sid")) sid = (string)this.RequestParam["sid"];

            if (this.RequestParam.ContainsKey("datetime")) dateTime = (string)this.RequestParam["datetime"];

            if (this.RequestParam.ContainsKey("password")) password = (string)this.RequestParam["password"];

            if (this.RequestParam.ContainsKey("hostname")) hostName = (string)this.RequestParam["hostname"];

            if (this.RequestParam.ContainsKey("filepath")) filePath = (string)this.RequestParam["filepath"];

            if (this.RequestParam.ContainsKey("filename")) fileName = (string)this.RequestParam["filename"];

            if (this.RequestParam.ContainsKey("emailaddressee")) emailAddress = (string)this.RequestParam["emailaddressee"];

            if (this.RequestParam.ContainsKey("emailsubject")) emailSubject = (string)this.RequestParam["emailsubject"];

            if (this.RequestParam.ContainsKey("emailcontent")) emailContent = (string)this.RequestParam["emailcontent"];

            if (this.RequestParam1.ContainsKey("downloadtype")) downloadType = (ulong)this.RequestParam1["downloadtype"];

            if (this.RequestParam1.ContainsKey("validdurationtype")) validDurationType = (ulong)this.RequestParam1["validdurationtype"];

            if (this.RequestParam1.ContainsKey("networktype")) networkType = (ulong)this.RequestParam1["networktype"];

            if (this.RequestParam1.ContainsKey("useSSL")) useSSL = (int)this.RequestParam1["useSSL"];

            // Computed from the raw password before escaping, so the flag is "true" only when a
            // non-empty password was supplied.
            strHasPwd = (password != null && password.Length > 0) ? "true" : "false";

            // Every value goes into a form-body template, so it is percent-encoded first; for
            // example "a b&c" becomes "a%20b%26c". The password is coalesced, so a null stored
            // under "password" encodes as "".
            dateTime = Uri.EscapeDataString(dateTime);
            password = Uri.EscapeDataString(password ?? string.Empty);
            hostName = Uri.EscapeDataString(hostName);
            filePath = Uri.EscapeDataString(filePath);
            fileName = Uri.EscapeDataString(fileName);
            emailAddress = Uri.EscapeDataString(emailAddress);
            emailSubject = Uri.EscapeDataString(emailSubject);
            emailContent = Uri.EscapeDataString(emailContent);

            // The "secure" field sent in the body depends only on useSSL: 1 gives "true", and any
            // other value, including the default 0, gives "false". IsSecureConn is separate and
            // picks the scheme of this request.
            strsecure = String.Empty;
            if (useSSL == 1)
            strsecure = "true";
            else
            strsecure = "false";

            // The type codes are 1-based. Code 1 selects element 0 of each table, and code 2
            // selects element 1.
            strDownloadType = gDownloadLinkTypes[downloadType - 1];

            strValidDuration = gValidDurationTypes[validDurationType - 1];

            strNetwork = gNetworkTypes[networkType - 1];

            HttpRequestWebFileManCGI webFileCgi = new HttpRequestWebFileManCGI();

            // The datetime is sent only for the specified-time duration code. For any other code,
            // strDateTime stays empty and its slot in the body template receives "".
            if (validDurationType == DsGetShareLink.WFM_VALID_DURATION_SPECIFIED_TIME_TYPE)
            {
                strDateTime = string.Format(webFileCgi.GET_LINK_DATA_WITH_DATETIME, dateTime);
                strMailDate = string.Format(webFileCgi.CREATE_LINK_WITH_MAIL_DATE, dateTime);
            }

            // The two branches differ only in scheme. HOSTNAME_PORT takes scheme, host and port,
            // and POST_GET_LINK_LIST then takes that base, the CGI path and the session id.
            if (this.IsSecureConn == true)
            {
                strhostnamePort = webFileCgi.HOSTNAME_PORT;
                strhostnamePort = string.Format(strhostnamePort, "https://",  this.HostName, this.PortNum);
                strURI = webFileCgi.POST_GET_LINK_LIST;
                strURI = string.Format(strURI, strhostnamePort, webFileCgi.FS_REQUEST_CGI, sid);
            }
            else
            {
                strhostnamePort = webFileCgi.HOSTNAME_PORT;
                strhostnamePort = string.Format(strhostnamePort, "http://", this.HostName, this.PortNum);
                strURI = webFileCgi.POST_GET_LINK_LIST;
                strURI = string.Format(strURI, strhostnamePort, webFileCgi.FS_REQUEST_CGI, sid);
            }

            // A non-empty escaped address selects the mail template, which takes 14 arguments
            // including the three mail fields. Otherwise the 10-argument template is used.
            // Argument order must match the placeholders in each template.
            if (emailAddress != string.Empty && emailAddress.Length > 0)
            {
                strLinkDatatParam = string.Format(webFileCgi.GET_LINK_DATA_WITH_MAIL, strDownloadType, emailAddress, emailSubject, emailContent, strValidDuration, strDateTime, password, strHasPwd, hostName, strsecure, strHasPwd, fileName, filePath, strNetwork);
            }
            else
            {
                strLinkDatatParam = string.Format(webFileCgi.GET_LINK_DATA, strDownloadType, strValidDuration, strDateTime, password, strHasPwd, hostName, strsecure, fileName, filePath, strNetwork);
            }

            // ID Parameter は、最終
            strURI = strURI + "&" + Guid.NewGuid().ToString("N");

            // The callback runs when the reply arrives. On timeout, abort or failure it returns
            // before reading, so ShareLink and ShareLinkURL keep their previous values.
            await this.QtsWebSocket.SendHttpRequestAsync("POST", strURI, strLinkDatatParam, async delegate (object sender, Stream streamResult)
            {
                string strResponse = string.Empty;
                this.OperationResult = this.QtsWebSocket.RequestOperation;
                if (this.OperationResult == APIResult.FailureNetworkTimeout || this.OperationResult == APIResult.SuccessAbort || this.OperationResult == APIResult.Failure)
                    return;

                // The whole body is read as UTF-8 text before JSON parsing, and the stream is
                // disposed after reading.
                using (StreamReader sReader = new StreamReader(streamResult, Encoding.UTF8))
                {
                    strResponse = await sReader.ReadToEndAsync();
                }

                streamResult.Dispose();

                QtsHttp.FileStation.JsonResponse.CreShareLinkResponse response = JsonParser.Deserialize<QtsHttp.FileStation.JsonResponse.CreShareLinkResponse>(strResponse);

                // The exception is raised inside the callback, not in the method that sent the
                // request.
                if (response == null || response.status != QTypeDef.Q_OK)
                {
                    throw new QtsHttp.Comm.QnException.QNAPIResultFailException();
                }

                ShareLink.ExpireTime = response.expire_time.ToString();

                // If links holds several entries, each pass overwrites ShareLinkURL, so the last
                // entry's URL is kept.
                foreach (QtsHttp.FileStation.JsonResponse.CreShareLinksInfo linkInfo in response.links)
                {
                    ShareLinkURL = linkInfo.link_url;
                    fileName = linkInfo.filename;
                }
            });
        }

        /// <summary>
        /// Two-step flow. The first POST returns the generated link URL, and when that URL is
        /// non-empty a second POST submits the same settings plus the URL and expire time. The
        /// second reply fills ShareLink.URL, FileName and ExpireTime. Because this returns a Task,
        /// a caller that awaits it sees QNAPIResultFailException directly.
        /// </summary>
        public async Task RequestCreateShareLink(CMDStrct cmd)
        {
            this.OperationResult = APIResult.Success;

            string strURI = "";
            string strDateTimeParam = "";
            string strport = "";
            string strReponse = "";
            string sid = "";
            string strLinkDataParam = "";
            string strExpireTime = "";
            string strPwd = "";
            string strHasPassword = "";
            string strHostName = "";
            string strFilePath = "";
            string strFileName = "";
            string strEmailAddress = "";
            string strEmailSubject = "";
            string strEmailContent = "";

            string strDateTimeShowShareLink = "";
            string strDateTime = "";

            string httpNetWorkTypes = "";

            ulong networkType = 0;
            ulong downloadLinkType = 0;
            ulong ValidDurationType = 0;

            int useSSL = 0;

            // Same option reading as CreShareLinkNetWorker; absent keys keep "" or 0.
            if (this.RequestParam.ContainsKey("sid")) sid = (string)this.RequestParam["sid"];

            if (this.RequestParam.ContainsKey("datetime")) strDateTime = (string)this.RequestParam["datetime"];

            if (this.RequestParam.ContainsKey("password")) strPwd = (string)this.RequestParam["password"];

            if (this.RequestParam.ContainsKey("hostname")) strHostName = (string)this.RequestParam["hostname"];

            if (this.RequestParam.ContainsKey("filepath")) strFilePath = (string)this.RequestParam["filepath"];

            if (this.RequestParam.ContainsKey("filename")) strFileName = (string)this.RequestParam["filename"];

            if (this.RequestParam.ContainsKey("emailaddressee")) strEmailAddress = (string)this.RequestParam["emailaddressee"];

            if (this.RequestParam.ContainsKey("emailsubject")) strEmailSubject = (string)this.RequestParam["emailsubject"];

            if (this.RequestParam.ContainsKey("emailcontent")) strEmailContent = (string)this.RequestParam["emailcontent"];

            if (this.RequestParam1.ContainsKey("downloadtype")) downloadLinkType = (ulong)this.RequestParam1["downloadtype"];

            if (this.RequestParam1.ContainsKey("validdurationtype")) ValidDurationType = (ulong)this.RequestParam1["validdurationtype"];

            if (this.RequestParam1.ContainsKey("networktype")) networkType = (ulong)this.RequestParam1["networktype"];

            if (this.RequestParam1.ContainsKey("useSSL")) useSSL = (int)this.RequestParam1["useSSL"];

            // Uses the unescaped password, so an empty or absent password gives "false".
            strHasPassword = (strPwd != null && strPwd.Length > 0) ? "true" : "false";

            // Percent-encoded for the form templates; a null password becomes "".
            strDateTime = Uri.EscapeDataString(strDateTime);
            strPwd = Uri.EscapeDataString(strPwd ?? string.Empty);
            strHostName = Uri.EscapeDataString(strHostName);
            strFilePath = Uri.EscapeDataString(strFilePath);
            strFileName = Uri.EscapeDataString(strFileName);
            strEmailAddress = Uri.EscapeDataString(strEmailAddress);
            strEmailSubject = Uri.EscapeDataString(strEmailSubject);
            strEmailContent = Uri.EscapeDataString(strEmailContent);

            string strTextSecure = String.Empty;
            // Only 1 yields "true". This text feeds the first request and the non-mail create
            // template.
            if (useSSL == 1)
            strTextSecure = "true";
            else
            strTextSecure = "false";

            // Codes are cast to int before subtracting; for example, validdurationtype 3 selects
            // index 2.
            string downloadLinkTypes = gDownloadLinkTypes[(int)downloadLinkType - 1];

            string validDurationTypes = gValidDurationTypes[(int)ValidDurationType - 1];

            httpNetWorkTypes = gNetworkTypes[(int)networkType - 1];

            HttpRequestWebFileManCGI webFileCgi = new HttpRequestWebFileManCGI();

            // strDateTimeParam is filled only for the specified-time code and is reused by both
            // create templates below.
            if (ValidDurationType == DsGetShareLink.WFM_VALID_DURATION_SPECIFIED_TIME_TYPE)
            {
                strDateTimeParam = String.Format(webFileCgi.GET_LINK_DATA_WITH_DATETIME, strDateTime);
                strDateTimeShowShareLink= String.Format(webFileCgi.CREATE_LINK_WITH_MAIL_DATE, strDateTime);
            }

            // Base URI for the first request, built from the same templates as in
            // CreShareLinkNetWorker.
            if (this.IsSecureConn == true)
            {
                strport = webFileCgi.HOSTNAME_PORT;
                strport = String.Format(strport, "https://", this.HostName, this.PortNum);
                strURI = webFileCgi.POST_GET_LINK_LIST;
                strURI = String.Format(strURI, strport, webFileCgi.FS_REQUEST_CGI, sid);
            }
            else
            {
                strport = webFileCgi.HOSTNAME_PORT;
                strport = String.Format(strport, "http://", this.HostName, this.PortNum);
                strURI = webFileCgi.POST_GET_LINK_LIST;
                strURI = String.Format(strURI, strport, webFileCgi.FS_REQUEST_CGI, sid);
            }

            // E-Mail アドレスが指定されている場合
            if (strEmailAddress != String.Empty && strEmailAddress.Length > 0)
            {
                // Fourteen template arguments in the order the mail template expects;
                // strHasPassword appears twice.
                strLinkDataParam = String.Format(webFileCgi.GET_LINK_DATA_WITH_MAIL, downloadLinkTypes, strEmailAddress, strEmailSubject,
                                                   strEmailContent, validDurationTypes, strDateTimeParam, strPwd, strHasPassword, strHostName,
                                                   strTextSecure, strHasPassword, strFileName, strFilePath, httpNetWorkTypes);
            }
            else
            {
                // Ten arguments for the template without mail.
                strLinkDataParam = String.Format(webFileCgi.GET_LINK_DATA, downloadLinkTypes, validDurationTypes, strDateTimeParam, strPwd, strHasPassword,
                                                   strHostName, strTextSecure, strFileName, strFilePath, httpNetWorkTypes);
            }

            // ID Parameter is the last
            strURI = strURI + "&" + Guid.NewGuid().ToString("N");
            // A null callback is passed, so this method reads the returned Stream itself, and
            // OperationResult is refreshed immediately after the send.
            Stream returenResponse = await this.QtsWebSocket.SendHttpRequestAsync("POST", strURI, strLinkDataParam, null);
            this.OperationResult = this.QtsWebSocket.RequestOperation;
            // Any result other than timeout, abort or failure, including Success, goes on to read
            // and parse the body.
            if (this.OperationResult != APIResult.FailureNetworkTimeout && this.OperationResult != APIResult.SuccessAbort && this.OperationResult != APIResult.Failure)
            {
                using (StreamReader sReader = new StreamReader(returenResponse, Encoding.UTF8))
                {
                    strReponse = await sReader.ReadToEndAsync();
                }

                returenResponse.Dispose();

                CreShareLinkResponse responseValue = JsonParser.Deserialize<CreShareLinkResponse>(strReponse);

                if (responseValue == null || responseValue.status != QTypeDef.Q_OK)
                {
                    throw new QtsHttp.Comm.QnException.QNAPIResultFailException();
                }

                // The first reply's expire time is kept as text for the second request's body.
                strExpireTime = responseValue.expire_time.ToString();

                // The last entry wins. Its filename is escaped again because it replaces the
                // requested name in the create templates, and a null filename becomes "".
                foreach (QtsHttp.FileStation.JsonResponse.CreShareLinksInfo linkInfo in responseValue.links)
                {
                    this.ShareLinkURL = linkInfo.link_url;
                    strFileName = linkInfo.filename;
                    strFileName = Uri.EscapeDataString(strFileName ?? string.Empty);
                }
                // Reset before the check, so the second request depends only on ShareLinkURL being
                // non-empty.
                this.OperationResult = APIResult.Success;

                if (this.OperationResult == APIResult.Success && !string.IsNullOrEmpty(this.ShareLinkURL))
                {
                    // For the specified-time code, the server's expire time goes through
                    // GET_LINK_DATA_WITH_EXPIRETIME. Every other code sends the literal
                    // "&expire_time=0".
                    if (ValidDurationType == DsGetShareLink.WFM_VALID_DURATION_SPECIFIED_TIME_TYPE)
                    {
                        strExpireTime = String.Format(webFileCgi.GET_LINK_DATA_WITH_EXPIRETIME, strExpireTime);
                    }
                    else
                    {
                        strExpireTime = "&expire_time=0";
                    }

                    // E-Mail アドレスが指定されている場合
                    if (strEmailAddress != String.Empty && strEmailAddress.Length > 0)
                    {
                        // Seventeen arguments, adding the link URL, the datetime parameter a
                        // second time and the expire-time fragment. The plain template below takes
                        // twelve.
                        strLinkDataParam = String.Format(webFileCgi.CREATE_LINK_DATA_WITH_MAIL, downloadLinkTypes, strEmailAddress, strEmailSubject,
                                                           strEmailContent, validDurationTypes, strDateTimeParam, strPwd, strHasPassword, strHostName,
                                                           useSSL, strHasPassword, strFileName, strFilePath, httpNetWorkTypes, this.ShareLinkURL,
                                                           strDateTimeParam, strExpireTime);
                    }
                    else
                    {
                        strLinkDataParam = String.Format(webFileCgi.CREATE_LINK_DATA, downloadLinkTypes, validDurationTypes, strDateTimeParam, strPwd,
                                                           strHasPassword, strHostName, strTextSecure, strFileName, strFilePath, httpNetWorkTypes,
                                                           this.ShareLinkURL, strExpireTime);
                    }

                    // Same scheme choice as before, now against POST_CREATE_LINK_LIST and the same
                    // session id. No GUID is appended to this request.
                    if (this.IsSecureConn == true)
                    {
                        strport = webFileCgi.HOSTNAME_PORT;
                        strport = String.Format(strport, "https://", this.HostName, this.PortNum);
                        strURI = webFileCgi.POST_CREATE_LINK_LIST;
                        strURI = String.Format(strURI, strport, webFileCgi.FS_REQUEST_CGI, sid);
                        strURI = strURI + "&" + strLinkDataParam;
                    }
                    else
                    {
                        strport = webFileCgi.HOSTNAME_PORT;
                        strport = String.Format(strport, "http://", this.HostName, this.PortNum);
                        strURI = webFileCgi.POST_CREATE_LINK_LIST;
                        strURI = String.Format(strURI, strport, webFileCgi.FS_REQUEST_CGI, sid);
                    }


                    // The second send uses the same handling: timeout, abort or failure skips
                    // parsing and leaves ShareLink unchanged.
                    Stream createResponse = await this.QtsWebSocket.SendHttpRequestAsync("POST", strURI, strLinkDataParam, null);
                    this.OperationResult = this.QtsWebSocket.RequestOperation;
                    if (this.OperationResult != APIResult.FailureNetworkTimeout && this.OperationResult != APIResult.SuccessAbort && this.OperationResult != APIResult.Failure)
                    {
                        using (StreamReader sReader = new StreamReader(createResponse, Encoding.UTF8))
                        {
                            strReponse = await sReader.ReadToEndAsync();
                        }

                        createResponse.Dispose();

                        CreShareLinkResponse createValue = JsonParser.Deserialize<CreShareLinkResponse>(strReponse);

                        if (createValue == null || createValue.status != QTypeDef.Q_OK)
                        {
                            throw new QtsHttp.Comm.QnException.QNAPIResultFailException();
                        }

                        // Values from the second reply replace anything stored earlier; with
                        // several links, the last link's URL and filename are kept.
                        this.ShareLink.ExpireTime = createValue.expire_time.ToString();

                        foreach (QtsHttp.FileStation.JsonResponse.CreShareLinksInfo linkInfo in createValue.links)
                        {
                            this.ShareLink.URL = linkInfo.link_url;
                            this.ShareLink.FileName = linkInfo.filename;
                        }
                        // If the first step returned no URL, this line is not reached, but
                        // OperationResult is still Success from the reset above.
                        this.OperationResult = APIResult.Success;
                    }
                }
            }
        }
    }
}
