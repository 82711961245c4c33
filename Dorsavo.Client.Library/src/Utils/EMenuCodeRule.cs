using System;

namespace Dorsavo.Utils
{
    /// <summary>
    /// 编码规则的键，对应 DbUtils.CodeRules 中的默认编码规则
    /// </summary>
    public static class EMenuCodeRule
    {
        /// <summary>行政机构编码规则</summary>
        public const Int32 OrganType = 2;
    }
}
