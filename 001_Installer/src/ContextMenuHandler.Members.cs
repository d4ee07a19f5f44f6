/*
 * Forwards each of the four context menu callbacks, unchanged and with its result, to one inner
 * ChromiumContextMenuHandler. The installer tests run the same menu and command checks against
 * both classes, so the two must behave alike.
 */
using CefSharp;

/// <summary>
/// Hands each call on to a ChromiumContextMenuHandler.
/// </summary>
internal sealed partial class ContextMenuHandler
{
    /// <summary>
    /// Created with the instance and never replaced, so every callback on one ContextMenuHandler
    /// reaches the same inner handler.
    /// </summary>
    private readonly ChromiumContextMenuHandler _handler = new ChromiumContextMenuHandler();

    public void OnBeforeContextMenu(IWebBrowser browserControl, IBrowser browser, IFrame frame, IContextMenuParams parameters, IMenuModel model)
    {
        _handler.OnBeforeContextMenu(browserControl, browser, frame, parameters, model);
    }

    public bool OnContextMenuCommand(IWebBrowser browserControl, IBrowser browser, IFrame frame, IContextMenuParams parameters,
        CefMenuCommand commandId, CefEventFlags eventFlags)
    {
        return _handler.OnContextMenuCommand(browserControl, browser, frame, parameters, commandId, eventFlags);
    }

    public void OnContextMenuDismissed(IWebBrowser browserControl, IBrowser browser, IFrame frame)
    {
        _handler.OnContextMenuDismissed(browserControl, browser, frame);
    }

    public bool RunContextMenu(IWebBrowser browserControl, IBrowser browser, IFrame frame, IContextMenuParams parameters, IMenuModel model, IRunContextMenuCallback callback)
    {
        return _handler.RunContextMenu(browserControl, browser, frame, parameters, model, callback);
    }
}
