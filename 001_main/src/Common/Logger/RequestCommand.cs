namespace QtsHttp.Common.Logger
{
    /// <summary>
    /// Names of the RequestParam / RequestParam1 keys a request reads (RequestCommand.sid.ToString() is "sid")
    /// </summary>
    public enum RequestCommand
    {
        sid,
        filename,
        sharelink,
        destpath,
        destfilename,
        overwrite
    }
}
