namespace Dorsavo.CarSteward.StandingBook
{
    /// <summary>
    /// 往来单位类型（BUSI_TYPE）；保养单位为 2、保险公司为 3，由调用处直接传入
    /// </summary>
    public static class BusiEntType
    {
        /// <summary>
        /// 加油站
        /// </summary>
        public const int OilGasStation = 1;

        /// <summary>
        /// 年检单位
        /// </summary>
        public const int CarInState = 4;

        /// <summary>
        /// 维修单位
        /// </summary>
        public const int RepairInfo = 5;

        /// <summary>
        /// 用车单位
        /// </summary>
        public const int UseMan = 6;
    }
}
