/*
 * Holds a native handle as an IntPtr together with a Command kind, and the kind defaults to OPEN.
 */
using System;

public sealed class NativeHandle
{
    public IntPtr Handle;
    public Command Kind;

    public NativeHandle(int handle)
    {
        this.Handle = new IntPtr(handle);
        this.Kind = Command.OPEN;
    }

    public NativeHandle(int handle, Command kind)
    {
        this.Handle = new IntPtr(handle);
        this.Kind = kind;
    }

    public NativeHandle()
    {
        // The parameterless form stores -1 as its handle value.
        this.Handle = new IntPtr(-1);
        this.Kind = Command.OPEN;
    }
}
