using System;
using System.Net;
using System.Text;
using System.Web.Script.Serialization;

/// <summary>
/// The installer's local HTTP part: listens on the prefix given as the argument (such as
/// http://127.0.0.1:8080/) and answers each request with an ApiResponse holding its body.
/// </summary>
internal static class Program
{
    private static void Main(string[] args)
    {
        var listener = new HttpListener();
        listener.Prefixes.Add(args[0]);
        listener.Start();
        Console.WriteLine("Listening on " + args[0]);
        while (true)
        {
            var context = listener.GetContext();
            var json = new JavaScriptSerializer().Serialize(new ApiResponse<object>(0, null, context.Request.ReadBody()));
            var bytes = Encoding.UTF8.GetBytes(json);
            context.Response.ContentType = "application/json";
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }
    }
}
