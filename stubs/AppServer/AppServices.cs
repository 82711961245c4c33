// Part of the application server stand-in (see Program.cs): ServiceNo 1100, the calls that the
// client's service classes (GlobalService, ConfigManager, ...) send through TcpConnector. The calls
// not served here by name are answered in Answers.cs.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using Dorsavo.DataEntity;
using Dorsavo.Serializers;
using Dorsavo.Utils;

namespace Dorsavo.Stubs.AppServer
{
    partial class AppServices
    {
        readonly string _dataDir;
        readonly ClientCode _client;
        readonly Dictionary<string, Dictionary<string, object>> _sessions = new Dictionary<string, Dictionary<string, object>>();
        // The last id given per sequence; the first is above the ids of the data files.
        const int FirstSequenceId = 1000;
        readonly Dictionary<int, int> _sequences = new Dictionary<int, int>();
        // The passwords' digests changed in this run, by USER_ID; SYS_USER.txt stays as it is.
        readonly Dictionary<string, string> _passwords = new Dictionary<string, string>();

        public AppServices(string dataDir)
        {
            _dataDir = dataDir;
            // The client's assemblies: beside the stand-in, and in the client folder that
            // settings.txt names (relative to the stand-in's folder) with its Business folder.
            string clientDir = Path.Combine(dataDir, ReadSetting("ClientFolder") ?? ".");
            _client = new ClientCode(dataDir, clientDir, Path.Combine(clientDir, "Business"));
        }

        /// <summary>Whether the session key belongs to a logged-in user.</summary>
        public bool IsSession(string sessionId)
        {
            lock (_sessions)
            {
                return sessionId != null && _sessions.ContainsKey(sessionId);
            }
        }

        /// <summary>The body is StoreBase.ToBytes(List{typeKey, service, method, argTypes, args});
        /// the reply body is the result (or the exception of a failing call) the same way, or nothing
        /// for null.</summary>
        public void Handle(NameValueCollection head, byte[] body, Reply reply)
        {
            var call = (IList)StoreBase.FromBytes(body);
            string service = (string)call[1];
            string method = (string)call[2];
            object[] args = call[4] as object[] ?? new object[0];
            object result;
            try
            {
                // A session key that is not logged in (as after a restart of the server) ends the
                // client's session, which goes back to its login; calls with no key, before the
                // login, pass.
                string sessionId = head["DORSAVO_TOKEN"];
                if (!string.IsNullOrEmpty(sessionId) && !IsSession(sessionId))
                    throw new TelleraTimeoutException();
                result = Invoke(service, method, call[3] as string[], args);
            }
            catch (Exception ex)
            {
                // A failing service answers with its exception, which TcpConnector throws.
                result = ex;
            }
            if (result != null) reply.Body = StoreBase.ToBytes(result, false);
        }

