namespace QtsHttp.FileStationNasSystem.RequestExecute
{
    public static class CommonFunction
    {
        /// <summary>
        /// The key a server's session is kept under: its host name and port
        /// </summary>
        public static string ServerUniqueID(string strHostName, long lPortNum)
        {
            return strHostName + ":" + lPortNum;
        }
    }
}
