/*
 * Provides a dialog for designing a flow's input form, where each row of the flow's field table
 * appears as a control in a list box and a detail panel edits the selected row. PageLoaded loads
 * the flow row and field table, wraps the flow row in a bindable entity and builds one list
 * control per field view row. `_lastFieldCtrl` tracks the selected control: field-rule edits apply
 * to its row. The option editor for multi-value fields is rebuilt from that row's SELECT_DICTS and
 * written back as a pipe-joined string when the selection changes. Submit must flush that editor
 * first, then numbers fields in list order and saves asynchronously.
 */
using System;
using System.Data;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Dorsavo.Utils;
using Dorsavo.Windows;
using Dorsavo.Common;
using Dorsavo.DataEntity;
using Dorsavo.Controls;
using Dorsavo.CarSteward.Model.OAFlow;
using Dorsavo.CarSteward.Services;
using Dorsavo.CarSteward.Business.Pages.OAFlow;
using Dorsavo.DataSource;

namespace Dorsavo.CarSteward.Business
{
    public partial class Tellera3941_FormDesign : DialogWindow
    {
        /// <summary>
        /// Flow configuration row passed in or looked up on load; its pending changes are rejected
        /// on close unless a save succeeded.
        /// </summary>
        private DataRow _flowRow = null;
        
        /// <summary>
        /// Bindable copy of the flow row that the title and master grids edit; it is copied back
        /// into `_flowRow` only after a successful save.
        /// </summary>
        private DynamicData _flowData = null;
        private TelleraDataTable _formTable = null;

        /// <summary>
        /// Control whose field row is bound to the detail grid; null when nothing is selected.
        /// Selection changes flush the option editor into this control's row before it is replaced.
        /// </summary>
        Tellera3941_Control _lastFieldCtrl;
        
        /// <summary>
        /// A null row makes PageLoaded look the flow up from the FLOW_ID context value instead.
        /// </summary>
        public Tellera3941_FormDesign(DataRow flowRow)
        {
            InitializeComponent();
          
            _flowRow = flowRow;
        }

        /// <summary>
        /// Opened from the menu: the flow is the FLOW_ID parameter of the menu's url.
        /// </summary>
        public Tellera3941_FormDesign()
            : this(null)
        {
        }

        /// <summary>
        /// Must resolve `_flowRow` before anything reads FLOW_ID from it, and must subscribe the
        /// change handlers before ShowControlToIntf selects the first field.
        /// </summary>
        protected override void PageLoaded(RoutedEventArgs e)
        {
            if (_flowRow == null)
            {
                int flowId = DbValueConvert.ToInt32(TelleraContext["FLOW_ID"], 0);
                _flowRow = ECS_OAFlow_Service.QueryFlowConfigs().Select("FLOW_ID=" + flowId)[0];
            }
            // Tag is the option editor's structural-change flag: 1 after an option row is added or
            // removed, reset to 0 once written back.
            pnlMSelect.Tag = 0;
            if (LoginUserInfo.Current.IsAdmin)
                pnlInternalNeed.Visibility = System.Windows.Visibility.Visible;
            else
                pnlInternalNeed.Visibility = System.Windows.Visibility.Collapsed;

            int flow_id = DbValueConvert.ToInt32(_flowRow["FLOW_ID"], 0);

            _formTable = ECS_OAFlow_Service.AppQueryFlowForm(flow_id);
            _flowData = DynamicBuilder.ToDynamicEntity<DynamicData>(_flowRow);
            bdrTitle.DataContext = _flowData;
            grdMaster.DataContext = _flowData;
            
            _flowData.PropertyChanged += new PropertyChangedEventHandler(FlowData_PropertyChanged);

            pnlCtrlPanel.ClickEvent += new Action<int>(PnlCtrlPanel_ClickEvent);
            ctrlFlowIcons.ClickEvent += new Action<int>(CtrlFlowIcons_ClickEvent);

            // Edits made through the detail grid surface here as view list changes, which enforce
            // field rules and mark the dialog dirty.
            _formTable.DefaultView.ListChanged += new ListChangedEventHandler(DefaultView_ListChanged);

            this.ShowControlToIntf();
        }

