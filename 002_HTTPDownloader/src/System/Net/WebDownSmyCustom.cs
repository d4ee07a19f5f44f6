using System.IO;
using System.Runtime.CompilerServices;

namespace System.Net
{
    /// <summary>
    /// Downloads a file over HTTP, resuming from the bytes already on disk when asked to.
    /// </summary>
    internal class WebDownSmyCustom
    {
        /// <summary>
        /// Sent with every request.
        /// </summary>
        internal WebHeaderCollection Headers { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; } = new WebHeaderCollection();
        /// <summary>
        /// When true each chunk is flushed to the file as it arrives.
        /// </summary>
        internal bool IsRealTimeStream { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }
        internal event H2DownloadProgressChangedEventHandler DownloadProgressChanged;

        /// <summary>
        /// Throws the WebException of an error answer, and an IOException when the body ends before
        /// its announced length; what was received stays on disk for the next try.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal void DownloadFile(string url, string path, bool resume)
        {
            long received = resume && File.Exists(path) ? new FileInfo(path).Length : 0L;
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
            request.Headers.Add(Headers);
            if (received > 0)
                request.AddRange(received);
            using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
            {
                if (response.StatusCode != HttpStatusCode.PartialContent)
                    received = 0L;
                long total = response.ContentLength < 0 ? -1L : response.ContentLength + received;
                using (Stream input = response.GetResponseStream())
                using (FileStream output = new FileStream(path, received > 0 ? FileMode.Append : FileMode.Create, FileAccess.Write))
                {
                    byte[] buffer = new byte[64 * 1024];
                    int read;
                    while ((read = input.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        output.Write(buffer, 0, read);
                        if (IsRealTimeStream)
                            output.Flush();
                        received += read;
                        DownloadProgressChanged?.Invoke(this, new H2DownloadProgressChangedEventArgs(total > 0 ? (int)(received * 100 / total) : 0, null, received, total));
                    }
                }
                if (total >= 0 && received < total)
                    throw new IOException(received + "/" + total);
            }
        }
    }
}
