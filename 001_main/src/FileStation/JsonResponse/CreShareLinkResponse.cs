/*
 * Data contract for a JSON reply with a status, an integer expire_time and a list of
 * CreShareLinksInfo entries, each pairing a link_url with a filename.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace QtsHttp.FileStation.JsonResponse
{
    [DataContract]
    public class CreShareLinkResponse
    {
        [DataMember]
        public int status { get; set; }

        [DataMember]
        public int expire_time { get; set; }

        /// <summary>
        /// Left null when the reply has no links key.
        /// </summary>
        [DataMember]
        public List<CreShareLinksInfo> links;

    }

    [DataContract]
    public class CreShareLinksInfo
    {
        [DataMember]
        public string link_url;

        [DataMember]
        public string filename;

    }
}