        object Invoke(string service, string method, string[] argTypes, object[] args)
        {
            switch (service + "." + method)
            {
                case "GlobalService.LoginSystem":
                    return LoginSystem((string)args[0], (string)args[1], args[4] as IDictionary);
                case "GlobalService.LogoutSystem":
                    lock (_sessions)
                    {
                        _sessions.Remove((string)args[0]);
                    }
                    return null;
                case "SystemParam.GetOnlineView":
                    // The users of the logged-in sessions, of the department asked (all at the tree's
                    // root, 0), in the columns that 501 shows.
                    var online = new TelleraDataTable("Table");
                    online.Columns.Add("ORGAN_ID", typeof(int));
                    online.Columns.Add("ROLE_ID", typeof(int));
                    lock (_sessions)
                    {
                        foreach (Dictionary<string, object> user in _sessions.Values)
                            if ((int)args[0] == 0 || Convert.ToString(user["ORGAN_ID"]) == Convert.ToString(args[0]))
                                online.Rows.Add(user["ORGAN_ID"], user["ROLE_ID"]);
                    }
                    online.AcceptChanges();
                    return online;
                case "GlobalService.EncryptPswd":
                    // The password as SYS_USER.txt keeps it and the login checks it: its MD5 digest.
                    return Algorism.MD5Digest((string)args[0]);
                case "GlobalService.GetUserMenus":
                    return new List<object> { true, ReadTable("SYS_MENUS.txt", "SYS_MENUS", true) };
                case "GlobalService.SendHeartbeat":
                    // A heartbeat keeps a known session; any other is refused.
                    if (!IsSession((string)args[0]))
                        throw new KeyNotFoundException("unknown session key: " + args[0]);
                    return null;
                case "GlobalService.GetSysParam":
                    return new List<object> { true, ReadSetting("SysParam." + args[0]) ?? args[1] };
                case "GlobalService.GetConfigValue":
                    // The value of the parameter's row of SYS_CONFIG.txt, as 111 lists it, else the default.
                    DataRow[] config = DataFile("SYS_CONFIG").Select("CONFIG_ID = " + Convert.ToInt64(args[0]));
                    return new List<object> { true, config.Length > 0 ? config[0]["CONFIG_VALUE"] : args[2] };
                case "ConfigManager.GetAppTitle":
                    return ReadSetting("AppTitle");
                case "GlobalService.GetSequenceMaxId":
                    return new List<object> { true, NextId((int)args[0]).ToString() };
                case "ECS_OAFlow_Service.AddFlowNode":
                    // The new step alone (not the data file's steps), echoed as a server that inserts it
                    // would: a new id, after the current step, valid once it has receivers.
                    TelleraDataTable node = DataFile(service + ".QueryFlowNodes");
                    node.Clear();
                    node.Rows.Add(NextId(1), (int)args[1] + 1, args[2], false);
                    return node;
                case "ECS_OAFlow_Service.AppCreateFlowInst":
                    // A new instance (a new id) of the flow's form fields that are not deleted, to fill in.
                    DataTable instForm = RowsOf(Answer(service, method, argTypes, args), service + ".AppQueryFlowForm", "FLOW_ID", args[0], "IS_DELETED", false);
                    int instId = NextId(1);
                    foreach (DataRow field in instForm.Rows) field["INST_ID"] = instId;
                    instForm.AcceptChanges();
                    return instForm;
                case "ECS_UserRightService.HasUseRight":
                    return IsAdmin((string)args[0]);
                case "ECS_CloudFileService.FileIsCanUpload":
                    // No file of someone else's is overwritten: the stand-in keeps no file records.
                    return true;
                case "ECS_StandingBook_Service.GetEntLogo":
                    // The enterprise's logo: a blank placeholder image beside the stand-in.
                    return File.ReadAllBytes(Path.Combine(_dataDir, "Ent_Logo.jpg"));
                case "ClientLibraryServices.ModuleContainer_RefreshModule":
                    // The page asked and its modules; a page that is not there has HASPAGE 0 and none.
                    var page = (TelleraDataSet)Answer(service, method, argTypes, args);
                    RowsOf(page[0], service + "." + method + ".0", "PAGE_NUM", args[0]);
                    RowsOf(page[1], service + "." + method + ".1", "PAGE_NUM", args[0]);
                    if (page[0].Rows.Count == 0) page[0].Rows.Add(page[0].NewRow());
                    page[0].AcceptChanges();
                    return page;
                case "PlatformDesingerService.Tellera402_Config_PageLoaded":
                    // The modules that can be placed, and those that the template asked places (none
                    // for a new one).
                    var template = (TelleraDataSet)Answer(service, method, argTypes, args);
                    RowsOf(template[1], service + "." + method + ".1", "INTERNAL_ID", args[0]);
                    return template;
                case "SysMngMiscService.Tellera104_tvSystem_SelectedItemChanged":
                    return RowsOf(Answer(service, method, argTypes, args), "SYS_MENUS", "SYS_ID", args[0]);
                case "SysMngMiscService.Tellera202RightSet_PageLoaded":
                    var rightSet = (TelleraDataSet)Answer(service, method, argTypes, args);
                    RowsOf(rightSet[0], "SYS_MENUS");
                    return rightSet;
                case "SysMngMiscService.Tellera203_LvEntList_PagerQuery":
                case "SysMngMiscService.Tellera203_tvOrganTree_PagerQuery":
                case "SysMngMiscService.Tellera203_tvRoleTree_PagerQuery":
                    // [count, page table] of the enterprise's users, of the department or role that
                    // the tree names (all at its root, "0"); they are its staff (user tag ""), none
                    // of another tag.
                    var users = (DataTable)((List<object>)Answer(service, method, argTypes, args))[1];
                    string treeColumn = method.Contains("Organ") ? "ORGAN_ID" : method.Contains("Role") ? "ROLE_ID" : null;
                    if (treeColumn != null && Convert.ToString(args[3]) != "") users.Clear();
                    else if (treeColumn != null && Convert.ToString(args[4]) != "0") RowsOf(users, "SYS_USER", "ENT_CODE", args[2], treeColumn, args[4]);
                    else RowsOf(users, "SYS_USER", "ENT_CODE", args[2]);
                    return new List<object> { users.Rows.Count, users };
                case "SysMngMiscService.Tellera203_QueryUser":
                case "SysMngMiscService.Tellera203_EntMng_QueryUser":
                    // The enterprise's users whose id, name or phone holds the text sought.
                    DataTable found = RowsOf(Answer(service, method, argTypes, args), "SYS_USER", "ENT_CODE", args[0]);
                    foreach (DataRow row in found.Select())
                        if (!new[] { "USER_ID", "USER_NAME", "MOBILEPHONE" }.Any(c => found.Columns.Contains(c) && Convert.ToString(row[c]).Contains(Convert.ToString(args[1]))))
                            row.Delete();
                    found.AcceptChanges();
                    return found;
                case "SysMngMiscService.Tellera112_PageLoaded":
                    var dictSet = (TelleraDataSet)Answer(service, method, argTypes, args);
                    RowsOf(dictSet[0], "SYS_SYSTEM");
                    RowsOf(dictSet[1], "SYS_DICTMASTER");
                    return dictSet;
                case "GlobalService.GetDictTable":
                case "SysMngMiscService.Tellera112_TvDictTypes_SelectedItemChanged":
                    // A dictionary type's items, of every enterprise.
                    return RowsOf(Answer(service, method, argTypes, args), "SYS_DICTITEMS", "TYPE_ID", args[0]);
                case "SysMngMiscService.Tellera111_TvDictTypes_SelectedItemChanged":
                    return RowsOf(Answer(service, method, argTypes, args), "SYS_CONFIG", "SYS_ID", args[0]);
                case "SysMngMiscService.Tellera113_PageLoaded":
                    return RowsOf(Answer(service, method, argTypes, args), "SYS_SYSTEM");
                case "SysMngMiscService.Tellera113_tvSystem_SelectedItemChanged":
                    return RowsOf(Answer(service, method, argTypes, args), "SYS_SEQUENCE", "SYS_ID", args[0]);
                case "SysMngMiscService.Tellera113_dgSequence_SelectionChanged":
                    return RowsOf(Answer(service, method, argTypes, args), "SYS_SEQASSORT", "SEQ_ID", args[0]);
                case "SysMngMiscService.Tellera202RightSet_ShowFlowRight":
                    var flowSet = (TelleraDataSet)Answer(service, method, argTypes, args);
                    RowsOf(flowSet[0], "SYS_SYSTEM");
                    RowsOf(flowSet[1], "WF_WORKFLOW");
                    return flowSet;
                case "BaiduMapService.GpsToBd09ll":
                case "BaiduMapService.Bd09llToGps":
                    // "lat,lng" as given: the plain map pages here take GPS positions as they are.
                    return string.Format(CultureInfo.InvariantCulture, "{0},{1}", args[0], args[1]);
                case "ECS_StandingBook_Service.QueryCarTable":
                case "ECS_AppService.QueryCarInfo":
                case "ECS_AppService.Tellera3201_QueryCarTableV2":
                    // A car found by its number, as its add or edit has just saved it (the stand-in
                    // keeps no cars, so its other fields are empty); "0" and "" find none.
                    var cars = (TelleraDataTable)Answer(service, method, argTypes, args);
                    cars.Rows.Clear();
                    if (!cars.Columns.Contains("CAR_NUM")) cars.Columns.Add("CAR_NUM");
                    if (Convert.ToString(args[1]) != "0" && Convert.ToString(args[1]) != "")
                    {
                        DataRow car = cars.NewRow();
                        car["CAR_NUM"] = args[1];
                        cars.Rows.Add(car);
                    }
                    cars.AcceptChanges();
                    return cars;
                case "ECS_Article_Service.DocMasterAdd":
                    return NextId(1);
                case "ECS_AppService.InsertCarInfo_V2":
                    // The new car's number.
                    return NextId(1).ToString();
                case "ECS_Article_Service.DocAttachAdd":
                case "ECS_UseDict_Service.AddUseDictItem":
                case "ECS_UseDict_Service.AddUseAddrItem":
                case "ClientLibraryServices.AddStatementDictItem":
                    // The new record's id.
                    return (long)NextId(1);
                case "ECS_Article_Service.QueryDocDetails":
                    // The article the page opens, found by its id; its parts from the data file.
                    var doc = (TelleraDataSet)Answer(service, method, argTypes, args);
                    if (doc[0].Rows.Count == 0) doc[0].Rows.Add(doc[0].NewRow());
                    doc[0].Rows[0]["DOC_ID"] = args[0];
                    doc[0].AcceptChanges();
                    return doc;
                case "ECS_BusinessService.QueryChargeDetail":
                    // A charge the stand-in does not keep: its tables have no rows.
                    var charge = (TelleraDataSet)Answer(service, method, argTypes, args);
                    charge.ForEach(t => t.Rows.Clear());
                    return charge;
                case "ECS_StandingBook_Service.QueryCarRecordTable":
                    // The ledger's pages add, delete and save records by the table's key.
                    var records = (TelleraDataTable)Answer(service, method, argTypes, args);
                    records.PrimaryKey = new[] { records.Columns["RECORD_ID"] };
                    return records;
                case "IWorkflowEngineService.GetFlowInstanceList":
                    // The flow host adds, updates and sends the instances of WF_INSTANCE by their key.
                    var instances = (TelleraDataTable)Answer(service, method, argTypes, args);
                    instances.TableName = "WF_INSTANCE";
                    instances.PrimaryKey = new[] { instances.Columns["INST_ID"] };
                    return instances;
                case "ECS_AppService.CarUseChartStatistic_V2":
                    // Type 1 counts the uses of today, yesterday, the week, the month and in all: none.
                    var uses = (TelleraDataTable)Answer(service, method, argTypes, args);
                    if ((int)args[1] != 1) return uses;
                    uses.Rows.Clear();
                    for (int i = 0; i < 5; i++)
                    {
                        DataRow use = uses.NewRow();
                        use["USE_COUNT"] = 0;
                        uses.Rows.Add(use);
                    }
                    uses.AcceptChanges();
                    return uses;
                case "SysMngMiscService.DownUserImportTemplate":
                    // The server's import templates are not here: an empty sheet of the name that the
                    // import reads.
                    return Workbook(new DataTable(), "用户信息名册", 0, 0, 0, null);
                case "ECS_BusinessService.DownCarImportTemplate":
                    return Workbook(new DataTable(), "车辆信息名册", 0, 0, 0, null);
                case "ExportServices.ExportExcel":
                    return Workbook((DataTable)args[0], (string)args[1], 0, 0, 0, args[2] as IList<string>);
                case "ECS_OAFlow_Service.FlowInstCountExport":
                    return Workbook((DataTable)args[0], null, 0, 0, 0, null);
                case "ExportServices.FillExcel":
                    return Workbook((DataTable)args[0], null, (int)args[2], (int)args[3], (int)args[4], args[5] as IList<string>);
                case "ExportServices.QueryExportExcel":
                    return Workbook(SqlTable((string)args[1]), (string)args[2], 0, 0, 0, null);
                case "ExportServices.QueryFillExcel":
                    return Workbook(SqlTable((string)args[1]), null, (int)args[3], (int)args[4], (int)args[5], null);
                case "ECS_AppService.QueryExportChargeDetail":
                case "ECS_AppService.QueryExportCarStat":
                    // Business queries whose columns are the server's own: an empty sheet.
                    return Workbook(new DataTable(), null, 0, 0, 0, null);
                case "ECS_CarIntf_Service.YKCZ_API_OnlineOrder":
                    // A payment through the card operator, which is not here: refused, no order is made.
                    throw new TelleraException("油卡充值须经发卡方支付，此处不受理！");
                case "ECS_OAFlow_Service.FlowInstDataStat":
                    // 3604's tab 2 makes a grid column of each column after its three: its data file's
                    // columns alone, not those that tab 1's lambda in the same method reads.
                    return DataFile(service + "." + method);
                case "UserService.VerifyUserPswd":
                    return IsPassword(FindUser((string)args[0]), (string)args[1]);
                case "UserService.UpdatePassword":
                    DataRow userRow = FindUser((string)args[0]);
                    if (!IsPassword(userRow, (string)args[1]))
                        throw new TelleraException("用户不存在或原密码错误！");
                    lock (_passwords)
                    {
                        _passwords[Convert.ToString(userRow["USER_ID"])] = Algorism.MD5Digest((string)args[2] ?? string.Empty);
                    }
                    return true;
                default:
                    return Answer(service, method, argTypes, args);
            }
        }

