/*
 * Lists the dynamic expressions of one system and category in a grid, and lets the user add, edit
 * or delete one, or pick one in select mode. All rows live in one table loaded in PageLoaded, and
 * add and delete write row changes to the database at once through SaveToRemoteDb.
 * ExprConfigWindow edits and saves the expression body and receives the same table, so it can
 * offer the sibling expressions. After that dialog returns, only the grid row's name and remark
 * are refreshed and accepted locally. In select mode the chosen id and name are left in CurrExprId
 * and CurrExprName when DialogResult is true.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Data;
using Dorsavo.Utils;
using Dorsavo.Query;
using Dorsavo.AppService;
using Dorsavo.AppServices;
using Dorsavo.DataSource;
using Dorsavo.DataEntity;

namespace Dorsavo.DynamicExprs
{
    public partial class ExprListMain : Dorsavo.Windows.WindowBase
    {
        private int _sysId;
        private string _typeKey;
        private string _categoryName;
        private string _currExprId;
        private string _currExprName;
        private List<TextValueItem> _leftConditionTags;
        private TelleraDataTable _allExprTable;

        /// <summary>
        /// showSelectButton decides which closing button is shown: Select, which returns a choice,
        /// or a plain Close.
        /// </summary>
        public ExprListMain(string title, bool showSelectButton, int sysId, string typeKey, string categoryName="", string currExprId="")
        {
            InitializeComponent();
            this.btnTest.Visibility = System.Windows.Visibility.Collapsed;//test only

            this.Title = title;
            if (showSelectButton)
            {
                this.btnSelect.Visibility = System.Windows.Visibility.Visible;
                this.btnClose.Visibility = System.Windows.Visibility.Collapsed;
            }
            else
            {
                this.btnSelect.Visibility = System.Windows.Visibility.Collapsed;
                this.btnClose.Visibility = System.Windows.Visibility.Visible;
            }

            _sysId = sysId;
            _typeKey = typeKey;
            _categoryName = categoryName;
            _currExprId = currExprId;
        }

        /// <summary>
        /// These three are read each time an ExprConfigWindow is opened and passed on unchanged.
        /// </summary>
        public List<TextValueItem> CustomResults { get; set; }
        public string CustomName { get; set; }
        public List<ResultTypes> ResultShowItems { get; set; }
        /// <summary>
        /// Holds the expression to preselect on load and, after a confirmed selection, the chosen
        /// one.
        /// </summary>
        public string CurrExprId { get { return _currExprId; } set { _currExprId = value; } }
        public string CurrExprName { get { return _currExprName; } set { _currExprName = value; } }

        /// <summary>
        /// Loads the tags for the left side of conditions and the expressions of this system and
        /// category, and selects the current one.
        /// </summary>
        protected override void PageLoaded(RoutedEventArgs e)
        {
            try
            {
                // Any failure while fetching tags or rows is caught and shown as a warning.
                _leftConditionTags = TagConvertService.GetTagNames(_sysId, _typeKey);
                _allExprTable = QueryService.ExecuteSelect(
                    OQL.Select("EXPR_ID", "SYS_ID", "CATEGORY_NAME", "EXPR_NAME", "REMARK").
                    From("SYS_DYNAMIC_EXPRS").
                    Where(OQL.Property("SYS_ID") == OQL.Constant(_sysId) & OQL.Property("CATEGORY_NAME") == OQL.Constant(_categoryName))
                    );
                _allExprTable.TableName = "SYS_DYNAMIC_EXPRS";
                _allExprTable.SetPrimaryKey(new string[] { "EXPR_ID" });
                dgData.ItemsSource = _allExprTable.DefaultView;
                // The first row whose EXPR_ID equals the preselected id is selected and scrolled
                // to; an id with no matching row selects nothing.
                foreach (DataRowView row in _allExprTable.DefaultView)
                {
                    if (DbValueConvert.ToString(row["EXPR_ID"], "") == _currExprId)
                    {
                        dgData.SelectedItem = row;
                        ScrollIntoView(_currExprId);
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                ShowWarning(ex.Message, "", MessageBoxButton.OK);
            }
        }

        /// <summary>
        /// The scroll is deferred by one 200 ms tick of a dispatcher timer, so it runs later on the
        /// UI thread instead of during loading. The handler stops the timer first, so it fires only
        /// once, and any exception from the scroll is swallowed.
        /// </summary>
        private void ScrollIntoView(string exprId)
        {
            //滚动页面ScrollIntoView  
            System.Windows.Threading.DispatcherTimer timer = new System.Windows.Threading.DispatcherTimer();
            timer.Interval = new TimeSpan(0, 0, 0, 0, 200);
            timer.Start();
            timer.Tick += delegate
            {
                timer.Stop();
                try
                {
                    dgData.ScrollIntoView(dgData.SelectedItem, dgData.Columns[0]);
                }
                catch
                { }
            };
            
        }

        private void btnAdd_Click(object sender, RoutedEventArgs e)
        {
            // ret[0] is the success flag; ret[1] holds the new id on success, otherwise the
            // message to show.
            List<object> ret = GlobalService.GetSequenceMaxId(1);
            if (!(bool)ret[0])
            {
                ShowWarning((string)ret[1], "", MessageBoxButton.OK);
                return;
            }

            // The placeholder row is stored before the dialog opens, because ExprConfigWindow
            // loads and updates the stored row by EXPR_ID.
            DataRowView newRow = _allExprTable.DefaultView.AddNew();
            newRow.BeginEdit();
            newRow["EXPR_ID"] = ret[1];
            newRow["SYS_ID"] = _sysId;
            newRow["CATEGORY_NAME"] = _categoryName;
            newRow["EXPR_NAME"] = "";
            newRow["REMARK"] = "";
            newRow.EndEdit();

            _allExprTable.SaveToRemoteDb();
            _allExprTable.AcceptChanges();

            ExprConfigWindow dlg = new ExprConfigWindow(_sysId, (string)ret[1], true, _leftConditionTags, _allExprTable, CustomResults, CustomName, ResultShowItems);
            // True means the dialog saved at least once, so the stored row is already current;
            // only the grid copy is refreshed and accepted, with no further write.
            if (dlg.ShowDialog(this))
            {                
                newRow["EXPR_NAME"] = dlg.ExprModel.ExprName;
                newRow["REMARK"] = dlg.ExprModel.Remark;

                _allExprTable.AcceptChanges();
            }
            else
            {
                // Otherwise the placeholder is removed from the table and from the database, so a
                // cancelled add leaves no row behind.
                newRow.Delete();
                _allExprTable.SaveToRemoteDb();
                _allExprTable.AcceptChanges();
            }      
        }

        private void btnEdit_Click(object sender, RoutedEventArgs e)
        {
            DataRowView selRow = this.dgData.SelectedItem as DataRowView;
            if (selRow == null)
            {
                return;
            }

            // Same flow as adding but with no placeholder, so nothing is removed when the dialog
            // returns false.
            ExprConfigWindow dlg = new ExprConfigWindow(_sysId, (string)selRow["EXPR_ID"], false, _leftConditionTags, _allExprTable, CustomResults, CustomName, ResultShowItems);
            if (dlg.ShowDialog(this))
            {
                selRow["EXPR_NAME"] = dlg.ExprModel.ExprName;
                selRow["REMARK"] = dlg.ExprModel.Remark;

                _allExprTable.AcceptChanges();
            }  
        }

        private void btnDel_Click(object sender, RoutedEventArgs e)
        {
            DataRowView selRow = this.dgData.SelectedItem as DataRowView;
            if (selRow == null)
            {
                return;
            }

            // After a confirmation naming the expression, the row is deleted from the database at
            // once.
            if (ShowQuestion(string.Format("确认要删除 [{0}] 吗？", selRow["EXPR_NAME"]), "", MessageBoxButton.YesNo) == System.Windows.MessageBoxResult.Yes)
            {
                selRow.Delete();
                _allExprTable.SaveToRemoteDb();
                _allExprTable.AcceptChanges(); 
            }            
        }

        private void btnSelect_Click(object sender, RoutedEventArgs e)
        {
            DataRowView selRow = this.dgData.SelectedItem as DataRowView;
            if (selRow == null)
            {
                ShowWarning("请选择要返回的条件！", "", MessageBoxButton.OK);
                return;
            }

            if (ShowQuestion("确定调入吗？", "", MessageBoxButton.YesNo) == System.Windows.MessageBoxResult.Yes)
            {
                // Setting DialogResult closes the window; the caller reads the choice through
                // CurrExprId and CurrExprName.
                _currExprId = DbValueConvert.ToString(selRow["EXPR_ID"], "");
                _currExprName = DbValueConvert.ToString(selRow["EXPR_NAME"], "");
                DialogResult = true;
            }            
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        //test only
        private void btnTest_Click(object sender, RoutedEventArgs e)
        {
            DataRowView selRow = this.dgData.SelectedItem as DataRowView;
            if (selRow == null)
            {
                return;
            }
            string exprId = DbValueConvert.ToString(selRow["EXPR_ID"], "");

            try
            {
                // Shows the statement DynamicExprService builds from the stored expression, or the
                // error it raises.
                string statement = DynamicExprService.GetStatement(exprId);
                ShowInformation(statement, "", MessageBoxButton.OK);
            }
            catch (Exception ex)
            {
                ShowWarning(ex.Message, "", MessageBoxButton.OK);
            }
        }
    }
}
