using System;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media.Imaging;

internal sealed class WpfInteropHelper
{
    public WpfInteropHelper()
    {
    }

    internal static void SetDynamicResource(DependencyObject target, DependencyProperty property, object resourceKey)
    {
        // Without a service provider this yields a resource reference, so the value tracks later
        // changes to key resourceKey.
        object val = new DynamicResourceExtension(resourceKey).ProvideValue(null);
        target.SetValue(property, val);
    }

    [System.Runtime.InteropServices.DllImport("gdi32", EntryPoint = "DeleteObject")]
    private static extern int DeleteObject(IntPtr o);

    internal static BitmapSource ToBitmapSource(System.Drawing.Bitmap source)
    {
        IntPtr ptr = IntPtr.Zero;
        try
        {
            ptr = source.GetHbitmap(); //obtain the Hbitmap
            BitmapSource bs = Imaging.CreateBitmapSourceFromHBitmap(
                 ptr,
                 IntPtr.Zero,
                 Int32Rect.Empty,
                 BitmapSizeOptions.FromEmptyOptions());
            // The HBITMAP from GetHbitmap belongs to the caller; freeing it here avoids leaking
            // GDI handles.
            DeleteObject(ptr); //release the HBitmap
            return bs;
        }
        catch
        {
            DeleteObject(ptr);
            return null;
        }
    }
}
