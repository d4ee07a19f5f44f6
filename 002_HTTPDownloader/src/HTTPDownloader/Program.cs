/*
 * Downloads one URL to a local file from the command line, retrying failed attempts and reporting
 * progress to the console and, optionally, to a parent process over a pipe. Main reads the
 * settings, pins the process to a subset of processors, installs the certificate check and the
 * pipe dispatcher, then runs a retry loop around WebDownSmyCustom.DownloadFile. The progress
 * handler stores the latest event in _LastProgress, and a background thread forwards it to the
 * parent every half second. When an attempt fails with 403, Main asks the parent for a new URL and
 * waits for ProcessPipeDispatcher to replace RunSettingsEntity.Url and clear DownUrlUpdateStatus.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Threading;
using System.Security;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Diagnostics;
using System.Runtime.CompilerServices;

namespace HTTPDownloader
{
    class Program
    {
        #region 声明变量
        /// <summary>
        /// Handshake flag for the URL refresh: 0 means no request is pending and 1 means Main has
        /// asked the parent and is waiting. ProcessPipeDispatcher sets it back to 0 when the new
        /// URL arrives, and growth of the saved file also resets it.
        /// </summary>
        static int DownUrlUpdateStatus = 0;
        /// <summary>
        /// Capped at 3 while the file does not grow, and reset to 0 whenever the saved file's
        /// length changes after a failure.
        /// </summary>
        static int UpdateDownUrlCount = 0;      //发送更新下载URL的次数
        /// <summary>
        /// Set just before the retry loop; the progress handler divides the bytes received by the
        /// time since this moment to get the speed.
        /// </summary>
        static DateTime _StartTime = DateTime.MinValue;
        /// <summary>
        /// Starts at MinValue, so the first progress event always prints.
        /// </summary>
        static DateTime _LastNoticeTime = DateTime.MinValue;
        /// <summary>
        /// Compared by reference in BackgroundSyncPipeProgress, so each new event object is sent
        /// only once.
        /// </summary>
        static H2DownloadProgressChangedEventArgs _LastProgress = null;     //最新的下载进度，由同步线程发给父进程
        #endregion

        /// <summary>
        /// Each setup step has its own try/catch, so a failure there is printed and the run
        /// continues. The outer catch prints anything else, and the inner empty catches stop a
        /// failing print from escaping.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        static void Main(string[] args)
        {
            try
            {
                #region 初始化运行参数
                try
                {
                    // If Initialize throws, the message is printed and Main goes on with whatever
                    // settings were set. An empty Url or SavePath then ends in one of the messages
                    // at the bottom.
                    RunSettingsEntity.Initialize(args);
                }
                catch (Exception ex)
                {
                    try
                    {
                        PrintMsgHelper.WriteLine(string.Format("$66", ex.Message));
                    }
                    catch { }
                }
                #endregion
                #region 设置进程可使用的CPU核心
                try
                {
                    Process Proc = Process.GetCurrentProcess();
                    if (Proc != null)
                    {
                        // Each mask sets the lowest N bits, so the process runs on the first N
                        // logical processors, about three quarters of the count. For example, with
                        // 8 processors mask 0x3F allows processors 0 to 5. With fewer than 4
                        // processors the affinity is left unchanged.
                        int PCount = Environment.ProcessorCount;
                        if (PCount >= 32)
                        {
                            Proc.ProcessorAffinity = (IntPtr)0x00FFFFFF; //24核
                        }
                        else if (PCount >= 28)
                        {
                            Proc.ProcessorAffinity = (IntPtr)0x001FFFFF; //21核
                        }
                        else if (PCount >= 24)
                        {
                            Proc.ProcessorAffinity = (IntPtr)0x0003FFFF; //18核
                        }
                        else if (PCount >= 16)
                        {
                            Proc.ProcessorAffinity = (IntPtr)0x00000FFF; //12核
                        }
                        else if (PCount >= 12)
                        {
                            Proc.ProcessorAffinity = (IntPtr)0x000001FF; //9核
                        }
                        else if (PCount >= 8)
                        {
                            Proc.ProcessorAffinity = (IntPtr)0x0000003F; //6核
                        }
                        else if (PCount >= 4)
                        {
                            Proc.ProcessorAffinity = (IntPtr)0x00000007; //3核
                        }
                    }
                }
                catch (Exception ex)
                {
                    PrintMsgHelper.WriteLine(string.Format("$86", ex.Message));
                }
                #endregion
                // Registered on the process-wide ServicePointManager before any request, so every
                // connection made through it is checked by RemoteCertificateValidate.
                ServicePointManager.ServerCertificateValidationCallback += RemoteCertificateValidate;

                #region 设置同父进程通讯

                try
                {
                    // The dispatcher is registered only when a parent id was given and pipe
                    // messaging is enabled. It is what lets the parent push a new URL during the
                    // retry loop.
                    if (RunSettingsEntity.ParentProcessId > 0 && ProcessPipeMessageHelper.IsEnabled)
                    {
                        ProcessPipeMessageHelper.AddMessageDispatchFunc(RunSettingsEntity.ParentProcessId, ProcessPipeDispatcher);
                    }
                }
                catch (Exception ex)
                {
                    try
                    {
                        PrintMsgHelper.WriteLine(string.Format("$66", ex.Message));
                    }
                    catch { }
                }
                #endregion
                #region 显示初始化信息
                try
                {
                    Version ver = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;
                    PrintMsgHelper.WriteLine(string.Format("$116", ver.Major, ver.Minor));
                    PrintMsgHelper.WriteLine("$154");
                }
                catch (Exception ex)
                {
                    try
                    {
                        PrintMsgHelper.WriteLine(string.Format("$66", ex.Message));
                    }
                    catch { }
                }
                #endregion
                PrintMsgHelper.WriteLine("");
                #region 启动同进度通讯管道

                // The sync thread is a background thread, so it ends with the process instead of
                // keeping it alive after Main returns.
                if (RunSettingsEntity.IsProcessSynchEnabled)
                {
                    if (_DelegateBackgroundSyncPipeProgress == null)
                        _DelegateBackgroundSyncPipeProgress = new ThreadStart(BackgroundSyncPipeProgress);

                    Thread ts1 = new Thread(_DelegateBackgroundSyncPipeProgress);
                    ts1.IsBackground = true;
                    ts1.Start();
                }
                #endregion
                if (!string.IsNullOrEmpty(RunSettingsEntity.Url))
                {
                    if (!string.IsNullOrEmpty(RunSettingsEntity.SavePath))
                    {
                        _StartTime = DateTime.Now;
                        WebDownSmyCustom lsWdsc = new WebDownSmyCustom();
                        lsWdsc.IsRealTimeStream = RunSettingsEntity.IsRealTimeStream;
                        // Each optional header value from the settings is added only when it is
                        // non-empty.
                        if (!string.IsNullOrEmpty(RunSettingsEntity.Accept))
                        {
                            lsWdsc.Headers.Add("172", RunSettingsEntity.Accept);
                        }
                        if (!string.IsNullOrEmpty(RunSettingsEntity.UserAgent))
                        {
                            lsWdsc.Headers.Add("186", RunSettingsEntity.UserAgent);
                        }
                        if (!string.IsNullOrEmpty(RunSettingsEntity.Referer))
                        {
                            lsWdsc.Headers.Add("210", RunSettingsEntity.Referer);
                        }
                        // Subscribed once before the first attempt, so the same handler reports
                        // progress for every retry.
                        lsWdsc.DownloadProgressChanged += new H2DownloadProgressChangedEventHandler(lsWdsc_DownloadProgressChanged);
                        // local holds the saved file's length from before an attempt. n counts
                        // failed attempts, and the loop stops when it reaches FaultTolerance.
                        long local = 0L;
                        int n = 0;
                        while (n < RunSettingsEntity.FaultTolerance)
                        {
                            #region 纪录已下载数量
                            try
                            {
                                // The length is read only while local is 0 or less. A missing file
                                // throws, the exception is ignored, and local stays 0.
                                if (local <= 0)
                                {
                                    FileInfo fi = new FileInfo(RunSettingsEntity.SavePath);
                                    local = fi.Length;
                                }
                            }
                            catch { }
                            #endregion
                            try
                            {
                                // The third argument is false on the first attempt and true on
                                // every later one. A call that returns without throwing leaves the
                                // loop.
                                lsWdsc.DownloadFile(RunSettingsEntity.Url, RunSettingsEntity.SavePath, n > 0);
                                break;
                            }
                            catch (Exception ex)
                            {
                                #region 如果已下载数量发生变化，则重新复加错误容忍次数
                                try
                                {
                                    FileInfo fi = new FileInfo(RunSettingsEntity.SavePath);
                                    // If the file's length changed during the failed attempt, the
                                    // retry budget and the 403 refresh state start over. So with
                                    // FaultTolerance 5, a download that keeps making progress can
                                    // fail any number of times.
                                    if (fi.Length > 0 && local != fi.Length)
                                    {
                                        n = 0;
                                        local = fi.Length;
                                        DownUrlUpdateStatus = 0;
                                        UpdateDownUrlCount = 0;
                                    }
                                }
                                catch { }
                                #endregion
                                PrintMsgHelper.WriteLine(string.Format("$66", ex.Message));
                                #region 向父进程发送请求更新URL的命令
                                // The refresh is tried only for a WebException whose message
                                // contains 403, with no request pending, a parent id set, and
                                // fewer than 3 refreshes since the last file growth.
                                try
                                {
                                    //如果检测403则尝试更新下载URL
                                    if (ex is WebException && ex.Message.IndexOf("403") >= 0 && DownUrlUpdateStatus == 0 && RunSettingsEntity.ParentProcessId > 0 && UpdateDownUrlCount < 3)
                                    {
                                        ProcessPipeMessageArgs msg = new ProcessPipeMessageArgs(null, true);
                                        msg.CmdName = "UpdateDownUrlFromListenUrl";
                                        string RstInfo = null;
                                        // If the send returns false, or throws and the exception
                                        // is swallowed, the code falls through to the normal
                                        // back-off sleep.
                                        bool boRst = ProcessPipeMessageHelper.SendPipeMessage(RunSettingsEntity.ParentProcessId, msg, out RstInfo);
                                        if (boRst)
                                        {
                                            DownUrlUpdateStatus = 1;
                                            UpdateDownUrlCount++;
                                            // Polls every 10 ms for up to 3000 rounds, about 30
                                            // seconds, until ProcessPipeDispatcher clears the
                                            // flag. On timeout the flag stays 1, so later 403s
                                            // skip this branch until the file grows.
                                            for (int m = 0; m < 300 * 10; m++)
                                            {
                                                if (DownUrlUpdateStatus != 1)
                                                {
                                                    break;
                                                }
                                                Thread.Sleep(10);
                                            }
                                            // This attempt still counts toward FaultTolerance, but
                                            // the back-off sleep is skipped, so the refreshed URL
                                            // is tried at once.
                                            n++;
                                            continue;
                                        }
                                    }
                                }
                                catch { }
                                #endregion
                            }
                            // Linear back-off: the first failure sleeps 1 s, the next 2 s, then 3
                            // s. With FaultTolerance 3 the sleeps total 6 s, including one after
                            // the last failure.
                            Thread.Sleep((n + 1) * 1000);
                            n++;
                        }
                    }
                    else
                    {
                        PrintMsgHelper.WriteLine("$344");
                    }
                }
                else
                {
                    PrintMsgHelper.WriteLine("$414");
                }
                {
                    bool boPauseApp = false;
                    if (boPauseApp)
                    {
                        Console.Write("$490");
                        Console.ReadKey();
                    }
                    else
                    {
                        PrintMsgHelper.WriteLine("$542");
                    }
                }
            }
            catch (Exception ex)
            {
                try
                {
                    PrintMsgHelper.WriteLine(string.Format("$66", ex.Message));
                }
                catch { }
            }
        }

        #region 文件下载过程事件处理
        /// <summary>
        /// Always records the event for the sync thread, but prints at most once per second; a
        /// percentage of 100 or more always prints. Speed is the total bytes received over the time
        /// since _StartTime, so 5,242,880 bytes after 10 s gives 512.0 KB/s. A zero elapsed time
        /// prints 0.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        static void lsWdsc_DownloadProgressChanged(object sender, H2DownloadProgressChangedEventArgs e)
        {
            _LastProgress = e;
            DateTime now = DateTime.Now;
            if (e.ProgressPercentage >= 100 || (now - _LastNoticeTime).TotalSeconds >= 1)
            {
                _LastNoticeTime = now;
                double seconds = (now - _StartTime).TotalSeconds;
                PrintMsgHelper.WriteLine(string.Format("{0}% {1}/{2} {3:0.0} KB/s", e.ProgressPercentage, e.BytesReceived, e.TotalBytesToReceive, seconds > 0 ? e.BytesReceived / 1024.0 / seconds : 0));
            }
        }
        #endregion

        #region 管道消息处理及转发函数
        /// <summary>
        /// Handles messages from the parent, and only UpdateDownUrl acts. It replaces the URL that
        /// the next DownloadFile attempt reads and releases the 403 wait loop in Main. Every
        /// command gets null as its reply.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        static string ProcessPipeDispatcher(ProcessPipeMessageArgs msgArgs)
        {
            if (msgArgs.CmdName == "UpdateDownUrl")
            {
                RunSettingsEntity.Url = msgArgs.Data;
                DownUrlUpdateStatus = 0;
            }
            return null;
        }
        #endregion
        #region 同步SSL证书校验
        /// <summary>
        /// Accepts a server certificate only when the SSL policy check reports no errors.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        static bool RemoteCertificateValidate(object sender, X509Certificate cert, X509Chain chain, System.Net.Security.SslPolicyErrors error)
        {
            return error == System.Net.Security.SslPolicyErrors.None;
        }
        #endregion 同步SSL证书校验

        #region 线程处理相关
        static ThreadStart _DelegateBackgroundSyncPipeProgress = null;
        /// <summary>
        /// Runs for the life of the process, checking _LastProgress every 500 ms and sending it to
        /// the parent as percentage,received,total text, for example "50,1048576,2097152". Because
        /// of the reference check, several events in one interval send only the newest, and an
        /// unchanged event is not sent again.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        static void BackgroundSyncPipeProgress()
        {
            H2DownloadProgressChangedEventArgs sent = null;
            while (true)
            {
                H2DownloadProgressChangedEventArgs progress = _LastProgress;
                if (progress != null && progress != sent)
                {
                    ProcessPipeMessageArgs msg = new ProcessPipeMessageArgs(string.Format("{0},{1},{2}", progress.ProgressPercentage, progress.BytesReceived, progress.TotalBytesToReceive), false);
                    msg.CmdName = "SyncDownProgress";
                    string RstInfo = null;
                    ProcessPipeMessageHelper.SendPipeMessage(RunSettingsEntity.ParentProcessId, msg, out RstInfo);
                    sent = progress;
                }
                Thread.Sleep(500);
            }
        }
        #endregion

    }
    /// <summary>
    /// Wraps Console.WriteLine so that Program's messages go through one method.
    /// </summary>
    internal static class PrintMsgHelper
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void WriteLine(string value)
        {
            Console.WriteLine(value);
        }
    }
    /// <summary>
    /// The static constructor fills _ListWebBrowserAgents with a fixed list of request header sets.
    /// The first set keeps its extra entry in AcceptTypes rather than OtherHeads, and the last set
    /// has neither dictionary.
    /// </summary>
    internal static class ClientAgentInfosManager
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        static ClientAgentInfosManager()
        {
            _ListWebBrowserAgents = new List<WebBrowserRqstTzHeads>();
            _ListWebBrowserAgents.Add(new WebBrowserRqstTzHeads()
            {
                AppVer = "$762",
                Accept = "$780",
                AcceptLanguage = "$858",
                UserAgent = "$872",
                AcceptEncoding = "$1012",
                AcceptTypes = new Dictionary<string, string>()
                {
                    {"", "$780"}
                }
            });
            _ListWebBrowserAgents.Add(new WebBrowserRqstTzHeads()
            {
                AppVer = "$1042",
                Accept = "$1066",
                AcceptLanguage = "$1218",
                UserAgent = "$1250",
                AcceptEncoding = "$1510",
                OtherHeads = new Dictionary<string, string>()
                {
                    {"$1552", "$1606"}
                }
            });
            _ListWebBrowserAgents.Add(new WebBrowserRqstTzHeads()
            {
                AppVer = "$1612",
                Accept = "$1640",
                AcceptLanguage = "$1770",
                UserAgent = "$1844",
                AcceptEncoding = "$1992",
                OtherHeads = new Dictionary<string, string>()
                {
                    {"$1552", "$1606"}
                }
            });
            _ListWebBrowserAgents.Add(new WebBrowserRqstTzHeads()
            {
                AppVer = "$2030",
                Accept = "$2056",
                AcceptLanguage = "$1218",
                UserAgent = "$2230",
                AcceptEncoding = "$1012",
                OtherHeads = new Dictionary<string, string>()
                {
                    {"$1552", "$1606"}
                }
            });
            _ListWebBrowserAgents.Add(new WebBrowserRqstTzHeads()
            {
                AppVer = "$2450",
                Accept = "$1066",
                AcceptLanguage = "$1218",
                UserAgent = "$2472",
                AcceptEncoding = "$1510",
                OtherHeads = new Dictionary<string, string>()
                {
                    {"$1552", "$1606"}
                }
            });
            _ListWebBrowserAgents.Add(new WebBrowserRqstTzHeads()
            {
                AppVer = "$2692",
                Accept = "$1066",
                AcceptLanguage = "$1218",
                UserAgent = "$2730",
                AcceptEncoding = "$1510",
                OtherHeads = new Dictionary<string, string>()
                {
                    {"$1552", "$1606"}
                }
            });
            _ListWebBrowserAgents.Add(new WebBrowserRqstTzHeads()
            {
                AppVer = "$2988",
                Accept = "$1066",
                AcceptLanguage = "$858",
                UserAgent = "$3014",
                AcceptEncoding = "$1012",
                OtherHeads = new Dictionary<string, string>()
                {
                    {"$1552", "$1606"}
                }
            });
            _ListWebBrowserAgents.Add(new WebBrowserRqstTzHeads()
            {
                AppVer = "$3272",
                Accept = "$1066",
                AcceptLanguage = "$1218",
                UserAgent = "$3300",
                AcceptEncoding = "$1510",
                OtherHeads = new Dictionary<string, string>()
                {
                    {"$1552", "$1606"}
                }
            });
            _ListWebBrowserAgents.Add(new WebBrowserRqstTzHeads()
            {
                AppVer = "$3544",
                Accept = "$1066",
                AcceptLanguage = "$1218",
                UserAgent = "$3574",
                AcceptEncoding = "$1012",
                OtherHeads = new Dictionary<string, string>()
                {
                    {"$1552", "$1606"}
                }
            });
            _ListWebBrowserAgents.Add(new WebBrowserRqstTzHeads()
            {
                AppVer = "$3836",
                Accept = "$1066",
                AcceptLanguage = "$1218",
                UserAgent = "$3860",
                AcceptEncoding = "$1510",
                OtherHeads = new Dictionary<string, string>()
                {
                    {"$1552", "$1606"}
                }
            });
            _ListWebBrowserAgents.Add(new WebBrowserRqstTzHeads()
            {
                AppVer = "$4100",
                Accept = "$1066",
                AcceptLanguage = "$1218",
                UserAgent = "$4130",
                AcceptEncoding = "$1510",
                OtherHeads = new Dictionary<string, string>()
                {
                    {"$1552", "$1606"}
                }
            });
            _ListWebBrowserAgents.Add(new WebBrowserRqstTzHeads()
            {
                AppVer = "$4438",
                Accept = "$4474",
                AcceptLanguage = "$858",
                UserAgent = "$4706",
                AcceptEncoding = "$1012"
            });
        }
        static List<WebBrowserRqstTzHeads> _ListWebBrowserAgents;
    }
}
