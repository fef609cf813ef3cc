using System.Runtime.Serialization;

namespace QtsHttp.FileStation.Result
{
    /// <summary>
    /// The session a Web File Manager request is sent in: the session id (sid) the caller logged in with.
    /// </summary>
    [DataContract]
    public class ResultArpcResponse
    {
        /// <summary>
        /// Session id, sent as sid= with every request
        /// </summary>
        [DataMember]
        public string sid;
    }
}
