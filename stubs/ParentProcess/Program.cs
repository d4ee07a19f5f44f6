// Stand-in for the installer program that starts the downloader, which is not in this repository.
// It starts HTTPDownloader.exe with the arguments after its own first one and its own id as
// -ParentProcessId, prints the progress the downloader sends, and answers a request for a new
// address with the address given as its own first argument. It ends when the downloader ends.
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using HTTPDownloader;

internal static class Program
{
    private static int Main(string[] args)
    {
        string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "HTTPDownloader.exe");
        string arguments = string.Join(" ", args.Skip(1).Concat(new[] { "-ParentProcessId", Process.GetCurrentProcess().Id.ToString() }).Select(a => "\"" + a + "\""));
        bool mono = Type.GetType("Mono.Runtime") != null;
        Process downloader = Process.Start(new ProcessStartInfo(mono ? "mono" : exe, mono ? "\"" + exe + "\" " + arguments : arguments) { UseShellExecute = false });
        ProcessPipeMessageHelper.AddMessageDispatchFunc(downloader.Id, msg =>
        {
            if (msg.CmdName == "SyncDownProgress")
                Console.WriteLine("Progress (percent,received,total): " + msg.Data);
            if (msg.CmdName == "UpdateDownUrlFromListenUrl")
                new Thread(() =>
                {
                    // The downloader starts waiting for the new address only once this answer reaches it.
                    Thread.Sleep(500);
                    string reply;
                    ProcessPipeMessageHelper.SendPipeMessage(downloader.Id, new ProcessPipeMessageArgs(args[0], false) { CmdName = "UpdateDownUrl" }, out reply);
                }).Start();
            return null;
        });
        downloader.WaitForExit();
        return downloader.ExitCode;
    }
}
