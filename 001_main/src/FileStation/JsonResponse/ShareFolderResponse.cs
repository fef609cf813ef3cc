/*
 * Data contract for a JSON reply with a status and a list of ShareFolderInfo entries, each holding
 * text, id, cls and iconCls strings plus an integer draggable.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace QtsHttp.FileStation.JsonResponse
{
    [DataContract]
    public class ShareFolderResponse
    {

        [DataMember]
        public int status { get; set; }

        [DataMember]
        public List<ShareFolderInfo> datas;

    }

    [DataContract]
    public class ShareFolderInfo
    {
        [DataMember]
        public string text;

        [DataMember]
        public string id;

        [DataMember]
        public string cls;

        [DataMember]
        public int draggable;

        [DataMember]
        public string iconCls;


    }
}
