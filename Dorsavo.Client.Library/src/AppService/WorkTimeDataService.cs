/*
 * Offers static wrappers for the remote "WorkTimeDataService", covering weekly working hours,
 * company holidays and work days, and per-user leave and overtime records. Each public method
 * builds an array of .NET type names and a matching array of values and forwards them through one
 * connector, created when the class is first used. Overloads with the same method name are told
 * apart by the server only through that type-name list. No values are checked on the client.
 */
using System;
using System.Collections.Generic;
using Dorsavo.Serializers;
using Dorsavo.AppService.WorkTime;

namespace Dorsavo.AppService
{
    /// <summary>
    /// 提供对工作时间的访问。
    /// </summary>
    public static class WorkTimeDataService
    {
        static ConnectorBase _connector = null;

        static WorkTimeDataService()
        {
            _connector = ConnectorBase.GetConnector();
        }

        /// <summary>
        /// Every call in this class goes through one of these three helpers, with an empty typeKey
        /// and the service name "WorkTimeDataService".
        /// </summary>
        static T Invoke<T>(string methodName, string[] argumentTypes, object[] arguments)
        {
            return _connector.Invoke<T>(string.Empty, "WorkTimeDataService", methodName, argumentTypes, arguments);
        }

        static void Invoke(string methodName, string[] argumentTypes, object[] arguments)
        {
            // The connector's void Invoke discards the server's result.
            _connector.Invoke(string.Empty, "WorkTimeDataService", methodName, argumentTypes, arguments);
        }

        /// <summary>
        /// The result is requested from the connector as List&lt;T&gt;. The constraint limits T to
        /// types derived from TimeObjectBase that have a parameterless constructor.
        /// </summary>
        static List<T> GetInvoke<T>(string methodName, string[] argumentTypes, object[] arguments)
            where T : TimeObjectBase,new()
        {
            return _connector.Invoke<List<T>>(string.Empty, "WorkTimeDataService", methodName, argumentTypes, arguments);
        }

        #region 周工作时间

        /// <summary>
        /// 根据参数获取全部周工作时间信息
        /// </summary>
        /// <param name="entCode">帐套编码</param>
        /// <returns></returns>
        public static List<WorkTimeObject> GetWorkTimes(string entCode)
        {
            // The single "System.String" type name selects the one-argument GetWorkTimes overload
            // on the server.
            return GetInvoke<WorkTimeObject>("GetWorkTimes",
                new string[] { typeof(string).FullName },
                new object[] { entCode });
        }

        /// <summary>
        /// 根据参数获取符合条件的周工作时间信息
        /// </summary>
        /// <param name="entCode">帐套编码</param>
        /// <param name="weekday">周一到周日的标记</param>
        /// <returns></returns>
        public static List<WorkTimeObject> GetWorkTimes(string entCode, DayOfWeek weekday)
        {
            // The DayOfWeek value is sent boxed, with type name "System.DayOfWeek". That type name
            // sets it apart from the single-string overload.
            return GetInvoke<WorkTimeObject>("GetWorkTimes",
                new string[] { typeof(string).FullName, typeof(DayOfWeek).FullName },
                new object[] { entCode, weekday });
        }

        /// <summary>
        /// 保存周工作时间信息。
        /// 这是一个更新操作。
        /// </summary>
        /// <param name="entCode">帐套编码</param>
        /// <param name="weekday">周一到周日的标记</param>
        /// <param name="beginHour"></param>
        /// <param name="beginMinute"></param>
        /// <param name="endHour"></param>
        /// <param name="endMinute"></param>
        /// <returns></returns>
        public static bool SetWorkTime(string entCode, DayOfWeek weekday,
            int beginHour, int beginMinute, int endHour, int endMinute)
        {
            // No range check is made here. For example, beginHour 25 or an end time before the
            // start time is sent as given, and the server's bool is returned.
            return Invoke<bool>("SetWorkTime",
                new string[] { typeof(string).FullName, typeof(DayOfWeek).FullName,
                    typeof(int).FullName,typeof(int).FullName,typeof(int).FullName,typeof(int).FullName },
                new object[] { entCode, weekday, beginHour, beginMinute, endHour, endMinute });
        }

