/*
 * Compares dotted version strings numerically, part by part, and pads the shorter one with zeros.
 * It returns -1, 0 or 1, or int.MinValue when either string is null or empty.
 */
using System;

internal static class VersionComparer
{
    /// <summary>
    /// 版本比较
    /// </summary>
    /// <param name="version1"></param>
    /// <param name="version2"></param>
    /// <returns>-1 小于 ,0 相等,1 大于</returns>
    internal static int CompareVersions(string version1, string version2)
    {
        // Stays int.MinValue when either input is null or empty.
        var result = int.MinValue;

        if (!string.IsNullOrEmpty(version1) && !string.IsNullOrEmpty(version2))
        {
            var versionArray1 = version1.Split('.');
            var versionArray2 = version2.Split('.');

            if (versionArray1 != null && versionArray1.Length > 0 && versionArray2 != null && versionArray2.Length > 0)
            {

                // This is the length of the longer version, and the unfilled slots of the shorter
                // array stay 0, so "1.2" equals "1.2.0".
                var len = versionArray1.Length > versionArray2.Length ? versionArray1.Length : versionArray2.Length;

                var arr1 = new int[len];
                var arr2 = new int[len];

                for (var i = 0; i < versionArray1.Length; i++)
                {
                    var v1 = 0;
                    // A non-numeric part fails TryParse and counts as 0, so "1.x" compares like
                    // "1.0".
                    int.TryParse(versionArray1[i], out v1);
                    arr1[i] = v1;
                }

                for (var j = 0; j < versionArray2.Length; j++)
                {
                    var v2 = 0;
                    int.TryParse(versionArray2[j], out v2);
                    arr2[j] = v2;
                }

                result = 0;

                // The first differing part decides: "1.10" against "1.9" compares 10 with 9 and
                // returns 1.
                for (var i = 0; i < len; i++)
                {
                    if (arr1[i] < arr2[i])
                    {
                        result = -1;
                        break;
                    }

                    if (arr1[i] > arr2[i])
                    {
                        result = 1;
                        break;
                    }
                }
            }
        }

        return result;
    }
}