        /// <summary>
        /// Writing a corrected value back into the row raises this event again, but the second pass
        /// finds the rule already satisfied and stops.
        /// </summary>
        private void DefaultView_ListChanged(Object sender, ListChangedEventArgs e)
        {
            if (e.ListChangedType == ListChangedType.ItemChanged)
            {
                if (string.Compare(e.PropertyDescriptor.Name, "INTERNAL_NEED", true) == 0 || 
                    string.Compare(e.PropertyDescriptor.Name, "FIELD_NEED", true) == 0)
                {
                    // Rules are applied to the selected control's row, which is the row the detail
                    // grid is bound to.
                    if (_lastFieldCtrl != null)
                    {
                        bool internalNeed = DbValueConvert.ToBoolean(_lastFieldCtrl.FieldRow["INTERNAL_NEED"], false);
                        bool fieldNeed = DbValueConvert.ToBoolean(_lastFieldCtrl.FieldRow["FIELD_NEED"], false);
                        // An internally required field is forced to be required as well, so
                        // unchecking FIELD_NEED on it is immediately undone.
                        if (internalNeed && fieldNeed == false)
                            _lastFieldCtrl.FieldRow["FIELD_NEED"] = true;
                    }
                }
                else if (string.Compare(e.PropertyDescriptor.Name, "CAN_STATIST", true) == 0)
                {
                    if (_lastFieldCtrl != null)
                    {
                        int type = DbValueConvert.ToInt32(_lastFieldCtrl.FieldRow["FIELD_TYPE"], 0);
                        bool canStatist = DbValueConvert.ToBoolean(_lastFieldCtrl.FieldRow["CAN_STATIST"], false);

                        // Only field types 20 and 21 may keep CAN_STATIST set; for any other type
                        // the flag is reset to false.
                        if (canStatist && type != 20 && type != 21)
                            _lastFieldCtrl.FieldRow["CAN_STATIST"] = false;
                    }
                }
            }

            IsDataModified = true;
        }

        private void FlowData_PropertyChanged(Object sender, PropertyChangedEventArgs e)
        {
            IsDataModified = true;
        }

        /// <summary>
        /// 将数据行中的控件显示到界面
        /// </summary>
        private void ShowControlToIntf()
        {
            // Walks the default view so list order follows the view; each row gets its own
            // control.
            foreach (DataRowView row in _formTable.DefaultView)
            {
                CtrlAddToIntf(row);
            }

            // Selecting index 0 lets the selection handler bind the first field; with no rows the
            // handler is called directly so the detail grid is hidden and state cleared.
            if (_formTable.Rows.Count > 0)
                lbCtrlArea.SelectedIndex = 0;
            else
                LbCtrlArea_SelectionChanged(null, null);
        }

        /// <summary>
        /// Builds one list control for a field view row: types 1 and 100 get an 80-high control,
        /// all others 40, each 360 wide.
        /// </summary>
        private void CtrlAddToIntf(DataRowView row)
        {
            int type = DbValueConvert.ToInt32(row["FIELD_TYPE"], 0);            
            Tellera3941_Control ctrl = new Tellera3941_Control();    
            
            ctrl.Width = 360;
            if (type == 1)
            {
                ctrl.Height = 80;
            }
            else if (type == 100)
            {
                ctrl.Height = 80;
            }
            else 
            {
                ctrl.Height = 40;
            }
            lbCtrlArea.Items.Add(ctrl);            

            // Binding happens after the control is in the list, and the control's FieldRow comes
            // from this row.
            ctrl.SetBindData(row);

            ctrl.RemoveEvent += new Action<Tellera3941_Control, DataRowView>(Ctrl_RemoveEvent);

            ctrl.MouseMove += new MouseEventHandler(Ctrl_MouseMove);
            ctrl.MouseLeave += new MouseEventHandler(Ctrl_MouseLeave);
        }

