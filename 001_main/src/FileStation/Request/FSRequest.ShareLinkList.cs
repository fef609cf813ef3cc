/*
 * Fetches the list of share links from the server and deletes a share link, each by building a
 * request URI from connection settings and request parameters and sending it through QtsWebSocket.
 * Inputs come from the shared RequestParam (string values) and RequestParam1 (unsigned values)
 * dictionaries. The callback-style methods hand a ResponseCTX to HttpFSResponseCallback carrying
 * the outcome, API type, ExtData and this request. The awaitable list method instead leaves the
 * outcome in OperationResult and throws when the reply cannot be parsed. Fetched links are
 * appended to vShareLinksList.
 */
using System;
using System.Threading.Tasks;
using QtsHttp.Comm;
using QtsHttp.FileStation.RequestBase;
using QtsHttp.FileStation.WebFileManCGI;
using QtsHttp.Json.Parser;
using QtsHttp.FileStaion;
using QtsHttp.FileStation.JsonResponse;
using QtsHttp.FileStation.WebFileManDataStructure;
using System.IO;

namespace QtsHttp.FileStation.Request
{
    using System = global::System;
    public partial class FSRequest : FSRequestBase
    {
        /// <summary>
        /// Callback-style list fetch: the caller learns the result only through
        /// HttpFSResponseCallback, which runs once on each path through the response handler.
        /// </summary>
        public async void getShareLinkList()
        {
            string hostname_port = string.Empty;
            string requestUri = string.Empty;
            string responseValue = string.Empty;
            string requestsid = string.Empty;
            string requestSortDir = string.Empty;
            string requestSortField = string.Empty;
            UInt64 requestStartIndex = 0;
            UInt64 requestLimit = 0;

            // Starts as Success and is overwritten by the transport outcome once the response
            // arrives.
            this.OperationResult = APIResult.Success;

            // Created before sending so the response lambda can fill it and pass it to the
            // callback.
            ResponseCTX responseCTX = new ResponseCTX();

            // Missing keys leave the defaults: empty strings here and zero for the start index and
            // limit, which still go into the URI.
            if (RequestParam.ContainsKey("sid"))
                requestsid = RequestParam["sid"];

            if (RequestParam.ContainsKey("SortDir"))
                requestSortDir = RequestParam["SortDir"];

            if (RequestParam.ContainsKey("SortField"))
                requestSortField = RequestParam["SortField"];

            // Paging values come from RequestParam1. For example, startIndex 20 and limit 10 put
            // 10 into format slot 4 and 20 into slot 6.
            if (RequestParam1.ContainsKey("startIndex"))
                requestStartIndex = RequestParam1["startIndex"];

            if (RequestParam1.ContainsKey("limit"))
                requestLimit = RequestParam1["limit"];

            // The secure and plain branches differ only in the scheme passed into the
            // HOSTNAME_PORT template.
            HttpRequestWebFileManCGI shareLinkListCgi = new HttpRequestWebFileManCGI();
            if (IsSecureConn != false)
            {
                //Build HTTP request to ZENRATEC NAS WebFileManCGI: GET
                hostname_port = shareLinkListCgi.HOSTNAME_PORT;
                // HOSTNAME_PORT takes the scheme, host and port as format arguments 0, 1 and 2.
                hostname_port = string.Format(hostname_port, "https://", HostName, PortNum);

                requestUri = shareLinkListCgi.GET_SHARE_LINK_LIST;
                // Argument order must match the GET_SHARE_LINK_LIST placeholders: 0 host and port,
                // 1 CGI path, 2 sid, 3 sort direction, 4 limit, 5 sort field, 6 start index.
                requestUri = string.Format(requestUri,
                                           hostname_port,
                                           shareLinkListCgi.FS_REQUEST_CGI,
                                           requestsid,
                                           requestSortDir, requestLimit, requestSortField, requestStartIndex);
            }
            else
            {
                //Build HTTP request to ZENRATEC NAS WebFileManCGI: GET
                hostname_port = shareLinkListCgi.HOSTNAME_PORT;
                hostname_port = string.Format(hostname_port, "http://", HostName, PortNum);

                requestUri = shareLinkListCgi.GET_SHARE_LINK_LIST;
                requestUri = string.Format(requestUri,
                                           hostname_port,
                                           shareLinkListCgi.FS_REQUEST_CGI,
                                           requestsid,
                                           requestSortDir, requestLimit, requestSortField, requestStartIndex);
            }
            // Format "N" gives 32 hex digits without hyphens, so each sent URI is distinct even
            // when all parameters repeat.
            requestUri += "&" + Guid.NewGuid().ToString("N");

            // The response stream arrives in the lambda, which reads the outcome from QtsWebSocket
            // and reports it.
            await QtsWebSocket.SendHttpRequestAsync("GET", requestUri, "", async (sender, returenResponse) =>
            {
                this.OperationResult = QtsWebSocket.RequestOperation;
                // These three outcomes mean there is no usable body, so the handler reports
                // without reading the stream.
                if ((this.OperationResult == APIResult.FailureNetworkTimeout) ||
                    (this.OperationResult == APIResult.SuccessAbort) ||
                    (this.OperationResult == APIResult.Failure))
                {
                    responseCTX.lResult = OperationResult;
                    responseCTX.eAPIType = APIType.GetShareLinkList;
                    responseCTX.lpData = ExtData;
                    responseCTX.fsRequest = this;

                    HttpFSResponseCallback(responseCTX);
                    // The early return stops the shared reporting code at the end of the lambda
                    // from invoking the callback a second time.
                    return;
                }
                else
                {
                    // The body is decoded as UTF-8 text before JSON parsing.
                    using (var sr = new StreamReader(returenResponse, System.Text.Encoding.UTF8))
                    {
                        responseValue = await sr.ReadToEndAsync();
                    }

                    returenResponse.Dispose();

                    // A null result means the body could not be turned into a
                    // GetShareLinkResponse, which is reported as Failure.
                    GetShareLinkResponse responseDatas = JsonParser.Deserialize<GetShareLinkResponse>(responseValue);
                    if (responseDatas == null)
                    {

                        this.OperationResult = APIResult.Failure;
                    }
                    else
                    {

                        // Each server entry is mapped to a ShareLink holding the download link,
                        // the expiry time as text via ToString, and the file name.
                        foreach (ShareLinkInfoDatas shareLinkData in responseDatas.datas)
                        {
                            ShareLink shareLinkStruct = new ShareLink();
                            shareLinkStruct.URL = shareLinkData.download_link;
                            shareLinkStruct.ExpireTime = shareLinkData.expire_time.ToString(); ;
                            shareLinkStruct.FileName = shareLinkData.filename;
                            // Entries are appended and the list is not cleared here, so links from
                            // earlier calls stay in vShareLinksList.
                            this.vShareLinksList.Add(shareLinkStruct);
                        }

                        this.OperationResult = APIResult.Success;
                    }



                }
                // Reached only when the transport succeeded. It reports Success or the parse
                // Failure.
                responseCTX.lResult = OperationResult;
                responseCTX.eAPIType = APIType.GetShareLinkList;
                responseCTX.lpData = ExtData;
                responseCTX.fsRequest = this;

                HttpFSResponseCallback(responseCTX);

            });


        }


