/*
 * Holds the signed-in user's record as a dynamic row and exposes its columns as typed properties,
 * with one shared instance in Current. Constructing an instance also writes its token and user id
 * into HSCommClient's shared header parameters, so the instance built last decides what later
 * calls carry. Derived permissions combine the admin check with stored flags. The enterprise table
 * is padded with defaults so it has at least one row.
 */
using System.Collections.Generic;
using System.Linq;
using Dorsavo.AppService;
using Dorsavo.Query;
using Dorsavo.DataEntity;
using Dorsavo.DataSource;
using System.Windows;
using Dorsavo.Controls;
using Dorsavo.Serializers;
using System.Security.Permissions;
using System.Security;
using Dorsavo.Utils;
using Dorsavo.HotService;

namespace Dorsavo.Common
{
    /// <summary>
    /// 当前登录用户信息
    /// </summary>
    public sealed partial class LoginUserInfo : DynamicEntity
    {
        /// <summary>
        /// Backing field for Current; it stays null until the first read or until an internal set
        /// assigns it.
        /// </summary>
        private static LoginUserInfo _current;

        private EnterpriseInfo _entInfo;

        internal LoginUserInfo(Dictionary<string, object> row, string token)
            : base(row)
        {
            // A null row marks the anonymous, not-logged-in state.
            this.IsLogin = row != null;
            this.Token = token;

            // Header parameters are shared state: the placeholder built by Current also overwrites
            // them, with an empty token.
            HSCommClient.CommHeadParams[ConstUtils.TokenName] = token;
            HSCommClient.CommHeadParams[ConstUtils.UserIdName] = this.UserId;
        }

        public static LoginUserInfo Current
        {
            get
            {
                // A first read before any assignment creates a placeholder with no row and an
                // empty token, so callers get a non-null object whose IsLogin is false.
                if (_current == null)
                {
                    _current = new LoginUserInfo(null, string.Empty);
                }
                return _current;
            }
            internal set
            {
                _current = value;
            }
        }

        /// <summary>
        /// 是否已登陆
        /// </summary>
        public bool IsLogin { get; private set; }

        public string Token { get; private set; }

        public int LastMenuId { get; internal set; }

        /// <summary>
        /// 是否系统管理员
        /// </summary>
        public bool IsAdmin
        {
            get
            {
                // IsLogin is checked first so the placeholder, where both ids may come back as
                // empty strings, is not treated as an administrator.
                return this.IsLogin && this.UserId == this.AdminId;
            }
        }

        /// <summary>
        /// 用户Id
        /// </summary>
        public string UserId
        {
            get
            {
                // Column reads go through DbValueConvert with the second argument as the fallback
                // value; for example, a missing user id gives an empty string.
                return DbValueConvert.ToString(this["USER_ID"], string.Empty);
            }
        }

        /// <summary>
        /// 企业号
        /// </summary>
        public string EntCode
        {
            get
            {
                return DbValueConvert.ToString(this["ENT_CODE"], string.Empty);
            }
        }

        /// <summary>
        /// 姓名
        /// </summary>
        public string UserName
        {
            get
            {
                return DbValueConvert.ToString(this["USER_NAME"], string.Empty);
            }
            set
            {
                this["USER_NAME"] = value;
            }
        }

        /// <summary>
        /// 系统管理员Id
        /// </summary>
        public string AdminId
        {
            get
            {
                return DbValueConvert.ToString(this["ADMIN_ID"], string.Empty);
            }
        }

        /// <summary>
        /// 当前机构ID
        /// </summary>
        public long OrganId
        {
            get
            {
                return DbValueConvert.ToInt64(this["ORGAN_ID"], 0);
            }
        }

        /// <summary>
        /// 当前机构名
        /// </summary>
        public string OrganName
        {
            get
            {
                return DbValueConvert.ToString(this["ORGAN_NAME"], string.Empty);
            }
        }

        /// <summary>
        /// 当前角色ID
        /// </summary>
        public long RoleId
        {
            get
            {
                return DbValueConvert.ToInt64(this["ROLE_ID"], 0);
            }
        }

