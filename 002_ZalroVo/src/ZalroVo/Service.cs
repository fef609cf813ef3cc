/*
 * Entry point for NAS discovery. StartSearchNAS creates a new ServiceRequest, keeps it and starts
 * its broadcast without waiting, always returning true. StopSearchNAS stops only the request kept
 * from the latest start, and returns false if none was started.
 */
using System;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using Windows.Storage.Streams;
using Windows.Networking.Sockets;
using Windows.Networking;
using ZalroVo.protocols;
using ZalroVo.Search;

namespace ZalroVo
{
    public class Service
    {
        ServiceRequest objRequest = null;

        public Boolean StartSearchNAS(Object sender, AsyncSearchResponseCallback responseCallback)
        {
            ServiceRequest sr = new ServiceRequest(sender, responseCallback);
            objRequest = sr;
            sr.SendMessage(ProtocolDefine.DEVICE_BCCLIENT_PORT);
            return true;
        }

        public Boolean StopSearchNAS()
        {
            if (objRequest != null)
            {
                objRequest.StopSearch();
                return true;
            }
            else
                return false;
        }
    }

    /// <summary>
    /// Each callback receives the parsed RemoteNAS and, in ExtData, the ServiceRequest that got the
    /// reply.
    /// </summary>
    public class ResponseCTX {
        private RemoteNAS _remoteNASInfo;

        public RemoteNAS RemoteNASInfo
        {
            get { return _remoteNASInfo; }
            set { _remoteNASInfo = value; }
        }

        private Object _extData;

        public Object ExtData
        {
            get { return _extData; }
            set { _extData = value; }
        }
    }

    /// <summary>
    /// Called once for each reply that carries a server name.
    /// </summary>
    public delegate void AsyncSearchResponseCallback(ResponseCTX responseCTX);
}
