/*
 * Declares the callback type for WebDownSmyCustom's DownloadProgressChanged event.
 */
namespace System.Net
{
    internal delegate void H2DownloadProgressChangedEventHandler(object sender, H2DownloadProgressChangedEventArgs e);
}
