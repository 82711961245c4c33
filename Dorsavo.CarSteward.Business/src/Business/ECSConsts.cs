namespace Dorsavo.CarSteward.Business
{
    /// <summary>
    /// 车辆状态（CAR_STATE）
    /// </summary>
    public static class ECS_CAR_STATE
    {
        /// <summary>
        /// 正常使用
        /// </summary>
        public const int USE_NORMALL = 1;
    }

    /// <summary>
    /// 车辆使用状态（USE_STATE），大于 NOT_IN_USE 表示出车中
    /// </summary>
    public static class ECS_USE_STATE
    {
        /// <summary>
        /// 未使用
        /// </summary>
        public const int NOT_IN_USE = 1;
    }

    /// <summary>
    /// 用户权限类型
    /// </summary>
    public static class ECS_RIGHT_TYPE
    {
        /// <summary>
        /// 车辆信息维护权限
        /// </summary>
        public const int CAR_EDIT_RIGHT = 1;
    }

    /// <summary>
    /// 编辑窗口的编辑方式
    /// </summary>
    public static class EDIT_TYPE
    {
        /// <summary>
        /// 添加
        /// </summary>
        public const int INSERT = 1;

        /// <summary>
        /// 修改
        /// </summary>
        public const int UPDATE = 2;

        /// <summary>
        /// 查看
        /// </summary>
        public const int VIEW = 3;
    }

    /// <summary>
    /// 费用类型查询标志
    /// </summary>
    public static class CE_CHARGE_FLAG
    {
        /// <summary>
        /// 不限费用类型
        /// </summary>
        public const int UNKONW = 0;
    }
}
