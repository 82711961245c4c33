namespace Dorsavo.Executer
{
    /// <summary>
    /// 预处理执行接口
    /// </summary>
    public interface IPreExecute
    {
        /// <summary>
        /// Single step run before the main execution.
        /// </summary>
        void Execute();
    }
}
