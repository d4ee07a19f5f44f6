/*
 * Replaces Chromium's native context menu in a WPF browser with a WPF ContextMenu and adds its own
 * entries. OnBeforeContextMenu relabels the built-in items with StringTable strings, appends
 * Reload and a custom dev tools command, and drops AddToDictionary. RunContextMenu turns the
 * finished model into (label, command, enabled) tuples through AsMenuItems and shows them on the
 * browser's dispatcher thread. It then reports the click or the dismissal back through the
 * callback, so Chromium runs the chosen command and passes custom ids to OnContextMenuCommand.
 */
using System;
using System.Collections.Generic;
using System.Linq;


using CefSharp;
using CefSharp.Wpf;
using System.Windows;
using System.Windows.Controls;

internal sealed class ChromiumContextMenuHandler : IContextMenuHandler
{
    public void OnBeforeContextMenu(IWebBrowser browserControl, IBrowser browser, IFrame frame, IContextMenuParams parameters, IMenuModel model)
    {
        // SetLabel only renames entries Chromium already put in this model, so commands missing
        // from a given menu are left out.
        model.SetLabel(CefMenuCommand.Undo, StringTable.io(-1434923450));
        model.SetLabel(CefMenuCommand.Redo, StringTable.io(-1434923439));
        model.SetLabel(CefMenuCommand.Cut, StringTable.io(-1434923412));
        model.SetLabel(CefMenuCommand.Copy, StringTable.io(-1434923393));
        model.SetLabel(CefMenuCommand.Paste, StringTable.io(-1434923638));
        model.SetLabel(CefMenuCommand.SelectAll, StringTable.io(-1434923611));
        model.SetLabel(CefMenuCommand.Back, StringTable.io(-1434923600));
        model.SetLabel(CefMenuCommand.Forward, StringTable.io(-1434923581));
        model.SetLabel(CefMenuCommand.Print, StringTable.io(-1434923554));
        model.SetLabel(CefMenuCommand.ViewSource, StringTable.io(-1434923529));

        model.AddSeparator();
        model.AddItem(CefMenuCommand.Reload, StringTable.io(-1434923756));

        model.AddSeparator();
        // 26501 sits in CEF's user command range, which starts at 26500, and must match the id
        // tested in OnContextMenuCommand.
        model.AddItem((CefMenuCommand)26501, StringTable.io(-1434923741));
        model.Remove(CefMenuCommand.AddToDictionary);
    }

    public bool OnContextMenuCommand(IWebBrowser browserControl, IBrowser browser, IFrame frame, IContextMenuParams parameters,
        CefMenuCommand commandId, CefEventFlags eventFlags)
    {
        // Returning true marks the command as handled; false lets Chromium run built-in commands
        // such as Copy itself.
        if (commandId == (CefMenuCommand)26501)
        {
            browser.GetHost().ShowDevTools();
            return true;
        }

        if (commandId == (CefMenuCommand)26502)
        {
            browser.GetHost().CloseDevTools();
            return true;
        }

        return false;
    }

    public void OnContextMenuDismissed(IWebBrowser browserControl, IBrowser browser, IFrame frame)
    {
        var chromiumWebBrowser = browserControl as ChromiumWebBrowser;
        chromiumWebBrowser.Dispatcher.Invoke(() =>
        {

        });
    }

    /// <summary>
    /// Returning true stops Chromium from showing its own popup; the callback is then continued
    /// with the clicked command, or cancelled when the WPF menu closes without a click.
    /// </summary>
    public bool RunContextMenu(IWebBrowser browserControl, IBrowser browser, IFrame frame, IContextMenuParams parameters, IMenuModel model, IRunContextMenuCallback callback)
    {
        //Return true to cancel the default popup
        var menuStripItems = AsMenuItems(model).ToList();
        // The model is copied into a list before the dispatcher switch, so it is read on the
        // calling thread. Invoke blocks until the WPF menu exists.
        var chromiumWebBrowser = browserControl as ChromiumWebBrowser;
        chromiumWebBrowser.Dispatcher.Invoke(() =>
        {
            // Each generated MenuItem gets its tuple as DataContext, which the click handler reads
            // back; setting IsOpen shows the menu at once.
            var contextMenu = new ContextMenu { ItemsSource = menuStripItems, IsOpen = true };

            //We're done, so continue default execution
            var clicked = false;
            // The clicked flag is shared with the Closed handler, so the callback gets either
            // Continue or Cancel, not both.
            var clickHandler = new RoutedEventHandler((sender, e) =>
            {
                clicked = true;
                contextMenu.IsOpen = false;
                // OriginalSource is the MenuItem that raised the routed Click, and Item2 is its
                // command id.
                var item = (Tuple<string, CefMenuCommand, bool>)((MenuItem)e.OriginalSource).DataContext;
                callback.Continue(item.Item2, CefEventFlags.None);
            });

            //We're done, so continue default execution
            contextMenu.AddHandler(MenuItem.ClickEvent, clickHandler);

            //Set close callback (otherwise, menu hangs while loading)
            contextMenu.Closed += (sender, e) =>
            {
                // Closed also fires after a click because the handler above sets IsOpen to false.
                // The flag keeps Cancel from following Continue.
                contextMenu.RemoveHandler(MenuItem.ClickEvent, clickHandler);
                if (!clicked)
                {
                    callback.Cancel();
                }
            };
        });

        // True suppresses Chromium's own popup; the callback is finished later by the WPF
        // handlers.
        return true;
    }

    private static System.Collections.Generic.IEnumerable<Tuple<string, CefMenuCommand, bool>> AsMenuItems(IMenuModel model)
    {
        // Reads the entries lazily by index. An empty model yields no items, and an entry such as
        // Copy at index 0 becomes (its label, Copy, its enabled state).
        for (var ix = 0; ix < model.Count; ++ix)
        {
            yield return
                new Tuple<string, CefMenuCommand, bool>(model.GetLabelAt(ix), model.GetCommandIdAt(ix),
                    model.IsEnabledAt(ix));
        }
    }
}
