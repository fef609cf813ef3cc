/*
 * Builds an asynchronous request that asks the server to delete a chunked upload, identified by
 * upload ID and temporary path. It adds the request to the shared request list under a lock, sends
 * it, and returns it only when sending succeeds.
 */
using QtsHttp.Comm;
using QtsHttp.FileStaion;
using QtsHttp.FileStation.Request;
using QtsHttp.FileStationNasSystem;
using QtsHttp.FileStationNasSystem.RequestCTX;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace QtsHttp.ServerAPI
{
    public partial class QtsHttpFileStation : IQtsHttpFileStation
    {

        public async Task<IRequestBase> DeleteChunkedUploadFile1(string strUploadID, string strUploadTempPath, object objExtData, AsyncResponseCallback pfHttpFSCallback)
        {
            APIResult apiRes = APIResult.Failure;

            // When not logged in, null is returned and no request is built or sent.
            if (HasLogin == false)
            {
                return null;
            }

            RequestCTX RequestCTX1 = new RequestCTX();
            RequestCTX1.bAsync = true;
            RequestCTX1.lOperation = QTSHTTPOperationFS.DeleteChunkedUploadFile;
            RequestCTX1.lPortNum = ServerInfo.PortNumber;
            RequestCTX1.strHostName = ServerInfo.HostName;
            RequestCTX1.strUserName = ServerInfo.UserName;
            RequestCTX1.strPassword = ServerInfo.Password;
            RequestCTX1.bIsSecureConn = ServerInfo.IsSecureMode;
            RequestCTX1.strRequestAgentName = AgentName;
            RequestCTX1.nTimeOutMilliseconds = TimeOutMillSec;
            RequestCTX1.cancellationToken = new CancellationTokenSource();
            RequestCTX1.RequestParam = new Dictionary<string, string>();
            // The session ID travels with the upload ID and temporary path as string parameters,
            // and the numeric parameter map stays empty.
            RequestCTX1.RequestParam.Add("sid", Sid);
            RequestCTX1.RequestParam.Add("UploadID", strUploadID);
            RequestCTX1.RequestParam.Add("UploadTempPath", strUploadTempPath);
            RequestCTX1.RequestParam1 = new Dictionary<string, ulong>();
            RequestCTX1.objExtData = objExtData;
            RequestCTX1.HttpFSSyncProgressCallback = null;
            RequestCTX1.HttpFSResponseCallback = pfHttpFSCallback;

            var fsRequest = new FSRequest(RequestCTX1);
            // The request list is shared state, so the add is done under LockingVar, before Send
            // is awaited.
            lock (LockingVar)
            {
                FSRequestList.Add(fsRequest);
            }
            apiRes = await fsRequest.Send();
            // Any result other than Success gives null, the same as a missing login.
            if (apiRes == APIResult.Success)
            {
                return fsRequest;
            }
            else 
            {
                return null;
            }
        }
    }
}
