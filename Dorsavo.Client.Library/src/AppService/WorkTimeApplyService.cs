/*
 * Client proxy for the remote WorkTimeApplyService, which answers working-time questions. It
 * reports whether a moment or day falls in working time, how much working or natural time lies
 * between two moments, and which working day comes next, before, or after a given count. Each
 * public method fills a type-name array and a value array and passes them through a private Invoke
 * helper to the connector set up in the static constructor. Most queries come in pairs: an
 * enterprise-level form keyed by entCode, and a user-level form that inserts user_id as the second
 * argument.
 */
using System;

namespace Dorsavo.AppService
{
    /// <summary>
    /// 工作时间计算接口服务类
    /// </summary>
    public static class WorkTimeApplyService
    {
        /// <summary>
        /// Used by every call and assigned only in the static constructor.
        /// </summary>
        private static ConnectorBase _connector;

        /// <summary>
        /// Runs once before first use. An exception from GetConnector leaves this class unusable,
        /// with each later call raising TypeInitializationException.
        /// </summary>
        static WorkTimeApplyService()
        {
            _connector = ConnectorBase.GetConnector();
        }
        /// <summary>
        /// 调用WebService的方法
        /// </summary>
        /// <typeparam name="T">返回值类型</typeparam>
        /// <param name="methodName">方法名称</param>
        /// <param name="argumentTypes">参数类型数组</param>
        /// <param name="arguments">参数值数组</param>
        /// <returns></returns>
        private static T Invoke<T>(string methodName, string[] argumentTypes, object[] arguments)
        {
            // Unlike the Invoke helpers in the other proxy classes, this one is private, so
            // outside code can reach the server only through the wrapper methods below.
            return _connector.Invoke<T>(string.Empty, "WorkTimeApplyService", methodName, argumentTypes, arguments);
        }
        /// <summary>
        /// 调用WebService的方法
        /// </summary>
        /// <param name="methodName">方法名称</param>
        /// <param name="argumentTypes">参数类型数组</param>
        /// <param name="arguments">参数值数组</param>
        private static void Invoke(string methodName, string[] argumentTypes, object[] arguments)
        {
            _connector.Invoke(string.Empty, "WorkTimeApplyService", methodName, argumentTypes, arguments);
        }


