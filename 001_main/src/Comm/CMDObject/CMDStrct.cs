namespace QtsHttp.Comm.CMDObject
{
    /// <summary>
    /// The command a share link request was started for; the request reads its own parameters from RequestParam.
    /// </summary>
    public class CMDStrct
    {
    }
}
