/*
 * Holds the settings used to reach one NAS: host name, user name, password, secure-mode flag, port
 * number and computer name, each a plain get/set property over its own field. Both constructors
 * set the port to 8080, and the parameterless one leaves every string empty rather than null, so a
 * caller that needs another port sets PortNumber after construction.
 */
using System;

namespace QtsHttp
{
    public class ServerInfo
    {
        string _hostName;
        string _userName;
        string _password;
        bool _issecureMode;
        long _portNumber;
        string _computerName;
        
        public string HostName
        {
            get { return _hostName; }
            set { _hostName = value; }
        }
        public string UserName
        {
            get { return _userName; }
            set { _userName = value; }
        }
        public string Password
        {
            get { return _password; }
            set { _password = value; }
        }
         public bool IsSecureMode
        {
            get { return _issecureMode; }
            set { _issecureMode = value; }
        }
        public long PortNumber
        {
            get { return _portNumber; }
            set { _portNumber = value; }
        }
        public string ComputerName
        {
            get { return _computerName; }
            set { _computerName = value; }
        }
        //default Constructor
        public ServerInfo()
        {
            HostName = "";
            UserName = "";
            Password = "";
            IsSecureMode = false;
            PortNumber = 8080;
            ComputerName = "";
        }
        //Constructor
        public ServerInfo(string strHostName, string strUsername, string strPassword, bool bSecureConnection, string strComputerName)
        {
            HostName = strHostName;
            UserName = strUsername;
            Password = strPassword;
            IsSecureMode = bSecureConnection;
            // The port stays 8080 whether bSecureConnection is true or false, since this
            // constructor takes no port argument.
            PortNumber = 8080;
            ComputerName = strComputerName;
        }
    }
}