        /// <summary>
        /// Shows the remove icon on request, except for internally required fields, whose icon
        /// stays hidden so they cannot be deleted from the list.
        /// </summary>
        private void SetControlRemoveVisible(Tellera3941_Control ctrl, bool isVisible)
        {
            if (isVisible)
            {
                if (DbValueConvert.ToBoolean(ctrl.FieldRow["INTERNAL_NEED"], false))
                    ctrl.imgRemove.Visibility = System.Windows.Visibility.Hidden;
                else
                    ctrl.imgRemove.Visibility = System.Windows.Visibility.Visible;
            }
            else
            {
                ctrl.imgRemove.Visibility = System.Windows.Visibility.Hidden;
            }            
        }

        private void Ctrl_MouseMove(Object sender, MouseEventArgs e)
        {
            Tellera3941_Control ctrl = sender as Tellera3941_Control;
            this.SetControlRemoveVisible(ctrl, true);            
        }

        private void Ctrl_MouseLeave(Object sender, MouseEventArgs e)
        {
            Tellera3941_Control ctrl = sender as Tellera3941_Control;
            // The selected control keeps its remove icon after the pointer leaves; other controls
            // hide it.
            if (ctrl != _lastFieldCtrl)
                this.SetControlRemoveVisible(ctrl, false);            
        }

        /// <summary>
        /// Rows added in this session are removed from the table outright; rows already stored are
        /// only flagged IS_DELETED, so they stay in the table for the save.
        /// </summary>
        private void Ctrl_RemoveEvent(Tellera3941_Control ctrl, DataRowView row)
        {
            if (DbValueConvert.ToBoolean(ctrl.FieldRow["INTERNAL_NEED"], false))
            {
                ShowWarning("此控件为必须字段！", "", MessageBoxButton.OK);                 
                return;
            }

            int index = lbCtrlArea.Items.IndexOf(ctrl);            
            lbCtrlArea.Items.Remove(ctrl);
            if ((row.Row.RowState & DataRowState.Added) == DataRowState.Added)
            {                
                row.Row.Table.Rows.Remove(row.Row);
            }
            else
            {
                row["IS_DELETED"] = true;//不能删除，因为可能存在表数据                
            }

            // Reselects the same position, or the new last item if the removed one was last:
            // removing index 2 of three items leaves two, so index 1 is selected.
            if (lbCtrlArea.Items.Count > 0)
            {
                if (index <= lbCtrlArea.Items.Count - 1)
                    lbCtrlArea.SelectedIndex = index;
                else
                    lbCtrlArea.SelectedIndex = lbCtrlArea.Items.Count - 1;
            }
        }

        private void btnAddField_Click(object sender, RoutedEventArgs e)
        {
            if (pnlCtrlPanel.Visibility == System.Windows.Visibility.Visible)
                pnlCtrlPanel.Visibility = System.Windows.Visibility.Collapsed;
            else
                pnlCtrlPanel.Visibility = System.Windows.Visibility.Visible;
        }

        /// <summary>
        /// A field type of -1 only closes the palette; any other value appends a new field row with
        /// defaults for that type.
        /// </summary>
        private void PnlCtrlPanel_ClickEvent(int fieldType)
        {
            if(fieldType == -1)
            {
                pnlCtrlPanel.Visibility = System.Windows.Visibility.Collapsed;
                return;
            }

            DataRow row = _formTable.NewRow();
            row["FLOW_ID"] = _flowData["FLOW_ID"];
            row["IS_DELETED"] = false;
            row["FIELD_TYPE"] = fieldType;
            row["INTERNAL_NEED"] = false;
            row["FIELD_NAME"] = Tellera3941_Control.FieldTypeToName(fieldType);
            row["FIELD_HINT"] = Tellera3941_Control.FieldTypeToHint(fieldType);
            row["FIELD_NEED"] = false;
            row["ALLOW_MSELECT"] = false;
            if (fieldType == (int)TelleraFieldType.MSELECT || fieldType == (int)TelleraFieldType.MULVALUE)
            {
                // Multi-value types start with three placeholder options so the option editor has
                // rows to show.
                row["SELECT_DICTS"] = "选项1|选项2|选项3";
            }
            else
            {
                row["SELECT_DICTS"] = "";
            }
            row["CAN_STATIST"] = false;                       

            _formTable.Rows.Add(row);                       

            // The new row is assumed to be last in the default view; selecting it binds the detail
            // grid to the new field.
            CtrlAddToIntf(_formTable.DefaultView[_formTable.DefaultView.Count - 1]);
            lbCtrlArea.SelectedIndex = _formTable.DefaultView.Count - 1;

            pnlCtrlPanel.Visibility = System.Windows.Visibility.Collapsed;
        }
        