        /// <summary>
        /// 删除周休假信息
        /// </summary>
        /// <param name="entCode">帐套编码</param>
        /// <param name="weekday">周一到周日的标记</param>
        /// <returns></returns>
        public static int RemoveWorkTime(string entCode, DayOfWeek weekday)
        {
            // This has the same argument count as the id-based overload below. The second type
            // name, "System.DayOfWeek" here and "System.String" there, is what picks between them.
            return Invoke<int>("RemoveWorkTime",
                new string[] { typeof(string).FullName, typeof(DayOfWeek).FullName },
                new object[] { entCode, weekday });
        }

        /// <summary>
        /// 删除周休假信息
        /// </summary>
        /// <param name="entCode">帐套编码</param>
        /// <param name="wt_id">休假编号</param>
        /// <returns></returns>
        public static int RemoveWorkTime(string entCode, string wt_id)
        {
            // The second argument is an identifier string, and the "System.String" type name
            // routes the call to the id-based removal. The returned int is passed back unchanged.
            return Invoke<int>("RemoveWorkTime",
                new string[] { typeof(string).FullName, typeof(string).FullName },
                new object[] { entCode, wt_id });
        }

        #endregion

        #region 国家法定节假日

        /// <summary>
        /// 根据参数获取全部假日信息
        /// </summary>
        /// <param name="entCode">帐套编码</param>
        /// <returns></returns>
        public static List<HoliDayObject> GetHoliDays(string entCode)
        {
            // The four GetHoliDays overloads send 1 to 4 type names. Each added int narrows the
            // request by year, then month, then day.
            return GetInvoke<HoliDayObject>("GetHoliDays",
                new string[] { typeof(string).FullName },
                new object[] { entCode });
        }

        /// <summary>
        /// 根据参数获取符合条件的假日信息
        /// </summary>
        /// <param name="entCode">帐套编码</param>
        /// <param name="year">年</param>
        /// <returns></returns>
        public static List<HoliDayObject> GetHoliDays(string entCode, int year)
        {
            // One "System.Int32" follows the account code, so this call carries two type names.
            return GetInvoke<HoliDayObject>("GetHoliDays",
                new string[] { typeof(string).FullName, typeof(int).FullName },
                new object[] { entCode, year });
        }

        /// <summary>
        /// 根据参数获取符合条件的假日信息
        /// </summary>
        /// <param name="entCode">帐套编码</param>
        /// <param name="year">年</param>
        /// <param name="month">月</param>
        /// <returns></returns>
        public static List<HoliDayObject> GetHoliDays(string entCode, int year, int month)
        {
            // The year and month are sent as two separate ints. Their order in the value array
            // must match their order in the type-name array.
            return GetInvoke<HoliDayObject>("GetHoliDays",
                new string[] { typeof(string).FullName, typeof(int).FullName, typeof(int).FullName },
                new object[] { entCode, year, month });
        }

        /// <summary>
        /// 根据参数获取符合条件的假日信息
        /// </summary>
        /// <param name="entCode">帐套编码</param>
        /// <param name="year">年</param>
        /// <param name="month">月</param>
        /// <param name="day">日</param>
        /// <returns></returns>
        public static List<HoliDayObject> GetHoliDays(string entCode, int year, int month, int day)
        {
            // Four type names go out: one string followed by three ints for year, month and day.
            // Nothing checks that the date exists, so a value such as month 13 is sent unchanged.
            return GetInvoke<HoliDayObject>("GetHoliDays",
                new string[] { typeof(string).FullName, typeof(int).FullName, typeof(int).FullName, typeof(int).FullName },
                new object[] { entCode, year, month, day });
        }

        /// <summary>
        /// 获取用户的请假信息
        /// </summary>
        /// <param name="user_id">员工编码</param>
        /// <returns></returns>
        public static List<HoliDayPersonal> GetUserHoliDays(string user_id)
        {
            // The user overloads take a user id as the first string instead of an account code.
            // They follow the same 1-to-4 argument narrowing as GetHoliDays.
            return GetInvoke<HoliDayPersonal>("GetUserHoliDays",
                new string[] { typeof(string).FullName },
                new object[] { user_id });
        }

