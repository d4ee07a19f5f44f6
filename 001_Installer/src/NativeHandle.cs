using System;

public sealed class NativeHandle
{
    public IntPtr Handle;
    public Command Kind;

    public NativeHandle(int intPtr)
    {
        this.Handle = new IntPtr(intPtr);
        this.Kind = Command.OPEN;
    }

    public NativeHandle(int intPtr, Command wParam)
    {
        this.Handle = new IntPtr(intPtr);
        this.Kind = wParam;
    }

    /// <summary>
    /// Without arguments the handle is -1 and the kind OPEN, as in the one-argument form.
    /// </summary>
    public NativeHandle()
    {
        this.Handle = new IntPtr(-1);
        this.Kind = Command.OPEN;
    }
}
