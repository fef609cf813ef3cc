/*
 * Data contract that reads an integer status and an upload_id string from a JSON reply.
 */
using System.Runtime.Serialization;

namespace QtsHttp.FileStation.JsonResponse
{
    [DataContract]
    public class GetUploadIDResponse
    {
        [DataMember]
        public int status;

        [DataMember]
        public string upload_id;
    }
}