        /// <summary>
        /// 当前角色名
        /// </summary>
        public string RoleName
        {
            get
            {
                return DbValueConvert.ToString(this["ROLE_NAME"], string.Empty);
            }
        }

        /// <summary>
        /// 获取 值，用于获取当前职务
        /// </summary>
        public int Headship
        {
            get
            {
                return DbValueConvert.ToInt32(this["HEADSHIP"], 0);
            }
        }

        /// <summary>
        /// 获取 值，用于获取当前职务名称 
        /// </summary>
        public string HeadshipName
        {
            get
            {
                return DbValueConvert.ToString(this["HEADSHIP_NAME"], string.Empty);
            }
        }

        /// <summary>
        /// 获取 当前登录用户是否具备系统托管业务的权限。
        /// </summary>
        public bool HasAuthorize
        {
            get
            {
                // Administrators always get true; other users get the stored AUTHORIZE_HANDON
                // flag, with a fallback of false.
                return this.IsAdmin ? true : DbValueConvert.ToBoolean(this["AUTHORIZE_HANDON"], false);
            }
        }

        /// <summary>
        /// 获取 值，表示是否开启职务限制功能(不开启，表示当前职务及之下职务的人都有权限操作)
        /// </summary>
        public bool IsStationLimit
        {
            get
            {
                // Same rule as HasAuthorize: administrators always get true, and other users
                // follow STATION_LIMIT.
                return this.IsAdmin ? true : DbValueConvert.ToBoolean(this["STATION_LIMIT"], false);
            }
        }

        public bool IsOrganLeader
        {
            get
            {
                return DbValueConvert.ToBoolean(this["IS_ORGAN_LEADER"], false);
            }
        }

        /// <summary>
        /// 获取 值，用于获取首页显示的列数
        /// </summary>
        public int HomePageNum
        {
            get
            {
                return DbValueConvert.ToInt32(this["HOMEPAGE_NUM"], 0);
            }
        }

        public string MobilePhone
        {
            get
            {
                return DbValueConvert.ToString(this["MOBILEPHONE"], "");
            }
            set
            {
                this["MOBILEPHONE"] = value;
            }
        }

        /// <summary>
        /// 当前登录用户单位信息
        /// </summary>
        public EnterpriseInfo EntInfo
        {
            get
            {
                // ReloadEntInfo is called only while the cached value is null; the cache is per
                // instance, so a new Current instance starts empty again.
                if (_entInfo == null)
                {
                    this.ReloadEntInfo();
                }
                return _entInfo;
            }
        }

        internal TelleraDataTable GetEntInfoTable()
        {
            // Reads every enterprise column for the rows whose ENT_CODE equals this user's
            // enterprise code.
            TelleraDataTable dt = QueryService.ExecuteSelect(
                OQL.Select(OQL.AllProperty("SYS_ENTERPRISEINFO"))
                .From("SYS_ENTERPRISEINFO", true)
                .Where(OQL.Property("ENT_CODE") == OQL.Constant(this.EntCode))
            );
            // With no match, a blank row is added and accepted so the code below can always use
            // row 0.
            if (dt.Rows.Count == 0)
            {
                var dr = dt.NewRow();
                dr["ENT_CODE"] = string.Empty;
                dt.Rows.Add(dr);
                dt.AcceptChanges();
            }
            var row = dt.Rows[0];
            // Only the first row is normalised. An empty ENT_CODE becomes an empty string, and an
            // empty ENT_NAME takes the assembly's company. LIC_TYPE keeps the value 10, but
            // anything else, such as 5 or null, becomes 0.
            if (DbValueConvert.IsNullOrDbNullOrStrEmpty(row["ENT_CODE"])) row["ENT_CODE"] = "";
            if (DbValueConvert.IsNullOrDbNullOrStrEmpty(row["ENT_NAME"])) row["ENT_NAME"] = AboutUtils.AssemblyCompany;
            //加载单位信息时，系统自动赋值一些必须字段(不考虑数据库中的值)，以便提交时有值.
            if (DbValueConvert.ToInt32(row["LIC_TYPE"], 0) != 10)
                row["LIC_TYPE"] = 0;

            // These defaults are set on the in-memory table only; no save happens here.
            return dt;
        }
    }
}
