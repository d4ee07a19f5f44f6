/*
 * Holds the downloader's run settings as static properties. Initialize fills them from the command
 * line: it finds each -Name by reflection among the non-public static properties, ignoring case,
 * and converts the argument after it to that property's type. Settings left out keep their
 * defaults: FaultTolerance is 5, the others are false, zero or null.
 */
using System;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace HTTPDownloader
{
    /// <summary>
    /// The settings given on the command line as -Name value pairs.
    /// </summary>
    internal static class RunSettingsEntity
    {
        #region 运行参数
        internal static string Url { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }
        internal static string SavePath { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }
        internal static string Accept { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }
        internal static string UserAgent { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }
        internal static string Referer { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }
        /// <summary>
        /// Default when -FaultTolerance is not given; a test passes 2 and then expects exactly two
        /// requests for a 404 answer.
        /// </summary>
        internal static int FaultTolerance { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; } = 5;
        internal static bool IsRealTimeStream { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }
        internal static int ParentProcessId { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }
        internal static bool IsProcessSynchEnabled { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }
        #endregion

        /// <summary>
        /// Sets each named setting, in order; throws on an unknown name, a name without a value or a
        /// value that does not parse, leaving the settings before it set.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void Initialize(string[] args)
        {
            // Steps by two because args[i] is a name and args[i + 1] is its value; with an odd
            // count the last name has no value and throws below.
            for (int i = 0; i < args.Length; i += 2)
            {
                // Substring(1) drops the dash, and IgnoreCase lets "-savepath" find SavePath; an
                // argument without a leading dash gives null and throws.
                PropertyInfo setting = args[i].StartsWith("-") ? typeof(RunSettingsEntity).GetProperty(args[i].Substring(1),
                    BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.IgnoreCase) : null;
                if (setting == null || i + 1 >= args.Length)
                    throw new ArgumentException(args[i]);
                // ChangeType parses by the property's type, so "2" becomes the int 2 and "true"
                // the bool true, while "abc" for an int throws.
                setting.SetValue(null, Convert.ChangeType(args[i + 1], setting.PropertyType));
            }
        }
    }
}