        /// <summary>
        /// 设置当前的控件绑定信息
        /// </summary>
        private void LbCtrlArea_SelectionChanged(Object sender, SelectionChangedEventArgs e)
        {
            if (_lastFieldCtrl != null)
            {
                //保存多选设置
                bool isMSelectChange = DbValueConvert.ToInt32(pnlMSelect.Tag, 0) == 1;
                // A removed option row leaves no child to report ValueIsChanged, which is why the
                // Tag flag is checked first.
                if (!isMSelectChange)
                {
                    for (int i = 0; i < pnlMSelect.Children.Count; i++)
                    {
                        if ((pnlMSelect.Children[i] as Tellera3941_MSelect).ValueIsChanged)
                        {
                            isMSelectChange = true;
                            break;
                        }
                    }
                }

                if (isMSelectChange)
                {
                    string newValue = "";
                    for (int i = 0; i < pnlMSelect.Children.Count; i++)
                    {
                        Tellera3941_MSelect ctrl = pnlMSelect.Children[i] as Tellera3941_MSelect;
                        // Blank options are dropped and the rest trimmed: values "A", " ", " B "
                        // become "A|B".
                        if (!string.IsNullOrWhiteSpace(ctrl.ConfigValue))
                        {
                            if (newValue != "")
                                newValue += "|";
                            newValue += ctrl.ConfigValue.Trim();
                        }
                    }
                    _lastFieldCtrl.FieldRow["SELECT_DICTS"] = newValue;
                    pnlMSelect.Tag = 0;
                }
            }

            Tellera3941_Control ctrl1 = lbCtrlArea.SelectedItem as Tellera3941_Control;            
            // No selection: clear the option editor and hide the detail grid so no stale row stays
            // bound.
            if (ctrl1 == null)
            {
                pnlMSelect.Children.Clear();
                _lastFieldCtrl = null;
                grdCtrlDetail.DataContext = null;
                grdCtrlDetail.Visibility = Visibility.Collapsed;                

                return;
            }

            // Reselecting the same control stops here, after the flush, so the option editor is
            // not rebuilt over itself.
            if (_lastFieldCtrl == ctrl1) return;
            
            if (_lastFieldCtrl != null)
                this.SetControlRemoveVisible(_lastFieldCtrl, false);

            _lastFieldCtrl = ctrl1;
            this.SetControlRemoveVisible(_lastFieldCtrl, true);
            pnlMSelect.Children.Clear(); 

            // Binding the grid to the row makes later edits raise the table view's ListChanged
            // handler.
            grdCtrlDetail.DataContext = _lastFieldCtrl.FieldRow;
            grdCtrlDetail.Visibility = Visibility.Visible;
                    
            int type = DbValueConvert.ToInt32(_lastFieldCtrl.FieldRow["FIELD_TYPE"], 0);            
            // Prompt-text fields have no name or required flag, and their hint box is labelled as
            // explanatory text instead.
            if (type == (int)TelleraFieldType.PROMPT_TEXT)
            {
                lblFieldName.Visibility = Visibility.Collapsed;
                edtFieldName.Visibility = Visibility.Collapsed;
                cbFieldNeed.Visibility = Visibility.Collapsed;
                lblFieldHint.Text = "说明文字 ";
            }
            else
            {
                lblFieldName.Visibility = Visibility.Visible;
                edtFieldName.Visibility = Visibility.Visible;
                cbFieldNeed.Visibility = Visibility.Visible;
                lblFieldHint.Text = "控件名称 ";
            }
            
            if(type == (int)TelleraFieldType.MSELECT || type == (int)TelleraFieldType.MULVALUE)
            {
                lblMSelect.Visibility = Visibility.Visible;
                pnlMSelect.Visibility = Visibility.Visible;
                
                string[] selectValues = DbValueConvert.ToString(_lastFieldCtrl.FieldRow["SELECT_DICTS"],"").Split(new char[] { '|' }, StringSplitOptions.RemoveEmptyEntries);
                // An empty or all-separator SELECT_DICTS is replaced with three default options,
                // which are also written back to the row.
                if (selectValues.Length == 0)
                {
                    selectValues = new string[] { "选项1", "选项2", "选项3" };
                    _lastFieldCtrl.FieldRow["SELECT_DICTS"] = string.Join("|", selectValues);
                }

                for (int itemIndex = 0; itemIndex < selectValues.Length; itemIndex++)
                {
                    AddMSelectToIntf(-1, selectValues[itemIndex]);
                }
            }
            else
            {
                lblMSelect.Visibility = Visibility.Collapsed;
                pnlMSelect.Visibility = Visibility.Collapsed;
            }

            if (type == (int)TelleraFieldType.SELECT_DEPT || type == (int)TelleraFieldType.SELECT_CONTACT)
            {
                cbMSelect.Visibility = System.Windows.Visibility.Visible;
                if (type == (int)TelleraFieldType.SELECT_DEPT)
                {
                    cbMSelect.Content = "部门允许多选";
                }
                else
                {
                    cbMSelect.Content = "联系人允许多选";
                }
            }
            else
            {
                cbMSelect.Visibility = System.Windows.Visibility.Collapsed;
            }            
        }

