namespace QtsHttp.FileStaion
{
    public class ExtractEntry
    {
        // --<isDir> 1 indicates that this is a directory.
        // --<size> File size in bytes. Available when the virtual path points to an archive file
        // --<compressed_size> Compressed file size in bytes. Available when the virtual path points to an archive file
        // --<last_modified_date_time> Last modify date and time. Available when the virtual path points to an archive file.
        // --<name> File name. Available when the virtual path points to an archive file.
        bool _bIsDir;
        /// <summary>
        /// Sizes are long so entries over the int range of about 2 GB still fit.
        /// </summary>
        long _lFileSize;
        long _lcompressFileSize;
        /// <summary>
        /// Kept as the raw string; no date parsing happens here.
        /// </summary>
        string _strModifyTime;
        string _strFileName;

        public bool IsDir
        {
            get { return _bIsDir; }
            set { _bIsDir = value; }
        }
        public long FileSize
        {
            get { return _lFileSize; }
            set { _lFileSize = value; }
        }
        public long CompressFileSize
        {
            get { return _lcompressFileSize; }
            set { _lcompressFileSize = value; }
        }
        public string ModifyTime
        {
            get { return _strModifyTime; }
            set { _strModifyTime = value; }
        }
        public string FileName
        {
            get { return _strFileName; }
            set { _strFileName = value; }
        }
        /// <summary>
        /// Leaves IsDir false, both sizes 0 and both strings null until the setters run.
        /// </summary>
        public ExtractEntry()
        {
        }
        /// <summary>
        /// Assigns through the properties; none of the values is checked.
        /// </summary>
        public ExtractEntry(bool bDir, long llSize, long llCompressSize, string strModifyTime, string strName)
        {
            IsDir = bDir;
            FileSize = llSize;
            CompressFileSize = llCompressSize;
            ModifyTime = strModifyTime;
            FileName = strName;
        }

    }
}
