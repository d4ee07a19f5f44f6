/*
 * Holds process-wide values that the static constructor sets once: a Random, the start time, and a
 * data directory under LocalApplicationData named by a StringTable entry. Each step runs in its
 * own try, so one failure leaves the others set. The ready flag stays false until a caller sets
 * it, and the accessors are plain unlocked get and set calls.
 */
using System;
using System.IO;
using System.Runtime.CompilerServices;

static class RuntimeState
{
    private static string _dataDirectory;
    private static Random _randomSource;
    private static DateTime _startTime;
    private static bool _ready;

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
            var dataDirectory = BuildDataDirectory();
            // The built path is used only when no directory is set yet.
            if (string.IsNullOrEmpty(GetDataDirectory()))
                SetDataDirectory(dataDirectory);

            // FullName turns the path into an absolute one without creating the directory. A null
            // path throws here, the exception is caught, and the value stays null.
            SetDataDirectory(new DirectoryInfo(GetDataDirectory()).FullName);
        }
        catch { }
    }

    internal static string GetDataDirectory()
    {
        return _dataDirectory;
    }

    internal static void SetDataDirectory(string value)
    {
        _dataDirectory = value;
    }

    internal static string BuildDataDirectory()
    {
        return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), StringTable.io(-1434922417));
    }

    internal static Random GetRandomSource()
    {
        return _randomSource;
    }

    private static void SetRandomSource(Random value)
    {
        _randomSource = value;
    }

    internal static DateTime GetStartTime()
    {
        return _startTime;
    }

    private static void SetStartTime(DateTime value)
    {
        _startTime = value;
    }

    internal static bool IsReady()
    {
        return _ready;
    }

    internal static void SetReady(bool value)
    {
        _ready = value;
    }
}
