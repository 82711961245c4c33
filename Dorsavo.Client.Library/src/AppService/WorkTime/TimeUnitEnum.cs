/*
 * Names four time units, Day through Second, numbered 0 to 3.
 */
namespace Dorsavo.AppService.WorkTime
{
    /// <summary>
    /// 时间单位
    /// </summary>
    public enum TimeUnitEnum
    {
        Day,
        Hour,
        Minute,
        Second,
    } 
}
