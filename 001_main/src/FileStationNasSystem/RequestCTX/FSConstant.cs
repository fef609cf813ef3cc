using System.Collections.Generic;

namespace QtsHttp.FileStationNasSystem.RequestCTX
{
    /// <summary>
    /// This is one static list shared by every caller. It is exposed as IEnumerable so that callers
    /// only read it.
    /// </summary>
    public static class FSConstant
    {
        /// <summary>
        /// The share folders a NAS has by default
        /// </summary>
        public static readonly IEnumerable<string> FSDefaultShareFolders = new List<string> { "Public", "Multimedia", "Download", "Web", "homes", "Recordings" };
    }
}
