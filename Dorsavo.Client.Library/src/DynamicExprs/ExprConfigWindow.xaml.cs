/*
 * Edits one stored dynamic expression. PageLoaded reads its row from SYS_DYNAMIC_EXPRS into a
 * fresh ExprModel and binds the condition groups and the false result to the window, and saving
 * serializes the model back into the same row. The model's IsModified flag gates saving,
 * cancelling and the close prompt. The separate _isModified field records whether a save went
 * through and becomes the DialogResult the opener sees. Cancel discards edits by reloading from
 * the database rather than undoing them in memory.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Linq;
using System.Data;
using Dorsavo.Utils;
using Dorsavo.Query;
using Dorsavo.AppService;
using Dorsavo.DataSource;
using Dorsavo.DataEntity;

namespace Dorsavo.DynamicExprs
{
    public partial class ExprConfigWindow : Dorsavo.Windows.WindowBase
    {
        private int _sysId;
        private string _exprId;
        private bool _isNewAdd;
        private List<TextValueItem> _leftConditionTags;
        private TelleraDataTable _allExprTable;
        private List<TextValueItem> _customResults;
        private string _customName;
        private List<ResultTypes> _resultShowItems;
        private ExprModel _exprModel;        
        /// <summary>
        /// Set by a successful SaveData and cleared by LoadData; OnClosing hands it back as
        /// DialogResult, so the opener learns whether the stored row changed.
        /// </summary>
        private bool _isModified;

        /// <summary>
        /// Only stores its arguments; nothing is read from the database until PageLoaded calls
        /// LoadData.
        /// </summary>
        internal ExprConfigWindow(int sysId, string exprId, bool isNewAdd, List<TextValueItem> leftConditionTags, TelleraDataTable allExprTable, List<TextValueItem> customResults, string customName, List<ResultTypes> resultShowItems)
        {
            InitializeComponent();
            this.WindowState = WindowState.Maximized;
            _sysId = sysId;
            _exprId = exprId;
            _isNewAdd = isNewAdd;
            _leftConditionTags = leftConditionTags;
            _allExprTable = allExprTable;
            _customResults = customResults;
            _customName = customName;
            _resultShowItems = resultShowItems;
        }

        /// <summary>
        /// Null until LoadData has built a model; the opener reads ExprName and Remark from it
        /// after the dialog closes.
        /// </summary>
        public ExprModel ExprModel
        {
            get { return _exprModel; }
        }

        private void LoadData()
        {
            try
            {
                // Rows[0] below assumes the row exists, and the list window writes it before
                // opening this dialog for a new expression; if no row is found, the indexer throws
                // and the catch block shows the message.
                TelleraDataTable dataTable = QueryService.ExecuteSelect(
                    OQL.Select("SYS_ID", "CATEGORY_NAME", "EXPR_NAME", "REMARK", "CONTENT").
                    From("SYS_DYNAMIC_EXPRS").
                    Where(OQL.Property("EXPR_ID") == OQL.Constant(_exprId))
                    );

                // A new model is built on every load, so a reload after Cancel drops all unsaved
                // edits; the tag list, sibling table and result options come from the constructor
                // arguments each time.
                _exprModel = new ExprModel(_exprId, _leftConditionTags, _allExprTable, _customResults, _customName, _resultShowItems);
                _exprModel.SysId = DbValueConvert.ToInt32(dataTable.Rows[0]["SYS_ID"], 0);
                _exprModel.CategoryName = DbValueConvert.ToString(dataTable.Rows[0]["CATEGORY_NAME"], "");
                _exprModel.ExprName = DbValueConvert.ToString(dataTable.Rows[0]["EXPR_NAME"], "");
                _exprModel.Remark = DbValueConvert.ToString(dataTable.Rows[0]["REMARK"], "");                
                object obj = dataTable.Rows[0]["CONTENT"];
                // A null CONTENT, as on a row just added by the list window, leaves the model as
                // the ExprModel constructor set it up.
                if (!DbValueConvert.IsNullOrDbNull(obj))
                {
                    byte[] dataStream = (byte[])obj;
                    using (MemoryStream ms = new MemoryStream(dataStream))
                    {
                        _exprModel.ReadFromStream(ms);
                    }
                }                 

                // The bindings are set again on each load because the model object has been
                // replaced.
                grdData.DataContext = _exprModel;
                lstItems.ItemsSource = _exprModel.Items;

                falseResult.SetExprResult(_exprModel.FalseResult);

                _isModified = false;                
            }
            catch (Exception ex)
            {
                ShowWarning(ex.Message, "", MessageBoxButton.OK);
            }            
        }

        private void SaveData()
        {
            try
            {
                // The whole model is serialized into one byte array and sent as the CONTENT blob
                // in hex with a 0x prefix, together with the plain columns, in a single update
                // keyed on EXPR_ID.
                byte[] dataStream = null;
                using (MemoryStream ms = new MemoryStream())
                {
                    _exprModel.SaveToStream(ms);
                    dataStream = ms.ToArray();
                }            
                
                QueryService.ExecuteNonQuery(
                    OQL.Update("SYS_DYNAMIC_EXPRS",
                    new SetItem(OQL.Property("SYS_ID"), OQL.Constant(_exprModel.SysId)),
                    new SetItem(OQL.Property("CATEGORY_NAME"), OQL.Constant(_exprModel.CategoryName)),
                    new SetItem(OQL.Property("EXPR_NAME"), OQL.Constant(_exprModel.ExprName)),
                    new SetItem(OQL.Property("REMARK"), OQL.Constant(_exprModel.Remark)),
                    new SetItem(OQL.Property("CONTENT"), OQL.Constant("0x" + StringUtils.ByteToHexStr(dataStream), GeneralDbType.Blob))
                        ).Where(OQL.Property("EXPR_ID") == OQL.Constant(_exprId)));

                // Stays true for the rest of the session unless a later LoadData clears it.
                _isModified = true;
                ShowInformation("保存成功。", "", MessageBoxButton.OK);
            }
            catch (Exception ex)
            {
                ShowWarning(ex.Message, "", MessageBoxButton.OK);
            }            
        }

        protected override void PageLoaded(RoutedEventArgs e)
        {
            if (_isNewAdd)
            {
                this.Title += " - 新增";
            }
            else
            {
                this.Title += " - 修改";
            }

            LoadData();
        }

        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            // Unsaved edits trigger a Yes/No prompt; answering No cancels the close and leaves the
            // window open.
            if (_exprModel.IsModified)
            {
                if (ShowQuestion("数据已被更改，确认退出吗？", "", MessageBoxButton.YesNo) == System.Windows.MessageBoxResult.No)
                {
                    e.Cancel = true;
                    return;
                }
            }         
            // A save done earlier counts even if later edits were then discarded, so the opener
            // still copies the name and remark into its grid row.
            DialogResult = _isModified;        
            base.OnClosing(e);
        }

        private void ExprGroupControl_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            ExprGroupControl exprGroupControl = sender as ExprGroupControl;
            // Each group control gets its ExprGroup from the item binding; a control whose
            // DataContext is not an ExprGroup is left alone.
            ExprGroup exprGroup = exprGroupControl.DataContext as ExprGroup;
            if (exprGroup != null)
            {
                exprGroupControl.SetExprGroup(exprGroup);
            }   
        }

        private void ConditionRow_OnInsert(object sender, EventArgs e)
        {
            ExprAddWindow dlg = new ExprAddWindow();
            // AddType 0 appends the new group at the end; any other value inserts it at the
            // position of the group that raised the event, which is the sender itself. For
            // example, with groups [A, B, C] and the event raised by B, IndexOf gives 1 and the
            // list becomes [A, new, B, C].
            if (dlg.ShowDialog(this))
            {
                int addType = dlg.AddType;
                ExprGroup exprGroup = new ExprGroup(_exprModel);
                if (addType == 0)
                {
                    _exprModel.Items.Add(exprGroup);
                }
                else
                {
                    int i = _exprModel.Items.IndexOf((ExprGroup)sender);
                    _exprModel.Items.Insert(i, exprGroup);
                }
            }
        }

        private void ConditionRow_OnDelete(object sender, EventArgs e)
        {
            // At least one group always remains; a delete on the last group is ignored.
            if (_exprModel.Items.Count > 1)
            {
                _exprModel.Items.Remove((ExprGroup)sender);
            }
        }

        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            if (!_exprModel.IsModified)
            {
                return;
            }

            // A save needs a non-blank name. The uniqueness check is given SYS_ID and the name as
            // the key, with this expression's EXPR_ID passed in a separate dictionary.
            if (string.IsNullOrWhiteSpace(_exprModel.ExprName))
            {
                ShowWarning("必须输入名称！", "", MessageBoxButton.OK);
                return;
            }

            if (DbUtils.IsDbKeyExists(
                "SYS_DYNAMIC_EXPRS", 
                new Dictionary<string, string>() { { "SYS_ID", _exprModel.SysId.ToString() }, { "EXPR_NAME", _exprModel.ExprName } },
                new Dictionary<string, string>() { { "EXPR_ID", _exprModel.ExprId } }))
            {
                ShowWarning(string.Format("名称 {0} 已存在！", _exprModel.ExprName), "", MessageBoxButton.OK);
                return;
            }

            SaveData();   
        }       

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            // With no pending changes there is nothing to discard; on Yes the model is rebuilt
            // from the stored row.
            if (!_exprModel.IsModified)
            {
                return;
            }

            if (ShowQuestion("确认放弃所作的更改吗？", "", MessageBoxButton.YesNo) == System.Windows.MessageBoxResult.Yes)
            {
                LoadData();
                return;
            }           
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            // Closing goes through OnClosing, so unsaved edits still prompt here.
            this.Close();
        }
    }
}
