using System;
using System.Diagnostics;
using System.IO;
using System.IO.Pipes;
using System.Runtime.CompilerServices;
using System.Threading;

namespace HTTPDownloader
{
    /// <summary>
    /// Messages between two processes over named pipes. Each process listens for one peer on a pipe
    /// named from its own id and the peer's; a message goes over one connection, with its answer
    /// when one is awaited.
    /// </summary>
    internal static class ProcessPipeMessageHelper
    {
        internal static bool IsEnabled { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; } = true;

        [MethodImpl(MethodImplOptions.NoInlining)]
        static string PipeName(int listenerId, int senderId)
        {
            return "HTTPDownloader." + listenerId + "." + senderId;
        }

        /// <summary>
        /// Listens on a background thread for messages from process processId and answers each with
        /// what func returns.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void AddMessageDispatchFunc(int processId, Func<ProcessPipeMessageArgs, string> func)
        {
            string name = PipeName(Process.GetCurrentProcess().Id, processId);
            Thread listener = new Thread(() =>
            {
                while (true)
                {
                    try
                    {
                        using (NamedPipeServerStream pipe = new NamedPipeServerStream(name, PipeDirection.InOut, NamedPipeServerStream.MaxAllowedServerInstances))
                        {
                            pipe.WaitForConnection();
                            BinaryReader reader = new BinaryReader(pipe);
                            ProcessPipeMessageArgs msg = new ProcessPipeMessageArgs(null, false);
                            msg.CmdName = reader.ReadString();
                            msg.Data = reader.ReadString();
                            msg.IsNeedReply = reader.ReadBoolean();
                            string reply = func(msg);
                            if (msg.IsNeedReply)
                                new BinaryWriter(pipe).Write(reply ?? "");
                        }
                    }
                    catch { }
                }
            });
            listener.IsBackground = true;
            listener.Start();
        }

        /// <summary>
        /// Returns false when process processId does not answer within a few seconds.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static bool SendPipeMessage(int processId, ProcessPipeMessageArgs msg, out string rstInfo)
        {
            rstInfo = null;
            try
            {
                using (NamedPipeClientStream pipe = new NamedPipeClientStream(".", PipeName(processId, Process.GetCurrentProcess().Id), PipeDirection.InOut))
                {
                    pipe.Connect(3000);
                    BinaryWriter writer = new BinaryWriter(pipe);
                    writer.Write(msg.CmdName ?? "");
                    writer.Write(msg.Data ?? "");
                    writer.Write(msg.IsNeedReply);
                    writer.Flush();
                    if (msg.IsNeedReply)
                        rstInfo = new BinaryReader(pipe).ReadString();
                }
                return true;
            }
            catch
            {
                return false;
            }
        }
    }
}
