/*
 * Data contract that reads an integer status and an integer percent from a JSON reply.
 */
using System.Runtime.Serialization;

namespace QtsHttp.FileStation.JsonResponse
{
    [DataContract]
    public class MoveCopyProgressInfo
    {
       

        [DataMember]
        public int status;

        [DataMember]
        public int percent;

    }
}