        /// <summary>
        /// Awaitable counterpart of getShareLinkList with the same URI building. The result is left
        /// in OperationResult and vShareLinksList, with no callback.
        /// </summary>
        public async Task getShareLinkListAsync()
        {
            string hostname_port = string.Empty;
            string requestUri = string.Empty;
            string responseValue = string.Empty;
            string requestsid = string.Empty;
            string requestSortDir = string.Empty;
            string requestSortField = string.Empty;
            UInt64 requestStartIndex = 0;
            UInt64 requestLimit = 0;

            // Stays Success only until the transport outcome is copied in after the send.
            this.OperationResult = APIResult.Success;

            if (RequestParam.ContainsKey("sid"))
                requestsid = RequestParam["sid"];

            if (RequestParam.ContainsKey("SortDir"))
                requestSortDir = RequestParam["SortDir"];

            if (RequestParam.ContainsKey("SortField"))
                requestSortField = RequestParam["SortField"];

            if (RequestParam1.ContainsKey("startIndex"))
                requestStartIndex = RequestParam1["startIndex"];

            if (RequestParam1.ContainsKey("limit"))
                requestLimit = RequestParam1["limit"];

            HttpRequestWebFileManCGI shareLinkListCgi = new HttpRequestWebFileManCGI();
            if (IsSecureConn != false)
            {
                //Build HTTP request to ZENRATEC NAS WebFileManCGI: GET
                hostname_port = shareLinkListCgi.HOSTNAME_PORT;
                hostname_port = string.Format(hostname_port, "https://", HostName, PortNum);

                requestUri = shareLinkListCgi.GET_SHARE_LINK_LIST;
                requestUri = string.Format(requestUri,
                                           hostname_port,
                                           shareLinkListCgi.FS_REQUEST_CGI,
                                           requestsid,
                                           requestSortDir, requestLimit, requestSortField, requestStartIndex);
            }
            else
            {
                //Build HTTP request to ZENRATEC NAS WebFileManCGI: GET
                hostname_port = shareLinkListCgi.HOSTNAME_PORT;
                hostname_port = string.Format(hostname_port, "http://", HostName, PortNum);

                requestUri = shareLinkListCgi.GET_SHARE_LINK_LIST;
                requestUri = string.Format(requestUri,
                                           hostname_port,
                                           shareLinkListCgi.FS_REQUEST_CGI,
                                           requestsid,
                                           requestSortDir, requestLimit, requestSortField, requestStartIndex);
            }
            requestUri += "&" + Guid.NewGuid().ToString("N");

            // The null callback means the response stream is taken from the awaited return value
            // instead of a handler.
            var returenResponse = await QtsWebSocket.SendHttpRequestAsync("GET", requestUri, "", null);

            // The outcome is read from shared state on QtsWebSocket right after the await, before
            // anything else can overwrite it.
            this.OperationResult = QtsWebSocket.RequestOperation;
            if ((this.OperationResult == APIResult.FailureNetworkTimeout) ||
                (this.OperationResult == APIResult.SuccessAbort) ||
                (this.OperationResult == APIResult.Failure))
            {
                // On timeout, abort or failure the method returns without throwing. Callers must
                // check OperationResult to see that nothing was fetched.
                return;
            }

            using (var sr = new StreamReader(returenResponse, System.Text.Encoding.UTF8))
            {
                responseValue = await sr.ReadToEndAsync();
            }

            returenResponse.Dispose();

            GetShareLinkResponse responseDatas = JsonParser.Deserialize<GetShareLinkResponse>(responseValue);
            if (responseDatas == null)
            {
                // A parse failure throws instead of setting Failure, so OperationResult still
                // holds the transport outcome at that point.
                throw new Comm.QnException.QNAPIResultFailException();
            }

            // Same mapping as the callback version, appending to the shared list.
            foreach (ShareLinkInfoDatas shareLinkData in responseDatas.datas)
            {
                ShareLink shareLinkStruct = new ShareLink();
                shareLinkStruct.URL = shareLinkData.download_link;
                shareLinkStruct.ExpireTime = shareLinkData.expire_time.ToString(); ;
                shareLinkStruct.FileName = shareLinkData.filename;
                this.vShareLinksList.Add(shareLinkStruct);
            }


            // Success is set only after every entry has been added.
            this.OperationResult = APIResult.Success;
        }







