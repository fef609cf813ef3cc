/*
 * Plain holder for one NAS found by a discovery search. ServiceRequest fills a new instance from
 * each reply it receives and passes it to the search callback inside a ResponseCTX. Every property
 * is assigned before that callback runs. A tag missing from the reply leaves its number at 0 and
 * its string empty.
 */
using System;

namespace ZalroVo
{
    public class RemoteNAS
    {
        /// <summary>
        /// True when the reply's TAG_IS_CONFIGURED value, read as a four-byte integer, is non-zero.
        /// </summary>
        bool _isConfigures;

        public bool IsConfigures
        {
            get { return this._isConfigures; }
            set { this._isConfigures = value; }
        }

        int _adminPort;

        public int AdminWebPort
        {
            get { return this._adminPort; }
            set { this._adminPort = value; }
        }

        /// <summary>
        /// A public field, not a property; filled from the TAG_EXT_SECURE_ADMINPORT_NUMBER
        /// extension tag.
        /// </summary>
        public int SecureAdminWebPort;

        int _webServerPort;

        public int WebServerPort
        {
            get { return this._webServerPort; }
            set { this._webServerPort = value; }
        }

        int _secureWebServerPort;

        public int SecureWebServerPort
        {
            get { return this._secureWebServerPort; }
            set { this._secureWebServerPort = value; }
        }

        String _activeMac;

        /// <summary>
        /// Holds the first eight bytes of the reply decoded as UTF-8, not the formatted MACAddress.
        /// </summary>
        public String ActiveMACValue
        {
            get { return this._activeMac; }
            set { this._activeMac = value; }
        }

        String _group;

        public String Group
        {
            get { return this._group; }
            set { this._group = value; }
        }

        String _macAdress;

        /// <summary>
        /// Twelve lowercase hex digits with no separators, or empty when the reply has no MAC tag.
        /// </summary>
        public String MACAddress
        {
            get { return this._macAdress; }
            set { this._macAdress = value; }
        }

        String _ipAddress;

        public String IPAddress
        {
            get { return this._ipAddress; }
            set { this._ipAddress = value; }
        }

        String _externalIpAddress;

        public String ExternalAddress
        {
            get { return this._externalIpAddress; }
            set { this._externalIpAddress = value; }
        }

        String _ddns;

        public String DDNS
        {
            get { return this._ddns; }
            set { this._ddns = value; }
        }

        String _myCloudNAS;

        public String MyCloudNas
        {
            get { return this._myCloudNAS; }
            set { this._myCloudNAS = value; }
        }

        String _displayModelName;

        public String DisplayModelName
        {
            get { return this._displayModelName; }
            set { this._displayModelName = value; }
        }

        String _serverName;

        public String ServerName
        {
            get { return this._serverName; }
            set { this._serverName = value; }
        }

        String _version;

        /// <summary>
        /// Text built from the version tag's bytes, such as 2.305 or 1.24; empty when the tag is
        /// missing.
        /// </summary>
        public String Version
        {
            get { return this._version; }
            set { this._version = value; }
        }
    }
}
