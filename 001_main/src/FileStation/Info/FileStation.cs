/*
 * Holds plain records for file listings, file status details, share links and a NAS's names and
 * addresses. Each class keeps private fields behind get/set properties that store and return
 * values with no checks or conversion. The classes don't reference one another. Callers fill them
 * either through setters after the parameterless constructor or through a positional constructor
 * where one exists. Members left unset keep C# defaults: null strings, false flags and zero
 * numbers.
 */
namespace QtsHttp.FileStaion
{
    /// <summary>
    /// One listed item: a directory flag, a size, a path, a name and three long values. Setters
    /// store whatever they get, so a negative size or a null path passes through unchanged.
    /// </summary>
    public class FileEntry
    {
        private bool isDir;

        private long fileSize;

        private string filePath;

        private string fileName;

        /// <summary>
        /// Neither constructor sets the three Mp4_ fields, so they stay 0 until a caller assigns
        /// the matching property.
        /// </summary>
        private long mp4_240;

        private long mp4_360;

        private long mp4_720;

        public bool IsDir
        {
            get
            {
                return this.isDir;
            }
            set
            {
                this.isDir = value;
            }
        }

        public long FileSize
        {
            get
            {
                return this.fileSize;
            }
            set
            {
                this.fileSize = value;
            }
        }

        public string FilePath
        {
            get
            {
                return this.filePath;
            }
            set
            {
                this.filePath = value;
            }
        }

        public string FileName
        {
            get
            {
                return this.fileName;
            }
            set
            {
                this.fileName = value;
            }
        }

        public long Mp4_240
        {
            get
            {
                return this.mp4_240;
            }
            set
            {
                this.mp4_240 = value;
            }
        }

        public long Mp4_360
        {
            get
            {
                return this.mp4_360;
            }
            set
            {
                this.mp4_360 = value;
            }
        }

        public long Mp4_720
        {
            get
            {
                return this.mp4_720;
            }
            set
            {
                this.mp4_720 = value;
            }
        }

        public FileEntry()
        {
        }

        /// <summary>
        /// Fills only the first four members. For example, new FileEntry(false, 2048, "/a",
        /// "b.txt") leaves Mp4_240, Mp4_360 and Mp4_720 at 0. Path comes before name, and since
        /// both are strings a swap would still compile.
        /// </summary>
        public FileEntry(bool bDir, long llSize, string strPath, string strName)
        {
            this.IsDir = bDir;
            this.FileSize = llSize;
            this.FilePath = strPath;
            this.FileName = strName;
        }
    }

    /// <summary>
    /// Repeats FileEntry's directory, size, path and name members and adds compression, permission,
    /// group, owner and MT. It doesn't inherit from FileEntry, so the two types can't be used
    /// interchangeably.
    /// </summary>
    public class FileStatus
    {
        private bool isDir;

        private bool isCompressed;

        private long fileSize;

        private string folderPermission;

        private string filePath;

        private string fileName;

        private string group;

        private string owner;

        /// <summary>
        /// MT is kept as raw text, and nothing here parses or checks it.
        /// </summary>
        private string mt;

        public bool IsDir
        {
            get
            {
                return this.isDir;
            }
            set
            {
                this.isDir = value;
            }
        }

        public bool IsCompressed
        {
            get
            {
                return this.isCompressed;
            }
            set
            {
                this.isCompressed = value;
            }
        }

        public long FileSize
        {
            get
            {
                return this.fileSize;
            }
            set
            {
                this.fileSize = value;
            }
        }

        public string FolderPermission
        {
            get
            {
                return this.folderPermission;
            }
            set
            {
                this.folderPermission = value;
            }
        }

        public string FilePath
        {
            get
            {
                return this.filePath;
            }
            set
            {
                this.filePath = value;
            }
        }

        public string FileName
        {
            get
            {
                return this.fileName;
            }
            set
            {
                this.fileName = value;
            }
        }

        public string Group
        {
            get
            {
                return this.group;
            }
            set
            {
                this.group = value;
            }
        }

        public string Owner
        {
            get
            {
                return this.owner;
            }
            set
            {
                this.owner = value;
            }
        }

        public string MT
        {
            get
            {
                return this.mt;
            }
            set
            {
                this.mt = value;
            }
        }

        public FileStatus()
        {
        }

        /// <summary>
        /// The arguments run two flags, then the size, then six strings in this order: permission,
        /// path, name, group, owner, MT. The compiler can't catch two of these strings being
        /// swapped, so callers must keep this order.
        /// </summary>
        public FileStatus(bool bDir, bool bCommpressed, long llSize, string strFolderPermission, string strPath, string strName, string strGroup, string strOwner, string strMT)
        {
            this.IsDir = bDir;
            this.IsCompressed = bCommpressed;
            // The assignment order differs from the parameter order, which is harmless because
            // each setter only stores its value.
            this.FolderPermission = strFolderPermission;
            this.FileSize = llSize;
            this.FilePath = strPath;
            this.FileName = strName;
            this.Group = strGroup;
            this.Owner = strOwner;
            this.MT = strMT;
        }
    }

    /// <summary>
    /// Has no constructor that takes values, so a link is built by setting FileName, ExpireTime and
    /// URL one at a time. Any of them left unset stays null.
    /// </summary>
    public class ShareLink
    {
        private string fileName;

        /// <summary>
        /// The expiry is held as a string, so no date parsing or range check happens in this class.
        /// </summary>
        private string expireTime;

        private string url;

        public string FileName
        {
            get
            {
                return this.fileName;
            }
            set
            {
                this.fileName = value;
            }
        }

        public string ExpireTime
        {
            get
            {
                return this.expireTime;
            }
            set
            {
                this.expireTime = value;
            }
        }

        public string URL
        {
            get
            {
                return this.url;
            }
            set
            {
                this.url = value;
            }
        }

        public ShareLink()
        {
        }
    }

    public class NASInfo
    {
        private string myCloudNasName;

        private string nasExternalIP;

        private string nasLocalIP;

        private string nasHostIP;

        public string MyCloudNasName
        {
            get
            {
                return this.myCloudNasName;
            }
            set
            {
                this.myCloudNasName = value;
            }
        }

        public string NasExternalIP
        {
            get
            {
                return this.nasExternalIP;
            }
            set
            {
                this.nasExternalIP = value;
            }
        }

        public string NasLocalIP
        {
            get
            {
                return this.nasLocalIP;
            }
            set
            {
                this.nasLocalIP = value;
            }
        }

        public string NasHostIP
        {
            get
            {
                return this.nasHostIP;
            }
            set
            {
                this.nasHostIP = value;
            }
        }

        public NASInfo()
        {
        }

        /// <summary>
        /// Stores the four strings exactly as passed, with no address-format check. A null argument
        /// leaves that property null.
        /// </summary>
        public NASInfo(string strMyCloudNasName, string strNasExternalIP, string strNasLocalIP, string strNasHostIP)
        {
            this.MyCloudNasName = strMyCloudNasName;
            this.NasExternalIP = strNasExternalIP;
            this.NasLocalIP = strNasLocalIP;
            this.NasHostIP = strNasHostIP;
        }
    }
}
