/*
 * Data contract for a JSON reply with a total count and a list of TranscodeItems, each giving a
 * filename and three integer fields, mp4_240, mp4_360 and mp4_720.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace QtsHttp.FileStation.JsonResponse
{
    [DataContract]
    public class GetTranscodeListResponse
    {

        [DataMember]
        public int total;

        [DataMember]
        public List<TranscodeItems> datas;

    }

    [DataContract]
    public class TranscodeItems
    {
        [DataMember]
        public string filename;

        [DataMember]
        public int mp4_240;

        [DataMember]
        public int mp4_360;

        [DataMember]
        public int mp4_720;

    }
}