        /// <summary>A new id of the sequence, each call.</summary>
        int NextId(int sequence)
        {
            lock (_sequences)
            {
                int id;
                return _sequences[sequence] = _sequences.TryGetValue(sequence, out id) ? id + 1 : FirstSequenceId;
            }
        }

        /// <summary>The row of SYS_USER.txt whose USER_ID is the login name, or null.</summary>
        DataRow FindUser(string loginName)
        {
            DataRow userRow = null;
            foreach (DataRow row in ReadTable("SYS_USER.txt", "SYS_USER", false).Rows)
            {
                if (string.Equals(Convert.ToString(row["USER_ID"]), loginName, StringComparison.OrdinalIgnoreCase))
                    userRow = row;
            }
            return userRow;
        }

        /// <summary>The user's password digest: as changed in this run, else USER_PSWD.</summary>
        string Password(DataRow userRow)
        {
            lock (_passwords)
            {
                string pswd;
                return _passwords.TryGetValue(Convert.ToString(userRow["USER_ID"]), out pswd) ? pswd : Convert.ToString(userRow["USER_PSWD"]);
            }
        }

        /// <summary>Whether the user (a row of SYS_USER.txt, or null) has this password.</summary>
        bool IsPassword(DataRow userRow, string pswd)
        {
            return userRow != null && Password(userRow) == Algorism.MD5Digest(pswd ?? string.Empty);
        }

