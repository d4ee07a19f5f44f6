using System;
using System.IO;
using System.Runtime.CompilerServices;

/// <summary>
/// Process-wide values set in the static constructor. Each step has its own try block, so one
/// failure leaves the other values set.
/// </summary>
static class RuntimeState
{
    private static string _currentDirectory;
    private static Random _randomGenerator;
    private static DateTime _randomDate;
    private static bool _debugLog;

    static RuntimeState()
    {

        try
        {
            SetRandomSource(new Random());
        }
        catch { }

        try
        {
            SetStartTime(DateTime.Now);
        }
        catch { }

        try
        {
            var tempCurrentDir = BuildDataDirectory();
            // The directory is filled in only when it is still unset, then resolved to an absolute
            // path.
            if (string.IsNullOrEmpty(GetDataDirectory()))
                SetDataDirectory(tempCurrentDir);

            SetDataDirectory(new DirectoryInfo(GetDataDirectory()).FullName);
        }
        catch { }
    }

    internal static string GetDataDirectory()
    {
        return _currentDirectory;
    }

    internal static void SetDataDirectory(string value)
    {
        _currentDirectory = value;
    }

    internal static string BuildDataDirectory()
    {
        return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), StringTable.io(-1434922417));
    }

    internal static Random GetRandomSource()
    {
        return _randomGenerator;
    }

    private static void SetRandomSource(Random value)
    {
        _randomGenerator = value;
    }

    internal static DateTime GetStartTime()
    {
        return _randomDate;
    }

    private static void SetStartTime(DateTime value)
    {
        _randomDate = value;
    }

    /// <summary>
    /// Stays false until SetReady(true) is called.
    /// </summary>
    internal static bool IsInitialized()
    {
        return _debugLog;
    }

    internal static void SetReady(bool value)
    {
        _debugLog = value;
    }
}
