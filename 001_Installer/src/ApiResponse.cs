/// <summary>
/// Generic response envelope that pairs an integer result code and a message with a typed payload;
/// the parameterless constructor leaves all three at their defaults for later assignment.
/// </summary>
public sealed class ApiResponse<T>
{
    public ApiResponse()
    {
    }

    public ApiResponse(int code, string message, T data)
    {
        this.code = code;
        this.message = message;
        this.data = data;
    }

    /// <summary>
    ///     处理结果
    /// </summary>
    public int code { get; set; }

    /// <summary>
    ///     消息结果
    /// </summary>
    public string message { get; set; }

    /// <summary>
    ///     返回实体数据
    /// </summary>
    public T data { get; set; }
}
