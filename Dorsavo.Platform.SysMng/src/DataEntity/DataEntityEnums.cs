namespace Dorsavo.DataEntity
{
    /// <summary>
    /// 数据实体的编辑方式; the edit dialogs take the value as an Int32 (1 add, 2 modify).
    /// </summary>
    public enum EnumDataEntityOper
    {
        ADD = 1,
        MODIFY = 2,
        VIEW = 3,
        /// <summary>修改自身资料</summary>
        SELF = 4
    }

    /// <summary>
    /// 流水号定义的编号 (SEQ_ID)
    /// </summary>
    public enum EnumSequenceDef
    {
        USER_ID = 2
    }
}
