// Stand-in for the CefSharp and CefSharp.Wpf packages, which no registry here serves: the Chromium
// browser is a renderer that is not rebuilt. It holds only what 001_Installer calls, and a plain
// MenuModel, so that the installer's context menu handlers run here as the browser would call them.
using System.Collections.Generic;

namespace CefSharp
{
    public enum CefMenuCommand
    {
        Undo = 1, Redo, Cut, Copy, Paste, SelectAll, Back, Forward, Reload, Print, ViewSource, AddToDictionary
    }

    public enum CefEventFlags
    {
        None = 0
    }

    public interface IWebBrowser { }

    public interface IFrame { }

    public interface IContextMenuParams { }

    public interface IBrowserHost
    {
        void ShowDevTools();
        void CloseDevTools();
    }

    public interface IBrowser
    {
        IBrowserHost GetHost();
    }

    public interface IRunContextMenuCallback
    {
        void Continue(CefMenuCommand commandId, CefEventFlags eventFlags);
        void Cancel();
    }

    public interface IMenuModel
    {
        int Count { get; }
        string GetLabelAt(int index);
        CefMenuCommand GetCommandIdAt(int index);
        bool IsEnabledAt(int index);
        bool SetLabel(CefMenuCommand commandId, string label);
        bool AddSeparator();
        bool AddItem(CefMenuCommand commandId, string label);
        bool Remove(CefMenuCommand commandId);
    }

    public interface IContextMenuHandler
    {
        void OnBeforeContextMenu(IWebBrowser browserControl, IBrowser browser, IFrame frame, IContextMenuParams parameters, IMenuModel model);
        bool OnContextMenuCommand(IWebBrowser browserControl, IBrowser browser, IFrame frame, IContextMenuParams parameters, CefMenuCommand commandId, CefEventFlags eventFlags);
        void OnContextMenuDismissed(IWebBrowser browserControl, IBrowser browser, IFrame frame);
        bool RunContextMenu(IWebBrowser browserControl, IBrowser browser, IFrame frame, IContextMenuParams parameters, IMenuModel model, IRunContextMenuCallback callback);
    }

    /// <summary>
    /// A menu as a list of entries; a separator is an entry with command id 0 and no label.
    /// </summary>
    public sealed class MenuModel : IMenuModel
    {
        private readonly List<KeyValuePair<CefMenuCommand, string>> _items = new List<KeyValuePair<CefMenuCommand, string>>();

        public int Count => _items.Count;

        public string GetLabelAt(int index) => _items[index].Value;

        public CefMenuCommand GetCommandIdAt(int index) => _items[index].Key;

        public bool IsEnabledAt(int index) => _items[index].Key != 0;

        public bool SetLabel(CefMenuCommand commandId, string label)
        {
            var index = _items.FindIndex(i => i.Key == commandId);
            if (index >= 0)
                _items[index] = new KeyValuePair<CefMenuCommand, string>(commandId, label);
            return index >= 0;
        }

        public bool AddSeparator() => AddItem(0, null);

        public bool AddItem(CefMenuCommand commandId, string label)
        {
            _items.Add(new KeyValuePair<CefMenuCommand, string>(commandId, label));
            return true;
        }

        public bool Remove(CefMenuCommand commandId) => _items.RemoveAll(i => i.Key == commandId) > 0;
    }
}

namespace CefSharp.Wpf
{
    public class ChromiumWebBrowser : System.Windows.Controls.Control, IWebBrowser { }
}
