/*
 * Data contract for a JSON reply with a status, a total and a list of ExtractItems, each
 * describing one entry by filename, isfolder, filesize, mt, id and compress_size.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace QtsHttp.FileStation.JsonResponse
{
    [DataContract]
    public class ListExtractFileResponse
    {
        [DataMember]
        public int status { get; set; }

        [DataMember]
        public int total;

        [DataMember]
        public List<ExtractItems> datas;
    }

    [DataContract]
    public class ExtractItems
    {

        [DataMember]
        public string filename;
        [DataMember]
        public int isfolder;
        [DataMember]
        public string filesize;
        [DataMember]
        public string mt;
        /// <summary>
        /// id is numeric, whereas filesize and compress_size arrive as strings.
        /// </summary>
        [DataMember]
        public int id;
        [DataMember]
        public string compress_size;

    }

}
