namespace Dorsavo.HotService
{
    /// <summary>
    /// CommClient 调用的结果码：0 为成功，其余为服务器返回的状态码
    /// </summary>
    public enum ErrorCode
    {
        None = 0,

        FileNotFound = 404,
    }
}
