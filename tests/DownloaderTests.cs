/*
 * Runs the downloader as a separate process against a local HttpListener and checks the saved file
 * and the requests it received. Serve records each request and answers it on a background thread,
 * Send writes all or part of a fixed payload, and Download and Finish start the process and wait
 * for it. DownloadWithParent also acts as the parent over named pipes: it collects progress
 * messages and answers a request for a new address.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using HTTPDownloader;
using Xunit;

public class DownloaderTests
{
    /// <summary>
    /// 300000 bytes whose pattern does not repeat every 256 bytes, so a shifted or repeated block
    /// shows up: i = 256 gives 1792 + 1 = 1793, which becomes the byte 1.
    /// </summary>
    private static readonly byte[] Payload = Enumerable.Range(0, 300000).Select(i => (byte)(i * 7 + i / 256)).ToArray();

    /// <summary>
    /// TcpListener on port 0 gets a free loopback port from the system; it is stopped so that the
    /// HttpListener can take that port. Internal because InstallerTests uses it too.
    /// </summary>
    internal static HttpListener Listen(out string prefix)
    {
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        prefix = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port + "/";
        probe.Stop();
        var listener = new HttpListener();
        listener.Prefixes.Add(prefix);
        listener.Start();
        return listener;
    }

    /// <summary>
    /// Answers each request with handle on a background thread, and keeps the requests.
    /// </summary>
    private static HttpListener Serve(Action<HttpListenerContext> handle, List<HttpListenerRequest> requests, out string prefix)
    {
        var listener = Listen(out prefix);
        // Background thread, so it does not keep the test process alive; the loop stops once the
        // listener is no longer listening.
        new Thread(() =>
        {
            while (listener.IsListening)
            {
                var context = listener.GetContext();
                // Locked because the list is filled on this thread while the test thread reads it.
                lock (requests)
                    requests.Add(context.Request);
                handle(context);
            }
        }) { IsBackground = true }.Start();
        return listener;
    }

    /// <summary>
    /// Sends the payload from offset from in the given number of flushed writes. With from &gt; 0
    /// it answers 206, because the downloader keeps the bytes already on disk only after a
    /// PartialContent answer.
    /// </summary>
    private static void Send(HttpListenerContext context, int from, int chunks = 1)
    {
        if (from > 0)
            context.Response.StatusCode = 206;
        context.Response.ContentLength64 = Payload.Length - from;
        // The + 1 keeps the count of writes at chunks: from 0 with 10 chunks gives 30001 bytes per
        // write, so nine full writes and a last one of 29991.
        var size = (Payload.Length - from) / chunks + 1;
        for (var at = from; at < Payload.Length; at += size)
        {
            context.Response.OutputStream.Write(Payload, at, Math.Min(size, Payload.Length - at));
            context.Response.OutputStream.Flush();
            // Pauses between chunks so that progress is reported while the download is still
            // running.
            if (chunks > 1)
                Thread.Sleep(150);
        }
        context.Response.Close();
    }

    private static Process Download(params string[] args)
    {
        // Runs the assembly that defines RunSettingsEntity, with each argument quoted; under Mono
        // it is started through the mono executable.
        var exe = typeof(RunSettingsEntity).Assembly.Location;
        var arguments = string.Join(" ", args.Select(a => "\"" + a + "\""));
        var mono = Type.GetType("Mono.Runtime") != null;
        return Process.Start(new ProcessStartInfo(mono ? "mono" : exe, mono ? "\"" + exe + "\" " + arguments : arguments) { UseShellExecute = false });
    }

    private static void Finish(Process downloader)
    {
        // Fails the test when the downloader is still running after 60 seconds.
        Assert.True(downloader.WaitForExit(60000));
    }

    [Fact]
    public void DownloadsTheFileWithTheGivenHeaders()
    {
        var requests = new List<HttpListenerRequest>();
        var path = Path.GetTempFileName();
        using (Serve(c => Send(c, 0), requests, out var prefix))
            Finish(Download("-Url", prefix + "file", "-SavePath", path, "-Accept", "a/b", "-UserAgent", "agent", "-Referer", "http://127.0.0.1/ref"));

        Assert.Equal(Payload, File.ReadAllBytes(path));
        var request = Assert.Single(requests);
        // The headers are read under the names "172", "186" and "210", as they stand; their values
        // must match -Accept, -UserAgent and -Referer, in that order.
        Assert.Equal(new[] { "a/b", "agent", "http://127.0.0.1/ref" }, new[] { "172", "186", "210" }.Select(h => request.Headers[h]));
    }

    [Fact]
    public void ACutDownloadResumesWithRange()
    {
        var requests = new List<HttpListenerRequest>();
        var path = Path.GetTempFileName();
        // The first answer announces the full length, sends half of the payload and then aborts. A
        // request carrying a Range header is answered from the offset it names.
        Action<HttpListenerContext> handle = c =>
        {
            var range = c.Request.Headers["Range"];
            if (range != null)
            {
                // Substring(6) drops "bytes=" and TrimEnd removes the trailing dash, so
                // "bytes=150000-" gives 150000.
                Send(c, int.Parse(range.Substring(6).TrimEnd('-')));
                return;
            }
            c.Response.ContentLength64 = Payload.Length;
            c.Response.OutputStream.Write(Payload, 0, Payload.Length / 2);
            c.Response.OutputStream.Flush();
            Thread.Sleep(200);
            c.Response.Abort();
        };
        using (Serve(handle, requests, out var prefix))
            Finish(Download("-Url", prefix + "file", "-SavePath", path));

        Assert.Equal(Payload, File.ReadAllBytes(path));
        Assert.Equal(2, requests.Count);
        // The retry must ask for the bytes after the 150000 already on disk.
        Assert.Equal("bytes=" + Payload.Length / 2 + "-", requests[1].Headers["Range"]);
    }

    [Fact]
    public void WithoutSavePathNothingIsRequested()
    {
        var requests = new List<HttpListenerRequest>();
        using (Serve(c => Send(c, 0), requests, out var prefix))
            Finish(Download("-Url", prefix + "file"));

        // Without -SavePath the downloader exits before it sends any request.
        Assert.Empty(requests);
    }

    [Fact]
    public void AnErrorAnswerIsTriedFaultToleranceTimes()
    {
        var requests = new List<HttpListenerRequest>();
        // A fresh name that does not exist yet, unlike GetTempFileName, which creates the file;
        // this way File.Exists shows whether the downloader created it.
        var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
        Action<HttpListenerContext> notFound = c =>
        {
            c.Response.StatusCode = 404;
            c.Response.Close();
        };
        using (Serve(notFound, requests, out var prefix))
            Finish(Download("-Url", prefix + "file", "-SavePath", path, "-FaultTolerance", "2"));

        Assert.Equal(2, requests.Count);
        Assert.False(File.Exists(path));
    }

    /// <summary>
    /// Plays the parent: answers a request for a new address with next, and keeps the progress
    /// messages.
    /// </summary>
    private static List<string> DownloadWithParent(string next, params string[] args)
    {
        var progress = new List<string>();
        // The test process's id goes in as -ParentProcessId, and the listener is registered for
        // the downloader's id, because pipe names are built from both ids.
        var downloader = Download(args.Concat(new[] { "-ParentProcessId", Process.GetCurrentProcess().Id.ToString() }).ToArray());
        ProcessPipeMessageHelper.AddMessageDispatchFunc(downloader.Id, msg =>
        {
            if (msg.CmdName == "SyncDownProgress")
                lock (progress)
                    progress.Add(msg.Data);
            if (msg.CmdName == "UpdateDownUrlFromListenUrl")
                new Thread(() =>
                {
                    // The reply runs later on its own thread, so the dispatch function returns its
                    // answer before the new address is sent.
                    Thread.Sleep(500);
                    ProcessPipeMessageHelper.SendPipeMessage(downloader.Id, new ProcessPipeMessageArgs(next, false) { CmdName = "UpdateDownUrl" }, out _);
                }).Start();
            return null;
        });
        Finish(downloader);
        return progress;
    }

    [Fact]
    public void AForbiddenAddressIsReplacedByTheParent()
    {
        var requests = new List<HttpListenerRequest>();
        var path = Path.GetTempFileName();
        Action<HttpListenerContext> handle = c =>
        {
            if (c.Request.Url.AbsolutePath == "/second")
            {
                Send(c, 0);
                return;
            }
            c.Response.StatusCode = 403;
            c.Response.Close();
        };
        // /first always answers 403, so only the address supplied through the parent can deliver
        // the file.
        using (Serve(handle, requests, out var prefix))
            DownloadWithParent(prefix + "second", "-Url", prefix + "first", "-SavePath", path);

        Assert.Equal(Payload, File.ReadAllBytes(path));
        Assert.Equal(new[] { "/first", "/second" }, requests.Select(r => r.Url.AbsolutePath));
    }

    [Fact]
    public void ProgressReachesTheParent()
    {
        var requests = new List<HttpListenerRequest>();
        var path = Path.GetTempFileName();
        List<string> progress;
        using (Serve(c => Send(c, 0, 10), requests, out var prefix))
            progress = DownloadWithParent(null, "-Url", prefix + "file", "-SavePath", path, "-IsProcessSynchEnabled", "true");

        // Each progress message ends with the total length, 300000, because the server announces
        // the full length.
        Assert.NotEmpty(progress);
        Assert.All(progress, p => Assert.EndsWith("," + Payload.Length, p));
    }

    [Fact]
    public void SendingToAProcessThatDoesNotListenFails()
    {
        // Sends to this process's own id, for which nothing listens; the connection times out
        // after three seconds and the method returns false.
        Assert.False(ProcessPipeMessageHelper.SendPipeMessage(Process.GetCurrentProcess().Id, new ProcessPipeMessageArgs("x", true) { CmdName = "SyncDownProgress" }, out _));
    }
}
