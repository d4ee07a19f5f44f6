/*
 * Reads an HttpListener request body and returns a string-keyed dictionary for JSON content or the
 * raw bytes otherwise; ReadBody relies on ReadBytes, which drains the input stream.
 */
using System;
using System.IO;
using System.Net;
using System.Web.Script.Serialization;
using System.Collections.Generic;
using System.Text;


internal static class RequestExtensions
{
    internal static Object ReadBody(this HttpListenerRequest request)
    {
        Object obj = null;

        var data = ReadBytes(request);

        if (data != null && data.Length > 0)
        {
            try
            {
                // If ContentType is null, Contains throws and the catch leaves obj null, so the
                // raw bytes are returned below.
                if (request.ContentType.Contains("application/json"))
                {
                    var sVal = Encoding.UTF8.GetString(data);
                    if (!String.IsNullOrEmpty(sVal))
                    {
                        obj = new JavaScriptSerializer().Deserialize<Dictionary<string, object>>(sVal);
                    }
                }
                else
                {
                    obj = data;
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
            }
        }

        // After a failed or empty JSON parse, the bytes are returned instead, so the result is
        // null only for an empty body.
        if (obj == null && data != null)
        {
            obj = data;
        }

        return obj;
    }

    internal static byte[] ReadBytes(this HttpListenerRequest request)
    {
        byte[] data = null;

        using (var ms = new MemoryStream())
        {
            request.InputStream.CopyTo(ms);
            // An empty body yields null rather than a zero-length array.
            if (ms.Length > 0)
            {
                data = ms.ToArray();
            }
        }

        return data;
    }
}
