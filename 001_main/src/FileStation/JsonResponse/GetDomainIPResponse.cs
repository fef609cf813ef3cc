/*
 * Data contract with four string fields read by name from a JSON reply: mycloudnas_hn,
 * external_ip, local_ip and host_ip.
 */
using System.Runtime.Serialization;

namespace QtsHttp.FileStation.JsonResponse
{
    [DataContract]
    public class GetDomainIPResponse
    {

        [DataMember]
        public string mycloudnas_hn;

        [DataMember]
        public string external_ip;

        [DataMember]
        public string local_ip;

        [DataMember]
        public string host_ip;

    }
}