        /// <summary>
        /// 获取用户的请假信息
        /// </summary>
        /// <param name="user_id">员工编码</param>
        /// <param name="year">年</param>
        /// <returns></returns>
        public static List<HoliDayPersonal> GetUserHoliDays(string user_id, int year)
        {
            // The user id comes first, then year.
            return GetInvoke<HoliDayPersonal>("GetUserHoliDays",
                new string[] { typeof(string).FullName, typeof(int).FullName },
                new object[] { user_id, year });
        }

        /// <summary>
        /// 获取用户的请假信息
        /// </summary>
        /// <param name="user_id">员工编码</param>
        /// <param name="year">年</param>
        /// <param name="month">月</param>
        /// <returns></returns>
        public static List<HoliDayPersonal> GetUserHoliDays(string user_id, int year, int month)
        {
            // The user id comes first, then year and month.
            return GetInvoke<HoliDayPersonal>("GetUserHoliDays",
                new string[] { typeof(string).FullName, typeof(int).FullName, typeof(int).FullName },
                new object[] { user_id, year, month });
        }

        /// <summary>
        /// 获取用户的请假信息
        /// </summary>
        /// <param name="user_id">员工编码</param>
        /// <param name="year">年</param>
        /// <param name="month">月</param>
        /// <param name="day">日</param>
        /// <returns></returns>
        public static List<HoliDayPersonal> GetUserHoliDays(string user_id, int year, int month, int day)
        {
            // All four values are forwarded unchanged: the user id, then year, month and day.
            return GetInvoke<HoliDayPersonal>("GetUserHoliDays",
                new string[] { typeof(string).FullName, typeof(int).FullName, typeof(int).FullName, typeof(int).FullName },
                new object[] { user_id, year, month, day });
        }

        /// <summary>
        /// 保存假日信息。
        /// 这是一个更新操作。
        /// </summary>
        /// <param name="entCode">帐套编码</param>
        /// <param name="year">年</param>
        /// <param name="month">月</param>
        /// <param name="day">日</param>
        /// <param name="beginHour"></param>
        /// <param name="beginMinute"></param>
        /// <param name="endHour"></param>
        /// <param name="endMinute"></param>
        /// <returns></returns>
        public static bool SetHoliDay(string entCode, int year, int month, int day,
            int beginHour, int beginMinute, int endHour, int endMinute)
        {
            // Eight type names and eight values are sent in the same order: account code, then
            // date, then start and end times. Adding or moving a parameter means editing both
            // arrays together.
            return Invoke<bool>("SetHoliDay",
                new string[] { typeof(string).FullName, typeof(int).FullName, typeof(int).FullName,
                    typeof(int).FullName,typeof(int).FullName,typeof(int).FullName,
                    typeof(int).FullName,typeof(int).FullName },
                new object[] { entCode, year, month, day, beginHour, beginMinute, endHour, endMinute });
        }

        /// <summary>
        /// 保存用户假日信息。
        /// 这是一个更新操作。
        /// </summary>
        /// <param name="user_id">用户编码</param>
        /// <param name="year">年</param>
        /// <param name="month">月</param>
        /// <param name="day">日</param>
        /// <param name="beginHour"></param>
        /// <param name="beginMinute"></param>
        /// <param name="endHour"></param>
        /// <param name="endMinute"></param>
        /// <returns></returns>
        public static bool SetUserHoliDay(string user_id, int year, int month, int day,
            int beginHour, int beginMinute, int endHour, int endMinute)
        {
            // This has the same eight-argument layout as SetHoliDay, but the first string is a
            // user id and the server method name differs.
            return Invoke<bool>("SetUserHoliDay",
                new string[] { typeof(string).FullName, typeof(int).FullName, typeof(int).FullName,
                    typeof(int).FullName,typeof(int).FullName,typeof(int).FullName,
                    typeof(int).FullName,typeof(int).FullName },
                new object[] { user_id, year, month, day, beginHour, beginMinute, endHour, endMinute });
        }

