using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Net.Http;
using System.Net.Http.Headers;
using System.IO;
using System.Threading;
using System.Diagnostics;
using System.Xml.Serialization;
using System.Net;
using QtsHttp;
using QtsHttp.Comm;
using QtsHttp.FileStation.Request;
using QtsHttp.FileStaion;
using QtsHttp.System.Request;

namespace QtsHttp.ServerAPI
{
    public partial class QtsHttpFileStation : QtsHttp.FileStaion.IQtsHttpFileStation
    {
        #region Private Members
        private bool HasLogin { get; set; }
        private string Sid { get; set; }
        private bool IsAdmin { get; set; }
        private ServerInfo ServerInfo { get; set; }
        private List<FSRequest> FSRequestList { get; set; }
        private List<SYSRequest> SYSRequestList { get; set; }
        #endregion
        #region Public Members
        public string AgentName { get; set; }
        public int TimeOutMillSec { get; set; }
        #endregion
        public QtsHttpFileStation()
        {
            this.HasLogin = false;
            this.IsAdmin = false;

            this.ServerInfo = new ServerInfo();
            this.ServerInfo.HostName = string.Empty;
            this.ServerInfo.PortNumber = (long)0;
            this.ServerInfo.UserName = string.Empty;
            this.ServerInfo.Password = string.Empty;
            this.ServerInfo.IsSecureMode = false;
            this.ServerInfo.ComputerName = string.Empty;

            this.AgentName = "ZENRATECQtsHttpC#SDKforWindowsStore1.0.0";//Default value
            this.TimeOutMillSec = (Int32)30000;//Default value
            this.FSRequestList = new List<FSRequest>();

        }
        /// <summary>
        /// This function is for fetching server firmware version
        /// </summary>
        /// <returns>Firmware version</returns>
        public async Task<string> GetFirmwareVersion(CancellationTokenSource reqCancellation)
        {
            return string.Empty;
        }
        public async Task<IRequestBase> GetFirmwareVersionAsync(object objExtData, AsyncResponseCallback fsCallback)
        {
            return null;
        }
        /// <summary>
        /// This function is for authenticating with a valid username and password
        /// </summary>
        /// <param name="strUsername">Username of NAS</param>
        /// <param name="strPassword">Password of NAS</param>
        /// <returns>
        /// 1) If Login Success , the result value would be ApiResultCode.NoError . 
        /// 2) If Login Fail , the result value would be TwoStepVerificationCodeRequired / RequestErrorInvalidInput / RequestErrorUserNotExist .
        /// </returns>
        public async Task<QtsHttp.Comm.APIResult> Login(string strHostName, string strUsername, string strPassword, bool bSecureConnection, long lPortNumber, string strComputerName)
        {
            //all of the two variables must be set before calling login.
            this.TimeOutMillSec = this.TimeOutMillSec <= 0 ? 30000 : this.TimeOutMillSec;

            const string SEPARATOR = ",";

            if (string.IsNullOrEmpty(strHostName)
                || string.IsNullOrEmpty(strUsername)
                || string.IsNullOrEmpty(strPassword)
                || lPortNumber == 0
                || this.AgentName == null
                || this.TimeOutMillSec == 0
            )
                return APIResult.RequestErrorInvalidInput;

            if (strUsername.Contains(SEPARATOR)
                || strPassword.Contains(SEPARATOR)
                || this.AgentName.Contains(SEPARATOR)
            )
                return APIResult.RequestErrorInvalidInput;

            ServerInfo serverInfo = this.ServerInfo;
            //init
            serverInfo.HostName = strHostName;
            serverInfo.PortNumber = lPortNumber;
            serverInfo.UserName = strUsername;
            serverInfo.Password = strPassword;
            serverInfo.IsSecureMode = bSecureConnection;
            serverInfo.ComputerName = strComputerName;

            LoginRequest lr = new LoginRequest();
            LoginRequestParameters lrParam = new LoginRequestParameters();
            lrParam.Username = strUsername;
            lrParam.Password = strPassword;
            lrParam.Remme = "0";
            lr.FORM_PARAM = lrParam;
            string strJson = string.Empty;

            string strProtocol = bSecureConnection ? "https://" : "http://";
            string strApi = string.Format("{0}{1}:{2}/cgi-bin/authLogin.cgi", strProtocol, serverInfo.HostName, serverInfo.PortNumber);
            object pInfoBuf = new object();
            FormPostParameters formPostParams = new FormPostParameters();
            formPostParams.UserName = lr.FORM_PARAM.Username;
            formPostParams.Password = lr.FORM_PARAM.Password;
            formPostParams.RemeberMe = lr.FORM_PARAM.Remme;
            byte[] pPostBuf = Encoding.UTF8.GetBytes(formPostParams.ToString());

            var header = new Dictionary<string, string>();
            Utility.InitURLHeader(out header, string.Format("{0}:{1}", serverInfo.HostName, serverInfo.PortNumber), bSecureConnection);

            strJson = await QtsHttpExecutor.PostFormData(strApi, header, pInfoBuf, pPostBuf,(UInt32)pPostBuf.Length, bSecureConnection);
            LoginResponse response = DataContractJsonSerializerExtension.DeserializeFromString<LoginResponse>(strJson);
            if (response != null)
            {
                serverInfo.IsAdmin = Convert.ToBoolean(response.IsAdmin);
            }

            if (response != null && response.ErrorContent != null)
            {
                if (response.ErrorContent.AuthSid != null)
                {
                    this.Sid = response.ErrorContent.AuthSid;
                    this.IsAdmin = serverInfo.IsAdmin;
                    this.HasLogin = true;
                    ServerInfo = serverInfo;
                    return APIResult.NoError;//login success
                }
            }
            return APIResult.RequestErrorInvalidInput;//login fail
        }

        /// <summary>
        /// This function is for logout device
        /// </summary>
        /// <returns>
        /// 1) If login success , the result value would be NoError . 
        /// 2) Not Login would be NotLogin .
        /// </returns>
        
        public async Task<APIResult> Logout()
        {
            if (!HasLogin)
                return APIResult.NotLogin;

            LogoutRequest logout = new LogoutRequest();
            logout.FORM_PARAM = new LogoutRequestParameters();
            logout.FORM_PARAM.Sid = Sid;

            string strJson = string.Empty;
            FormPostParameters formPostParams = new FormPostParameters();
            formPostParams.Sid = logout.FORM_PARAM.Sid;
            var pPostBuf = formPostParams.ToString();

            var header = new Dictionary<string, string>();
            Utility.InitURLHeader(out header, string.Format("{0}:{1}", ServerInfo.HostName, ServerInfo.PortNumber), this.ServerInfo.IsSecureMode);

            string strProtocol = this.ServerInfo.IsSecureMode ? "https://" : "http://";
            string strApi = string.Format("{0}{1}:{2}/cgi-bin/authLogout.cgi", strProtocol, this.ServerInfo.HostName, this.ServerInfo.PortNumber);
            strJson = await QtsHttpExecutor.PostFormData(strApi, header, ServerInfo, pPostBuf.Length, false);
            LogoutResponse response = DataContractJsonSerializerExtension.DeserializeFromString<LogoutResponse>(strJson);
            if (response != null && response.ErrorContent != null && response.ErrorContent.Result == APIResult.NoError)
            {
                HasLogin = false;
                Sid = null;
                IsAdmin = false;
                return APIResult.NoError;
            }

            return APIResult.RequestErrorInvalidInput;
        }