        /// <summary>
        /// An index of -1 appends the option row; any other index inserts it at that position in
        /// the panel.
        /// </summary>
        private void AddMSelectToIntf(int index, string value)
        {
            Tellera3941_MSelect ctrl = new Tellera3941_MSelect();
            ctrl.Width = 300;
            ctrl.ConfigValue = value;
            ctrl.ClickEvent += new Action<Tellera3941_MSelect, int>(MSelect_ClickEvent);

            if (index == -1)
            {
                pnlMSelect.Children.Add(ctrl);
            }
            else
            {
                pnlMSelect.Children.Insert(index, ctrl); 
            }            
        }

        /// <summary>
        /// Operation 0 removes the clicked option; anything else inserts a new one right after it.
        /// Both set the structural-change flag.
        /// </summary>
        private void MSelect_ClickEvent(Tellera3941_MSelect ctrl, int opType)
        {
            if (opType == 0) //删除控件
            {
                pnlMSelect.Children.Remove(ctrl);
                pnlMSelect.Tag = 1;
            }
            else //新建控件
            {                
                // Names the new option by the count after adding: with three options, clicking add
                // on the second inserts the fourth name at position 2.
                string newMSelectValue = string.Format("选项{0}", pnlMSelect.Children.Count + 1);
                int index = pnlMSelect.Children.IndexOf(ctrl);
                pnlMSelect.Tag = 1;
                AddMSelectToIntf(index + 1, newMSelectValue);
            }            
        }

        /// <summary>
        /// 拖动排序
        /// </summary>
        private void lbCtrlArea_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            // A drag starts only while the left button is held over the item that is already
            // selected; DoDragDrop then runs until the drop completes.
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                Point pt = e.GetPosition(lbCtrlArea);
                HitTestResult hitResult = VisualTreeHelper.HitTest(lbCtrlArea, pt);
                if (hitResult == null)
                {
                    return;
                }

                ListBoxItem lbItem = WpfCtrlUtils.GetParent<ListBoxItem>(hitResult.VisualHit);
                if (lbItem == null || lbItem.Content != lbCtrlArea.SelectedItem)
                {
                    return;
                }

