/*
 * Stores server connection settings: a server name, a plain port, an SSL port and two SSL flags.
 * Every property only gets or sets its field, with no check on port ranges or on how the flags
 * relate.
 */
using QtsHttp.Comm;

namespace QtsHttp.System
{
    public class SettingInfo
    {
        string _strServerName;
        int _intSysPort;
        /// <summary>
        /// Nothing here ties the flags together, so IsSSLForce can be true while IsSSL is false.
        /// </summary>
        bool _isSSL;
        int _intSYSSSLPort;
        bool _isSSLForce;

        /// <summary>
        /// Fields keep their defaults (null name, zero ports, false flags) until the setters run.
        /// </summary>
        public SettingInfo()
        {
        }

        public string GetServerName
        {
            get
            {
                return _strServerName;
            }
            set
            {
                _strServerName = value;
            }
        }

        public int GetSysPort
        {
            get
            {
                return _intSysPort;
            }
            set
            {
                _intSysPort = value;
            }
        }

        public bool IsSSL
        {
            get
            {
                return _isSSL;
            }
            set
            {
                _isSSL = value;
            }
        }

        public int GetSYSSSLPort
        {
            get
            {
                return _intSYSSSLPort;
            }
            set
            {
                _intSYSSSLPort = value;
            }
        }

        public bool IsSSLForce
        {
            get
            {
                return _isSSLForce;
            }
            set
            {
                _isSSLForce = value;
            }
        }
    }
}
