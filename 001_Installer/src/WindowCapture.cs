using CefSharp;
using CefSharp.Wpf;

using System.IO;
using System.Management;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

using System.Windows.Media.Imaging;
using System.Windows.Threading;

/// <summary>
/// Helpers that snapshot a window or canvas into a bitmap, optionally saved as a PNG file.
/// </summary>
internal sealed class WindowCapture
{
    /// <summary>
    /// Created once and shared, so each PumpDispatcher call reuses the same delegate.
    /// </summary>
    static DispatcherOperationCallback exitFrameCallback = new DispatcherOperationCallback(ExitFrame);

    /// <summary>
    /// Returns only after the dispatcher has run all queued work above Background priority, so
    /// pending layout and render updates happen first.
    /// </summary>
    internal static void PumpDispatcher()
    {
        // Create new nested message pump.
        DispatcherFrame frame = new DispatcherFrame();

        // Dispatch a callback to the current message queue, when getting called,
        // this callback will end the nested message loop.
        // note that the priority of this callback should be lower than the that of UI event messages.
        DispatcherOperation exitOperation = Dispatcher.CurrentDispatcher.BeginInvoke(
            DispatcherPriority.Background, exitFrameCallback, frame);

        // pump the nested message loop, the nested message loop will
        // immediately process the messages left inside the message queue.
        Dispatcher.PushFrame(frame);

        // If the "exitFrame" callback doesn't get finished, Abort it.
        if (exitOperation.Status != DispatcherOperationStatus.Completed)
        {
            exitOperation.Abort();
        }

    }

    private static object ExitFrame(object state)
    {
        DispatcherFrame frame = state as DispatcherFrame;

        // Exit the nested message loop.
        if (frame != null)
        {
            // Clearing Continue makes Dispatcher.PushFrame return after this callback finishes.
            frame.Continue = false;
        }
        return null;
    }

    internal static void SaveWindowImage(System.Windows.Window win, int dpi, string name)
    {
        // Pixel size is the window's Width and Height truncated to int; dpi does not change it.
        RenderTargetBitmap rtb = new RenderTargetBitmap((int)win.Width, (int)win.Height, dpi, dpi, PixelFormats.Pbgra32);
        rtb.Render(win);
        SaveRTBAsPNG(rtb, name);
    }

    /// <summary>
    /// Same capture as SaveWindowImage, but the bitmap stays in memory and is not encoded.
    /// </summary>
    internal static BitmapSource RenderWindowBitmap(System.Windows.Window win, int dpi)
    {
        RenderTargetBitmap rtb = new RenderTargetBitmap((int)win.Width, (int)win.Height, dpi, dpi, PixelFormats.Pbgra32);
        rtb.Render(win);
        return rtb;
    }

    internal static void SaveCanvasImage(System.Windows.Window win, Canvas can, int dpi, string name)
    {
        System.Windows.Size size = new System.Windows.Size(win.Width, win.Height);
        // Measuring against the window size gives the canvas a layout size before rendering; the
        // bitmap uses the window's size, not the canvas's.
        can.Measure(size);

        RenderTargetBitmap rtb = new RenderTargetBitmap((int)win.Width, (int)win.Height, dpi, dpi, PixelFormats.Pbgra32);
        rtb.Render(can);
        SaveRTBAsPNG(rtb, name);
    }

    private static void SaveRTBAsPNG(RenderTargetBitmap bmp, string name)
    {
        var enc = new System.Windows.Media.Imaging.PngBitmapEncoder();
        enc.Frames.Add(System.Windows.Media.Imaging.BitmapFrame.Create(bmp));

        // File.Create overwrites any existing file, and the using block closes the stream even if
        // encoding throws.
        using (var stm = File.Create(name))
        {
            enc.Save(stm);
        }
    }
}
