/*
 * Carries download progress: the percentage and user state from the base class, plus the bytes
 * received so far and the total expected. Program prints these and forwards them to the parent
 * process.
 */
using System.Runtime.CompilerServices;

namespace System.Net
{
    internal class H2DownloadProgressChangedEventArgs : H2ProgressChangedEventArgs
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal H2DownloadProgressChangedEventArgs(int progressPercentage, object userState, long bytesReceived, long totalBytesToReceive)
            : base(progressPercentage, userState)
        {
            BytesReceived = bytesReceived;
            TotalBytesToReceive = totalBytesToReceive;
        }
        internal long BytesReceived { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }
        internal long TotalBytesToReceive { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }
    }
}
