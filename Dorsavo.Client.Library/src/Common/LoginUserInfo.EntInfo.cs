/*
 * Replaces _entInfo with one built from the first row of GetEntInfoTable as a dictionary; an empty
 * table throws before _entInfo changes.
 */
using Dorsavo.DataSource;

namespace Dorsavo.Common
{
    public sealed partial class LoginUserInfo
    {
        /// <summary>
        /// 重新从服务器加载当前登录用户的单位信息
        /// </summary>
        public void ReloadEntInfo()
        {
            _entInfo = new EnterpriseInfo(GetEntInfoTable().Rows[0].ToDictionary());
        }
    }
}
