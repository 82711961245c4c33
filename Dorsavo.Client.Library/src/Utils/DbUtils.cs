/*
 * Static helpers that turn level-coded tables into trees and flat lists, and that compute and
 * check those codes. A code rule is a string of digits, each the length of one level, so a row's
 * level follows from the length of its code and its parent is the prefix one level shorter.
 * BuildCodeTree and AddCodeTreeToItems find an optional start row by id, then recurse through
 * CreateCodeTreeChild or CreateCodeItemChild, selecting children with DataTable.Select on code
 * length and prefix. GetTreeNextCode and GetTableChildCode derive the next free code at a level
 * from the rule's seed and increment strings, through GetLevelSeed, GetLevelInc and IncCode. Other
 * helpers check keys in the database, read the server clock, number detail rows as master key plus
 * separator plus zero-padded counter, and validate rules and codes.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Collections;
using System.Windows.Controls;

using Dorsavo.Controls;
using Dorsavo.Query;
using Dorsavo.DataSource;
using Dorsavo.AppService;

namespace Dorsavo.Utils
{
    /// <summary>
    /// 提供数据库更新查询方法的静态类。
    /// </summary>
    public static class DbUtils
    {
        #region 私有成员及构造函数

        /// <summary>不存在相应列名异常的提示字符串</summary>
        private static String sNoExistsColumn = "不存在数据列 {0} ！";
        /// <summary>默认的编码规则</summary>
        public static Dictionary<Int32, CodeRuleInfo> CodeRules;
        /// <summary>
        /// 静态构造函数，设置默认编码规则
        /// </summary>
        static DbUtils()
        {
            // Keys 1, 2 and 3 are read by the city, organ and role wrappers below at call time, so
            // replacing an entry in this public dictionary changes what those wrappers build. In
            // every entry the seed and increment strings are as long as the rule's digits added
            // up: 2+2+2+3+3 = 12 for "22233", 2+3+3+3+3 = 14 for "23333", and 2+2+2+2+2 = 10 for
            // "22222". GetLevelSeed and GetLevelInc cut those strings by the same offsets.
            CodeRules = new Dictionary<Int32, CodeRuleInfo>();
            CodeRules.Add(1, new CodeRuleInfo() { CodeRule = "22233", CodeSeed = "010101001001", CodeInc = "010101001001", IdField = "CITY_ID", CodeField = "CITY_CODE", TextField = "CITY_NAME" });
            CodeRules.Add(2, new CodeRuleInfo() { CodeRule = "23333", CodeSeed = "01001001001001", CodeInc = "01001001001001", IdField = "ORGAN_ID", CodeField = "ORGAN_CODE", TextField = "ORGAN_NAME" });
            CodeRules.Add(3, new CodeRuleInfo() { CodeRule = "22222", CodeSeed = "0101010101", CodeInc = "0101010101", IdField = "ROLE_ID", CodeField = "ROLE_CODE", TextField = "ROLE_NAME" });
        }

        #endregion

        #region 构造代码树
         
        /// <summary>
        /// 根据指定的数据源和树型控件构造节点树。
        /// 例如：绑定地域、机构或角色树。
        /// </summary>
        /// <param name="codeTree">用户要绑定数据的树型控件。</param>
        /// <param name="codeTable">存放代码规则的数据表。</param>
        public static void BuildCodeTree(TelleraTreeView codeTree, DataTable codeTable, String codeRule, String idField, String codeField, String textField, String pidValue, Boolean hasRootNode, String rootNodeText, BuildCodeTreeCallback handler = null, Boolean isNeedSort = true)
        {
            // Delegates to the IList overload and supplies a creator that wraps each row in a
            // TelleraTreeViewItem, so the generic recursion can be reused for any item collection.
            BuildCodeTree(
                codeTree.Items, codeTable,
                codeRule, idField, codeField, textField, pidValue,
                hasRootNode, rootNodeText,
                e =>
                {
                    // The root placeholder has no row, so it is built from its code; every other
                    // item is built from the trimmed value of the id column.
                    TelleraTreeViewItem currTreeItem = new TelleraTreeViewItem(e.Row == null ? e.Code : DbValueConvert.ToString(e.Row[idField], "").Trim())
                    {
                        TreeId = e.Id,
                        TreeCode = e.Code,
                        Header = e.Header
                    };
                    // Setting Node and Items is what the generic builder relies on: it adds e.Node
                    // to the current collection and then fills e.Items with that item's children.
                    e.Node = currTreeItem;
                    e.Items = currTreeItem.Items;
                    // The callback runs right after each item is made and before its children are
                    // added; for the root placeholder it receives a null row.
                    if (handler != null)
                        handler(currTreeItem, e.Row);
                }, isNeedSort);
        }
        /// <summary>
        /// 创建代码树。
        /// </summary>
        /// <param name="codeItems">用来存放下级项的集合。</param>
        /// <param name="codeTable">数据表。</param>
        /// <param name="codeRule">编码规则。</param>
        /// <param name="idField">关键数据列名。</param>
        /// <param name="codeField">代码数据列名。</param>
        /// <param name="textField">名称显示列名。</param>
        /// <param name="pidValue">根的关键值，一般为代码规则中的0级。</param>
        /// <param name="hasRootNode">是否有根节点标志。</param>
        /// <param name="rootNodeText">根节点的显示字符串。</param>
        /// <param name="creater">数据项构造器。</param>
        /// <param name="isNeedSort">是否需要排序。</param>
        public static void BuildCodeTree(IList codeItems, DataTable codeTable, String codeRule, String idField, String codeField, String textField, String pidValue, Boolean hasRootNode, String rootNodeText, CodeTreeItemCreater creater, Boolean isNeedSort = true)
        {
            // 核对数据列
            if (codeTable.Columns.IndexOf(idField) == -1) throw new TelleraException(String.Format(sNoExistsColumn, idField));
            // All three columns are checked before the target is cleared, so a missing column
            // throws and leaves the existing items in place.
            if (codeTable.Columns.IndexOf(codeField) == -1) throw new TelleraException(String.Format(sNoExistsColumn, codeField));
            if (codeTable.Columns.IndexOf(textField) == -1) throw new TelleraException(String.Format(sNoExistsColumn, textField));
            // 清空目标集和
            codeItems.Clear();
            // 如果有根节点标志，则加入根节点
            if (hasRootNode)
            {
                // The root placeholder gets id "0" and an empty code, so it consumes no level of
                // the code rule.
                TreeItemCreaterEventArgs e = new TreeItemCreaterEventArgs(null, "0", "", rootNodeText);
                creater(e);
                codeItems.Add(e.Node);
                // From here on new items go under the root placeholder instead of the top-level
                // collection, which nests the whole tree below it.
                codeItems = e.Items;
            }
            // If no row matches pidValue, or pidValue is "0" or empty, currCode stays empty and
            // the recursion starts from the first level, building the full tree.
            String currCode = "";
            // 如果pidValue为空，则本方法中只是加入根节点
            if (pidValue != "0" && pidValue != "")
            {
                // 在codeTable中找到相应的项
                foreach (DataRow row in codeTable.Rows)
                {
                    // A null or empty id counts as "0", and the id is trimmed before comparing, so
                    // padded key values still match pidValue.
                    String id = DbValueConvert.ToString(row[idField], "");
                    if (String.IsNullOrEmpty(id))
                        id = "0";
                    if (id.Trim() == pidValue)
                    {
                        // The matched row's trimmed code becomes the prefix from which its
                        // descendants are selected; only the first matching row is used.
                        currCode = DbValueConvert.ToString(row[codeField], "").Trim();
                        TreeItemCreaterEventArgs e = new TreeItemCreaterEventArgs(row, id, currCode, DbValueConvert.ToString(row[textField], ""));
                        creater(e);
                        codeItems.Add(e.Node);
                        // The start row's own children collection becomes the target, so its
                        // descendants nest under it.
                        codeItems = e.Items;
                        break;
                    }
                }
            }
            // 构造树节点
            CreateCodeTreeChild(codeItems, codeTable, codeRule, idField, codeField, textField, currCode, creater, isNeedSort);
        }
        /// <summary>
        /// 递归创建子级节点。
        /// </summary>
        /// <param name="codeItems">用来存放下级项的集合。</param>
        /// <param name="codeTable">数据表。</param>
        /// <param name="codeRule">编码规则。</param>
        /// <param name="idField">关键数据列名。</param>
        /// <param name="codeField">代码数据列名。</param>
        /// <param name="textField">名称显示列名。</param>
        /// <param name="pCodeValue">父级节点的代码值。</param>
        /// <param name="creater">数据项构造器。</param>
        /// <param name="isNeedSort">是否需要排序。</param>
        private static void CreateCodeTreeChild(IList codeItems, DataTable codeTable, String codeRule, String idField, String codeField, String textField, String pCodeValue, CodeTreeItemCreater creater, Boolean isNeedSort)
        {
            // Depth-first recursion over the code hierarchy: each call selects the rows exactly
            // one level below pCodeValue, adds them in order and recurses into each, so the tree
            // depth equals the number of levels present.
            DataRow[] currRows;
            // 查找当前级别的各项
            if (pCodeValue == "0" || pCodeValue == "")
            {
                // With no parent, the first digit of the rule gives the top level's code length;
                // for "22233" that selects codes of length 2.
                Int32 currLength = Int32.Parse(codeRule.Substring(0, 1));
                // An empty sort string keeps the table's own row order; otherwise rows are ordered
                // by code.
                currRows = codeTable.Select(String.Format("LEN({0})={1}", codeField, currLength), isNeedSort ? codeField : "");
            }
            else
            {
                // 查找当前代码的位置
                Int32 pLength = pCodeValue.Length;
                Int32 i = 0;
                Int32 j = 0;
                Int32 levelIndex = 0;
                // levelIndex counts how many cumulative level lengths fit within the parent code.
                // For rule "22233" and parent "0101" (length 4) the sums are 2, 4, 6, 9, 12; two
                // of them are at most 4, so levelIndex is 2 and the child length is 4 + 2 = 6.
                for (i = 0; i < codeRule.Length; i++)
                {
                    j += Int32.Parse(codeRule.Substring(i, 1));
                    if (j <= pLength)
                    {
                        levelIndex++;
                    }
                }
                // When the whole rule fits within the parent code, the parent is at the deepest
                // level and has no children, which ends the recursion.
                if (j <= pLength)
                    return;

                // 找到下一级代码的位置
                Int32 currLength = pLength + Int32.Parse(codeRule.Substring(levelIndex, 1));
                // Children are the rows one level longer whose code starts with the parent code,
                // e.g. LEN = 6 and the first 4 characters equal "0101".
                currRows = codeTable.Select(String.Format("LEN({0})={1} AND SUBSTRING({0},1,{2})='{3}'", codeField, currLength, pLength, pCodeValue), isNeedSort ? codeField : "");
            }

            // Each child is added before its own subtree is built, so sibling order follows the
            // selection order at every level.
            foreach (DataRow row in currRows)
            {
                String id = DbValueConvert.ToString(row[idField], "").Trim();
                String currCode = DbValueConvert.ToString(row[codeField], "").Trim();
                TreeItemCreaterEventArgs e = new TreeItemCreaterEventArgs(row, id, currCode, DbValueConvert.ToString(row[textField], ""));
                creater(e);
                codeItems.Add(e.Node);
                // 查找当前节点的子节点
                CreateCodeTreeChild(e.Items, codeTable, codeRule, idField, codeField, textField, currCode, creater, isNeedSort);
            }
        }

        #endregion

        #region 数据行和行集操作

        /// <summary>
        /// 获得数据库服务器的时间
        /// </summary>
        /// <param name="connNo">数据库连接号</param>
        /// <returns>服务器的当前日期和时间</returns>
        public static DateTime GetServerDateTime(Int32 connNo = 1)
        {
            // A connection number of zero or below skips the database and returns the local clock
            // instead.
            if (connNo <= 0)
                return DateTime.Now;

            // The using block disposes the executor on both the return and the throw path.
            using (DbRemoteExecutor executor = new DbRemoteExecutor(connNo))
            {
                executor.BusinessType = BusinessType.SqlText;
                executor.RunType = RunType.Query;
                // GETDATE is the SQL Server function for the server's current date and time, so
                // the value reflects the server clock rather than the client's.
                executor.SqlText = "SELECT GETDATE()";
                // A non-zero result from Execute means failure, and the executor's stored
                // exception is rethrown to the caller.
                if (executor.Execute() != 0)
                    throw executor.LastException;

                // The single scalar is unboxed directly, so a result that is not a DateTime throws
                // InvalidCastException.
                return (DateTime)executor.DataScalar;
            }
        }

        /// <summary>
        /// 判断根据数据库的键值是否存在杜记录
        /// </summary>
        /// <param name="table">数据表</param>
        /// <param name="row">数据行</param>
        /// <returns>存在即为真，否则为假</returns>
        public static Boolean IsDbKeyExists(this DataTable table, DataRow row)
        {
            // Builds SELECT 1 FROM the table restricted by the key condition the table supplies;
            // only existence matters, so a constant is selected instead of columns.
            ExpressionBase keyCondition = table.GetKeyWhereCondition();
            FromNode fromNode = OQL.Select(OQL.Constant(1)).From(table.TableName);
            // The key condition is either a single condition or a group; anything that is not a
            // QueryCondition is cast to QueryConditionGroup, and any other type would throw
            // InvalidCastException.
            QueryNode queryNode;
            if (keyCondition is QueryCondition)
                queryNode = fromNode.Where((QueryCondition)keyCondition);
            else
                queryNode = fromNode.Where((QueryConditionGroup)keyCondition);

            // The key values of the given row are bound as parameters, copied one by one into the
            // collection the query service takes.
            Parameter[] parameters = table.GetKeyParameters(row);
            ParameterCollection parametes = new ParameterCollection();
            foreach (Parameter parameter in parameters)
                parametes.Add(parameter);

            // Any non-null, non-DBNull scalar means at least one matching row exists.
            if (!DbValueConvert.IsNullOrDbNull(QueryService.ExecuteScalar(queryNode, parametes)))
                return true;

            return false;
        }
        /// <summary>
        /// 判断根据数据库的键值是否存在杜记录。
        /// </summary>
        /// <param name="tableName">数据表名</param>
        /// <param name="keyValues">字段与值的键值对，单主键包含一项，复合主键也可以用这个函数，不包括参数符号</param>
        /// <param name="excludeKeyValues">从搜索范围内剔除的主键值，如果主键全部剔除则查询所有记录，一般不用剔除。</param>
        /// <returns>存在即为真，否则为假</returns>
        public static Boolean IsDbKeyExists(String tableName, Dictionary<String, String> keyValues, Dictionary<String, String> excludeKeyValues = null)
        {
            // Table and column names go inside square brackets with "]" doubled, and values inside
            // single quotes with "'" doubled; a null table name or value becomes empty.
            // WITH(NOLOCK) is a SQL Server hint that reads without taking shared locks, so
            // uncommitted rows may be seen.
            String testQueryText = String.Format("SELECT 1 FROM [{0}] WITH(NOLOCK) WHERE ", (tableName ?? "").Replace("]", "]]"));
            Int32 i = 0;
            // The exclusion terms are grouped first and joined with AND. With excludes {ID: "5"}
            // and keys {CODE: "01"} the text becomes: ([ID]<>'5') AND ([CODE]='01').
            if (excludeKeyValues != null)
            {
                testQueryText += "(";
                foreach (var a in excludeKeyValues)
                {
                    if (i++ > 0) testQueryText += " AND ";
                    testQueryText += String.Format("[{0}]<>'{1}'", a.Key.Replace("]", "]]"), (a.Value ?? "").Replace("'", "''"));
                }
                testQueryText += ") AND (";
                // The counter is reset so the first key term does not get a leading AND inside the
                // second group.
                i = 0;
            }
            // Every key pair must match, so several pairs together express a composite key.
            foreach (var a in keyValues)
            {
                if (i++ > 0) testQueryText += " AND ";
                testQueryText += String.Format("[{0}]='{1}'", a.Key.Replace("]", "]]"), (a.Value ?? "").Replace("'", "''"));
            }
            if (excludeKeyValues != null)
            {
                testQueryText += ")";
            }

            // The literal values are already inside the SQL text, so an empty parameter array is
            // passed.
            if (!DbValueConvert.IsNullOrDbNull(DbRemoteExecutor.ExecuteScalar(testQueryText, new EDbParameter[] { })))
                return true;

            return false;
        }
        /// <summary>
        /// 在生成明细数据行的方式下，获得增量后的明细主键
        /// </summary>
        /// <param name="currDetailKey">当前的明细数据主键</param>
        /// <param name="splitStr">主从表的联结字符</param>
        /// <param name="numLength">序列位的字符长度</param>
        /// <returns>返回增量后的明细主键</returns>
        public static string GetNextDetailKey(String currDetailKey, String splitStr, Int32 numLength)
        {
            // Only the part after the last separator is the counter; earlier parts, including any
            // separators inside the master key, are rejoined unchanged.
            String[] keyCodes = currDetailKey.Split(new String[] { splitStr }, StringSplitOptions.None);
            if (keyCodes.Length > 1)
            {
                // A counter that is not an integer makes Int32.Parse throw FormatException.
                Int32 keyCode = Int32.Parse(keyCodes[keyCodes.Length - 1]) + 1;
                // PadLeft never truncates: "A_00007" becomes "A_00008", but "A_99999" becomes
                // "A_100000" with six digits.
                keyCodes[keyCodes.Length - 1] = keyCode.ToString().PadLeft(numLength, '0');
                return String.Join(splitStr, keyCodes);
            }
            // A key without the separator has no counter, so null is returned instead of a key.
            return null;
        }
        /// <summary>
        /// 在生成明细数据行的方式下，获得增量后的明细主键
        /// </summary>
        /// <param name="currDetailKey">当前的明细数据主键</param>
        /// <returns>返回增量后的明细主键</returns>
        public static string GetNextDetailKey(String currDetailKey)
        {
            // Uses "_" as separator and a five-digit counter, the same defaults as the other
            // overloads.
            return GetNextDetailKey(currDetailKey, "_", 5);
        }
        /// <summary>
        /// 获得数据表中下一个明细主键
        /// </summary>
        /// <param name="masterKey">主记录的键值</param>
        /// <param name="splitStr">主从表的联结字符</param>
        /// <param name="detailTable">明细的数据表</param>
        /// <param name="keyName">主键的表达式，一般用数据库表的字段表示</param>
        /// <param name="numLength">序列位的字符长度</param>
        /// <returns>返回一个新的明细数据的键值。</returns>
        public static string GetNextDetailKey(String masterKey, String splitStr, DataTable detailTable, String keyName, Int32 numLength)
        {
            // The new key is built from masterKey; the existing rows are read only for the highest
            // counter.
            String retKey = masterKey + splitStr;
            Int32 maxKeyCode = 0;
            foreach (DataRow row in detailTable.Rows)
            {
                // Deleted rows are skipped because reading their current value throws; their
                // counters are therefore not counted and can be reused.
                if ((row.RowState & DataRowState.Deleted) != DataRowState.Deleted)
                {
                    String detailKey = DbValueConvert.ToString(row[keyName], "");
                    if (!String.IsNullOrEmpty(detailKey))
                    {
                        String[] keyCodes = detailKey.Split(new String[] { splitStr }, StringSplitOptions.None);
                        if (keyCodes.Length > 1)
                        {
                            // The counter is taken from any non-deleted row with the separator,
                            // whatever its prefix, so rows of other masters in the same table also
                            // raise the maximum.
                            Int32 keyCode = Int32.Parse(keyCodes[keyCodes.Length - 1]);
                            if (keyCode > maxKeyCode)
                                maxKeyCode = keyCode;
                        }
                    }
                }
            }
            // With rows "A_00001" and "A_00003" the maximum is 3 and the result is "A_00004"; an
            // empty table gives "A_00001".
            maxKeyCode++;
            return retKey + maxKeyCode.ToString().PadLeft(numLength, '0');
        }
        /// <summary>
        /// 获得数据表中下一个明细主键
        /// </summary>
        /// <param name="masterKey">主记录的键值</param>
        /// <param name="detailTable">明细的数据表</param>
        /// <param name="keyName">主键的表达式，一般用数据库表的字段表示</param>
        /// <returns>返回一个新的明细数据的键值。</returns>
        public static string GetNextDetailKey(String masterKey, DataTable detailTable, String keyName)
        {
            // Uses "_" as separator and a five-digit counter.
            return GetNextDetailKey(masterKey, "_", detailTable, keyName, 5);
        }
        /// <summary>
        /// 生成明细主键
        /// </summary>
        /// <param name="masterKey">主记录的键值</param>
        /// <param name="detailTable">明细的数据表</param>
        /// <param name="keyName">主键的表达式，一般用数据库表的字段表示</param>
        /// <param name="splitStr">主从表的联结字符</param>
        /// <param name="numLength">序列位的字符长度</param>
        public static void BuildRowDetailKey(String masterKey, String splitStr, DataTable detailTable, String keyName, Int32 numLength)
        {
            // Only rows whose key is null or empty are filled; rows that already have a key keep
            // it.
            foreach (DataRow row in detailTable.Rows)
            {
                if ((row.RowState & DataRowState.Deleted) != DataRowState.Deleted)
                {
                    String detailKey = DbValueConvert.ToString(row[keyName], "");
                    if (String.IsNullOrEmpty(detailKey))
                    {
                        // Each new key is written back before the next row is visited, so the next
                        // scan sees it and every filled row gets a distinct counter; the full
                        // rescan per row makes this quadratic in row count.
                        detailKey = GetNextDetailKey(masterKey, splitStr, detailTable, keyName, numLength);
                        row[keyName] = detailKey;
                    }
                }
            }
        }
        /// <summary>
        /// 生成明细主键
        /// </summary>
        /// <param name="masterKey">主记录的键值</param>
        /// <param name="detailTable">明细的数据表</param>
        /// <param name="keyName">主键的表达式，一般用数据库表的字段表示</param>
        public static void BuildRowDetailKey(String masterKey, DataTable detailTable, String keyName)
        {
            // Uses "_" as separator and a five-digit counter.
            BuildRowDetailKey(masterKey, "_", detailTable, keyName, 5);
        }

        #endregion

        #region 菜单树操作

        /// <summary>
        /// 判断是否是子树上的节点
        /// </summary>
        /// <param name="sourceItem"></param>
        /// <param name="destItem"></param>
        /// <returns></returns>
        public static Boolean IsChildFormNode(TelleraTreeViewItem sourceItem, TelleraTreeViewItem destItem)
        {
            // Returns true only when sourceItem is found somewhere below destItem; a null argument
            // gives false.
            Boolean canDrag = false;
            if (sourceItem == null || destItem == null)
                return canDrag;

            // Depth-first search: each child is compared by reference, then its subtree is
            // searched, stopping at the first hit.
            if (destItem.HasItems)
            {
                foreach (TelleraTreeViewItem item in destItem.Items)
                {
                    if (item == sourceItem)
                    {
                        canDrag = true;
                        break;
                    }
                    if (item.HasItems)
                    {
                        // The recursive result replaces the flag, so a miss in one subtree does
                        // not hide a later hit because the loop continues until a true result
                        // breaks it.
                        canDrag = IsChildFormNode(sourceItem, item);
                        if (canDrag) break;
                    }
                }
            }
            return canDrag;
        }

        /// <summary>
        /// 映射到地域树
        /// </summary>
        /// <param name="codeTree">用户要绑定数据的树型控件。</param>
        /// <param name="cityTable">存放城市级别的数据表。</param>
        /// <param name="pidValue">地域树的上级关键值。</param>
        /// <param name="hasRootNode">是否有根节点标志。</param>
        public static void ShowCityTree(TelleraTreeView codeTree, DataTable cityTable, long pidValue, Boolean hasRootNode)
        {
            // Same as the overload below with no per-item callback.
            ShowCityTree(codeTree, cityTable, pidValue, hasRootNode, null);
        }
        /// <summary>
        /// 映射到地域树
        /// </summary>
        /// <param name="codeTree">用户要绑定数据的树型控件。</param>
        /// <param name="cityTable">存放城市级别的数据表。</param>
        /// <param name="pidValue">地域树的上级关键值。</param>
        /// <param name="hasRootNode">是否有根节点标志。</param>
        /// <param name="handler">节点创建后的回调。</param>
        public static void ShowCityTree(TelleraTreeView codeTree, DataTable cityTable, long pidValue, Boolean hasRootNode, BuildCodeTreeCallback handler)
        {
            // Reads rule, id, code and text columns from entry 1 of CodeRules; a pidValue of 0
            // becomes "0", which builds the whole tree from the top level.
            BuildCodeTree(codeTree, cityTable,
                CodeRules[1].CodeRule, CodeRules[1].IdField, CodeRules[1].CodeField, CodeRules[1].TextField, pidValue.ToString(),
                hasRootNode, "所有区域", handler);
        }
        /// <summary>
        /// 映射到部门树
        /// </summary>
        /// <param name="codeTree">用户要绑定数据的树型控件。</param>
        /// <param name="organTable">存放部门级别的数据表。</param>
        /// <param name="pidValue">部门树的上级关键值。</param>
        /// <param name="hasRootNode">是否有根节点标志。</param>
        public static void ShowOrganTree(TelleraTreeView codeTree, DataTable organTable, long pidValue, Boolean hasRootNode)
        {
            ShowOrganTree(codeTree, organTable, pidValue, hasRootNode, null);
        }
        /// <summary>
        /// 映射到部门树
        /// </summary>
        /// <param name="codeTree">用户要绑定数据的树型控件。</param>
        /// <param name="organTable">存放部门级别的数据表。</param>
        /// <param name="pidValue">部门树的上级关键值。</param>
        /// <param name="hasRootNode">是否有根节点标志。</param>
        /// <param name="handler">节点创建后的回调。</param>
        public static void ShowOrganTree(TelleraTreeView codeTree, DataTable organTable, long pidValue, Boolean hasRootNode, BuildCodeTreeCallback handler)
        {
            // Reads its settings from entry 2 of CodeRules; otherwise works like the city tree.
            BuildCodeTree(codeTree, organTable,
                CodeRules[2].CodeRule, CodeRules[2].IdField, CodeRules[2].CodeField, CodeRules[2].TextField, pidValue.ToString(),
                hasRootNode, "所有部门", handler);
        }
        /// <summary>
        /// 映射到角色树
        /// </summary>
        /// <param name="codeTree">用户要绑定数据的树型控件。</param>
        /// <param name="roleTable">存放角色级别的数据表。</param>
        /// <param name="pidValue">角色树的上级关键值。</param>
        /// <param name="hasRootNode">是否有根节点标志。</param>
        public static void ShowRoleTree(TelleraTreeView codeTree, DataTable roleTable, long pidValue, Boolean hasRootNode)
        {
            ShowRoleTree(codeTree, roleTable, pidValue, hasRootNode, null);
        }
        /// <summary>
        /// 映射到角色树
        /// </summary>
        /// <param name="codeTree">用户要绑定数据的树型控件。</param>
        /// <param name="roleTable">存放角色级别的数据表。</param>
        /// <param name="pidValue">角色树的上级关键值。</param>
        /// <param name="hasRootNode">是否有根节点标志。</param>
        /// <param name="handler">节点创建后的回调。</param>
        public static void ShowRoleTree(TelleraTreeView codeTree, DataTable roleTable, long pidValue, Boolean hasRootNode, BuildCodeTreeCallback handler)
        {
            // Reads its settings from entry 3 of CodeRules; otherwise works like the city tree.
            BuildCodeTree(codeTree, roleTable,
                CodeRules[3].CodeRule, CodeRules[3].IdField, CodeRules[3].CodeField, CodeRules[3].TextField, pidValue.ToString(),
                hasRootNode, "所有角色", handler);
        }
        /// <summary>
        /// 获得指定层级的种子串
        /// </summary>
        /// <param name="level">编码规则的层级</param>
        /// <param name="codeRule">编码规则</param>
        /// <param name="codeSeed">编码种子</param>
        /// <returns>返回编码的种子串</returns>
        private static String GetLevelSeed(Int32 level, String codeRule, String codeSeed)
        {
            // The offset of a level is the sum of the lengths of all earlier levels. For rule
            // "22233" and seed "010101001001", level 3 starts at 2+2+2 = 6 and is 3 long, giving
            // "001"; level 0 gives "01".
            Int32 i = 0;
            for (Int32 j = 0; j < level; j++)
            {
                i += Int32.Parse(codeRule[j].ToString());
            }
            // A level at or past the rule's length makes the indexer throw
            // IndexOutOfRangeException, and a seed shorter than the rule's total makes Substring
            // throw.
            return codeSeed.Substring(i, Int32.Parse(codeRule[level].ToString()));
        }
        /// <summary>
        /// 获得指定层级的增量值
        /// </summary>
        /// <param name="level">编码规则的层级</param>
        /// <param name="codeRule">编码规则</param>
        /// <param name="codeInc">编码增量</param>
        /// <returns>返回编码的增量值</returns>
        private static String GetLevelInc(Int32 level, String codeRule, String codeInc)
        {
            // Same slicing as GetLevelSeed, applied to the increment string; the level's length
            // also becomes the width IncCode works on.
            Int32 i = 0;
            for (Int32 j = 0; j < level; j++)
            {
                i += Int32.Parse(codeRule[j].ToString());
            }
            return codeInc.Substring(i, Int32.Parse(codeRule[level].ToString()));
        }
        /// <summary>
        /// 让代码增量一个值
        /// </summary>
        /// <param name="aCode">要增量的代码值</param>
        /// <param name="aIncValue">增量的增量规则</param>
        private static void IncCode(ref String aCode, String aIncValue)
        {
            // Only the last len characters are incremented, where len is the width of the level's
            // increment; the leading part, which holds the parent code, is kept.
            Int32 len = aIncValue.Length;
            // Example: code "0101" with increment "01" takes "01", adds 1 and gives "0102".
            String incCode = (Int32.Parse(aCode.Substring(aCode.Length - len)) + Int32.Parse(aIncValue)).ToString();
            while (incCode.Length < len)
                incCode = "0" + incCode;
            // A sum wider than the level means the level is full; "0199" plus "01" gives "100",
            // which is three digits for a two-digit level and throws.
            if (incCode.Length > len)
                throw new ArgumentOutOfRangeException("增量时长度超出，请增加编码规则的长度！");
            else
                aCode = aCode.Substring(0, aCode.Length - len) + incCode;
        }
        /// <summary>
        /// 判断当前节点的下级目录是否存在相同的代码值。
        /// </summary>
        /// <param name="aCode">当前的代码值</param>
        /// <param name="item">当前的树型目录项</param>
        /// <returns></returns>
        private static Boolean IsExistsCodeItem(String aCode, TelleraTreeViewItem item, Boolean isFindChild)
        {
            // Compares codes case-insensitively against the direct children of one item;
            // grandchildren are not searched.
            Boolean isExists = false;
            // With isFindChild false the search moves to the parent's children, i.e. the item's
            // siblings and itself; an item without a parent keeps searching its own children.
            if (!isFindChild && item.ParentItem != null)
                item = item.ParentItem;
            for (Int32 i = 0; i < item.Items.Count; i++)
            {
                String dest = DbValueConvert.ToString(((TelleraTreeViewItem)item.Items[i]).TreeCode, "");
                // A null TreeCode is read as an empty string before comparing.
                if (String.Compare(dest, aCode, true) == 0)
                {
                    isExists = true;
                    break;
                }
            }
            return isExists;
        }
        /// <summary>
        /// 判断当前节点是否是根节点。
        /// </summary>
        /// <param name="codeTree">模块树</param>
        /// <param name="item">指定的目录项</param>
        /// <returns>是即为真，否则为假</returns>
        private static Boolean IsRootItem(TelleraTreeView codeTree, TelleraTreeViewItem item)
        {
            Boolean isRootItem = true;
            // A null item counts as root. Otherwise the item is root only when the tree is empty,
            // or it is the tree's single top-level item and its code is exactly "0".
            if (item != null)
                isRootItem = (codeTree.Items.Count == 0) || (codeTree.Items.Count == 1 && codeTree.Items[0] == item && item.TreeCode == "0");
            return isRootItem;
        }

        #endregion

        #region 代码规则操作

        /// <summary>
        /// 获得树型目录下的下一个代码值
        /// </summary>
        /// <param name="codeRule">编码规则的串</param>
        /// <param name="codeSeed">编码规则种子串</param>
        /// <param name="codeInc">编码规则的增量串</param>
        /// <param name="codeTree">当前的代码树</param>
        /// <param name="currentItem">当前的树型目录项</param>
        /// <param name="isSibling">是否需要返回兄弟级代码</param>
        /// <returns>返回下一个代码</returns>
        public static string GetTreeNextCode(String codeRule, String codeSeed, String codeInc, TelleraTreeView codeTree, TelleraTreeViewItem currentItem, Boolean isSibling)
        {
            // Computes a new code for a sibling or child of currentItem: start from the level's
            // seed, prefix the parent code unless the parent is root, then step by the level's
            // increment until no existing item at that place uses the code.
            String retStr = "";
            Boolean isZeroIdCode = true;
            Boolean isChild = false;
            // Without a selection, the first top-level item is used.
            if (currentItem == null && codeTree.Items.Count > 0)
            {
                currentItem = (TelleraTreeViewItem)codeTree.Items[0];
            }
            if (currentItem == null)
            {
                // An empty tree has no codes to avoid, so the first level's seed is returned as
                // is, e.g. "01" for rule "22233".
                retStr = GetLevelSeed(0, codeRule, codeSeed);
                return retStr;
            }
            else
            {
                String rIdCode = ((TelleraTreeViewItem)codeTree.Items[0]).TreeCode;
                // A single top-level item with code "0" or empty is a placeholder that does not
                // use a code level; when it is absent, the level index used below is the item's
                // Level plus one.
                isZeroIdCode = (codeTree.Items.Count == 1 && ((rIdCode == "0") || (rIdCode == "")));
                String currLevelInc;
                if (isSibling)
                {
                    // The root has no siblings to number against, so asking for one throws.
                    if (IsRootItem(codeTree, currentItem))
                    {
                        throw new TelleraException("只能有一个根节点,不能获得它的兄弟节点编码！");
                    }
                    // Rejects items too deep for the rule before GetLevelSeed would index past it.
                    if (codeRule.Length < currentItem.Level + (isZeroIdCode ? 0 : 1))
                    {
                        throw new TelleraException("编码规则长度不够，不能计算出编码值！");
                    }
                    // A top-level item takes the seed and increment of its own level with no
                    // prefix, and isChild false makes the duplicate check look at siblings.
                    if (currentItem.ParentItem == null)
                    {
                        isChild = false;
                        retStr = GetLevelSeed(currentItem.Level, codeRule, codeSeed);
                        currLevelInc = GetLevelInc(currentItem.Level, codeRule, codeInc);
                    }
                    else
                    {
                        // For an item with a parent, the sibling code is a child code of that
                        // parent, so the search continues from the parent and checks its children.
                        currentItem = currentItem.ParentItem;
                        isChild = true;
                        retStr = GetLevelSeed(currentItem.Level + (isZeroIdCode ? 0 : 1), codeRule, codeSeed);
                        currLevelInc = GetLevelInc(currentItem.Level + (isZeroIdCode ? 0 : 1), codeRule, codeInc);
                        // Codes directly under the root take no prefix; deeper ones start with the
                        // parent's full code.
                        if (!IsRootItem(codeTree, currentItem))
                            retStr = currentItem.TreeCode + retStr;
                    }
                }
                else
                {
                    // A child needs one level more than the item itself, hence the larger bound
                    // than in the sibling case.
                    if (codeRule.Length < currentItem.Level + (isZeroIdCode ? 1 : 2))
                    {
                        throw new TelleraException("编码规则长度不够，不能计算出编码值！");
                    }
                    isChild = true;
                    // Example with rule "22233", seed and increment "01" per two-digit level: a
                    // child of an item coded "01" starts as "01" + "01" = "0101".
                    retStr = GetLevelSeed(currentItem.Level + (isZeroIdCode ? 0 : 1), codeRule, codeSeed);
                    currLevelInc = GetLevelInc(currentItem.Level + (isZeroIdCode ? 0 : 1), codeRule, codeInc);
                    if (!IsRootItem(codeTree, currentItem))
                        retStr = currentItem.TreeCode + retStr;
                }
                // With children "0101" and "0102" present, "0101" and "0102" are taken, so the
                // loop returns "0103"; IncCode throws once the level runs out of digits.
                while (IsExistsCodeItem(retStr, currentItem, isChild))
                    IncCode(ref retStr, currLevelInc);
                return retStr;
            }
        }
        /// <summary>
        /// 获得 DataTable 结构对应的编码表下一个子节点编码
        /// </summary>
        /// <param name="codeRule">编码规则的字符串</param>
        /// <param name="codeSeed">编码种子的字符串</param>
        /// <param name="codeInc">编码增量的字符串</param>
        /// <param name="codeTable">代码树对应的 DataTable 类型</param>
        /// <param name="idField">关键数据列名称</param>
        /// <param name="codeField">当前代码的数据列名称</param>
        /// <param name="pidValue">当前代码(父级)的关键字段值</param>
        /// <returns>返回当前父级的子节点编码。</returns>
        public static string GetTableChildCode(String codeRule, String codeSeed, String codeInc, DataTable codeTable, String idField, String codeField, String pidValue, Boolean isNeedSort = true)
        {
            // Looks up the parent's code by its id, then defers to the code-based overload.
            String pCodeValue = "";
            foreach (DataRow dr in codeTable.Rows)
            {
                // The id is compared as its untrimmed ToString text; DBNull gives an empty string.
                if (dr[idField].ToString() == pidValue)
                {
                    pCodeValue = dr[codeField].ToString().Trim();
                    break;
                }
            }
            // If no row matches, the parent code stays empty and a first-level code is returned.
            return GetTableChildCode(codeRule, codeSeed, codeInc, codeTable, codeField, pCodeValue, isNeedSort);
        }
        /// <summary>
        /// 获得 DataTable 结构对应的编码表下一个子节点编码
        /// </summary>
        /// <param name="codeRule">编码规则的字符串</param>
        /// <param name="codeSeed">编码种子的字符串</param>
        /// <param name="codeInc">编码增量的字符串</param>
        /// <param name="codeTable">代码树对应的 DataTable 类型</param>
        /// <param name="codeField">当前代码的数据列名称</param>
        /// <param name="pCodeValue">当前代码(父级)的值</param>
        /// <returns></returns>
        public static string GetTableChildCode(String codeRule, String codeSeed, String codeInc, DataTable codeTable, String codeField, String pCodeValue, Boolean isNeedSort = true)
        {
            Int32 i = 0;
            String currCode;
            // 作为根的处理
            if (pCodeValue == "0") pCodeValue = "";
            // "0" was turned into an empty parent code just above, so both mean the top level.
            currCode = pCodeValue;
            Int32 currLength = currCode.Length;
            Int32 sumLength = 0;
            Int32 levelIndex = 0;
            // Same level count as in CreateCodeTreeChild: parent "01" under rule "22233" gives
            // levelIndex 1 and a child length of 2 + 2 = 4.
            for (i = 0; i < codeRule.Length; i++)
            {
                sumLength += Int32.Parse(codeRule.Substring(i, 1));
                if (sumLength <= currLength)
                {
                    levelIndex++;
                }
            }
            // A parent at the deepest level cannot have children, so this throws instead of
            // returning a code.
            if (sumLength <= currLength)
                throw new ArgumentOutOfRangeException("编码规则长度不够,不能计算出编码值!");

            Int32 nextLength = currLength + Int32.Parse(codeRule.Substring(levelIndex, 1));
            String condExpr = String.Format("LEN({0})={1} AND SUBSTRING({0},1,{2})='{3}'", codeField, nextLength, currLength, currCode);
            // The existing children are read in code order when sorting is on; with sorting off
            // the table order is used and the gap search below depends on it.
            DataRow[] nextRow = codeTable.Select(condExpr, isNeedSort ? codeField : "");
            String levelSeed = GetLevelSeed(levelIndex, codeRule, codeSeed);
            String levelInc = GetLevelInc(levelIndex, codeRule, codeInc);
            // The first candidate is parent code plus the level seed, e.g. "01" + "01" = "0101".
            String retStr = currCode + levelSeed;
            // Walks the existing children in order while they equal the candidate, stepping it
            // each time, and stops at the first mismatch. With children "0101", "0102", "0104" the
            // result is "0103"; if no child equals the seed, the seed code is returned at once.
            for (i = 0; i <= nextRow.Length - 1; i++)
            {
                if (String.Compare(retStr, nextRow[i][codeField].ToString(), true) != 0)
                    break;
                IncCode(ref retStr, levelInc);
            }
            return retStr;
        }
        /// <summary>
        /// 验证编码规则是否有效
        /// </summary>
        /// <param name="codeRule">编码规则的字符串</param>
        /// <param name="codeSeed">编码种子的字符串</param>
        /// <param name="codeInc">编码增量的字符串</param>
        /// <param name="errString">验证中错误提示的字符串</param>
        /// <returns>编码规则有效即为真，否则为假</returns>
        public static Boolean VerifyCodeRule(String codeRule, String codeSeed, String codeInc, ref String errString)
        {
            // On failure errString holds the reason; on success it is left as passed in.
            Boolean retValue = false;
            if (String.IsNullOrEmpty(codeRule))
            {
                errString = "编码规则为空！";
                return retValue;
            }
            if (String.IsNullOrEmpty(codeSeed))
            {
                errString = "编码种子为空！";
                return retValue;
            }
            if (String.IsNullOrEmpty(codeInc))
            {
                errString = "编码增量为空！";
                return retValue;
            }

            // Exceptions thrown inside, including the ones for non-digit characters, are caught
            // below and turned into a false result with their message.
            try
            {
                Int32 totalLength = 0;
                Int32 levelLength = 0;
                for (Int32 i = 0; i < codeRule.Length; i++)
                {
                    // Each character is parsed on its own, so each level length is one digit from
                    // 1 to 9; a zero is refused just below.
                    if (!Int32.TryParse(codeRule.Substring(i, 1), out levelLength))
                        throw new TelleraException("编码规则只能为数字！");
                    if (levelLength == 0)
                    {
                        errString = "编码规则不能为 0 ！";
                        return retValue;
                    }
                    totalLength += levelLength;
                }
                // Seed and increment must cover the full code length; longer strings are accepted
                // and their extra characters ignored.
                if (codeSeed.Length < totalLength)
                {
                    errString = "编码种子长度不够！";
                    return retValue;
                }
                if (codeInc.Length < totalLength)
                {
                    errString = "编码增量长度不够！";
                    return retValue;
                }

                Int32 currLevel = 0;
                Int32 currValue;
                currLevel = 0;
                // Every level's slice of seed and increment must be a non-zero number. For
                // "22233", seed "010101001001" splits into "01", "01", "01", "001", "001", which
                // passes.
                for (Int32 i = 0; i < codeRule.Length; i++)
                {
                    levelLength = Int32.Parse(codeRule.Substring(i, 1));
                    // Int32.TryParse accepts a leading sign or surrounding whitespace inside a
                    // slice, so such slices still pass as numbers.
                    if (!Int32.TryParse(codeSeed.Substring(currLevel, levelLength), out currValue))
                        throw new TelleraException("编码种子只能为数字！");
                    if (currValue == 0)
                    {
                        errString = "编码种子不允许为 0 值！";
                        return retValue;
                    }
                    if (!Int32.TryParse(codeInc.Substring(currLevel, levelLength), out currValue))
                        throw new TelleraException("编码增量只能为数字！");
                    if (currValue == 0)
                    {
                        errString = "编码增量不允许为 0 值！";
                        return retValue;
                    }
                    currLevel += levelLength;
                }

                // Reached only when every check above has passed.
                retValue = true;
            }
            catch (Exception err)
            {
                // The exception text becomes the error string, so a non-digit rule reports its own
                // message.
                retValue = false;
                errString = err.Message;
            }
            return retValue;
        }
        /// <summary>
        /// 根据编码规则和编码级次验证编码值的有效性
        /// </summary>
        /// <param name="codeRule">编码规则的字符串</param>
        /// <param name="codeLevel">编码级次</param>
        /// <param name="codeValue">待验证的编码值</param>
        /// <returns>为有效的编码值即为真</returns>
        public static Boolean VerifyCodeValue(String codeRule, Byte codeLevel, String codeValue)
        {
            // codeLevel is the number of levels the code should span; more levels than the rule
            // has makes the code invalid.
            if (codeLevel > codeRule.Length)
                return false;

            Int32 length = 0;
            // Only the length is checked, not the characters: for "22233" and level 3 any
            // six-character value is valid, and level 0 accepts only an empty value.
            for (Int32 i = 0; i < codeLevel; i++)
            {
                length += Int32.Parse(codeRule.Substring(i, 1));
            }
            return codeValue.Length == length;
        }
        /// <summary>
        /// 验证编码规则的正确性
        /// </summary>
        /// <param name="codeRule">编码规则的字符串</param>
        /// <param name="codeValue">待验证的编码值</param>
        /// <returns>为有效的编码值即为真</returns>
        public static Boolean VerifyCodeValue(String codeRule, String codeValue)
        {
            // Valid when the value's length equals the end of any level; for "22233" that means 2,
            // 4, 6, 9 or 12 characters.
            Int32 length = 0;
            for (Int32 i = 0; i < codeRule.Length; i++)
            {
                length += Int32.Parse(codeRule.Substring(i, 1));
                // Returns at the first matching boundary; an empty value never matches while every
                // digit is non-zero.
                if (codeValue.Length == length)
                    return true;
            }
            return false;
        }
        /// <summary>
        /// 根据编码规则的显示掩码，如：4-2-3-3 的掩码可表示为：**** ** *** ***
        /// </summary>
        /// <param name="codeRule">编码规则的字符串</param>
        /// <returns>返回编码规则的显示掩码</returns>
        public static String GetCodeRuleMask(String codeRule)
        {
            // Each level becomes a space followed by that many asterisks: "22233" gives "** ** **
            // *** ***".
            String retMask = "";
            for (Int32 i = 0; i < codeRule.Length; i++)
            {
                Int32 len = Int32.Parse(codeRule.Substring(i, 1));
                retMask += " ";
                for (Int32 j = 0; j < len; j++)
                {
                    retMask += "*";
                }
            }
            // Only the leading space from the first level is trimmed.
            return retMask.TrimStart();
        }
        #endregion

        #region 工具方法

        /// <summary>
        /// 添加代码数据到 ListItemCollection 的项中
        /// </summary>
        /// <param name="listItems">链表项集合</param>
        /// <param name="dictTable">代码数据</param>
        /// <param name="textField">文本数据列的名称</param>
        ///<param name="valueField">值数据列的名称</param>
        public static void AddDictToItems(IList listItems, DataTable dictTable, String textField, String valueField)
        {
            // Duplicate texts are skipped by default.
            AddDictToItems(listItems, dictTable, textField, valueField, true);
        }
        /// <summary>
        /// 添加代码数据到 ListItemCollection 的项中
        /// </summary>
        /// <param name="listItems">链表项集合</param>
        /// <param name="dictTable">代码数据</param>
        /// <param name="textField">文本数据列的名称</param>
        /// <param name="valueField">值数据列的名称</param>
        /// <param name="exclusive">排重</param>
        public static void AddDictToItems(IList listItems, DataTable dictTable, String textField, String valueField, Boolean exclusive)
        {
            // The value column is optional; only the text column must exist, and a named value
            // column must exist too.
            if (dictTable.Columns.IndexOf(textField) == -1)
                throw new TelleraException(String.Format(sNoExistsColumn, textField));
            if (!String.IsNullOrEmpty(valueField) &&
                dictTable.Columns.IndexOf(valueField) == -1)
                throw new TelleraException(String.Format(sNoExistsColumn, valueField));

            // The list is cleared only after the columns have been checked, so an error leaves it
            // unchanged.
            listItems.Clear();
            // Without a value column each item's value is its own text.
            if (String.IsNullOrEmpty(valueField))
                valueField = textField;

            for (Int32 i = 0; i < dictTable.Rows.Count; i++)
            {
                String currText = DbValueConvert.ToString(dictTable.Rows[i][textField], "").Trim();
                String currValue = DbValueConvert.ToString(dictTable.Rows[i][valueField], "").Trim();
                // Duplicates are detected by exact, case-sensitive text among items already added;
                // the first row wins, and the linear scan makes this quadratic in row count.
                if (exclusive)
                {
                    Boolean isExists = false;
                    foreach (Object item in listItems)
                    {
                        if (((TextValueItem)item).Text == currText)
                        {
                            isExists = true;
                            break;
                        }
                    }
                    if (isExists) continue;
                }
                // Text and value are trimmed, and null or DBNull become empty strings.
                listItems.Add(new TextValueItem<string>(currText, currValue));
            }
        }
        /// <summary>
        /// 添加树级数据到 ListItemCollection 的项中
        /// </summary>
        /// <param name="listItems">链表项集合</param>
        /// <param name="codeTable">代码数据</param>
        /// <param name="codeRule">编码规则</param>
        /// <param name="idField">关键字数据列的名称</param>
        /// <param name="codeField">代码的数据列名称</param>
        /// <param name="textField">文本数据列的名称</param>
        /// <param name="pidValue">父代码的关键字段映射值</param>
        /// <param name="hasRootItem">有无根节点</param>
        /// <param name="rootItemText">根节点的标题值</param>
        /// <param name="isNeedSort">是否需要排序</param>
        public static void AddCodeTreeToItems(IList listItems, DataTable codeTable, String codeRule, String idField, String codeField, String textField, String pidValue, Boolean hasRootItem, String rootItemText, Boolean isNeedSort = true)
        {
            // 核对数据列
            if (codeTable.Columns.IndexOf(idField) == -1)
                throw new TelleraException(String.Format(sNoExistsColumn, idField));
            // All three columns are checked before the list is cleared.
            if (codeTable.Columns.IndexOf(codeField) == -1)
                throw new TelleraException(String.Format(sNoExistsColumn, codeField));
            if (codeTable.Columns.IndexOf(textField) == -1)
                throw new TelleraException(String.Format(sNoExistsColumn, textField));
            // 清空目标集和
            listItems.Clear();
            // 如果有根节点标志，则加入根节点
            if (hasRootItem)
            {
                // The root item carries value "0" so selecting it can be read as the whole tree.
                TextValueItem item = new TextValueItem(rootItemText);
                item.Value = "0";
                listItems.Add(item);
            }
            // Level 0 gets the first indent; once a start row is found the descendants begin one
            // level deeper.
            String currCode = "";
            Int32 currLevel = 0;
            // 如果pidValue为空，则本方法中只是加入根节点
            if (pidValue != "0" && pidValue != "")
            {
                // 在codeTable中找到相应的项
                foreach (DataRow row in codeTable.Rows)
                {
                    String id = DbValueConvert.ToString(row[idField], "");
                    if (String.IsNullOrEmpty(id))
                        id = "0";
                    // Unlike the tree builder, the id is compared untrimmed, so padded values must
                    // match pidValue exactly.
                    if (id == pidValue)
                    {
                        // The start row's item value is pidValue itself, and its text is prefixed
                        // with the top-level tree line.
                        TextValueItem item = new TextValueItem(GetTreeLine(currLevel, hasRootItem) + DbValueConvert.ToString(row[textField], ""));
                        item.Value = pidValue;
                        listItems.Add(item);
                        currCode = DbValueConvert.ToString(row[codeField], "");
                        // The rest of the list follows as children of the start row, indented one
                        // level further.
                        currLevel++;
                        break;
                    }
                }
            }
            // 构造树节点
            CreateCodeItemChild(listItems, codeTable, codeRule, idField, codeField, textField, currCode, currLevel, hasRootItem, isNeedSort);
        }

        /// <summary>
        /// 递归创建下级列表项。
        /// </summary>
        /// <param name="listItems">用来存放下级项的集合。</param>
        /// <param name="codeTable">数据表。</param>
        /// <param name="codeRule">编码规则。</param>
        /// <param name="idField">关键数据列名。</param>
        /// <param name="codeField">代码数据列名。</param>
        /// <param name="textField">名称显示列名。</param>
        /// <param name="pCodeValue">父级项的代码值。</param>
        /// <param name="level">当前的层级。</param>
        /// <param name="hasRootItem">是否有根节点标志。</param>
        /// <param name="isNeedSort">是否需要排序。</param>
        private static void CreateCodeItemChild(IList listItems, DataTable codeTable, String codeRule, String idField, String codeField, String textField, String pCodeValue, Int32 level, Boolean hasRootItem, Boolean isNeedSort)
        {
            // Produces the same depth-first order as CreateCodeTreeChild but flattened: each item
            // is followed directly by its whole subtree, and depth is shown only by the text
            // prefix.
            DataRow[] currRows;
            // 查找当前级别的各项
            if (pCodeValue == "0" || pCodeValue == "")
            {
                Int32 currLength = Int32.Parse(codeRule.Substring(0, 1));
                currRows = codeTable.Select(String.Format("LEN({0})={1}", codeField, currLength),
                               isNeedSort ? codeField : "");
            }
            else
            {
                // 查找当前代码的位置
                Int32 pLength = pCodeValue.Length;
                Int32 i = 0;
                Int32 j = 0;
                Int32 levelIndex = 0;
                for (i = 0; i < codeRule.Length; i++)
                {
                    j += Int32.Parse(codeRule.Substring(i, 1));
                    if (j <= pLength)
                    {
                        levelIndex++;
                    }
                }
                if (j <= pLength)
                    return;

                // 找到下一级代码的位置
                Int32 currLength = pLength + Int32.Parse(codeRule.Substring(levelIndex, 1));
                currRows = codeTable.Select(String.Format("LEN({0})={1} AND SUBSTRING({0},1,{2})={3}", codeField, currLength, pLength, pCodeValue),
                               isNeedSort ? codeField : "");
            }
            // Children of the rows added here are drawn one indent deeper.
            Int32 nextLevel = level + 1;
            foreach (DataRow row in currRows)
            {
                // The prefix depends on the level and on whether a root item exists; see
                // GetTreeLine for the strings.
                String currText = GetTreeLine(level, hasRootItem) + DbValueConvert.ToString(row[textField], "").Trim();
                String currCode = DbValueConvert.ToString(row[codeField], "").Trim();
                TextValueItem item = new TextValueItem(currText);
                // The item value is the trimmed id, so a selected entry maps back to its row by
                // key.
                item.Value = DbValueConvert.ToString(row[idField], "").Trim();
                listItems.Add(item);
                // 查找当前节点的子节点
                CreateCodeItemChild(listItems, codeTable, codeRule, idField, codeField, textField, currCode, nextLevel, hasRootItem, isNeedSort);
            }
        }

        /// <summary>
        /// 获得指定层级的树线前缀
        /// </summary>
        /// <param name="level">层级</param>
        /// <param name="hasRoot">是否有根节点</param>
        /// <returns>返回树线前缀字符串</returns>
        private static String GetTreeLine(Int32 level, Boolean hasRoot)
        {
            String line = "┊┈";
            for (Int32 i = 0; i < level; i++)
            {
                line = "┊\u3000" + line;
            }
            // Without a root item the first two characters are dropped, shifting everything one
            // level left: level 0 becomes empty and level 1 becomes "┊┈".
            if (!hasRoot)
                line = line.Substring(2);
            return line;
        }

        /// <summary>
        /// 绑定城市树到下拉框中
        /// </summary>
        /// <param name="listItems">项集合</param>
        /// <param name="cityTable">城市数据集</param>
        /// <param name="pidValue">向上级别</param>
        /// <param name="hasRootItem">是否有根节点</param>
        public static void AddCityTreeToItems(IList listItems, DataTable cityTable, long pidValue, Boolean hasRootItem)
        {
            // Uses entry 1 of CodeRules with sorting always on; a pidValue of 0 lists the whole
            // tree.
            AddCodeTreeToItems(listItems, cityTable,
                CodeRules[1].CodeRule, CodeRules[1].IdField, CodeRules[1].CodeField, CodeRules[1].TextField, pidValue.ToString(),
                hasRootItem, "所有区域", true);
        }
        /// <summary>
        /// 绑定部门树到下拉框中
        /// </summary>
        /// <param name="listItems">项集合</param>
        /// <param name="organTable">部门数据集</param>
        /// <param name="pidValue">向上级别</param>
        /// <param name="hasRootItem">是否有根节点</param>
        public static void AddOrganTreeToItems(IList listItems, DataTable organTable, long pidValue, Boolean hasRootItem)
        {
            // Uses entry 2 of CodeRules with sorting always on.
            AddCodeTreeToItems(listItems, organTable,
                CodeRules[2].CodeRule, CodeRules[2].IdField, CodeRules[2].CodeField, CodeRules[2].TextField, pidValue.ToString(),
                hasRootItem, "所有部门", true);
        }
        /// <summary>
        /// 绑定角色树到下拉框中
        /// </summary>
        /// <param name="listItems">项集合</param>
        /// <param name="roleTable">角色数据集</param>
        /// <param name="pidValue">向上级别</param>
        /// <param name="hasRootItem">是否有根节点</param>
        public static void AddRoleTreeToItems(IList listItems, DataTable roleTable, long pidValue, Boolean hasRootItem)
        {
            // Uses entry 3 of CodeRules with sorting always on.
            AddCodeTreeToItems(listItems, roleTable,
                CodeRules[3].CodeRule, CodeRules[3].IdField, CodeRules[3].CodeField, CodeRules[3].TextField, pidValue.ToString(),
                hasRootItem, "所有角色", true);
        }

        #endregion
    }

    /// <summary>
    /// 编码的规则
    /// </summary>
    public class CodeRuleInfo
    {
        /// <summary>编码规则</summary>
        public String CodeRule;
        /// <summary>编码种子</summary>
        public String CodeSeed;
        /// <summary>编码增量</summary>
        public String CodeInc;

        /// <summary>关键字段</summary>
        public String IdField;
        /// <summary>编码字段</summary>
        public String CodeField;
        /// <summary>名称字段</summary>
        public String TextField;
    }

}
