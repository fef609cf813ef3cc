using System.Collections.Generic;

namespace QtsHttp.FileStationNasSystem.RequestCTX
{
    public static class FSConstant
    {
        /// <summary>
        /// The share folders a NAS has by default
        /// </summary>
        public static readonly IEnumerable<string> FSShareFolderAbbr = new List<string> { "Public", "Multimedia", "Download", "Web", "homes", "Recordings" };
    }
}