                DataObject dragData = new DataObject(lbItem.Content as Tellera3941_Control);
                DragDrop.DoDragDrop(lbCtrlArea, dragData, DragDropEffects.Move);
            }
        }

        private void lbCtrlArea_Drop(object sender, DragEventArgs e)
        {
            Point pt = e.GetPosition(lbCtrlArea);
            HitTestResult hitResult = VisualTreeHelper.HitTest(lbCtrlArea, pt);
            if (hitResult == null)
            {
                return;
            }

            Tellera3941_Control dragControl = e.Data.GetData(typeof(Tellera3941_Control)) as Tellera3941_Control;
            if (dragControl == null)
            {
                return;
            }

            ListBoxItem lbItem = WpfCtrlUtils.GetParent<ListBoxItem>(hitResult.VisualHit);
            if (lbItem == null)
            {
                return;
            }

            Tellera3941_Control targetControl = lbItem.Content as Tellera3941_Control;
            if (targetControl == dragControl)
            {
                return;
            }

            // After removing the dragged control, inserting at the target's current index puts it
            // just before the target: dragging A onto C in A,B,C gives B,A,C.
            lbCtrlArea.Items.Remove(dragControl);
            lbCtrlArea.Items.Insert(lbCtrlArea.Items.IndexOf(targetControl), dragControl);            
        }

        private void CtrlFlowIcons_ClickEvent(int iconType)
        {
            if (iconType == -1) 
            {
                ctrlFlowIcons.Visibility = System.Windows.Visibility.Collapsed;
                return;
            }

            // Setting the icon through `_flowData` updates the bound title display; the picker is
            // closed either way.
            _flowData["FLOW_ICON"] = iconType;
            ctrlFlowIcons.Visibility = System.Windows.Visibility.Collapsed;
        }

        private void bdrFlowIcon_MouseUp(object sender, MouseButtonEventArgs e)
        {
            if (ctrlFlowIcons.Visibility == System.Windows.Visibility.Visible)
                ctrlFlowIcons.Visibility = System.Windows.Visibility.Collapsed;
            else
                ctrlFlowIcons.Visibility = System.Windows.Visibility.Visible;
        }

        /// <summary>
        /// The base handler may cancel the close; only when it does not, and unsaved edits exist,
        /// are pending changes on the flow row rejected.
        /// </summary>
        protected override void OnClosing(CancelEventArgs e)
        {
            base.OnClosing(e);
            if (!e.Cancel)
            {
                if (IsDataModified)
                    _flowRow.RejectChanges();                    
            }
        }

        protected override void btnSubmitClick()
        {
            // Flushes the option editor into the selected field's row so the save includes
            // unflushed option edits.
            LbCtrlArea_SelectionChanged(null,null);

            int maxOrderNum = 0;
            // ORDER_NUM is renumbered 1..n in list box order, which is how drag reordering is
            // persisted.
            for (int i = 0; i < lbCtrlArea.Items.Count; i++)
            {
                Tellera3941_Control ctrl = lbCtrlArea.Items[i] as Tellera3941_Control;
                ctrl.FieldRow["ORDER_NUM"] = ++maxOrderNum;
            }

            int flow_id = DbValueConvert.ToInt32(_flowData["FLOW_ID"], 0);
                       
            this.ShowWaitPromptAsync("", (args) =>
            {
                // Runs off the UI thread: stamps the server's time and saves the flow and all
                // field rows, including those flagged IS_DELETED.
                _flowData["CREATE_TIME"] = Dorsavo.Utils.DbUtils.GetServerDateTime();
                ECS_OAFlow_Service.SaveFlowForm(_flowData, _formTable);
            }, (e) =>
            {
                // On completion, copies the edited flow values into the original row and accepts
                // them; clearing IsDataModified keeps OnClosing from rejecting them.
                _flowData.CopyTo(_flowRow, false);
                _flowRow.AcceptChanges();
                IsDataModified = false;

                DialogResult = true;                
            }, null);              
        }

        protected override void btnCnacelClick()
        {
            DialogResult = false;
        }      
    }
}