        /// <summary>
        /// 查询当前系统时间
        /// </summary>
        /// <returns>系统时间</returns>
        public static DateTime GetSysDate()
        {
            // Asks the server for its date instead of reading the local clock. Both arrays are
            // empty, not null.
            return Invoke<DateTime>("GetSysDate", new string[] { }, new object[] { });
        }
        /// <summary>
        /// 检查日期是否在有效的工作时间范围内
        /// </summary>
        /// <param name="entCode">企业编码</param>
        /// <param name="checkedTime">待检查时间</param>
        /// <returns>在/不在</returns>
        public static bool IsWorkTimeScope(string entCode, DateTime checkedTime)
        {
            // checkedTime is sent as a System.DateTime value, and entCode selects the enterprise.
            // IsUserWorkTimeScope adds user_id between the two.
            return Invoke<bool>("IsWorkTimeScope", new string[] { "System.String", "System.DateTime" }, new object[] { entCode, checkedTime });
        }
        /// <summary>
        /// 检查用户的日期是否在有效的工作时间范围内(用户级别）
        /// </summary>
        /// <param name="entCode">企业编码</param>
        /// <param name="user_id">用户编号</param>
        /// <param name="checkedTime">待检查时间</param>
        /// <returns>在/不在</returns>
        public static bool IsUserWorkTimeScope(string entCode, string user_id, DateTime checkedTime)
        {
            return Invoke<bool>("IsUserWorkTimeScope", new string[] { "System.String", "System.String", "System.DateTime" }, new object[] { entCode, user_id, checkedTime });
        }
        /// <summary>
        /// 计算指定时间段内的工作时间长度之和
        /// </summary>
        /// <param name="entCode">企业编码</param>
        /// <param name="beginTime">开始时间</param>
        /// <param name="endTime">截止时间</param>
        /// <param name="resultUnit">结果单位</param>
        /// <returns>时间差</returns>
        public static decimal GetWorkTimeDiff(string entCode, DateTime beginTime, DateTime endTime, WorkTime.TimeUnitEnum resultUnit)
        {
            // The unit enum's type name comes from typeof(...).FullName. Because TimeUnitEnum is
            // nested in WorkTime, that name joins the outer and inner types with a plus sign,
            // ending in WorkTime+TimeUnitEnum. The decimal result is expressed in resultUnit.
            return Invoke<decimal>("GetWorkTimeDiff", new string[] { "System.String", "System.DateTime", "System.DateTime", typeof(WorkTime.TimeUnitEnum).FullName }, new object[] { entCode, beginTime, endTime, resultUnit });
        }
        /// <summary>
        /// 计算指定时间段内的工作时间长度之和(用户级别）
        /// </summary>
        /// <param name="entCode">企业编码</param>
        /// <param name="user_id">用户编号</param>
        /// <param name="beginTime">开始时间</param>
        /// <param name="endTime">截止时间</param>
        /// <param name="resultUnit">结果单位</param>
        /// <returns>时间差</returns>
        public static decimal GetUserWorkTimeDiff(string entCode, string user_id, DateTime beginTime, DateTime endTime, WorkTime.TimeUnitEnum resultUnit)
        {
            // Same as GetWorkTimeDiff with user_id inserted as a second System.String. This shifts
            // the two times and the unit one place to the right, five entries in all.
            return Invoke<decimal>("GetUserWorkTimeDiff", new string[] { "System.String", "System.String", "System.DateTime", "System.DateTime", typeof(WorkTime.TimeUnitEnum).FullName }, new object[] { entCode, user_id, beginTime, endTime, resultUnit });
        }
        /// <summary>
        /// 计算指定时间段内的自然时间长度之和
        /// </summary>
        /// <param name="beginTime">开始时间</param>
        /// <param name="endTime">截止时间</param>
        /// <param name="resultUnit">结果单位</param>
        /// <returns>时间差</returns>
        public static decimal GetNatureTimeDiff(DateTime beginTime, DateTime endTime, WorkTime.TimeUnitEnum resultUnit)
        {
            // No enterprise or user is named, so the server receives only the two times and the
            // unit enum.
            return Invoke<decimal>("GetNatureTimeDiff", new string[] { "System.DateTime", "System.DateTime", typeof(WorkTime.TimeUnitEnum).FullName }, new object[] { beginTime, endTime, resultUnit });
        }

