/*
 * Holds the inputs for one share link: file path, password, a date-time and whether secure mode is
 * used.
 */
using System;


namespace QtsHttp.FileStaion
{
    public class ShareLinkInfo
    {
        string _strShareFilePath;
        string _strPassword;
        string _dateTime;
        bool _bIsSecureMode;

        public string ShareFilePath
        {
            get { return _strShareFilePath; }
            set { _strShareFilePath = value; }
        }
        public string Password
        {
            get { return _strPassword; }
            set { _strPassword = value; }
        }
        /// <summary>
        /// Kept as a plain string, so any date format is accepted and nothing is parsed or checked.
        /// </summary>
        public string DateTime
        {
            get { return _dateTime; }
            set { _dateTime = value; }
        }
        public bool IsSecureMode
        {
            get { return _bIsSecureMode; }
            set { _bIsSecureMode = value; }
        }
        //Constructor
        public ShareLinkInfo(string strShareFilePath, string strPassword, string strDateTime, bool bUseSSL)
        {
            // The bUseSSL argument becomes IsSecureMode; every value is stored as given, with no
            // null or format checks.
            this.ShareFilePath = strShareFilePath;
            this.Password = strPassword;
            this.DateTime = strDateTime;
            this.IsSecureMode = bUseSSL;
        }
    }
}
