/// <summary>
/// What a NativeHandle is for.
/// </summary>
public enum Command
{
    OPEN
}