        #region Share Folder
        /// <summary>
        /// This function is for getting share folder list of NAS
        /// </summary>
        /// <returns>This is the list of share folders for NAS</returns>
        public async Task<List<FileEntry>> GetShareFolderList(CancellationTokenSource reqCancellation)
        {
            List<FileEntry> fileEntryList = new List<FileEntry>();

            if (!HasLogin)
                return fileEntryList;

            GetFileListRequest getFileListObj = new GetFileListRequest();
            GetFileListRequestParameters postData = new GetFileListRequestParameters();
            getFileListObj.FORM_PARAM = postData;
            GetFileListStreamingRequestParameters streamRequestInfo = new GetFileListStreamingRequestParameters();
            streamRequestInfo.Path = "/";
            streamRequestInfo.StartIndex = "0";
            streamRequestInfo.NoWarpping = "1";
            streamRequestInfo.GetThumb = "1";
            streamRequestInfo.ThumbAspect = "1";
            streamRequestInfo.ThumbWidth = "400";
            streamRequestInfo.ThumbHeight = "400";
            streamRequestInfo.ThumbQuality = "Best";
            streamRequestInfo.IsIso = "0";

            ServerInfo tempServerInfo = new ServerInfo(this.ServerInfo);
            tempServerInfo.IsAutoCaptchaCounter = false;
            tempServerInfo.Sid = this.Sid;

            byte[] pPostBuf = streamRequestInfo.ToJson();

            var header = new Dictionary<string, string>();
            Utility.InitURLHeader(out header, string.Format("{0}:{1}", tempServerInfo.HostName, tempServerInfo.PortNumber), tempServerInfo.IsSecureMode);

            string strProtocol = tempServerInfo.IsSecureMode ? "https://" : "http://";
            string strApi = string.Format("{0}{1}:{2}/filemanager/utilRequest.cgi/{3}", strProtocol, tempServerInfo.HostName, tempServerInfo.PortNumber, "get_list");
            string strJson = await QtsHttpExecutor.PostJson(strApi, tempServerInfo, pPostBuf);
            strJson = strJson.Replace("\\/", "%5c%2f");
            GetFileListResponse response = DataContractJsonSerializerExtension.DeserializeFromString<GetFileListResponse>(strJson);
            if (response != null)
            {
                if (response.ErrorContent != null)
                {
                    for (int i = 0; i < response.ErrorContent.Datas.Count; i++)
                    {
                        FileEntry fileEntry = new FileEntry();
                        fileEntry.FileName = response.ErrorContent.Datas[i].FileName;

                        fileEntry.FileType = response.ErrorContent.Datas[i].FileType;
                        fileEntry.Path = "/" + response.ErrorContent.Datas[i].FileName;
                        fileEntry.Size = response.ErrorContent.Datas[i].Size;

                        fileEntry.IsDir = int.Parse(response.ErrorContent.Datas[i].IsFolder) == 1 ? true : false;
                        if (response.ErrorContent.Datas[i].Link == null)
                        {
                            if (fileEntry.FileType == "jpg" || fileEntry.FileType == "png")
                            {
                                fileEntry.ThumbURL = this.GetImgThumbURL(fileEntry.Path);
                                fileEntry.FileURL = this.GetFileURL(fileEntry.Path);
                            }
                        }
                        else
                            fileEntry.Link = response.ErrorContent.Datas[i].Link;

                        fileEntryList.Add(fileEntry);
                    }
                }
            }
            return fileEntryList;
        }
        public async Task<IRequestBase> GetShareFolderListAsync(object objExtData, AsyncResponseCallback fsCallback)
        {
            FSRequest request = new FSRequest(objExtData, fsCallback);
            GetFileListRequest getFileListObj = new GetFileListRequest();
            GetFileListRequestParameters postData = new GetFileListRequestParameters();
            getFileListObj.FORM_PARAM = postData;
            GetFileListStreamingRequestParameters streamRequestInfo = new GetFileListStreamingRequestParameters();
            streamRequestInfo.Path = "/";
            streamRequestInfo.StartIndex = "0";
            streamRequestInfo.NoWarpping = "1";
            streamRequestInfo.GetThumb = "1";
            streamRequestInfo.DirFirst = "1";
            streamRequestInfo.ThumbQuality = "Best";


            string USER_AGENT = null;
            USER_AGENT = "ZENRATECQtsHttpC#SDK-1.0.0";


            string strJson = string.Empty;
            HttpClient client;
            client = new HttpClient();
            client.DefaultRequestHeaders.UserAgent.Add(new global::System.Net.Http.Headers.ProductInfoHeaderValue(USER_AGENT));
            client.DefaultRequestHeaders.AcceptLanguage.Add(new StringWithQualityHeaderValue("en-us"));
            string strProtocol = this.ServerInfo.IsSecureMode ? "https://" : "http://";
            string strApi = string.Format("{0}{1}:{2}/filemanager/utilRequest.cgi/get_list", strProtocol, this.ServerInfo.HostName, this.ServerInfo.PortNumber);
            var stringContent = new StringContent(DataContractJsonSerializerExtension.SerializeToString<GetFileListStreamingRequestParameters>(streamRequestInfo));
            stringContent.Headers.ContentType = new MediaTypeWithQualityHeaderValue("application/json");
            HttpResponseMessage responseMessage = await client.PostAsync(strApi, stringContent);
            strJson = await responseMessage.Content.ReadAsStringAsync();

            GetFileListResponse response = DataContractJsonSerializerExtension.DeserializeFromString<GetFileListResponse>(strJson);
            FsApiResult fsResult = new FsApiResult();
            fsResult.StatusCode = responseMessage.StatusCode;
            if (response != null)
            {
                fsResult.FileEntryList = new List<FileEntry>();
                if (response.ErrorContent != null)
                {
                    for (int i = 0; i < response.ErrorContent.Datas.Count; i++)
                    {
                        FileEntry fileEntry = new FileEntry();
                        fileEntry.FileName = response.ErrorContent.Datas[i].FileName;
                        fileEntry.FileType = response.ErrorContent.Datas[i].FileType;
                        fileEntry.Path = response.ErrorContent.Datas[i].Path;
                        fileEntry.Size = response.ErrorContent.Datas[i].Size;

                        fileEntry.IsDir = int.Parse(response.ErrorContent.Datas[i].IsFolder) == 1 ? true : false;
                        fileEntry.ThumbURL = this.GetImgThumbURL(fileEntry.Path);
                        fileEntry.FileURL = this.GetFileURL(fileEntry.Path);
                        fsResult.FileEntryList.Add(fileEntry);
                    }
                }
            }

            if (request.FsCompletedDelegate != null)
                request.FsCompletedDelegate(fsResult);
            return request;
        }