        /// <summary>
        /// 删除假日信息
        /// </summary>
        /// <param name="entCode">帐套编码</param>
        /// <param name="year">年</param>
        /// <param name="month">月</param>
        /// <param name="day">日</param>
        /// <returns></returns>
        public static int RemoveHoliDay(string entCode, int year, int month, int day)
        {
            // Removal by date sends four type names. The id-based overload below sends two, so the
            // server can tell them apart by count alone.
            return Invoke<int>("RemoveHoliDay",
                new string[] { typeof(string).FullName, typeof(int).FullName, typeof(int).FullName, typeof(int).FullName },
                new object[] { entCode, year, month, day });
        }

        /// <summary>
        /// 删除假日信息
        /// </summary>
        /// <param name="entCode">帐套编码</param>
        /// <param name="hd_id">请假编号</param>
        /// <returns></returns>
        public static int RemoveHoliDay(string entCode, string hd_id)
        {
            // Removal by id sends two "System.String" type names and returns the server's int
            // unchanged.
            return Invoke<int>("RemoveHoliDay",
                new string[] { typeof(string).FullName, typeof(string).FullName, },
                new object[] { entCode, hd_id });
        }

        /// <summary>
        /// 删除用户假日信息
        /// </summary>
        /// <param name="user_id">用户编码</param>
        /// <param name="year">年</param>
        /// <param name="month">月</param>
        /// <param name="day">日</param>
        /// <returns></returns>
        public static int RemoveUserHoliDay(string user_id, int year, int month, int day)
        {
            // This mirrors RemoveHoliDay's date form, with the user id in place of the account
            // code.
            return Invoke<int>("RemoveUserHoliDay",
                new string[] { typeof(string).FullName, typeof(int).FullName, typeof(int).FullName, typeof(int).FullName },
                new object[] { user_id, year, month, day });
        }

        /// <summary>
        /// 删除用户假日信息
        /// </summary>
        /// <param name="user_id">用户编码</param>
        /// <param name="hd_id">请假编号</param>
        /// <returns></returns>
        public static int RemoveUserHoliDay(string user_id, string hd_id)
        {
            // This mirrors RemoveHoliDay's id form, sending two string type names: user id then
            // record id.
            return Invoke<int>("RemoveUserHoliDay",
                new string[] { typeof(string).FullName, typeof(string).FullName, },
                new object[] { user_id, hd_id });
        }

        #endregion

        #region 国家法定工作日

        /// <summary>
        /// 根据参数获取全部工作日信息
        /// </summary>
        /// <param name="entCode">帐套编码</param>
        /// <returns></returns>
        public static List<WorkDayObject> GetWorkDays(string entCode)
        {
            // The GetWorkDays overloads repeat the GetHoliDays pattern, sending 1 to 4 arguments
            // under the method name "GetWorkDays".
            return GetInvoke<WorkDayObject>("GetWorkDays",
                new string[] { typeof(string).FullName },
                new object[] { entCode });
        }

        /// <summary>
        /// 根据参数获取符合条件的工作日信息
        /// </summary>
        /// <param name="entCode">帐套编码</param>
        /// <param name="year">年</param>
        /// <returns></returns>
        public static List<WorkDayObject> GetWorkDays(string entCode, int year)
        {
            // Two type names are sent: account code, then year.
            return GetInvoke<WorkDayObject>("GetWorkDays",
                new string[] { typeof(string).FullName, typeof(int).FullName },
                new object[] { entCode, year });
        }

        /// <summary>
        /// 根据参数获取符合条件的工作日信息
        /// </summary>
        /// <param name="entCode">帐套编码</param>
        /// <param name="year">年</param>
        /// <param name="month">月</param>
        /// <returns></returns>
        public static List<WorkDayObject> GetWorkDays(string entCode, int year, int month)
        {
            // Three type names are sent: account code, year, then month.
            return GetInvoke<WorkDayObject>("GetWorkDays",
                new string[] { typeof(string).FullName, typeof(int).FullName, typeof(int).FullName },
                new object[] { entCode, year, month });
        }

