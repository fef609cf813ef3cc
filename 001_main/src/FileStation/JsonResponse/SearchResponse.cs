/*
 * Data contract for a JSON reply with a total count and a list of DataItems entries, with no
 * status field.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace QtsHttp.FileStation.JsonResponse
{
    [DataContract]
    public class SearchResponse
    {
       

        [DataMember]
        public int total;

        [DataMember]
        public List<DataItems> datas;
    }


}
