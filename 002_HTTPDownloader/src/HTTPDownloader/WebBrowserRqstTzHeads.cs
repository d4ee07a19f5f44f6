using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace HTTPDownloader
{
    /// <summary>
    /// 封装的请求报文定义类
    /// </summary>
    internal class WebBrowserRqstTzHeads
    {
        /// <summary>
        /// 生成请求报文时，指定的软件版本
        /// </summary>
        internal string AppVer { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }
        /// <summary>
        /// 资源类型
        /// </summary>
        internal string Accept { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }
        /// <summary>
        /// 编码/区域
        /// </summary>
        internal string AcceptLanguage { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }
        /// <summary>
        /// 网络请求代理
        /// </summary>
        internal string UserAgent { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }
        /// <summary>
        /// 编码压缩
        /// </summary>
        internal string AcceptEncoding { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }
        /// <summary>
        /// 其它报文信息
        /// </summary>
        internal Dictionary<string, string> OtherHeads { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }
        /// <summary>
        /// 扩展定义内容类型
        /// </summary>
        internal Dictionary<string, string> AcceptTypes { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }
    }
}