        /// <summary>
        /// This function is for getting file list count from share folder of NAS
        /// </summary>
        /// <param name="reqCancellation">This is the cancellation token for canceling querying file list count from share folder of NAS</param>
        /// <param name="strPath">This is the path of share folder of NAS</param>
        /// <returns>File list count from share folder NAS</returns>
        public async Task<int> GetFileListCount(string strPath, CancellationTokenSource reqCancellation)
        {
            int lTotal = 0;
            if (!HasLogin)
                return lTotal;


            GetFileListCountRequest getFileListObj = new GetFileListCountRequest();
            GetFileListCountRequestParameters postData = new GetFileListCountRequestParameters();
            getFileListObj.FORM_PARAM = postData;
            GetFileListCountStreamingRequestParameters streamRequestInfo = new GetFileListCountStreamingRequestParameters();
            streamRequestInfo.Path = "/";
            streamRequestInfo.StartIndex = "0";
            streamRequestInfo.NoWarpping = "1";
            streamRequestInfo.GetThumb = "1";
            streamRequestInfo.ThumbAspect = "1";
            streamRequestInfo.ThumbWidth = "400";
            streamRequestInfo.ThumbHeight = "400";
            streamRequestInfo.ThumbQuality = "Best";
            streamRequestInfo.IsIso = "0";

            if (strPath.Length > 0)
                streamRequestInfo.Path = strPath;
            
            string strJson = await QtsHttpExecutor.PostQueryString(streamRequestInfo.GetJson(), this.ServerInfo.IsSecureMode, null);
            strJson = strJson.Replace("\\/", "%5c%2f"); 
            GetFileListCountResponse response = DataContractJsonSerializerExtension.DeserializeFromString<GetFileListCountResponse>(strJson);

            if (response != null)
            {
                if (response.ErrorContent != null)
                {
                    lTotal = Convert.ToInt32(response.ErrorContent.Result);

                }
            }
            return lTotal;
        }
        public async Task<IRequestBase> GetFileListCountAsync(string strPath, object objExtData, AsyncResponseCallback pfHttpFSCallback)
        {
            FSRequest request = new FSRequest(objExtData, pfHttpFSCallback);
            GetFileListCountRequest getFileListObj = new GetFileListCountRequest();
            GetFileListCountRequestParameters postData = new GetFileListCountRequestParameters();
            getFileListObj.FORM_PARAM = postData;
            GetFileListCountStreamingRequestParameters streamRequestInfo = new GetFileListCountStreamingRequestParameters();
            streamRequestInfo.Path = "/";
            streamRequestInfo.StartIndex = "0";
            streamRequestInfo.NoWarpping = "1";
            streamRequestInfo.GetThumb = "1";
            streamRequestInfo.ThumbAspect = "1";
            streamRequestInfo.ThumbWidth = "400";
            streamRequestInfo.ThumbHeight = "400";
            streamRequestInfo.ThumbQuality = "Best";
            streamRequestInfo.IsIso = "0";

            string USER_AGENT = null;
            USER_AGENT = "ZENRATECQtsHttpC#SDK-1.0.0";


            string strJson = string.Empty;
            HttpClient client;
            client = new HttpClient();
            client.DefaultRequestHeaders.UserAgent.Add(new global::System.Net.Http.Headers.ProductInfoHeaderValue(USER_AGENT));
            client.DefaultRequestHeaders.AcceptLanguage.Add(new StringWithQualityHeaderValue("en-us"));
            if (strPath.Length > 0)
                streamRequestInfo.Path = strPath;
            string strProtocol = this.ServerInfo.IsSecureMode ? "https://" : "http://";
            string strApi = string.Format("{0}{1}:{2}/filemanager/utilRequest.cgi/get_list", strProtocol, this.ServerInfo.HostName, this.ServerInfo.PortNumber);
            var stringContent = new StringContent(DataContractJsonSerializerExtension.SerializeToString<GetFileListCountStreamingRequestParameters>(streamRequestInfo));
            stringContent.Headers.ContentType = new MediaTypeWithQualityHeaderValue("application/json");
            HttpResponseMessage responseMessage = await client.PostAsync(strApi, stringContent);
            strJson = await responseMessage.Content.ReadAsStringAsync();

            GetFileListCountResponse response = DataContractJsonSerializerExtension.DeserializeFromString<GetFileListCountResponse>(strJson);
            FsApiResult fsResult = new FsApiResult();
            fsResult.StatusCode = responseMessage.StatusCode;
            if (response != null)
            {
                if (response.ErrorContent != null)
                {
                    fsResult.Total = Convert.ToInt32(response.ErrorContent.Result);
                    fsResult.TotalCount = Convert.ToInt32(response.ErrorContent.Result);
                }
            }

            if (request.FsCompletedDelegate != null)
                request.FsCompletedDelegate(fsResult);
            return request;
        }

