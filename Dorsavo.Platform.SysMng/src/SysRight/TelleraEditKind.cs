using Dorsavo.DataEntity;

namespace Dorsavo.Platform.SysRight
{
    /// <summary>
    /// 编辑窗口的打开方式, passed as the Int32 edit type of Tellera203_Edit.ShowForm.
    /// </summary>
    public static class TelleraEditKind
    {
        public const int Add = (int)EnumDataEntityOper.ADD;
        public const int Edit = (int)EnumDataEntityOper.MODIFY;
    }
}
