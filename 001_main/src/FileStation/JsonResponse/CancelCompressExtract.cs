/*
 * Data contract that reads only an integer status from a JSON reply.
 */
using System.Runtime.Serialization;

namespace QtsHttp.FileStation.JsonResponse
{
    [DataContract]
    public class CancelCompressExtract
    {
        [DataMember]
        public int status;
    }
}