        /// <summary>Whether the user of SYS_USER.txt is an administrator (ADMIN_ID is USER_ID), who
        /// holds every right, as the menu tree gives it every menu.</summary>
        bool IsAdmin(string userId)
        {
            DataRow userRow = FindUser(userId);
            return userRow != null && Convert.ToString(userRow["ADMIN_ID"]) == Convert.ToString(userRow["USER_ID"]);
        }

        /// <summary>[1, session id, user row] when the name and password match a row of SYS_USER.txt,
        /// else [0, message]. USER_PSWD holds the MD5 digest of the password; the client sends that
        /// digest back with IsEncrypt=1 when it logs in with the password it saved.</summary>
        List<object> LoginSystem(string loginName, string inputPswd, IDictionary attachValues)
        {
            DataRow userRow = FindUser(loginName);
            if (userRow == null)
                return new List<object> { 0, "用户 " + loginName + " 不存在！" };

            string pswd = Password(userRow);
            bool isEncrypt = attachValues != null && Convert.ToString(attachValues["IsEncrypt"]) == "1";
            if (pswd != (isEncrypt ? inputPswd : Algorism.MD5Digest(inputPswd ?? string.Empty)))
                return new List<object> { 0, "密码错误！" };

            var user = new Dictionary<string, object>();
            foreach (DataColumn column in userRow.Table.Columns)
            {
                user[column.ColumnName] = userRow[column];
            }
            // The digest the client saves for its next login, as changed in this run.
            user["USER_PSWD"] = pswd;
            string sessionId = Guid.NewGuid().ToString("N");
            lock (_sessions)
            {
                _sessions[sessionId] = user;
            }
            return new List<object> { 1, sessionId, user };
        }

