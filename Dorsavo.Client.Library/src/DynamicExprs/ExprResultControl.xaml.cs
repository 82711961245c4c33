/*
 * Edits one ExprResult: a combo picks the result type, and only the input control for that type is
 * shown. SetExprResult fills the type and sub-condition lists from the result's ExprModel and
 * hooks the result's PropertyChanged, so a type change updates visibility. It then binds the
 * layout to the result and applies visibility once for the current type.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using Dorsavo.Utils;
using Dorsavo.DataSource;

namespace Dorsavo.DynamicExprs
{
    public partial class ExprResultControl : UserControl
    {
        private ExprResult _exprResult;

        public ExprResultControl()
        {
            InitializeComponent();

            // Both lists start with every enum member; SetExprResult may replace or trim the type
            // list.
            ReflectUtils.AddEnumToList<ResultTypes>(cmbResultType.Items);
            ReflectUtils.AddEnumToList<LogicalValue>(cmbResultBoolean.Items);
        }

        public void SetExprResult(ExprResult exprResult)
        {
            _exprResult = exprResult;

            //mini cond
            cmbResultChildCond.Items.Clear();
            foreach (System.Data.DataRow row in _exprResult.Model.AllExprTable.Rows)
            {
                string exprId = DbValueConvert.ToString(row["EXPR_ID"], "");
                // Every other expression in the sibling table becomes a sub-condition choice,
                // shown by name with its id as value; the current expression is left out so it
                // cannot pick itself.
                if (exprId != _exprResult.Model.ExprId)
                {
                    TextValueItem item = new TextValueItem((string)row["EXPR_NAME"], exprId);
                    cmbResultChildCond.Items.Add(item);
                }
            }

            //show hide items
            if (_exprResult.Model.ResultShowItems != null && _exprResult.Model.ResultShowItems.Count > 0)
            {
                // A non-empty ResultShowItems replaces the full enum list with just those types,
                // labelled by their descriptions.
                cmbResultType.Items.Clear();
                foreach (ResultTypes t in _exprResult.Model.ResultShowItems)
                {
                    var item = new TextValueItem<ResultTypes>(t.GetEnumDescription(), t);
                    cmbResultType.Items.Add(item);
                }
            }

            //custom
            if (_exprResult.Model.CustomResults == null || _exprResult.Model.CustomResults.Count == 0)
            {
                // With no custom results the Custom entry is removed; the loop stops right after,
                // since the collection it enumerates has changed.
                foreach (TextValueItem<ResultTypes> item in cmbResultType.Items)
                {
                    if (item.Value == ResultTypes.Custom)
                    {
                        cmbResultType.Items.Remove(item);
                        break;
                    }
                }
            }
            else
            {
                // With custom results, the Custom entry takes CustomName as its label when one is
                // given and is added if missing, and the custom value combo is filled from the
                // list.
                bool customFound = false;
                foreach (TextValueItem<ResultTypes> item in cmbResultType.Items)
                {
                    if (item.Value == ResultTypes.Custom)
                    {
                        if (!string.IsNullOrWhiteSpace(_exprResult.Model.CustomName))
                        {
                            item.Text = _exprResult.Model.CustomName;
                        }
                        customFound = true;
                        break;
                    }
                }
                if (!customFound)
                {
                    var item = new TextValueItem<ResultTypes>(ResultTypes.Custom.GetEnumDescription(), ResultTypes.Custom);
                    cmbResultType.Items.Add(item);
                }
                cmbResultCustom.ItemsSource = _exprResult.Model.CustomResults;
            }

            //resultType change事件
            //先移除旧事件(可能已触发过change事件)
            //然后再添加新事件 
            _exprResult.PropertyChanged -= new PropertyChangedEventHandler(ExprResult_PropertyChanged);
            // Removing first keeps a single handler even when the same result is passed in again.
            _exprResult.PropertyChanged += new PropertyChangedEventHandler(ExprResult_PropertyChanged);

            // The handler is then run with null arguments, which it treats as a refresh for the
            // current type.
            this.LayoutRoot.DataContext = _exprResult;
            //修改ResultType不会触发这里，但需要根据ResultType设置控件Visibility
            ExprResult_PropertyChanged(null, null);
        }

        private void ExprResult_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e == null || string.Compare("ResultType", e.PropertyName, true) == 0)
            {
                var resultType = _exprResult.ResultType;
                if (resultType == ResultTypes.LogicalValue)
                {
                    LogicalValue lv = LogicalValue.False;
                    // TryParse writes its out value even on failure, so a null or unparseable
                    // ResultValue becomes default(LogicalValue); the value is stored back as a
                    // member name so the boolean combo can match it.
                    Enum.TryParse<LogicalValue>(_exprResult.ResultValue as string, out lv);
                    _exprResult.ResultValue = lv.ToString();
                }

                //控制显示
                cmbResultBoolean.Visibility = resultType == ResultTypes.LogicalValue ? Visibility.Visible : Visibility.Collapsed;
                // With the line above, at most one editor is shown, the one for the current type;
                // a type without its own editor shows none.
                edtResultConst.Visibility = resultType == ResultTypes.ConstantValue ? Visibility.Visible : Visibility.Collapsed;
                grdResultScript.Visibility = resultType == ResultTypes.PythonScript ? Visibility.Visible : Visibility.Collapsed;
                cmbResultChildCond.Visibility = resultType == ResultTypes.SubCondition ? Visibility.Visible : Visibility.Collapsed;
                cmbResultCustom.Visibility = resultType == ResultTypes.Custom ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        private void btnResultScript_Click(object sender, RoutedEventArgs e)
        {
            // The script editor opens only for PythonScript, and the edited text replaces
            // ResultValue only when the editor returns true.
            if (_exprResult.ResultType == ResultTypes.PythonScript)
            {
                string script = _exprResult.ResultValue;
                ScriptEditor dlg = new ScriptEditor(script);
                if (dlg.ShowDialog() == true)
                {
                    script = dlg.Script;
                    _exprResult.ResultValue = script;
                }
            }
        }
    }
}
