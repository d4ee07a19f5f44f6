/*
 * Base progress event data holding a percentage and an arbitrary user state object. The
 * constructor sets both, and both are kept in settable properties; the download progress event
 * derives from this class.
 */
using System.Runtime.CompilerServices;

namespace System.Net
{
    internal class H2ProgressChangedEventArgs : EventArgs
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal H2ProgressChangedEventArgs(int progressPercentage, object userState)
        {
            ProgressPercentage = progressPercentage;
            UserState = userState;
        }
        internal int ProgressPercentage { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }
        internal object UserState { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }
    }
}