        /// <summary>
        /// This function is for fetching file list information 
        /// </summary>
        /// <param name="reqCancellation">This is the cancellation token for canceling fetching file list information </param>
        /// <param name="strPath">This is the path of share folder of NAS</param>
        /// <returns>This is the file list from share folder of NAS. You can browse the folder by this function</returns>
        public async Task<List<FileEntry>> GetFileList(string strPath, int nStartIdx, int nFileLimit, CancellationTokenSource reqCancellation)
        {
            List<FileEntry> fileEntryList = new List<FileEntry>();
            FileEntry fileEntry = new FileEntry();
            int i = 0;

            if (!HasLogin)
                return fileEntryList;

            GetFileListRequest getFileListObj = new GetFileListRequest();
            GetFileListRequestParameters postData = new GetFileListRequestParameters();
            getFileListObj.FORM_PARAM = postData;

            GetFileListStreamingRequestParameters streamRequestInfo = new GetFileListStreamingRequestParameters();
            streamRequestInfo.Path = strPath;
            streamRequestInfo.StartIndex = nStartIdx.ToString();
            streamRequestInfo.Limit = nFileLimit.ToString();
            streamRequestInfo.NoWarpping = "1";//0.is showing all files to no wrapping
            streamRequestInfo.GetThumb = "1";
            streamRequestInfo.ThumbAspect = "1";
            streamRequestInfo.ThumbWidth = "400";
            streamRequestInfo.ThumbHeight= "400";
            streamRequestInfo.ThumbQuality = "Best";
            streamRequestInfo.IsIso = "0";
            
            string USER_AGENT = null;
            USER_AGENT = "ZENRATECQtsHttpC#SDK-1.0.0";


            string strJson = string.Empty;
            HttpClient client;
            client = new HttpClient();
            client.DefaultRequestHeaders.UserAgent.Add(new global::System.Net.Http.Headers.ProductInfoHeaderValue(USER_AGENT));
            client.DefaultRequestHeaders.AcceptLanguage.Add(new StringWithQualityHeaderValue("en-us"));
            string strProtocol = this.ServerInfo.IsSecureMode ? "https://" : "http://";
            string strApi = string.Format("{0}{1}:{2}/filemanager/utilRequest.cgi/get_list", strProtocol, this.ServerInfo.HostName, this.ServerInfo.PortNumber);
            var stringContent = new StringContent(DataContractJsonSerializerExtension.SerializeToString<GetFileListStreamingRequestParameters>(streamRequestInfo));
            stringContent.Headers.ContentType = new MediaTypeWithQualityHeaderValue("application/json");
            HttpResponseMessage responseMessage = await client.PostAsync(strApi, stringContent);
            strJson = await responseMessage.Content.ReadAsStringAsync();

            GetFileListResponse response = DataContractJsonSerializerExtension.DeserializeFromString<GetFileListResponse>(strJson);
            if (response != null)
            {
                if (response.ErrorContent != null)
                {
                    if (response.ErrorContent.Datas != null)
                    {
                        for (i = 0; i < response.ErrorContent.Datas.Count; i++)
                        {
                            fileEntry = new FileEntry();
                            fileEntry.FileName = response.ErrorContent.Datas[i].FileName;
                            fileEntry.FileType = response.ErrorContent.Datas[i].FileType;
                            fileEntry.Path = response.ErrorContent.Datas[i].Path;
                            fileEntry.Size = response.ErrorContent.Datas[i].Size;
                            fileEntry.IsDir = int.Parse(response.ErrorContent.Datas[i].IsFolder) == 1 ? true : false;

                            fileEntry.ThumbURL = this.GetImgThumbURL(fileEntry.Path);
                            fileEntry.FileURL = this.GetFileURL(fileEntry.Path);
                            fileEntryList.Add(fileEntry);
                        }
                    }
                }
            }
            return fileEntryList;
        }
        public async Task<IRequestBase> GetFileListAsync(string strPath, int nStartIdx, int nFileLimit, object objExtData, AsyncResponseCallback pfHttpFSCallback)
        {
            FSRequest request = new FSRequest(objExtData, pfHttpFSCallback);
            GetFileListRequest getFileListObj = new GetFileListRequest();
            GetFileListRequestParameters postData = new GetFileListRequestParameters();
            getFileListObj.FORM_PARAM = postData;
            GetFileListStreamingRequestParameters streamRequestInfo = new GetFileListStreamingRequestParameters();
            
            //For Replacement
            streamRequestInfo.Path = strPath;
            streamRequestInfo.StartIndex = nStartIdx.ToString();
            streamRequestInfo.Limit = nFileLimit.ToString();
            streamRequestInfo.NoWarpping = "1";//0.is showing all files to no wrapping
            streamRequestInfo.GetThumb = "1";
            streamRequestInfo.ThumbAspect = "1";
            streamRequestInfo.ThumbWidth = "400";
            streamRequestInfo.ThumbHeight = "400";
            streamRequestInfo.ThumbQuality = "Best";
            streamRequestInfo.IsIso = "0";

            string USER_AGENT = null;
            USER_AGENT = "ZENRATECQtsHttpC#SDK-1.0.0";

            string strJson = string.Empty;
            HttpClient client;
            client = new HttpClient();
            client.DefaultRequestHeaders.UserAgent.Add(new global::System.Net.Http.Headers.ProductInfoHeaderValue(USER_AGENT));
            client.DefaultRequestHeaders.AcceptLanguage.Add(new StringWithQualityHeaderValue("en-us"));
            string strProtocol = this.ServerInfo.IsSecureMode ? "https://" : "http://";
            string strApi = string.Format("{0}{1}:{2}/filemanager/utilRequest.cgi/get_list", strProtocol, this.ServerInfo.HostName, this.ServerInfo.PortNumber);
            var stringContent = new StringContent(DataContractJsonSerializerExtension.SerializeToString<GetFileListStreamingRequestParameters>(streamRequestInfo));
            stringContent.Headers.ContentType = new MediaTypeWithQualityHeaderValue("application/json");
            HttpResponseMessage responseMessage = await client.PostAsync(strApi, stringContent);
            strJson = await responseMessage.Content.ReadAsStringAsync();

            GetFileListResponse response = DataContractJsonSerializerExtension.DeserializeFromString<GetFileListResponse>(strJson);
            FsApiResult fsResult = new FsApiResult();
            fsResult.StatusCode = responseMessage.StatusCode;
            if (response != null)
            {
                fsResult.FileEntryList = new List<FileEntry>();
                if (response.ErrorContent != null)
                {
                    for (int i = 0; i < response.ErrorContent.Datas.Count; i++)
                    {
                        FileEntry fileEntry = new FileEntry();
                        fileEntry.FileName = response.ErrorContent.Datas[i].FileName;
                        fileEntry.FileType = response.ErrorContent.Datas[i].FileType;
                        fileEntry.Path = response.ErrorContent.Datas[i].Path;
                        fileEntry.Size = response.ErrorContent.Datas[i].Size;
                        fileEntry.IsDir = int.Parse(response.ErrorContent.Datas[i].IsFolder) == 1 ? true : false;

                        fileEntry.ThumbURL = this.GetImgThumbURL(fileEntry.Path);
                        fileEntry.FileURL = this.GetFileURL(fileEntry.Path);
                        fsResult.FileEntryList.Add(fileEntry);
                    }
                }
            }

            if (request.FsCompletedDelegate != null)
                request.FsCompletedDelegate(fsResult);
            return request;
        }

        /// <summary>
        /// This function is for getting file's URL
        /// </summary>
        /// <param name="strPath">This is the file and path of NAS</param>
        /// <returns>This function would return the file URL</returns>
        public string GetFileURL(string strFileFullPath)
        {
            string strURL = string.Empty;
            int index = strFileFullPath.LastIndexOf("/");
            string path = strFileFullPath.Substring(0, index);
            string file = strFileFullPath.Substring(index + 1, strFileFullPath.Length - path.Length - 1);
            string path_encode = Uri.EscapeDataString(path); /* C# code */


            if (this.HasLogin == false)
                return strURL;

            if (this.ServerInfo.IsSecureMode)
                strURL = string.Format(GET_FILE_URL, "https://", this.ServerInfo.HostName, this.ServerInfo.PortNumber, file, this.Sid, path_encode, file);
            else
                strURL = string.Format(GET_FILE_URL, "http://", this.ServerInfo.HostName, this.ServerInfo.PortNumber, file, this.Sid, path_encode, file);

            return strURL;
        }

