/*
 * Static helpers for the installer process. They build random alphanumeric strings, pick the TLS
 * protocols for ServicePointManager, test for the Administrator role, and convert paths to short
 * form through kernel32's GetShortPathName. The methods do not depend on each other, and the only
 * shared state is one Random instance. Failures are swallowed, and the methods return null or fall
 * back to the input.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;

using System.Net;
using System.Runtime.InteropServices;
using System.Security.Principal;

internal static class EnvironmentHelper
{
    [DllImport("kernel32.dll", CharSet = CharSet.Auto)]
    static extern int GetShortPathName([MarshalAs(UnmanagedType.LPTStr)]string path,
   [MarshalAs(UnmanagedType.LPTStr)]StringBuilder shortPath, int shortPathLength);

    /// <summary>
    /// A single shared instance avoids the repeated sequences that new Random objects created in
    /// quick succession can produce.
    /// </summary>
    private static System.Random random = new System.Random();
    internal static string GenerateRandomString(int length)
    {
        string result = null;

        try
        {
            List<char> charArray = new List<char>();

            // The pool has 62 characters: '0'-'9' (48-57), then 'a'-'z' (97-122), then 'A'-'Z'
            // (65-90).
            for (int i = 0; i < 10; i++)
                charArray.Add((char)(48 + i));

            for (int i = 0; i < 26; i++)
                charArray.Add((char)(97 + i));

            for (int i = 0; i < 26; i++)
                charArray.Add((char)(65 + i));

            StringBuilder builder = new StringBuilder();

            // Next's upper bound is exclusive, so the indexes run from 0 to 61. A length of 0 or
            // less gives an empty string.
            for (int i = 0; i < length; i++)
                builder.Append(charArray[random.Next(0, charArray.Count)]);

            result = builder.ToString();
        }
        catch { }

        return result;
    }

    internal static void EnableSecureProtocols()
    {
        var protocols = new List<string>();
        // Collects the SecurityProtocolType member names the running framework knows, so the
        // branch below depends on which names are present.
        foreach (var protocol in System.Enum.GetValues(typeof(SecurityProtocolType)))
            protocols.Add(protocol.ToString());

        if (protocols.Contains(StringTable.io(-1434923711)) && protocols.Contains(StringTable.io(-1434923701)) && protocols.Contains(StringTable.io(-1434923681)))
        {
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
        }
        else if (protocols.Contains(StringTable.io(-1434923711)))
        {
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls;
        }
        else if (protocols.Contains(StringTable.io(-1434923677)))
        {
            // Only overwrites the setting when its current name differs from the same looked-up
            // name tested above.
            if (ServicePointManager.SecurityProtocol.ToString() != StringTable.io(-1434923677))
                ServicePointManager.SecurityProtocol = SecurityProtocolType.SystemDefault;
        }
    }

    internal static bool IsAdministrator()
    {
        var identity = WindowsIdentity.GetCurrent();
        var principal = new WindowsPrincipal(identity);

        // This tests the current token. Under UAC, an administrator running without elevation gets
        // false.
        return principal.IsInRole(WindowsBuiltInRole.Administrator);
    }

    internal static string GetShortPath(string longpath)
    {
        string path = null;

        try
        {
            int length = 0;
            // With a null buffer and a size of 0, the call returns the needed buffer size
            // including the terminator; 0 means failure.
            length = GetShortPathName(longpath, null, 0);
            if (length == 0) path = longpath;

            StringBuilder sb = new StringBuilder(length);
            length = GetShortPathName(longpath, sb, length);
            if (length == 0) path = longpath;

            path = sb.ToString();
        }
        catch { }

        // If the API fails or throws, the original long path is returned.
        if (string.IsNullOrEmpty(path))
            path = longpath;
        return path;
    }
}
