namespace Dorsavo.Common
{
    /// <summary>
    /// 执行结果码: the int that the comm client's Send and Receive and the database executors'
    /// Execute return.
    /// </summary>
    public static class DoResult
    {
        public const int SUCCESS = 0;
    }
}