        /// <summary>
        /// This function is for getting file URL or thumbnail file URL
        /// </summary>
        /// <param name="strPath">This is the file and path of NAS</param>
        /// <returns>The file would be voted URL string</returns>
        public string GetImgThumbURL(string strFileFullPath)
        {
            string strURL = string.Empty;
            int index = strFileFullPath.LastIndexOf("/");
            string path = strFileFullPath.Substring(0, index);
            string file = strFileFullPath.Substring(index + 1, strFileFullPath.Length - path.Length - 1);

            if (this.HasLogin == false)
                return strURL;

            if (this.ServerInfo.IsSecureMode)
                // 2F pic%2F001.jpg&type=th&size=400
                strURL = string.Format(GET_IMG_THUM_URL, "https://", this.ServerInfo.HostName, this.ServerInfo.PortNumber, this.Sid, path, file);
            else
                strURL = string.Format(GET_IMG_THUM_URL, "http://", this.ServerInfo.HostName, this.ServerInfo.PortNumber, this.Sid, path, file);

            return strURL;
        }
        #endregion
        #region File Upload
        /// <summary>
        /// This function is for uploading a file from device .
        /// </summary>
        /// <param name="reqCancellation">This is the cancellation thread ...sending http post message</param>
        /// <param name="strUploadFilePath">This is the path of the file in Pad</param>
        /// <param name="strToFilePath">This is the ....folder destination path in NAS</param>
        public async Task UploadFileByPath(string strUploadFilePath, string strToFilePath, object objExtData, global::System.IO.Stream streamUpload, SyncProgressBtyesCallback pfHttpFSCallback, CancellationTokenSource reqCancellation)
        {
            string strFilename = Path.GetFileName(strUploadFilePath);
            string strProtocol = ServerInfo.IsSecureMode ? "https://" : "http://";
            string strJson = string.Empty;
            string strApi = string.Format("{0}{1}:{2}/cgi-bin/filemanager/jsonUploadRequest.cgi/{3}", strProtocol, this.ServerInfo.HostName, this.ServerInfo.PortNumber, strToFilePath);
            var dictHeader = new Dictionary<string, string>();

            Utility.InitURLHeader(out dictHeader, string.Format("{0}:{1}", ServerInfo.HostName, ServerInfo.PortNumber), this.ServerInfo.IsSecureMode);
            dictHeader["X-Transaction-ID"] = DateTime.Now.ToString("HHmmssFFF");
            dictHeader["X-File-Size"] = streamUpload.Length.ToString();
            dictHeader["X-File-Name"] = strToFilePath + "/" + strFilename;
            dictHeader["Uploadstarttime"] = (DateTime.Now.Ticks / 10000).ToString();

            var prgBarStream = new ProgressableStreamContent(new StreamContent(streamUpload), (transferred, total) =>
            {
                Debug.WriteLine(string.Format("{0} bytes of {1} transferred...", transferred, total));
                double speed = pfHttpFSCallback(transferred, total);
                Debug.WriteLine("Speed : " + speed);
            });

            strJson = await QtsHttpExecutor.PostStreamUploadAsync(strApi, prgBarStream, dictHeader, ServerInfo, reqCancellation);

            Debug.WriteLine("Body : " + strJson);

            
        }
        public async Task<IRequestBase> UploadFileByPathAsync(string strUploadFilePath, string strToFilePath, global::System.IO.Stream streamUpload, object objExtData, AsyncResponseCallback pfHttpFSCallback)
        {
            string USER_AGENT = null;
            USER_AGENT = "ZENRATECQtsHttpC#SDK-1.0.0";

            FSRequest request = new FSRequest(objExtData, pfHttpFSCallback);

            string strFilename = Path.GetFileName(strUploadFilePath);
            string strToFullpath = string.Empty;
            strToFullpath = strToFilePath + "/" + strFilename;

            string strProtocol = ServerInfo.IsSecureMode ? "https://" : "http://";
            string strJson = string.Empty;
            HttpClient client;
            client = new HttpClient();
            client.DefaultRequestHeaders.UserAgent.Add(new global::System.Net.Http.Headers.ProductInfoHeaderValue(USER_AGENT));
            client.DefaultRequestHeaders.AcceptLanguage.Add(new StringWithQualityHeaderValue("en-us"));
            string strApi = string.Format("{0}{1}:{2}/cgi-bin/filemanager/utilRequest.cgi/upload", strProtocol, this.ServerInfo.HostName, this.ServerInfo.PortNumber);

            var prgBarStream = new ProgressableStreamContent(new StreamContent(streamUpload), (transferred, total) =>
            {
                Debug.WriteLine(string.Format("{0} bytes of {1} transferred...", transferred, total));
            });

            var content = new MultipartFormDataContent();
            prgBarStream.Headers.Add("X-File-Name", strToFullpath);
            prgBarStream.Headers.Add("Accept-Encoding", "gzip,deflate");
            prgBarStream.Headers.Add("X-Progress-ID", "undefined");
            prgBarStream.Headers.Add("X-Transaction-ID", DateTime.Now.ToString("HHmmssFFF"));
            prgBarStream.Headers.Add("Uploadstarttime", DateTime.Now.ToString("HHmmssFFF"));
            prgBarStream.Headers.Add("X-File-Size", streamUpload.Length.ToString());
            prgBarStream.Headers.Add("X-Use-Compress", "false");
            prgBarStream.Headers.Add("Origin", USER_AGENT);
            prgBarStream.Headers.Add("Referer", USER_AGENT);
            prgBarStream.Headers.Add("Cache-Control", "no-cache");
            prgBarStream.Headers.Add("Pragma", "no-cache");
            

            content.Add(prgBarStream);
            HttpResponseMessage responseMessage = await client.PostAsync(strApi, content);
            strJson = await responseMessage.Content.ReadAsStringAsync();

            FsApiResult fsResult = new FsApiResult();
            fsResult.StatusCode = responseMessage.StatusCode;

            if (request.FsCompletedDelegate != null)
                request.FsCompletedDelegate(fsResult);

            return request;
        }
        #endregion
        #region File Download
        /// <summary>
        /// This function is for downloading file
        /// </summary>
        /// <param name="strDownloadFileFullPath">This is full file url like "http://192.168.1.1:8080/upload/blue.jpg"</param>
        /// <param name="reqCancellation">This is the cancellation</param>
        /// <param name="pFile">This is the file which would be saved in Pad</param>
        /// <param name="lByteOfStartReadFile">This is the file offset. Normally, it's default value is 0 . It depends on download type</param>
        /// <param name="strToFilePath">This is the local file surce path: "D:/aaa/bbb/blue.jpg"</param>
        /// <param name="objExtData">You can specific this object to retrieve extra data in AsyncResponseCallback.</param>
        /// <param name="pfHttpFSCallback">This is the callback. It will callback by every time received data, so you can create a progress bar by this callback. It will return you  the total size and the has transferred size only. MAX: 2147483647 . Or use UInt32 instead.</param>
        /// <returns>Stream</returns>
        public async Task<global::System.IO.Stream> DownloadFile(FileEntry downloadFileEntry, string strToFilePath, long lOffset, object objExtData, SyncProgressCallback pfHttpFSCallback, CancellationTokenSource reqCancellation)
        {
            return await this.DownloadFileByPath(downloadFileEntry.Path, strToFilePath, lOffset, objExtData, pfHttpFSCallback, reqCancellation);
        }

        public async Task<IRequestBase> DownloadFileAsync(FileEntry downloadFileEntry, string strToFilePath, long lOffset, object objExtData, AsyncResponseCallback pfHttpFSCallback)
        {
            return await this.DownloadFileByPathAsync(downloadFileEntry.Path, strToFilePath, lOffset, objExtData, pfHttpFSCallback);
        }

