/*
 * Data contract that reads just the integer status from a JSON reply.
 */
using System.Runtime.Serialization;

namespace QtsHttp.FileStation.JsonResponse
{
    [DataContract]
    public class CompressExtractProgress
    {
        [DataMember]
        public int status;
    }
}
