/*
 * Wraps one NAS connection: Login builds either a system client or a file station client from
 * ServerInfo, and on success keeps it in both an interface field and a concrete field and records
 * its API version. OpenSystem and OpenFileStation hand out the stored client, so they return null
 * until the matching Login has succeeded. An agent name or timeout set before Login is held in
 * fields and copied into the new client; set afterwards, it goes straight to the existing client.
 * CloseSystem and CloseFileStation log out through the concrete client type and throw when the
 * result is not Success.
 */
using System;
using System.Threading.Tasks;
using QtsHttp.FileStaion;
using QtsHttp.Comm;
using QtsHttp.ServerAPI;


namespace QtsHttp
{
    public class Server
    {
        /// <summary>
        /// Must be set, here or through the constructor, before Login, which reads host, user,
        /// password, secure mode and port from it.
        /// </summary>
        ServerInfo _serverInfo;

        long _fsPortNumber;
        /// <summary>
        /// Shared default file station port; Login writes _fsPortNumber back into ServerInfo only
        /// when it differs from this value.
        /// </summary>
        static int _qtsFSDefaultPortNumber = 8080;
        QtsHttp.FileStaion.APIVersion _fsVersion;
        QtsHttp.FileStaion.IQtsHttpFileStation _fsObj;

        QtsHttp.System.APIVersion _sysVersion;
        QtsHttp.System.IQtsHttpSystem _sysObj;
        
        
        string _agentName;
        int _timeOutMillSec;

        /// <summary>
        /// Concrete copies of the logged-in clients, through which SetAgentName and SetTimeouts
        /// reach AgentName and TimeOutMillSec.
        /// </summary>
        QtsHttpFileStation _qtsHttpfsObj;
        QtsHttpSystem _qtsHttpSystemObj;

        public ServerInfo ServerInfo
        {
            get { return _serverInfo; }
            set { _serverInfo = value; }
        }