        /// <summary>
        /// This function is for downloading file
        /// </summary>
        /// <param name="strDownloadFileFullPath">This is the fully file path in remote NAS, like "/pic/abc.jpg"</param>
        /// <param name="reqCancellation">This is at the cancellation thread</param>
        /// <param name="pFile">This is the file which would be saved in Pad</param>
        /// <param name="lByteOfStartReadFile">This is the file offset. Normally, it's default value is 0 . It depends on download type</param>
        /// <param name="strToFilePath">This is the local file surce path: "D:/aaa/bbb/blue.jpg"</param>
        /// <param name="objExtData">You can specific this object to retrieve extra data in AsyncResponseCallback.</param>
        /// <param name="pfHttpFSCallback">This is the callback. It will callback by every time received data, so you can create a progress bar by this callback. It will return you  the total size and the has transferred size only. MAX: 2147483647 . Or use UInt32 instead.</param>
        /// <returns>Stream</returns>
        public async Task<global::System.IO.Stream> DownloadFileByPath(string strDownloadFileFullPath, string strToFilePath, long lOffset, object objExtData, SyncProgressCallback pfHttpFSCallback, CancellationTokenSource reqCancellation)
        {
            int int_Index = strDownloadFileFullPath.LastIndexOf("/");
            string str_path = strDownloadFileFullPath.Substring(0, int_Index);
            string str_file = strDownloadFileFullPath.Substring(int_Index + 1, strDownloadFileFullPath.Length - str_path.Length - 1);

            str_path = Uri.EscapeDataString(str_path);

            if (this.ServerInfo.IsSecureMode)
                strDownloadFileFullPath = string.Format("https://{0}:{1}/cgi-bin/filemanager/utilRequest.cgi/{2}?func=download&file_name={2}&path={3}&sid={4}", this.ServerInfo.HostName, this.ServerInfo.PortNumber, str_file, str_path, this.Sid);
            else
                strDownloadFileFullPath = string.Format("http://{0}:{1}/cgi-bin/filemanager/utilRequest.cgi/{2}?func=download&file_name={2}&path={3}&sid={4}", this.ServerInfo.HostName, this.ServerInfo.PortNumber, str_file, str_path, this.Sid); //long lenght is failed

            Stream downloadStream = await QtsHttpExecutor.Download(strDownloadFileFullPath, strToFilePath, objExtData, null, pfHttpFSCallback, reqCancellation);
            return downloadStream;
        }
        public async Task<IRequestBase> DownloadFileByPathAsync(string strDownloadFileFullPath, string strToFilePath, long lOffset, object objExtData, AsyncResponseCallback pfHttpFSCallback)
        {
            int int_Index = strDownloadFileFullPath.LastIndexOf("/");
            string str_path = strDownloadFileFullPath.Substring(0, int_Index);
            string str_file = strDownloadFileFullPath.Substring(int_Index + 1, strDownloadFileFullPath.Length - str_path.Length - 1);

            str_path = Uri.EscapeDataString(str_path);

            if (this.ServerInfo.IsSecureMode)
                strDownloadFileFullPath = string.Format("https://{0}:{1}/cgi-bin/filemanager/utilRequest.cgi/{2}?func=download&file_name={2}&path={3}&sid={4}", this.ServerInfo.HostName, this.ServerInfo.PortNumber, str_file, str_path, this.Sid);
            else
                strDownloadFileFullPath = string.Format("http://{0}:{1}/cgi-bin/filemanager/utilRequest.cgi/{2}?func=download&file_name={2}&path={3}&sid={4}", this.ServerInfo.HostName, this.ServerInfo.PortNumber, str_file, str_path, this.Sid); //long lenght is failed

            FSRequest request = new FSRequest(objExtData, pfHttpFSCallback);
            request.CurrentOperatorRequest = await QtsHttpExecutor.Download(strDownloadFileFullPath, null, null, objExtData, pfHttpFSCallback, this.ServerInfo.IsSecureMode);
            return request;
        }
        #endregion
        #region Share Link
        /// <summary>
        /// This function is for creating share link function
        /// </summary>
        /// <param name="shareLinkInfo">This is the information of creating share link function</param>
        /// <param name="reqCancellation">This is for canceling creating share link function</param>
        /// <returns>If creating success, it would return ShareLink object.</returns>
        public async Task<ShareLink> CreateShareLink(ShareLinkInfo ShareLinkInfo, CancellationTokenSource reqCancellation)
        {
            ShareLink shareLink = new ShareLink();

            if (!HasLogin)
                return shareLink;

            ShareLinkRequest request = new ShareLinkRequest();
            request.FORM_PARAM = new ShareLinkRequestParameters();
            request.FORM_PARAM.Sid = this.Sid;
            request.FORM_PARAM.Path = ShareLinkInfo.Path;
            request.FORM_PARAM.Password = string.Empty;
            request.FORM_PARAM.Exp = ShareLinkInfo.ExpiryDateTime;
            request.FORM_PARAM.Func = "share_link";
            request.FORM_PARAM.Act = "add";

            string strJson = string.Empty;
            FormPostParameters formPostParams = new FormPostParameters();
            formPostParams.Sid = request.FORM_PARAM.Sid;
            formPostParams.Path = request.FORM_PARAM.Path;
            formPostParams.Password = request.FORM_PARAM.Password;
            formPostParams.Exp = request.FORM_PARAM.Exp;
            formPostParams.Func = request.FORM_PARAM.Func;
            formPostParams.Act = request.FORM_PARAM.Act;
            var pPostBuf = formPostParams.ToString();

            var header = new Dictionary<string, string>();
            Utility.InitURLHeader(out header, string.Format("{0}:{1}", ServerInfo.HostName, ServerInfo.PortNumber), this.ServerInfo.IsSecureMode);

            string strProtocol = this.ServerInfo.IsSecureMode ? "https://" : "http://";
            string strApi = string.Format("{0}{1}:{2}/{3}", strProtocol, this.ServerInfo.HostName, this.ServerInfo.PortNumber, "cgi-bin/share_link/share_link.cgi");
            strJson = await QtsHttpExecutor.PostFormData(strApi, header, ServerInfo, pPostBuf.Length, false);
            ShareLinkResponse response = DataContractJsonSerializerExtension.DeserializeFromString<ShareLinkResponse>(strJson);

            shareLink.IsPasswordValid = false;

            if (response != null)
            {
                if (response.Content != null)
                {
                    if (response.Content.Link != null)
                    {
                        shareLink.ID = response.Content.Link.LinkID;
                        shareLink.URL = response.Content.Link.ShareURL;
                        shareLink.ExpirationDate = new DateTime(1970, 01, 01, 00, 00, 00, 00).AddMilliseconds(response.Content.Link.ExpirationTimestamp).ToLocalTime();
                        shareLink.ExpirationPeriodDays = response.Content.Link.ExpirationPeriod;

                        shareLink.ShareLinkInfo = ShareLinkInfo;
                    }
                    if (response.Content.Passwdesc != null)
                    {
                        string strDescription = response.Content.Passwdesc;
                        if (strDescription.Contains("New Password Applied"))
                        {
                            shareLink.IsPasswordValid = true;
                        }
                    }
                }
            }

            return shareLink;
        }
        public async Task<IRequestBase> CreateShareLinkAsync(ShareLinkInfo ShareLinkInfo, object objExtData, AsyncResponseCallback pfHttpFSCallback)
        {
            FSRequest request = new FSRequest(objExtData, pfHttpFSCallback);
            ShareLinkRequest shareLinkRequest = new ShareLinkRequest();
            shareLinkRequest.FORM_PARAM = new ShareLinkRequestParameters();
            shareLinkRequest.FORM_PARAM.Sid = this.Sid;
            shareLinkRequest.FORM_PARAM.Path = ShareLinkInfo.Path;
            shareLinkRequest.FORM_PARAM.Password = string.Empty;
            shareLinkRequest.FORM_PARAM.Exp = ShareLinkInfo.ExpiryDateTime;
            shareLinkRequest.FORM_PARAM.Func = "share_link";
            shareLinkRequest.FORM_PARAM.Act = "add";

            string strJson = string.Empty;
            FormPostParameters formPostParams = new FormPostParameters();
            formPostParams.Sid = shareLinkRequest.FORM_PARAM.Sid;
            formPostParams.Path = shareLinkRequest.FORM_PARAM.Path;
            formPostParams.Password = shareLinkRequest.FORM_PARAM.Password;
            formPostParams.Exp = shareLinkRequest.FORM_PARAM.Exp;
            formPostParams.Func = shareLinkRequest.FORM_PARAM.Func;
            formPostParams.Act = shareLinkRequest.FORM_PARAM.Act;
            var pPostBuf = formPostParams.ToString();

            var header = new Dictionary<string, string>();
            Utility.InitURLHeader(out header, string.Format("{0}:{1}", ServerInfo.HostName, ServerInfo.PortNumber), this.ServerInfo.IsSecureMode); string strProtocol = this.ServerInfo.IsSecureMode ? "https://" : "http://";
            string strApi = string.Format("{0}{1}:{2}/{3}", strProtocol, this.ServerInfo.HostName, this.ServerInfo.PortNumber, "cgi-bin/share_link/share_link.cgi");
            strJson = await QtsHttpExecutor.PostFormData(strApi, header, ServerInfo, pPostBuf.Length, false);
            ShareLinkResponse response = DataContractJsonSerializerExtension.DeserializeFromString<ShareLinkResponse>(strJson);
            FsApiResult fsResult = new FsApiResult();

            ShareLink shareLink = new ShareLink();
            shareLink.IsPasswordValid = false;

            if (response != null)
            {
                fsResult.StatusCode = (HttpStatusCode)Enum.ToObject(typeof(HttpStatusCode), response.ErrorContent.Result);
                if (response.Content != null)
                {
                    if (response.Content.Link != null)
                    {
                        shareLink.ID = response.Content.Link.LinkID;
                        shareLink.URL = response.Content.Link.ShareURL;
                        shareLink.ExpirationDate = new DateTime(1970, 01, 01, 00, 00, 00, 00).AddMilliseconds(response.Content.Link.ExpirationTimestamp).ToLocalTime();
                        shareLink.ExpirationPeriodDays = response.Content.Link.ExpirationPeriod;

                        shareLink.ShareLinkInfo = ShareLinkInfo;
                    }
                    if (response.Content.Passwdesc != null)
                    {
                        string strDescription = response.Content.Passwdesc;
                        if (strDescription.Contains("New Password Applied"))
                        {
                            shareLink.IsPasswordValid = true;
                        }
                    }
                }
                fsResult.ShareLink = shareLink;
            }

            if (request.FsCompletedDelegate != null)
                request.FsCompletedDelegate(fsResult);
            return request;
        }

