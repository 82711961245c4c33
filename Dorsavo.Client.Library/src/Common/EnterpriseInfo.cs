using System.Collections.Generic;
using Dorsavo.AppService;
using Dorsavo.DataSource;

namespace Dorsavo.Common
{
    /// <summary>
    /// 企业信息对象类
    /// </summary>
    public sealed class EnterpriseInfo : DataEntity.DynamicEntity
    {
        internal EnterpriseInfo(Dictionary<string, object> row) : base(row) { }
        /// <summary>
        /// 企业编号
        /// </summary>
        public string EntCode { get { return DbValueConvert.ToString(this["ENT_CODE"], ""); } }
        /// <summary>
        /// 使用许可类型
        /// </summary>
        public int LicType { get { return this["LIC_TYPE"].ToInt32(); } }
        /// <summary>
        /// 企业类型
        /// </summary>
        public int EntType { get { return this["ENT_TYPE"].ToInt32(); } }
        /// <summary>
        /// 城市编号
        /// </summary>
        public long CityId { get { return this["CITY_ID"].ToInt64(); } }
        /// <summary>
        /// 企业名称
        /// </summary>
        public string EntName { get { return DbValueConvert.ToString(this["ENT_NAME"], ""); } }
        /// <summary>
        /// 企业注册号
        /// </summary>
        public string OrganizationCode { get { return DbValueConvert.ToString(this["ORGANIZATION_CODE"], ""); } }
        /// <summary>
        /// 地址
        /// </summary>
        public string Address { get { return DbValueConvert.ToString(this["ADDRESS"], ""); } }
        /// <summary>
        /// 联系人
        /// </summary>
        public string LinkMan { get { return DbValueConvert.ToString(this["LINKMAN"], ""); } }
        /// <summary>
        /// 联系电话
        /// </summary>
        public string LinkPhone { get { return DbValueConvert.ToString(this["LINKPHONE"], ""); } }
        /// <summary>
        /// 负责人
        /// </summary>
        public string Principal { get { return DbValueConvert.ToString(this["PRINCIPAL"], ""); } }
        /// <summary>
        /// 负责人联系电话
        /// </summary>
        public string PrincipalPhone { get { return DbValueConvert.ToString(this["PRINCIPAL_PHONE"], ""); } }
        /// <summary>
        /// 电子邮件
        /// </summary>
        public string EMail { get { return DbValueConvert.ToString(this["EMAIL"], ""); } }
        /// <summary>
        /// 网址
        /// </summary>
        public string WebAddress { get { return DbValueConvert.ToString(this["WEB_ADDRESS"], ""); } }
        /// <summary>
        /// 企业简介
        /// </summary>
        public string Intro { get { return DbValueConvert.ToString(this["INTRO"], ""); } }
        /// <summary>
        /// 地址纬度
        /// </summary>
        public double AddrLat { get { return this["ADDR_LAT"].ToDouble(); } }
        /// <summary>
        /// 地址经度
        /// </summary>
        public double AddrLng { get { return this["ADDR_LNG"].ToDouble(); } }
    }
}