        /// <summary>
        /// 根据参数获取符合条件的工作日信息
        /// </summary>
        /// <param name="entCode">帐套编码</param>
        /// <param name="year">年</param>
        /// <param name="month">月</param>
        /// <param name="day">日</param>
        /// <returns></returns>
        public static List<WorkDayObject> GetWorkDays(string entCode, int year, int month, int day)
        {
            // Four type names are sent. The day is the last int, after year and month.
            return GetInvoke<WorkDayObject>("GetWorkDays",
                new string[] { typeof(string).FullName, typeof(int).FullName, typeof(int).FullName, typeof(int).FullName },
                new object[] { entCode, year, month, day });
        }

        /// <summary>
        /// 根据用户获取个人的加班信息
        /// </summary>
        /// <param name="user_id">员工编码</param>
        /// <returns></returns>
        public static List<WorkDayPersonal> GetUserWorkDays(string user_id)
        {
            // The user-level work-day lists come back as List<WorkDayPersonal> through GetInvoke,
            // keyed by user id.
            return GetInvoke<WorkDayPersonal>("GetUserWorkDays",
                new string[] { typeof(string).FullName },
                new object[] { user_id });
        }

        /// <summary>
        /// 根据用户获取个人的加班信息
        /// </summary>
        /// <param name="user_id">员工编码</param>
        /// <param name="year">年</param>
        /// <returns></returns>
        public static List<WorkDayPersonal> GetUserWorkDays(string user_id, int year)
        {
            // Two type names are sent: user id, then year.
            return GetInvoke<WorkDayPersonal>("GetUserWorkDays",
                new string[] { typeof(string).FullName, typeof(int).FullName },
                new object[] { user_id, year });
        }

        /// <summary>
        /// 根据用户获取个人的加班信息
        /// </summary>
        /// <param name="user_id">员工编码</param>
        /// <param name="year">年</param>
        /// <param name="month">月</param>
        /// <returns></returns>
        public static List<WorkDayPersonal> GetUserWorkDays(string user_id, int year, int month)
        {
            // Three type names are sent: user id, year, then month.
            return GetInvoke<WorkDayPersonal>("GetUserWorkDays",
                new string[] { typeof(string).FullName, typeof(int).FullName, typeof(int).FullName },
                new object[] { user_id, year, month });
        }

        /// <summary>
        /// 根据用户获取个人的加班信息
        /// </summary>
        /// <param name="user_id">员工编码</param>
        /// <param name="year">年</param>
        /// <param name="month">月</param>
        /// <param name="day">日</param>
        /// <returns></returns>
        public static List<WorkDayPersonal> GetUserWorkDays(string user_id, int year, int month, int day)
        {
            // Four type names are sent: user id, then year, month and day.
            return GetInvoke<WorkDayPersonal>("GetUserWorkDays",
                new string[] { typeof(string).FullName, typeof(int).FullName, typeof(int).FullName, typeof(int).FullName },
                new object[] { user_id, year, month, day });
        }

        /// <summary>
        /// 保存工作日信息。
        /// 这是一个更新操作。
        /// </summary>
        /// <param name="entCode">帐套编码</param>
        /// <param name="year">年</param>
        /// <param name="month">月</param>
        /// <param name="day">日</param>
        /// <param name="beginHour"></param>
        /// <param name="beginMinute"></param>
        /// <param name="endHour"></param>
        /// <param name="endMinute"></param>
        /// <returns></returns>
        public static bool SetWorkDay(string entCode, int year, int month, int day, 
            int beginHour, int beginMinute, int endHour, int endMinute)
        {
            // This has the same eight-argument layout as SetHoliDay under the method name
            // "SetWorkDay". No time values are checked, and the server's bool is returned.
            return Invoke<bool>("SetWorkDay",
                new string[] { typeof(string).FullName, typeof(int).FullName, typeof(int).FullName,
                    typeof(int).FullName,typeof(int).FullName,typeof(int).FullName,
                    typeof(int).FullName,typeof(int).FullName },
                new object[] { entCode, year, month, day, beginHour, beginMinute, endHour, endMinute });
        }

