/*
 * Data contract for a JSON listing reply with a status, a total count and its entries as DataItems
 * objects.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace QtsHttp.FileStation.JsonResponse
{
    [DataContract]
    public class GetFileListResponse
    {
        [DataMember]
        public int status { get; set; }

        [DataMember]
        public int total;

        [DataMember]
        public List<DataItems> datas;
    }

}
