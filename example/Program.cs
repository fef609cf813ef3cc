// Finds a NAS with ZalroVo, signs in to its File Station with QtsHttp, lists the shares and one folder,
// uploads a file, downloads it back, and signs out.
using System;
using System.IO;
using System.Threading.Tasks;
using QtsHttp;
using QtsHttp.FileStaion;
using ZalroVo;
using ZalroVo.protocols;

public static class Program
{
    public static async Task<int> Main(string[] args)
    {
        // Fewer than four arguments ends the run with exit code 2 before any network use.
        if (args.Length < 4)
        {
            Console.Error.WriteLine("usage: Example <broadcast-address> <user> <password> <file-to-upload>");
            return 2;
        }

        ProtocolDefine.DEVICE_BCCLIENT_ADDRESS = args[0];
        // RunContinuationsAsynchronously keeps the code after the await below from running inline
        // inside the search callback that calls TrySetResult.
        var found = new TaskCompletionSource<RemoteNAS>(TaskCreationOptions.RunContinuationsAsynchronously);
        var service = new Service();
        // TrySetResult keeps only the first NAS that answers; later answers make it return false
        // and are dropped.
        service.StartSearchNAS(null, ctx => found.TrySetResult(ctx.RemoteNASInfo));
        // With no answer within 10 seconds, WaitAsync throws a TimeoutException, which ends Main.
        RemoteNAS nas = await found.Task.WaitAsync(TimeSpan.FromSeconds(10));
        service.StopSearchNAS();
        Console.WriteLine("found " + nas.ServerName + " (" + nas.DisplayModelName + ", firmware " + nas.Version + ") at " + nas.IPAddress + ":" + nas.WebServerPort);

        // The ServerInfo constructor sets port 8080 and turns secure mode off; the File Station
        // port is then taken from the one the NAS reported.
        var server = new Server(new ServerInfo(nas.IPAddress, args[1], args[2], false, Environment.MachineName));
        server.SetFileStationPortNum(nas.WebServerPort);
        await server.Login(StationType.FileStation);
        IQtsHttpFileStation fs = server.OpenFileStation();
        Console.WriteLine("signed in to File Station");

        var shares = await fs.GetShareFolderList();
        foreach (FileEntry share in shares)
            Console.WriteLine("share " + share.FileName);

        // The upload and the listing go to the first share, in the order GetShareFolderList
        // returned them.
        string folder = "/" + shares[0].FileName;
        string name = Path.GetFileName(args[3]);
        // The using block disposes the local file stream once the awaited upload is done, and the
        // empty lambda ignores progress reports.
        using (Stream upload = File.OpenRead(args[3]))
            await fs.UploadFileByPath(args[3], folder + "/" + name, null, upload, (data, bytes) => { });
        Console.WriteLine("uploaded " + name + " (" + new FileInfo(args[3]).Length + " bytes) to " + folder);

        foreach (FileEntry entry in await fs.GetFileList(folder, 0, 100))
            Console.WriteLine((entry.IsDir ? "folder " : "file   ") + folder + "/" + entry.FileName + " " + entry.FileSize);

        // The whole download is copied into memory, and the printed size is the count of bytes
        // read from it; both streams are disposed afterwards.
        using (Stream download = await fs.DownloadFileByPath(folder + "/" + name, name, 0, null, (data, progress) => { }))
        using (var copy = new MemoryStream())
        {
            await download.CopyToAsync(copy);
            Console.WriteLine("downloaded " + name + " (" + copy.Length + " bytes)");
        }

        await server.CloseFileStation(fs);
        Console.WriteLine("signed out");
        return 0;
    }
}