        /// <summary>Reads a tab-separated file whose first line names the columns. A column named
        /// "NAME:Type" is of that System type (an empty value is null); else, when typed, a column whose
        /// values are all whole numbers is int, all True/False is bool; other columns are string.</summary>
        DataTable ReadTable(string fileName, string tableName, bool typed)
        {
            var lines = new List<string[]>();
            foreach (string line in File.ReadAllLines(Path.Combine(_dataDir, fileName), Encoding.UTF8))
            {
                if (line.Trim().Length > 0 && !line.StartsWith("#")) lines.Add(line.Split('\t'));
            }
            var table = new DataTable(tableName);
            for (int c = 0; c < lines[0].Length; c++)
            {
                bool isInt = typed, isBool = typed;
                for (int r = 1; r < lines.Count; r++)
                {
                    string value = c < lines[r].Length ? lines[r][c] : "";
                    int i;
                    bool b;
                    // A code with leading zeros, such as 0001, stays text.
                    isInt &= int.TryParse(value, out i) && (value == "0" || !value.StartsWith("0"));
                    isBool &= bool.TryParse(value, out b);
                }
                string[] header = lines[0][c].Split(':');
                Type type = header.Length > 1 ? Type.GetType("System." + header[1], true)
                    : lines.Count > 1 && isInt ? typeof(int) : lines.Count > 1 && isBool ? typeof(bool) : typeof(string);
                table.Columns.Add(header[0], type);
            }
            for (int r = 1; r < lines.Count; r++)
            {
                DataRow row = table.NewRow();
                for (int c = 0; c < table.Columns.Count && c < lines[r].Length; c++)
                {
                    if (lines[r][c].Length > 0 || table.Columns[c].DataType == typeof(string))
                        row[c] = Convert.ChangeType(lines[r][c], table.Columns[c].DataType);
                }
                table.Rows.Add(row);
            }
            return table;
        }

        /// <summary>A "name=value" line of settings.txt, or null.</summary>
        string ReadSetting(string name)
        {
            foreach (string line in File.ReadAllLines(Path.Combine(_dataDir, "settings.txt"), Encoding.UTF8))
            {
                int index = line.IndexOf('=');
                if (!line.StartsWith("#") && index > 0 && line.Substring(0, index).Trim() == name)
                    return line.Substring(index + 1).Trim();
            }
            return null;
        }
    }
}
