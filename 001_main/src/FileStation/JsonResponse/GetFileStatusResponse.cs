/*
 * Data contract for a JSON reply with a status and a list of DataItems; GetFileListResponse and
 * SearchResponse also use DataItems as their element type.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace QtsHttp.FileStation.JsonResponse
{
    [DataContract]
    public class GetFileStatusResponse
    {
        [DataMember]
        public List<DataItems> datas;

        [DataMember]
        public int status { get; set; }
    }

    [DataContract]
    public class DataItems{

        [DataMember]
        public string filename;
        /// <summary>
        /// Read as an integer, while filesize and mt are kept as strings.
        /// </summary>
        [DataMember]
        public int isfolder;
        [DataMember]
        public string filesize;
        [DataMember]
        public int isCommpressed;
        [DataMember]
        public string privilege;
        [DataMember]
        public string group;
        [DataMember]
        public string owner;
        [DataMember]
        public string mt;

    }

}