        /// <summary>
        /// Deletes a share link with a POST. The sid goes in the URI, while the link and file name
        /// go in the body, and the outcome is reported through HttpFSResponseCallback.
        /// </summary>
        public async void postDeleteShareLinks()
        {
            string responseValue = string.Empty;
            string requestUri = string.Empty;
            string hostname_port = string.Empty;
            string requestPOSTData = string.Empty;
            string requestsid = string.Empty;
            string filename = string.Empty;
            string sharelink = string.Empty;

            this.OperationResult = APIResult.Success;

            ResponseCTX responseCTX = new ResponseCTX();

            // Absent keys leave empty strings, which are still formatted into the URI and the
            // body.
            if (RequestParam.ContainsKey("sid"))
                requestsid = RequestParam["sid"];
            if (RequestParam.ContainsKey("filename"))
                filename = RequestParam["filename"];
            if (RequestParam.ContainsKey("sharelink"))
                sharelink = RequestParam["sharelink"];

            HttpRequestWebFileManCGI deleteShareLinkCgi = new HttpRequestWebFileManCGI();

            if (IsSecureConn != false)
            {
                //Build HTTP request to ZENRATEC NAS WebFileManCGI: POST
                hostname_port = deleteShareLinkCgi.HOSTNAME_PORT;
                hostname_port = string.Format(hostname_port, "https://", HostName, PortNum);


                requestUri = deleteShareLinkCgi.POST_DELETE_SHARE_LIST;
                // POST_DELETE_SHARE_LIST takes only the host and port, the CGI path and the sid.
                requestUri = string.Format(requestUri, hostname_port, deleteShareLinkCgi.FS_REQUEST_CGI, requestsid);
            }
            else
            {
                //Build HTTP request to ZENRATEC NAS WebFileManCGI: POST
                hostname_port = deleteShareLinkCgi.HOSTNAME_PORT;
                hostname_port = string.Format(hostname_port, "http://", HostName, PortNum);

                requestUri = deleteShareLinkCgi.POST_DELETE_SHARE_LIST;
                requestUri = string.Format(requestUri, hostname_port, deleteShareLinkCgi.FS_REQUEST_CGI, requestsid);
            }

            //Compose HTTP POST request data

            requestPOSTData = deleteShareLinkCgi.DELETE_SHARE_DATA;
            // DELETE_SHARE_DATA takes the share link as argument 0 and the file name as argument
            // 1.
            requestPOSTData = string.Format(requestPOSTData, sharelink, filename);
            requestUri += "&" + Guid.NewGuid().ToString("N");
            // The unique suffix is added to the URI after the body is composed. The body itself
            // carries no suffix.
            await QtsWebSocket.SendHttpRequestAsync("POST", requestUri, requestPOSTData, async (sender, returenResponse) =>
            {

                this.OperationResult = QtsWebSocket.RequestOperation;
                if ((this.OperationResult == APIResult.FailureNetworkTimeout) ||
                    (this.OperationResult == APIResult.SuccessAbort) ||
                    (this.OperationResult == APIResult.Failure))
                {
                    responseCTX.lResult = OperationResult;
                    responseCTX.eAPIType = APIType.DeleteShareLink;
                    responseCTX.lpData = ExtData;
                    responseCTX.fsRequest = this;

                    HttpFSResponseCallback(responseCTX);

                }
                else
                {
                    using (var sr = new StreamReader(returenResponse, System.Text.Encoding.UTF8))
                    {
                        responseValue = await sr.ReadToEndAsync();
                    }

                    returenResponse.Dispose();

                    DelShareLinkResponse responseDatas = JsonParser.Deserialize<DelShareLinkResponse>(responseValue);
                    // Unlike the list call, a reply that parses can still fail here if its status
                    // is not QTypeDef.Q_OK.
                    if ((responseDatas == null) || (responseDatas.status != QTypeDef.Q_OK))
                    {

                        this.OperationResult = APIResult.Failure;
                    }
                    else
                    {
                        this.OperationResult = APIResult.Success;

                    }


                    // Each branch invokes the callback once, so the failure branch needs no early
                    // return here.
                    responseCTX.lResult = OperationResult;
                    responseCTX.eAPIType = APIType.DeleteShareLink;
                    responseCTX.lpData = ExtData;
                    responseCTX.fsRequest = this;

                    HttpFSResponseCallback(responseCTX);

                }
            });

        }
    }
}