        /// <summary>
        /// This function is for getting the list of share link in NAS
        /// </summary>
        /// <param name="nFileLimit">This is the limit of file. If you want to list all of files, set -1.</param>
        /// <param name="reqCancellation">This is for canceling creating share link function</param>
        /// <returns>This would return you the list of share link in NAS</returns>
        public async Task<List<ShareLink>> GetShareLinkList(int nFileLimit, CancellationTokenSource reqCancellation)
        {
            List<ShareLink> lstShareLink = new List<ShareLink>();

            if (!HasLogin)
                return lstShareLink;

            ShareLinkRequest request = new ShareLinkRequest();
            request.FORM_PARAM = new ShareLinkRequestParameters();
            request.FORM_PARAM.Sid = this.Sid;
            request.FORM_PARAM.Path = null;
            request.FORM_PARAM.Password = null;
            request.FORM_PARAM.Exp = null;
            request.FORM_PARAM.Func = "share_ls";
            request.FORM_PARAM.Act = null;

            string strJson = string.Empty;
            FormPostParameters formPostParams = new FormPostParameters();
            formPostParams.Sid = request.FORM_PARAM.Sid;
            formPostParams.Path = request.FORM_PARAM.Path;
            formPostParams.Password = request.FORM_PARAM.Password;
            formPostParams.Exp = request.FORM_PARAM.Exp;
            formPostParams.Func = request.FORM_PARAM.Func;
            formPostParams.Act = request.FORM_PARAM.Act;
            var pPostBuf = formPostParams.ToString();

            var header = new Dictionary<string, string>();
            Utility.InitURLHeader(out header, string.Format("{0}:{1}", ServerInfo.HostName, ServerInfo.PortNumber), this.ServerInfo.IsSecureMode); string strProtocol = this.ServerInfo.IsSecureMode ? "https://" : "http://";
            string strApi = string.Format("{0}{1}:{2}/{3}", strProtocol, this.ServerInfo.HostName, this.ServerInfo.PortNumber, "cgi-bin/share_link/share_link.cgi");
            strJson = await QtsHttpExecutor.PostFormData(strApi, header, ServerInfo, pPostBuf.Length, false);

            ShareLinkResponse response = DataContractJsonSerializerExtension.DeserializeFromString<ShareLinkResponse>(strJson);
            if (response != null)
            {
                if (response.Content != null)
                {
                    for (int i = 0; i < response.Content.Links.Count; i++)
                    {
                        ShareLink shareLink = new ShareLink();

                        shareLink.ID = response.Content.Links[i].LinkID;
                        shareLink.URL = response.Content.Links[i].ShareURL;
                        shareLink.ExpirationDate = new DateTime(1970, 01, 01, 00, 00, 00, 00).AddMilliseconds(response.Content.Links[i].ExpirationTimestamp).ToLocalTime();
                        shareLink.ExpirationPeriodDays = response.Content.Links[i].ExpirationPeriod;

                        ShareLinkInfo shareLinkInfo = new ShareLinkInfo();
                        shareLinkInfo.Path = response.Content.Links[i].FilePath;
                        shareLink.ShareLinkInfo = shareLinkInfo;

                        lstShareLink.Add(shareLink);
                    }
                }
            }

            return lstShareLink;
        }
        public async Task<IRequestBase> GetShareLinkListAsync(int nFileLimit, object objExtData, AsyncResponseCallback pfHttpFSCallback)
        {
            FSRequest request = new FSRequest(objExtData, pfHttpFSCallback);
            ShareLinkRequest shareLinkRequest = new ShareLinkRequest();
            shareLinkRequest.FORM_PARAM = new ShareLinkRequestParameters();
            shareLinkRequest.FORM_PARAM.Sid = this.Sid;
            shareLinkRequest.FORM_PARAM.Path = null;
            shareLinkRequest.FORM_PARAM.Password = null;
            shareLinkRequest.FORM_PARAM.Exp = null;
            shareLinkRequest.FORM_PARAM.Func = "share_ls";
            shareLinkRequest.FORM_PARAM.Act = null;

            string strJson = string.Empty;
            FormPostParameters formPostParams = new FormPostParameters();
            formPostParams.Sid = shareLinkRequest.FORM_PARAM.Sid;
            formPostParams.Path = shareLinkRequest.FORM_PARAM.Path;
            formPostParams.Password = shareLinkRequest.FORM_PARAM.Password;
            formPostParams.Exp = shareLinkRequest.FORM_PARAM.Exp;
            formPostParams.Func = shareLinkRequest.FORM_PARAM.Func;
            formPostParams.Act = shareLinkRequest.FORM_PARAM.Act;
            var pPostBuf = formPostParams.ToString();

            var header = new Dictionary<string, string>();
            Utility.InitURLHeader(out header, string.Format("{0}:{1}", ServerInfo.HostName, ServerInfo.PortNumber), this.ServerInfo.IsSecureMode);

            string strProtocol = this.ServerInfo.IsSecureMode ? "https://" : "http://";
            string strApi = string.Format("{0}{1}:{2}/{3}", strProtocol, this.ServerInfo.HostName, this.ServerInfo.PortNumber, "cgi-bin/share_link/share_link.cgi");
            strJson = await QtsHttpExecutor.PostFormData(strApi, header, ServerInfo, pPostBuf.Length, false);

            ShareLinkResponse response = DataContractJsonSerializerExtension.DeserializeFromString<ShareLinkResponse>(strJson);
            FsApiResult fsResult = new FsApiResult();

            if (response != null)
            {
                fsResult.StatusCode = (HttpStatusCode)Enum.ToObject(typeof(HttpStatusCode), response.ErrorContent.Result);
                fsResult.ShareLinkList = new List<ShareLink>();
                if (response.Content != null)
                {
                    for (int i = 0; i < response.Content.Links.Count; i++)
                    {
                        ShareLink shareLink = new ShareLink();

                        shareLink.ID = response.Content.Links[i].LinkID;
                        shareLink.URL = response.Content.Links[i].ShareURL;
                        shareLink.ExpirationDate = new DateTime(1970, 01, 01, 00, 00, 00, 00).AddMilliseconds(response.Content.Links[i].ExpirationTimestamp).ToLocalTime();
                        shareLink.ExpirationPeriodDays = response.Content.Links[i].ExpirationPeriod;

                        ShareLinkInfo shareLinkInfo = new ShareLinkInfo();
                        shareLinkInfo.Path = response.Content.Links[i].FilePath;
                        shareLink.ShareLinkInfo = shareLinkInfo;

                        fsResult.ShareLinkList.Add(shareLink);
                    }
                }
            }

            if (request.FsCompletedDelegate != null)
                request.FsCompletedDelegate(fsResult);
            return request;
        }

