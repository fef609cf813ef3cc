/*
 * Data contract for a JSON reply with a status, the sid, servername and username strings, and
 * integer settings such as admingroup, supportACL, enableACL and supportRTT.
 */
using System.Runtime.Serialization;

namespace QtsHttp.FileStation.JsonResponse
{
    [DataContract]
    public class LoginResponse
    {
        [DataMember]
        public int status { get; set; }

        [DataMember]
        public string sid { get; set; }

        [DataMember]
        public string servername { get; set; }

        [DataMember]
        public string username  { get; set; }

        [DataMember]
        public int admingroup { get; set; }

        [DataMember]
        public int supportACL { get; set; }

        [DataMember]
        public int enableACL { get; set; }

        /// <summary>
        /// dateFormat and timeFormat stay plain integers here, and this contract does not turn them
        /// into formats.
        /// </summary>
        [DataMember]
        public int dateFormat { get; set; }

        [DataMember]
        public int timeFormat { get; set; }
        
        [DataMember]
        public int genericModel { get; set; }

        [DataMember]
        public int supportRTT { get; set; }

    }
}
