/*
 * Eight execution priorities, numbered from Lowest at 0 up to Highest at 7.
 */
namespace Dorsavo.Executer
{
    /// <summary>
    /// 执行优先级 
    /// </summary>
    public enum ExecutePriority
    {
        Lowest,
        VeryLow,
        Low,
        Normal,
        AboveNormal,
        High,
        VeryHigh,
        Highest,
    }
}