        /// <summary>
        /// This function is for deleting share link
        /// </summary>
        /// <param name="ShareLink">This is the share link would be deleted.</param>
        /// <param name="reqCancellation">This is the cancellation thread sending http message</param>
        public async Task DeleteShareLink(ShareLink ShareLink, CancellationTokenSource reqCancellation)
        {
            if (!HasLogin)
                return;

            ShareLinkRequest request = new ShareLinkRequest();
            request.FORM_PARAM = new ShareLinkRequestParameters();
            request.FORM_PARAM.Sid = this.Sid;
            request.FORM_PARAM.Path = ShareLink.ShareLinkInfo.Path;
            request.FORM_PARAM.Password = null;
            request.FORM_PARAM.Exp = ShareLink.ShareLinkInfo.ExpiryDateTime;
            request.FORM_PARAM.Func = "share_link";
            request.FORM_PARAM.Act = "delete";

            string strJson = string.Empty;
            FormPostParameters formPostParams = new FormPostParameters();
            formPostParams.Sid = request.FORM_PARAM.Sid;
            formPostParams.Path = request.FORM_PARAM.Path;
            formPostParams.Password = request.FORM_PARAM.Password;
            formPostParams.Exp = request.FORM_PARAM.Exp;
            formPostParams.Func = request.FORM_PARAM.Func;
            formPostParams.Act = request.FORM_PARAM.Act;
            var pPostBuf = formPostParams.ToString();

            var header = new Dictionary<string, string>();
            Utility.InitURLHeader(out header, string.Format("{0}:{1}", ServerInfo.HostName, ServerInfo.PortNumber), this.ServerInfo.IsSecureMode); 
            string strProtocol = this.ServerInfo.IsSecureMode ? "https://" : "http://";
            string strApi = string.Format("{0}{1}:{2}/{3}", strProtocol, this.ServerInfo.HostName, this.ServerInfo.PortNumber, "cgi-bin/share_link/share_link.cgi");
            strJson = await QtsHttpExecutor.PostFormData(strApi, header, ServerInfo, pPostBuf.Length, false);

        }
        public async Task<IRequestBase> DeleteShareLinkAsync(ShareLink ShareLink, object objExtData, AsyncResponseCallback pfHttpFSCallback)
        {
            FSRequest request = new FSRequest(objExtData, pfHttpFSCallback);
            ShareLinkRequest shareLinkRequest = new ShareLinkRequest();
            shareLinkRequest.FORM_PARAM = new ShareLinkRequestParameters();
            shareLinkRequest.FORM_PARAM.Sid = this.Sid;
            shareLinkRequest.FORM_PARAM.Path = ShareLink.ShareLinkInfo.Path;
            shareLinkRequest.FORM_PARAM.Password = null;
            shareLinkRequest.FORM_PARAM.Exp = ShareLink.ShareLinkInfo.ExpiryDateTime;
            shareLinkRequest.FORM_PARAM.Func = "share_link";
            shareLinkRequest.FORM_PARAM.Act = "delete";

            string strJson = string.Empty;
            FormPostParameters formPostParams = new FormPostParameters();
            formPostParams.Sid = shareLinkRequest.FORM_PARAM.Sid;
            formPostParams.Path = shareLinkRequest.FORM_PARAM.Path;
            formPostParams.Password = shareLinkRequest.FORM_PARAM.Password;
            formPostParams.Exp = shareLinkRequest.FORM_PARAM.Exp;
            formPostParams.Func = shareLinkRequest.FORM_PARAM.Func;
            formPostParams.Act = shareLinkRequest.FORM_PARAM.Act;
            var pPostBuf = formPostParams.ToString();

            var header = new Dictionary<string, string>();
            Utility.InitURLHeader(out header, string.Format("{0}:{1}", ServerInfo.HostName, ServerInfo.PortNumber), this.ServerInfo.IsSecureMode); 
            string strProtocol = this.ServerInfo.IsSecureMode ? "https://" : "http://";
            string strApi = string.Format("{0}{1}:{2}/{3}", strProtocol, this.ServerInfo.HostName, this.ServerInfo.PortNumber, "cgi-bin/share_link/share_link.cgi");
            strJson = await QtsHttpExecutor.PostFormData(strApi, header, ServerInfo, pPostBuf.Length, false);

            FsApiResult fsResult = new FsApiResult();

            if (request.FsCompletedDelegate != null)
                request.FsCompletedDelegate(fsResult);
            return request;
        }
        #endregion
        #region File Management
        /// <summary>
        /// This function is for creating a folder
        /// </summary>
        /// <param name="parentFolderEntry">This is the parent path of folder creating</param>
        /// <param name="strCreateFolderName">This is the name of folder creating</param>
        /// <param name="reqCancellation">This is for canceling creating folder behavior</param>
        public async Task CreateFolder(FileEntry parentFolderEntry, string strCreateFolderName, CancellationTokenSource reqCancellation)
        {
            if (HasLogin == false)
                return;

            CreateFolderRequest request = new CreateFolderRequest();
            CreateFolderRequestParameters createFolder = new CreateFolderRequestParameters();
            request.FORM_PARAM = createFolder;
            request.FORM_PARAM.Act = "add_folder";
            request.FORM_PARAM.Sid = Sid;
            request.FORM_PARAM.Path = parentFolderEntry.Path;
            request.FORM_PARAM.FolderName = strCreateFolderName;

            string strJson = string.Empty;
            FormPostParameters formPostParams = new FormPostParameters();
            formPostParams.Sid = request.FORM_PARAM.Sid;
            formPostParams.Path = request.FORM_PARAM.Path;
            formPostParams.FolderName = request.FORM_PARAM.FolderName;
            formPostParams.Act = request.FORM_PARAM.Act;
            var pPostBuf = formPostParams.ToString();

            var header = new Dictionary<string, string>();
            Utility.InitURLHeader(out header, string.Format("{0}:{1}", ServerInfo.HostName, ServerInfo.PortNumber), this.ServerInfo.IsSecureMode);
            string strProtocol = this.ServerInfo.IsSecureMode ? "https://" : "http://";
            string strApi = string.Format("{0}{1}:{2}/{3}", strProtocol, this.ServerInfo.HostName, this.ServerInfo.PortNumber, "cgi-bin/filemanager/utilRequest.cgi");
            strJson = await QtsHttpExecutor.PostFormData(strApi, header, ServerInfo, pPostBuf.Length, false);
        }
        #endregion

    }

}
