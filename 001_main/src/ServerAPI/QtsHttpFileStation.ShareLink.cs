/*
 * Builds and sends share-link requests to the NAS file service to create a link, list links and
 * delete a link. Each method first checks HasLogin. It then fills a RequestCTX with connection
 * details from ServerInfo, plus string parameters in RequestParam and numeric ones in
 * RequestParam1, wraps it in an FSRequest and adds that to FSRequestList under LockingVar before
 * awaiting Send. The blocking methods use the caller's cancellation source, read the parsed result
 * from the request, and take the request back out of FSRequestList in a finally block. The Async
 * variants carry caller data and a callback, make their own cancellation source, return the
 * request itself on success or null otherwise, and leave it in FSRequestList.
 */
using System;
using System.Threading;
using System.Net.Http;
using System.Collections.Generic;
using System.Threading.Tasks;
using QtsHttp.FileStation.Request;
using QtsHttp.FileStationNasSystem.RequestCTX;
using QtsHttp.FileStaion;
using QtsHttp.Comm;
using QtsHttp.Comm.QnException;

namespace QtsHttp.ServerAPI
{
    public partial class QtsHttpFileStation : QtsHttp.FileStaion.IQtsHttpFileStation
    {
        /// <summary>
        /// Throws QNnotAuthorizationException when not logged in. When Send reports anything but
        /// Success, it returns a freshly constructed ShareLink rather than null.
        /// </summary>
        public async Task<ShareLink> CreateShareLink(ShareLinkInfo ShareLinkInfo, CancellationTokenSource reqCancellation)
        {
            APIResult res = APIResult.Failure;
            if (!this.HasLogin)
                throw new QNnotAuthorizationException();

            // Splits the full path at the last slash into folder and file name. For
            // "/Public/docs/a.txt" (length 18), last is 12, so path is "/Public/docs" and name is
            // Substring(13, 18 - 12 - 1 = 5), giving "a.txt". A file directly under "/" gives an
            // empty path, and a path with no slash makes Substring(0, -1) throw
            // ArgumentOutOfRangeException.
            int last = ShareLinkInfo.ShareFilePath.LastIndexOf("/");
            string path = ShareLinkInfo.ShareFilePath.Substring(0, last);
            // Because path.Length equals last, the length argument is Length - last - 1, which is
            // the rest of the string after the slash.
            string name = ShareLinkInfo.ShareFilePath.Substring(last + 1, ShareLinkInfo.ShareFilePath.Length - path.Length - 1);

            RequestCTX ctx = new RequestCTX();
            // False marks a blocking request, so no response callback or extra data is attached
            // below.
            ctx.bAsync = false;
            ctx.lOperation = QTSHTTPOperationFS.CreateShareLink;
            ctx.lPortNum = this.ServerInfo.PortNumber;
            ctx.strHostName = this.ServerInfo.HostName;
            ctx.strUserName = this.ServerInfo.UserName;
            ctx.strPassword = this.ServerInfo.Password;
            ctx.bIsSecureConn = this.ServerInfo.IsSecureMode;
            ctx.strRequestAgentName = this.AgentName;
            ctx.nTimeOutMilliseconds = this.TimeOutMillSec;
            ctx.cancellationToken = reqCancellation;
            ctx.RequestParam = new Dictionary<string, string>();
            ctx.RequestParam.Add("sid", this.Sid);
            ctx.RequestParam.Add("datetime", ShareLinkInfo.DateTime);
            ctx.RequestParam.Add("password", ShareLinkInfo.Password);
            ctx.RequestParam.Add("hostname", this.ServerInfo.HostName);
            ctx.RequestParam.Add("filepath", path);
            ctx.RequestParam.Add("filename", name);
            // The email fields are sent as empty strings, so no mail details go with the link.
            ctx.RequestParam.Add("emailaddressee", "");
            ctx.RequestParam.Add("emailsubject", "");
            ctx.RequestParam.Add("emailcontent", "");
            // Numeric parameters live in a separate ulong dictionary from the string parameters in
            // RequestParam.
            ctx.RequestParam1 = new Dictionary<string, ulong>();
            ctx.RequestParam1.Add("downloadtype", QtsHttp.FileStation.WebFileManDataStructure.DsGetShareLink.WFM_CREATE_DOWNLOAD_TYPE);
            ctx.RequestParam1.Add("networktype", QtsHttp.FileStation.WebFileManDataStructure.DsGetShareLink.WFM_INTERNET_NETWORK_TYPE);

            // Only the exact string "0" selects the never-expiring duration type. Any other value,
            // including an empty string, selects the specified-time type and is sent as-is in
            // "datetime".
            if (ShareLinkInfo.DateTime.CompareTo("0") == 0)
                ctx.RequestParam1.Add("validdurationtype", QtsHttp.FileStation.WebFileManDataStructure.DsGetShareLink.WFM_VALID_DURATION_FOREVER_TYPE);
            else
                ctx.RequestParam1.Add("validdurationtype", QtsHttp.FileStation.WebFileManDataStructure.DsGetShareLink.WFM_VALID_DURATION_SPECIFIED_TIME_TYPE);

            // The link's own secure flag becomes useSSL 1 or 0. It is independent of
            // bIsSecureConn, which governs the connection to the NAS.
            if (ShareLinkInfo.IsSecureMode == false)
                ctx.RequestParam1.Add("useSSL", 0);
            else if (ShareLinkInfo.IsSecureMode == true)
                ctx.RequestParam1.Add("useSSL", 1);

            ctx.objExtData = null;
            ctx.HttpFSSyncProgressCallback = null;
            ctx.HttpFSResponseCallback = null;
            FSRequest req = new FSRequest(ctx);
            //lock Put the request to the queue to wait for execution. 
            lock (LockingVar)
            {
                // Registering under LockingVar keeps concurrent callers from modifying
                // FSRequestList at the same time.
                this.FSRequestList.Add(req);
            }

            ShareLink shareLink = new ShareLink();
            // Exceptions from Send or from parsing the response reach the caller, but only after
            // the finally block has removed the request from the list.
            try
            {
                res = await req.Send();
                if (res == APIResult.Success)
                {
                    // The response is parsed only on Success; otherwise the empty ShareLink made
                    // above is returned.
                    shareLink = req.ResponseShareLink();
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                //lock  Out the request queue after the execution is complete.
                if (req != null)
                {
                    lock (LockingVar)
                    {
                        // Matches by reference. The break right after Remove is required, because
                        // continuing a foreach over a list that was just modified would make the
                        // enumerator throw.
                        foreach (FSRequest fsRequest in this.FSRequestList)
                        {
                            if (fsRequest == req)
                            {
                                this.FSRequestList.Remove(fsRequest);
                                req = null;
                                break;
                            }
                        }
                    }
                }
            }
            return shareLink;
        }

        /// <summary>
        /// Unlike CreateShareLink, this returns null instead of throwing when not logged in. On
        /// success it returns the FSRequest as IRequestBase; on any other result it returns null.
        /// </summary>
        public async Task<IRequestBase> CreateShareLinkAsync(ShareLinkInfo ShareLinkInfo, object objExtData, AsyncResponseCallback pfHttpFSCallback)
        {
            APIResult res = APIResult.Failure;
            if (!this.HasLogin)
                return null;

            int last = ShareLinkInfo.ShareFilePath.LastIndexOf("/");
            string path = ShareLinkInfo.ShareFilePath.Substring(0, last);
            string name = ShareLinkInfo.ShareFilePath.Substring(last + 1, ShareLinkInfo.ShareFilePath.Length - path.Length - 1);

            RequestCTX ctx = new RequestCTX();
            ctx.bAsync = true;
            ctx.lOperation = QTSHTTPOperationFS.CreateShareLink;
            ctx.lPortNum = this.ServerInfo.PortNumber;
            ctx.strHostName = this.ServerInfo.HostName;
            ctx.strUserName = this.ServerInfo.UserName;
            ctx.strPassword = this.ServerInfo.Password;
            ctx.bIsSecureConn = this.ServerInfo.IsSecureMode;
            ctx.strRequestAgentName = this.AgentName;
            ctx.nTimeOutMilliseconds = this.TimeOutMillSec;
            // Gets a new cancellation source of its own, since the caller passes none.
            ctx.cancellationToken = new CancellationTokenSource();
            ctx.RequestParam = new Dictionary<string, string>();
            ctx.RequestParam.Add("sid", this.Sid);
            ctx.RequestParam.Add("datetime", ShareLinkInfo.DateTime);
            ctx.RequestParam.Add("password", ShareLinkInfo.Password);
            ctx.RequestParam.Add("hostname", this.ServerInfo.HostName);
            ctx.RequestParam.Add("filepath", path);
            ctx.RequestParam.Add("filename", name);
            // the callback share link request (HttpFSCreateShareLinkAsyncRequest) reads these keys in camel case
            ctx.RequestParam.Add("hostName", this.ServerInfo.HostName);
            ctx.RequestParam.Add("filePath", path);
            ctx.RequestParam.Add("fileName", name);
            ctx.RequestParam.Add("emailaddressee", "");
            ctx.RequestParam.Add("emailsubject", "");
            ctx.RequestParam.Add("emailcontent", "");
            ctx.RequestParam1 = new Dictionary<string, ulong>();
            ctx.RequestParam1.Add("downloadtype", QtsHttp.FileStation.WebFileManDataStructure.DsGetShareLink.WFM_CREATE_DOWNLOAD_TYPE);
            ctx.RequestParam1.Add("networktype", QtsHttp.FileStation.WebFileManDataStructure.DsGetShareLink.WFM_INTERNET_NETWORK_TYPE);

            if (ShareLinkInfo.DateTime.CompareTo("0") == 0)
                ctx.RequestParam1.Add("validdurationtype", QtsHttp.FileStation.WebFileManDataStructure.DsGetShareLink.WFM_VALID_DURATION_FOREVER_TYPE);
            else
                ctx.RequestParam1.Add("validdurationtype", QtsHttp.FileStation.WebFileManDataStructure.DsGetShareLink.WFM_VALID_DURATION_SPECIFIED_TIME_TYPE);
            // Copies whichever duration type the if/else chose into the camel-case key, so it must
            // come after that branch. Both spellings end up in the request.
            ctx.RequestParam1.Add("validDurationType", ctx.RequestParam1["validdurationtype"]);

            if (ShareLinkInfo.IsSecureMode == false)
                ctx.RequestParam1.Add("useSSL", 0);
            else if (ShareLinkInfo.IsSecureMode == true)
                ctx.RequestParam1.Add("useSSL", 1);

            // The caller's object and callback are stored on the context so they travel with the
            // request to the response handling.
            ctx.objExtData = objExtData;
            ctx.HttpFSSyncProgressCallback = null;
            ctx.HttpFSResponseCallback = pfHttpFSCallback;
            FSRequest req = new FSRequest(ctx);
            //lock Put the request to the queue to wait for execution. 
            lock (LockingVar)
            {
                this.FSRequestList.Add(req);
            }
            // There is no finally block here, so the request stays in FSRequestList after this
            // method returns, whatever Send reports.
            try
            {
                res = await req.Send();
                if (res == APIResult.Success)
                {
                    return req;
                }
                else
                {
                    return null;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        //
        // Summary:
        //     Returns a list of share links on the NAS.
        //
        // Parameters:
        //   nFileLimit:
        //     max link number for output
        //
        // Returns:
        //     List<ShareLink> 
        public async Task<List<ShareLink>> GetShareLinkList(int nFileLimit, CancellationTokenSource reqCancellation)
        {
            // Throws QNnotAuthorizationException when not logged in. It returns an empty list when
            // Send does not report Success.
            APIResult res = APIResult.Failure;
            if (!this.HasLogin)
                throw new QNnotAuthorizationException();

            RequestCTX ctx = new RequestCTX();
            ctx.bAsync = false;
            ctx.lOperation = QTSHTTPOperationFS.GetShareLinkList;
            ctx.lPortNum = this.ServerInfo.PortNumber;
            ctx.strHostName = this.ServerInfo.HostName;
            ctx.strUserName = this.ServerInfo.UserName;
            ctx.strPassword = this.ServerInfo.Password;
            ctx.bIsSecureConn = this.ServerInfo.IsSecureMode;
            ctx.strRequestAgentName = this.AgentName;
            ctx.nTimeOutMilliseconds = this.TimeOutMillSec;
            ctx.cancellationToken = reqCancellation;
            ctx.RequestParam = new Dictionary<string, string>();
            ctx.RequestParam.Add("sid", this.Sid);
            // The list is requested sorted by filename in ascending order.
            ctx.RequestParam.Add("SortDir", "ASC");
            ctx.RequestParam.Add("SortField", "filename");
            ctx.RequestParam1 = new Dictionary<string, ulong>();
            // Always starts at index 0 and returns at most nFileLimit entries, so only the first
            // page is ever requested.
            ctx.RequestParam1.Add("startIndex", 0);
            // The int limit is cast to ulong to fit the numeric parameter dictionary.
            ctx.RequestParam1.Add("limit", (ulong)nFileLimit);
            ctx.objExtData = null;
            ctx.HttpFSSyncProgressCallback = null;
            ctx.HttpFSResponseCallback = null;
            FSRequest req = new FSRequest(ctx);
            //lock Put the request to the queue to wait for execution. 
            lock (LockingVar)
            {
                this.FSRequestList.Add(req);
            }

            List<ShareLink> shareLinkList = new List<ShareLink>();
            try
            {
                res = await req.Send();
                if (res == APIResult.Success)
                {
                    // The list made above is replaced only when Send succeeds.
                    shareLinkList = req.ResponseShareLinkList();
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                //lock  Out the request queue after the execution is complete.
                if (req != null)
                {
                    lock (LockingVar)
                    {
                        // Same reference-match removal as in CreateShareLink; the break keeps the
                        // enumerator from running on after Remove.
                        foreach (FSRequest fsRequest in this.FSRequestList)
                        {
                            if (fsRequest == req)
                            {
                                this.FSRequestList.Remove(fsRequest);
                                req = null;
                                break;
                            }
                        }
                    }
                }
            }
            return shareLinkList;
        }

        /// <summary>
        /// Returns null instead of throwing when not logged in. It returns the request object on
        /// Success and null otherwise.
        /// </summary>
        public async Task<IRequestBase> GetShareLinkListAsync(int nFileLimit, object objExtData, AsyncResponseCallback pfHttpFSCallback)
        {
            APIResult res = APIResult.Failure;
            if (!this.HasLogin)
                return null;

            RequestCTX ctx = new RequestCTX();
            ctx.bAsync = true;
            ctx.lOperation = QTSHTTPOperationFS.GetShareLinkList;
            ctx.lPortNum = this.ServerInfo.PortNumber;
            ctx.strHostName = this.ServerInfo.HostName;
            ctx.strUserName = this.ServerInfo.UserName;
            ctx.strPassword = this.ServerInfo.Password;
            ctx.bIsSecureConn = this.ServerInfo.IsSecureMode;
            ctx.strRequestAgentName = this.AgentName;
            ctx.nTimeOutMilliseconds = this.TimeOutMillSec;
            // Gets a new cancellation source of its own, since the caller passes none.
            ctx.cancellationToken = new CancellationTokenSource();
            ctx.RequestParam = new Dictionary<string, string>();
            ctx.RequestParam.Add("sid", this.Sid);
            ctx.RequestParam.Add("SortDir", "ASC");
            ctx.RequestParam.Add("SortField", "filename");
            ctx.RequestParam1 = new Dictionary<string, ulong>();
            ctx.RequestParam1.Add("startIndex", 0);
            ctx.RequestParam1.Add("limit", (ulong)nFileLimit);
            // The caller's data and callback ride on the context so they are available when the
            // response is handled.
            ctx.objExtData = objExtData;
            ctx.HttpFSSyncProgressCallback = null;
            ctx.HttpFSResponseCallback = pfHttpFSCallback;
            FSRequest req = new FSRequest(ctx);
            //lock Put the request to the queue to wait for execution. 
            lock (LockingVar)
            {
                this.FSRequestList.Add(req);
            }
            // No finally block follows, so the request is not removed from FSRequestList here.
            try
            {
                res = await req.Send();
                if (res == APIResult.Success)
                {
                    return req;
                }
                else
                {
                    return null;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        //
        // Summary:
        //     Deletes a share link on the NAS.
        //
        // Returns:
        //     void
        public async Task DeleteShareLink(ShareLink ShareLink, CancellationTokenSource reqCancellation)
        {
            // Throws QNnotAuthorizationException when not logged in.
            APIResult res = APIResult.Failure;
            if (!this.HasLogin)
                throw new QNnotAuthorizationException();

            RequestCTX ctx = new RequestCTX();
            ctx.bAsync = false;
            ctx.lOperation = QTSHTTPOperationFS.DeleteShareLink;
            ctx.lPortNum = this.ServerInfo.PortNumber;
            ctx.strHostName = this.ServerInfo.HostName;
            ctx.strUserName = this.ServerInfo.UserName;
            ctx.strPassword = this.ServerInfo.Password;
            ctx.bIsSecureConn = this.ServerInfo.IsSecureMode;
            ctx.strRequestAgentName = this.AgentName;
            ctx.nTimeOutMilliseconds = this.TimeOutMillSec;
            ctx.cancellationToken = reqCancellation;
            ctx.RequestParam = new Dictionary<string, string>();
            ctx.RequestParam.Add("sid", this.Sid);
            // The link to delete is identified by its file name together with its URL.
            ctx.RequestParam.Add("filename", ShareLink.FileName);
            ctx.RequestParam.Add("sharelink", ShareLink.URL);
            // No numeric parameters are needed for deletion, so RequestParam1 is left empty but
            // not null.
            ctx.RequestParam1 = new Dictionary<string, ulong>();
            ctx.objExtData = null;
            ctx.HttpFSSyncProgressCallback = null;
            ctx.HttpFSResponseCallback = null;
            FSRequest req = new FSRequest(ctx);
            //lock Put the request to the queue to wait for execution. 
            lock (LockingVar)
            {
                this.FSRequestList.Add(req);
            }

            try
            {
                // res is assigned but never examined. A non-success result lets the task complete
                // normally, and only exceptions reach the caller.
                res = await req.Send();
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                //lock  Out the request queue after the execution is complete.
                if (req != null)
                {
                    lock (LockingVar)
                    {
                        // Removes the request by reference after the call, whether it succeeded or
                        // threw; the break stops the loop once the list has been modified.
                        foreach (FSRequest fsRequest in this.FSRequestList)
                        {
                            if (fsRequest == req)
                            {
                                this.FSRequestList.Remove(fsRequest);
                                req = null;
                                break;
                            }
                        }
                    }
                }
            }
        }
    }
}
