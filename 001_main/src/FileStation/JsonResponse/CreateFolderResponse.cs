/*
 * Data contract that maps a JSON reply to an integer status and a success value kept as text.
 */
using System.Runtime.Serialization;

namespace QtsHttp.FileStation.JsonResponse
{
    [DataContract]
    public class CreateFolderResponse
    {
        [DataMember]
        public int status { get; set; }

        [DataMember]
        public string success { get; set; }
    }
}