        /// <summary>
        /// Leaves ServerInfo null, so the ServerInfo property has to be assigned before Login is
        /// called.
        /// </summary>
        public Server()
        {
            _fsObj = null;
            _fsPortNumber = _qtsFSDefaultPortNumber;
            _fsVersion = QtsHttp.FileStaion.APIVersion.VersionUnknow;
        }
        public Server(ServerInfo serverInfo)
        {   
            this.ServerInfo = serverInfo;
            // The file station port starts as the one in serverInfo, so Login writes back the same
            // value unless SetFileStationPortNum changed it.
            _fsPortNumber = serverInfo.PortNumber;
            _fsVersion = QtsHttp.FileStaion.APIVersion.VersionUnknow;
            _fsObj = null;
            _agentName = string.Empty;
            _timeOutMillSec = 0;
        }
        public async Task Login(QtsHttp.FileStaion.StationType loginStation)
        {
            APIResult lResult = APIResult.Success;
            // Any station other than NasSystem or FileStation throws QNstationUnSupportedException
            // without contacting the server.
            switch (loginStation)
            {
                case QtsHttp.FileStaion.StationType.NasSystem:
                    QtsHttpSystem qtsHttpSystemObj = new QtsHttpSystem();
                    // An empty agent name and a zero timeout both mean unset, so the new client
                    // keeps its own defaults.
                    if (!string.IsNullOrEmpty(_agentName))
                        qtsHttpSystemObj.AgentName = _agentName;
                    if (_timeOutMillSec != 0)
                        qtsHttpSystemObj.TimeOutMillSec = _timeOutMillSec;
                    
                    lResult = await qtsHttpSystemObj.Login(this.ServerInfo.HostName,
                                                                                                                this.ServerInfo.UserName,
                                                                                                                this.ServerInfo.Password,
                                                                                                                this.ServerInfo.IsSecureMode,
                                                                                                                this.ServerInfo.PortNumber);
                    // On failure the new client is dropped and earlier clients and versions stay
                    // as they were; the caller gets only the exception, not the result code.
                    if (lResult == APIResult.Success)
                    {
                        _sysObj = qtsHttpSystemObj;
                        _qtsHttpSystemObj = qtsHttpSystemObj;
                        _sysVersion = QtsHttp.System.APIVersion.SystemApiV1;
                    }
                    else
                    {
                        throw new QtsHttp.Comm.QnException.QNAPIResultFailException();
                    }                    
                    break;
                case QtsHttp.FileStaion.StationType.FileStation:
                    QtsHttpFileStation qtsHttpfsObj = new QtsHttpFileStation();
                    if (!string.IsNullOrEmpty(_agentName))
                        qtsHttpfsObj.AgentName = _agentName;
                    if (_timeOutMillSec != 0)
                        qtsHttpfsObj.TimeOutMillSec = _timeOutMillSec;
                    
                    //check is user define _fsPortNumber or default _fsPortNumber then update the server info
                    if (_fsPortNumber!= _qtsFSDefaultPortNumber)
                        this.ServerInfo.PortNumber = _fsPortNumber;

                    // Unlike the system login, the file station login also sends ComputerName.
                    lResult = await qtsHttpfsObj.Login(this.ServerInfo.HostName,
                                                                                                                this.ServerInfo.UserName,
                                                                                                                this.ServerInfo.Password,
                                                                                                                this.ServerInfo.IsSecureMode,
                                                                                                                this.ServerInfo.PortNumber,
                                                                                                                this.ServerInfo.ComputerName);
                    if (lResult == APIResult.Success)
                    {
                        _fsObj = qtsHttpfsObj;
                        _qtsHttpfsObj = qtsHttpfsObj;
                        _fsVersion = QtsHttp.FileStaion.APIVersion.FileStationApiV1;
                    }
                    else
                    {
                        throw new QtsHttp.Comm.QnException.QNAPIResultFailException();
                    }
                    break;
                default:
                    lResult = APIResult.FailureStationUnSupported;
                    throw new QtsHttp.Comm.QnException.QNstationUnSupportedException();
            }     
        }
        public bool SetAgentName(string strAgenName)
        {
            // The file station client takes precedence: when it exists, only it receives the new
            // name, and the stored _agentName is not updated.
            if (_qtsHttpfsObj != null)
            {
                _qtsHttpfsObj.AgentName = strAgenName;
                return true;
            }
            if (_qtsHttpSystemObj != null)
            {
                _qtsHttpSystemObj.AgentName = strAgenName;
                return true;
            }
            // With no client yet, the name is kept for the next Login.
            if (_fsObj == null)
            {
                _agentName = strAgenName;
                return true;
            }
            if (_sysObj == null)
            {
                _agentName = strAgenName;
                return true;
            }
            return false;
        }
        public bool SetTimeouts(int nTimeOutMilliseconds)
        {
            // Zero is rejected with false and nothing changes, since zero also means unset in
            // Login.
            if (nTimeOutMilliseconds != 0)
            {
                // Stored first, so a later Login uses it even when an existing client also
                // receives it.
                _timeOutMillSec = nTimeOutMilliseconds;
                if (_qtsHttpfsObj != null)
                {
                    _qtsHttpfsObj.TimeOutMillSec = nTimeOutMilliseconds;
                    return true;
                }
                if (_qtsHttpSystemObj != null)
                {
                    _qtsHttpSystemObj.TimeOutMillSec = nTimeOutMilliseconds;
                    return true;
                }
                if (_fsObj == null)
                {
                    _timeOutMillSec = nTimeOutMilliseconds;
                    return true;
                }
                if (_sysObj == null)
                {
                    _timeOutMillSec = nTimeOutMilliseconds;
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Returns VersionUnknow until a file station Login succeeds.
        /// </summary>
        public QtsHttp.FileStaion.APIVersion QueryFileStationVersion()
        {
            return _fsVersion;
        }
        public QtsHttp.FileStaion.IQtsHttpFileStation OpenFileStation()
        {
            return _fsObj;
        }
        public async Task CloseFileStation(QtsHttp.FileStaion.IQtsHttpFileStation fileStation)
        {
            QtsHttp.Comm.APIResult lResult = APIResult.Failure;
            try
            {
                // The cast requires the object handed out by OpenFileStation; any other
                // implementation of the interface throws InvalidCastException. The stored client
                // is not cleared, so OpenFileStation still returns it afterwards.
                lResult = await ((QtsHttp.ServerAPI.QtsHttpFileStation)fileStation).Logout();
                if (lResult != APIResult.Success)
                    throw new QtsHttp.Comm.QnException.QNAPIResultFailException();
            }
            catch (Exception exception)
            {
                throw exception;
            }
        }
        /// <summary>
        /// Always reports true, and the port takes effect only at the next FileStation Login.
        /// </summary>
        public bool SetFileStationPortNum(long lPortNumber)
        {
            _fsPortNumber = lPortNumber;
            return true;
        }
        public QtsHttp.System.IQtsHttpSystem OpenSystem()
        {
            return _sysObj;
        }
        public QtsHttp.System.APIVersion QuerySystemVersion()
        {
            // Holds SystemApiV1 after a successful system Login; before that it is the enum's
            // default value.
            return _sysVersion;
        }
        public async Task CloseSystem(QtsHttp.System.IQtsHttpSystem system)
        {
            QtsHttp.Comm.APIResult lResult = APIResult.Failure;
            try
            {
                // Same cast rule as CloseFileStation: only the object from OpenSystem works, and
                // it stays stored after logout.
                lResult = await ((QtsHttp.ServerAPI.QtsHttpSystem)system).Logout();
                if (lResult != APIResult.Success)
                    throw new QtsHttp.Comm.QnException.QNAPIResultFailException();
            }
            catch (Exception exception)
            {
                throw exception;
            }
        }

    }
}