        /// <summary>
        /// 保存用户加班信息。
        /// 这是一个更新操作。
        /// </summary>
        /// <param name="user_id">用户编码</param>
        /// <param name="year">年</param>
        /// <param name="month">月</param>
        /// <param name="day">日</param>
        /// <param name="beginHour"></param>
        /// <param name="beginMinute"></param>
        /// <param name="endHour"></param>
        /// <param name="endMinute"></param>
        /// <returns></returns>
        public static bool SetUserWorkDay(string user_id, int year, int month, int day,
            int beginHour, int beginMinute, int endHour, int endMinute)
        {
            // Like SetUserHoliDay, this sends the user id first, then date and time, under
            // "SetUserWorkDay".
            return Invoke<bool>("SetUserWorkDay",
                new string[] { typeof(string).FullName, typeof(int).FullName, typeof(int).FullName,
                    typeof(int).FullName,typeof(int).FullName,typeof(int).FullName,
                    typeof(int).FullName,typeof(int).FullName },
                new object[] { user_id, year, month, day, beginHour, beginMinute, endHour, endMinute });
        }

        /// <summary>
        /// 删除工作日信息
        /// </summary>
        /// <param name="entCode">帐套编码</param>
        /// <param name="year">年</param>
        /// <param name="month">月</param>
        /// <param name="day">日</param>
        /// <returns></returns>
        public static int RemoveWorkDay(string entCode, int year, int month, int day)
        {
            // Date-based removal sends four type names. The id-based overload below sends two.
            return Invoke<int>("RemoveWorkDay",
                new string[] { typeof(string).FullName, typeof(int).FullName, typeof(int).FullName, typeof(int).FullName },
                new object[] { entCode, year, month, day });
        }

        /// <summary>
        /// 删除工作日信息
        /// </summary>
        /// <param name="entCode">帐套编码</param>
        /// <param name="wd_id">加班编号</param>
        /// <returns></returns>
        public static int RemoveWorkDay(string entCode, string wd_id)
        {
            // Removal by id sends two "System.String" type names and returns the server's int
            // unchanged.
            return Invoke<int>("RemoveWorkDay",
                new string[] { typeof(string).FullName, typeof(string).FullName, },
                new object[] { entCode, wd_id });
        }

        /// <summary>
        /// 删除用户工作日信息
        /// </summary>
        /// <param name="user_id">用户编码</param>
        /// <param name="year">年</param>
        /// <param name="month">月</param>
        /// <param name="day">日</param>
        /// <returns></returns>
        public static int RemoveUserWorkDay(string user_id, int year, int month, int day)
        {
            // User removal by date: user id, year, month and day, under the method name
            // "RemoveUserWorkDay".
            return Invoke<int>("RemoveUserWorkDay",
                new string[] { typeof(string).FullName, typeof(int).FullName, typeof(int).FullName, typeof(int).FullName },
                new object[] { user_id, year, month, day });
        }

        /// <summary>
        /// 删除用户工作日信息
        /// </summary>
        /// <param name="user_id">用户编码</param>
        /// <param name="wd_id">加班编号</param>
        /// <returns></returns>
        public static int RemoveUserWorkDay(string user_id, string wd_id)
        {
            // User removal by id: two strings, user id then record id.
            return Invoke<int>("RemoveUserWorkDay",
                new string[] { typeof(string).FullName, typeof(string).FullName, },
                new object[] { user_id, wd_id });
        }
        #endregion

        /// <summary>
        /// 复制源年份的节假日信息到目标年
        /// </summary>
        /// <param name="entCode">帐套编码</param>
        /// <param name="sourceYear">复制的源年份</param>
        /// <param name="destYear">复制的目标年份</param>
        public static object CopyYearHoliday(string entCode,int sourceYear,int destYear)
        {
            // Three type names are sent: account code, source year, then destination year. The
            // result is returned as a plain object, exactly as the server sends it.
            return Invoke<object>("CopyYearHoliday",
                 new string[] { typeof(string).FullName,typeof(int).FullName,typeof(int).FullName },
                 new object[] {entCode ,sourceYear,destYear });
        }

    }
}