        /// <summary>
        /// 获取距离当前日期最近的下一个工作日
        /// </summary>
        /// <param name="entCode">企业编码</param>
        /// <returns>工作日</returns>
        public static DateTime GetNextWorkDay(string entCode)
        {
            // Only entCode is sent. The reference date is not an argument, so "current" is
            // whatever the server takes it to be.
            return Invoke<DateTime>("GetNextWorkDay", new string[] { "System.String" }, new object[] { entCode });
        }
        /// <summary>
        /// 获取距离当前日期最近的下一个工作日（用户级别）
        /// </summary>
        /// <param name="entCode">企业编码</param>
        /// <param name="user_id">用户编号</param>
        /// <returns>工作日</returns>
        public static DateTime GetUserNextWorkDay(string entCode, string user_id)
        {
            // User-level form of GetNextWorkDay, with user_id as a second System.String.
            return Invoke<DateTime>("GetUserNextWorkDay", new string[] { "System.String", "System.String" }, new object[] { entCode, user_id });
        }
        /// <summary>
        /// 获取距离当前日期最近的过去的一个工作日
        /// </summary>
        /// <param name="entCode">企业编码</param>
        /// <returns>工作日</returns>
        public static DateTime GetPrevWorkDay(string entCode)
        {
            // Mirror of GetNextWorkDay searching backwards, with the same single entCode argument.
            return Invoke<DateTime>("GetPrevWorkDay", new string[] { "System.String" }, new object[] { entCode });
        }
        /// <summary>
        /// 获取距离当前日期最近的过去的一个工作日（用户级别）
        /// </summary>
        /// <param name="entCode">企业编码</param>
        /// <param name="user_id">用户编号</param>
        /// <returns>工作日</returns>
        public static DateTime GetUserPrevWorkDay(string entCode, string user_id)
        {
            // User-level form of GetPrevWorkDay.
            return Invoke<DateTime>("GetUserPrevWorkDay", new string[] { "System.String", "System.String" }, new object[] { entCode, user_id });
        }
        /// <summary>
        /// 检查日期是否在有效的工作日范围内
        /// </summary>
        /// <param name="entCode">企业编码</param>
        /// <param name="checkedDay">待检查的日期</param>
        /// <returns>在/不在</returns>
        public static bool IsWorkDayScope(string entCode, DateTime checkedDay)
        {
            // checkedDay is a full DateTime; this method sends it as given, time of day included,
            // without trimming it to a date.
            return Invoke<bool>("IsWorkDayScope", new string[] { "System.String", "System.DateTime" }, new object[] { entCode, checkedDay });
        }
        /// <summary>
        /// 检查日期是否在有效的工作日范围内（用户级别）
        /// </summary>
        /// <param name="entCode">企业编码</param>
        /// <param name="user_id">用户编号</param>
        /// <param name="checkedDay">待检查的日期</param>
        /// <returns>在/不在</returns>
        public static bool IsUserWorkDayScope(string entCode, string user_id, DateTime checkedDay)
        {
            // User-level form of IsWorkDayScope, with three entries: entCode, user_id, checkedDay.
            return Invoke<bool>("IsUserWorkDayScope", new string[] { "System.String", "System.String", "System.DateTime" }, new object[] { entCode, user_id, checkedDay });
        }
        /// <summary>
        /// 给定一个开始时间（工作日），指定工作日天数，预测截至时间（工作日）
        /// </summary>
        /// <param name="entCode">企业编码</param>
        /// <param name="beginDate">开始时间（工作日）</param>
        /// <param name="workDayCount">工作天数</param>
        /// <returns>截至时间</returns>
        public static DateTime GetWorkEndDate(string entCode, DateTime beginDate, int workDayCount)
        {
            // workDayCount follows the begin date as System.Int32. For example, entCode "E1", a
            // begin date and 3 produce the values {"E1", beginDate, 3} under String, DateTime,
            // Int32.
            return Invoke<DateTime>("GetWorkEndDate", new string[] { "System.String", "System.DateTime", "System.Int32" }, new object[] { entCode, beginDate, workDayCount });
        }
        /// <summary>
        /// 给定一个开始时间（工作日），指定工作日天数，预测截至时间（工作日）（用户级别）
        /// </summary>
        /// <param name="entCode">企业编码</param>
        /// <param name="user_id">用户编号</param>
        /// <param name="beginDate">开始时间（工作日）</param>
        /// <param name="workDayCount">工作天数</param>
        /// <returns>截至时间</returns>
        public static DateTime GetUserWorkEndDate(string entCode, string user_id, DateTime beginDate, int workDayCount)
        {
            // Adds user_id as the second System.String, so the begin date and day count move to
            // positions 2 and 3.
            return Invoke<DateTime>("GetUserWorkEndDate", new string[] { "System.String", "System.String", "System.DateTime", "System.Int32" }, new object[] { entCode, user_id, beginDate, workDayCount });
        }
        /// <summary>
        /// 给定一个开始时间（工作日），指定工作日天数，预测截至时间（工作日）(工作流任务级别）
        /// </summary>
        /// <param name="entCode">企业编码</param>
        /// <param name="instId">流程实例Id</param>
        /// <param name="beginDate">开始时间（工作日）</param>
        /// <param name="workDayCount">工作天数</param>
        /// <returns>截至时间</returns>
        public static DateTime GetWorkEndDateByTask(string entCode, string instId, DateTime beginDate, int workDayCount)
        {
            // Same layout as GetUserWorkEndDate, but the second string is a workflow instance id,
            // instId, rather than a user id.
            return Invoke<DateTime>("GetWorkEndDateByTask", new string[] { "System.String", "System.String", "System.DateTime", "System.Int32" }, new object[] { entCode, instId, beginDate, workDayCount });
        }
    }
}
