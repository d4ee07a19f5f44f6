/*
 * Tests the installer's parts without a browser or Windows. They cover the context menu labels and
 * the developer tools commands of both handler classes, version comparison, reading a request body
 * as a dictionary, bytes or null, the environment helpers and the data directory path. Request
 * bodies are posted to a live HttpListener obtained from DownloaderTests.Listen.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using CefSharp;
using Xunit;

public class InstallerTests
{
    /// <summary>
    /// Plays both the browser and its host, and records each developer tools call, so the test can
    /// check which commands reached it.
    /// </summary>
    private sealed class Host : IBrowser, IBrowserHost
    {
        public List<string> Calls = new List<string>();
        public IBrowserHost GetHost() => this;
        public void ShowDevTools() => Calls.Add("show");
        public void CloseDevTools() => Calls.Add("close");
    }

    /// <summary>
    /// The same assertions run against both handler types, so the delegating ContextMenuHandler
    /// must match the inner handler exactly.
    /// </summary>
    [Theory]
    [InlineData(typeof(ChromiumContextMenuHandler))]
    [InlineData(typeof(ContextMenuHandler))]
    public void ContextMenuRelabelsAddsItemsAndHandlesDevToolsCommands(Type handlerType)
    {
        var handler = (IContextMenuHandler)Activator.CreateInstance(handlerType);
        // Maps each command to the StringTable id whose text its label must become.
        var labels = new Dictionary<CefMenuCommand, int>
        {
            { CefMenuCommand.Undo, -1434923450 }, { CefMenuCommand.Redo, -1434923439 }, { CefMenuCommand.Cut, -1434923412 },
            { CefMenuCommand.Copy, -1434923393 }, { CefMenuCommand.Paste, -1434923638 }, { CefMenuCommand.SelectAll, -1434923611 },
            { CefMenuCommand.Back, -1434923600 }, { CefMenuCommand.Forward, -1434923581 }, { CefMenuCommand.Print, -1434923554 },
            { CefMenuCommand.ViewSource, -1434923529 },
        };
        var model = new MenuModel();
        // Every item starts labelled "chromium"; AddToDictionary is included so the test can check
        // that it is gone afterwards.
        foreach (var command in labels.Keys.Concat(new[] { CefMenuCommand.AddToDictionary }))
            model.AddItem(command, "chromium");

        handler.OnBeforeContextMenu(null, null, null, null, model);

        var items = Enumerable.Range(0, model.Count).Select(i => Tuple.Create(model.GetCommandIdAt(i), model.GetLabelAt(i))).ToList();
        // Expected menu: the relabelled commands in the dictionary's order, with AddToDictionary
        // absent, then a separator, Reload, another separator and command 26501.
        var expected = labels.Select(l => Tuple.Create(l.Key, StringTable.io(l.Value))).Concat(new[]
        {
            Tuple.Create((CefMenuCommand)0, (string)null), Tuple.Create(CefMenuCommand.Reload, StringTable.io(-1434923756)),
            Tuple.Create((CefMenuCommand)0, (string)null), Tuple.Create((CefMenuCommand)26501, StringTable.io(-1434923741)),
        });
        Assert.Equal(expected, items);

        var host = new Host();
        // 26501 opens and 26502 closes the developer tools, and both count as handled; Copy is
        // left to the browser, so false is returned and the host records nothing.
        Assert.True(handler.OnContextMenuCommand(null, host, null, null, (CefMenuCommand)26501, CefEventFlags.None));
        Assert.True(handler.OnContextMenuCommand(null, host, null, null, (CefMenuCommand)26502, CefEventFlags.None));
        Assert.False(handler.OnContextMenuCommand(null, host, null, null, CefMenuCommand.Copy, CefEventFlags.None));
        Assert.Equal(new[] { "show", "close" }, host.Calls);
    }

    [Theory]
    [InlineData("1.10", "1.9", 1)]
    [InlineData("1.2", "1.2.0", 0)]
    [InlineData("1.x", "1.0", 0)]
    [InlineData("1.0", "1.0.1", -1)]
    [InlineData(null, "1.0", int.MinValue)]
    [InlineData("1.0", "", int.MinValue)]
    public void VersionsCompareByNumericParts(string version1, string version2, int expected)
    {
        Assert.Equal(expected, VersionComparer.CompareVersions(version1, version2));
    }

    /// <summary>
    /// Posts body from a task and reads it on the server side with ReadBody. The response is closed
    /// before waiting so that UploadData can return.
    /// </summary>
    private static object ReadBodyOf(string contentType, string body)
    {
        var listener = DownloaderTests.Listen(out var prefix);
        try
        {
            var client = Task.Run(() =>
            {
                using (var web = new WebClient())
                {
                    web.Headers[HttpRequestHeader.ContentType] = contentType;
                    web.UploadData(prefix, Encoding.UTF8.GetBytes(body));
                }
            });
            var context = listener.GetContext();
            var result = context.Request.ReadBody();
            context.Response.Close();
            client.Wait();
            return result;
        }
        finally
        {
            listener.Close();
        }
    }

    [Fact]
    public void RequestBodiesReadAsDictionaryBytesOrNull()
    {
        // A JSON body under a JSON content type becomes a dictionary with int and string values;
        // other content or invalid JSON comes back as raw bytes, and an empty body as null.
        var json = Assert.IsType<Dictionary<string, object>>(ReadBodyOf("application/json; charset=utf-8", "{\"a\":1,\"b\":\"x\"}"));
        Assert.Equal(1, json["a"]);
        Assert.Equal("x", json["b"]);
        Assert.Equal(Encoding.UTF8.GetBytes("a=1"), ReadBodyOf("text/plain", "a=1"));
        Assert.Equal(Encoding.UTF8.GetBytes("not json"), ReadBodyOf("application/json", "not json"));
        Assert.Null(ReadBodyOf("application/json", ""));
    }

    [Fact]
    public void EnvironmentHelpersWorkWithoutWindows()
    {
        var random = EnvironmentHelper.GenerateRandomString(200);
        Assert.Equal(200, random.Length);
        // Every character must be an ASCII letter or digit; a length of 0 gives the empty string.
        Assert.All(random, c => Assert.True(char.IsLetterOrDigit(c) && c < 128));
        Assert.Equal("", EnvironmentHelper.GenerateRandomString(0));
        // A path that does not exist is returned unchanged.
        Assert.Equal("/no/such/dir/file.txt", EnvironmentHelper.GetShortPath("/no/such/dir/file.txt"));
    }

    [Fact]
    public void DataDirectoryIsNamedByStringTableUnderLocalApplicationData()
    {
        var directory = RuntimeState.GetDataDirectory();
        Assert.True(Path.IsPathRooted(directory));
        Assert.Equal(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), Path.GetDirectoryName(directory));
        // The directory sits directly under LocalApplicationData and is named by a StringTable
        // entry.
        Assert.Equal(StringTable.io(-1434922417), Path.GetFileName(directory));
    }
}
