/*
 * Data contract for a JSON reply with an integer status and a size kept as a string.
 */
using System.Runtime.Serialization;

namespace QtsHttp.FileStation.JsonResponse
{
    [DataContract]
    public class ChunkUploadFileSizeResponse
    {
        [DataMember]
        public int status;

        [DataMember]
        public string size;
    }
}
