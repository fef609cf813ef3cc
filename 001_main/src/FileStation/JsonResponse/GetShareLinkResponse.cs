/*
 * Data contract for a JSON reply listing share links; each ShareLinkInfoDatas entry holds a
 * download_link, a filename and an expire_time read as a 64-bit integer.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace QtsHttp.FileStation.JsonResponse
{
    [DataContract]
    public class GetShareLinkResponse
    {
       

        [DataMember]
        public List<ShareLinkInfoDatas> datas;

    }

    [DataContract]
    public class ShareLinkInfoDatas
    {
        [DataMember]
        public string download_link;

        [DataMember]
        public long expire_time;

        [DataMember]
        public string filename;
    }
}
