/*
 * Data contract for a JSON reply with an integer status and an integer pid.
 */
using System.Runtime.Serialization;

namespace QtsHttp.FileStation.JsonResponse
{
    [DataContract]
    public class VideoTransCodeResponse
    {
        [DataMember]
        public int status { get; set; }

        [DataMember]
        public int pid { get; set; }
    }
}
