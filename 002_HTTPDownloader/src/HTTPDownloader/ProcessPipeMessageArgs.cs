using System.Runtime.CompilerServices;

namespace HTTPDownloader
{
    /// <summary>
    /// A message between this process and its parent: a command, its data, and whether the sender
    /// waits for an answer.
    /// </summary>
    internal class ProcessPipeMessageArgs
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal ProcessPipeMessageArgs(string data, bool isNeedReply)
        {
            Data = data;
            IsNeedReply = isNeedReply;
        }
        internal string CmdName { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }
        internal string Data { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }
        internal bool IsNeedReply { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }
    }
}
