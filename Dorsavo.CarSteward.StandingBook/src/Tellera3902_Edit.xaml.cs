/*
 * Dialog that adds, edits or views one business-entity row. The constructor records the edit type
 * and source DataRow and appends an add, edit or view suffix to the title. PageLoaded wraps the
 * row in a DynamicData entity bound to grdData. Submit validates the input, reads the fields,
 * inserts or updates through the service in the background, and on completion copies the entity
 * into the DataRow and closes with DialogResult true. Closing while IsDataModified is still set
 * calls RejectChanges on the entity.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Windows;
using System.Windows.Controls;

using Dorsavo.CarSteward.Business;
using Dorsavo.CarSteward.Services;
using Dorsavo.Common;
using Dorsavo.Controls;
using Dorsavo.DataEntity;
using Dorsavo.DataSource;
using Dorsavo.Windows;

namespace Dorsavo.CarSteward.StandingBook
{
    /// <summary>
    /// 往来单位窗口
    /// </summary>
    public partial class Tellera3902_Edit : DialogWindow
    {
        private int _editType;
        private DataRow _dataRow;

        private DynamicData _entityRow;

        public Tellera3902_Edit(int editType, DataRow dataRow)
        {
            InitializeComponent();

            this.SelfInit(editType, dataRow);
        }

        private void SelfInit(int editType, DataRow dataRow)
        {
            _editType = editType;
            _dataRow = dataRow;

            // Any type other than INSERT or UPDATE is treated as view-only.
            if (editType == EDIT_TYPE.INSERT)
            {
                this.Title += " - 增加";
            }
            else if (editType == EDIT_TYPE.UPDATE)
            {
                this.Title += " - 修改";
            }
            else
            {
                this.Title += " - 查看";
            }
        }

        protected override void PageLoaded(RoutedEventArgs e)
        {
            _entityRow = DynamicBuilder.ToDynamicEntity<DynamicData>(_dataRow);
            this.grdData.DataContext = _entityRow;

            // Change tracking is attached only in insert and update modes; the first property
            // change sets IsDataModified.
            if (_editType == EDIT_TYPE.INSERT || _editType == EDIT_TYPE.UPDATE)
            {
                _entityRow.PropertyChanged += new PropertyChangedEventHandler(DataRow_PropertyChanged);
            }
            else
            {
                // View mode makes the entity and the grid read-only and hides the first child of
                // the bottom panel.
                _entityRow.IsReadOnly = true;
                DataControlHelper.SetIsDataReadOnly(this.grdData, true);
                this.Bottom.Children[0].Visibility = Visibility.Collapsed;
            }
        }

        private void DataRow_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            IsDataModified = true;
        }

        protected override void OnClosed(EventArgs e)
        {
            // A successful submit clears IsDataModified before closing, so only unsaved edits are
            // rolled back here.
            if (IsDataModified)
            {
                _entityRow.RejectChanges();
            }

            base.OnClosed(e);
        }

        protected override void btnSubmitClick()
        {
            // Nothing is sent if validation fails, and the dialog stays open.
            if (DataControlHelper.ValidateDatas(this) == false)
            {
                return;
            }

            // Fields are read on the UI thread before the background task starts, and the worker
            // uses these values rather than the bound entity.
            int keyId = DbValueConvert.ToInt32(_entityRow["KEY_ID"], 0);
            string busiName = DbValueConvert.ToString(_entityRow["BUSI_NAME"], "");
            int busiType = DbValueConvert.ToInt32(_entityRow["BUSI_TYPE"], 0);
            string busiAddr = DbValueConvert.ToString(_entityRow["BUSI_ADDR"], "");
            string linkman = DbValueConvert.ToString(_entityRow["BUSI_LINKMAN"], "");
            string linkphone = DbValueConvert.ToString(_entityRow["BUSI_LINKPHONE"], "");
            string memo = DbValueConvert.ToString(_entityRow["MEMO"], "");

            ShowWaitPromptAsync("",
                (ee) =>
                {
                    if (_editType == EDIT_TYPE.INSERT)
                    {
                        // Insert returns the new key as the result, and the completion writes it
                        // to KEY_ID before the copy, so the caller's row receives its key.
                        ee.Result = ECS_StandingBook_Service.BusinessEntInsert(LoginUserInfo.Current.EntCode,
                            busiName, busiType, busiAddr, linkman, linkphone, memo);
                    }
                    else
                    {
                        ECS_StandingBook_Service.BusinessEntUpdate(keyId, busiName, busiType, busiAddr, linkman, linkphone, memo);
                    }
                },
                (ee) =>
                {
                    if (_editType == EDIT_TYPE.INSERT)
                    {
                        _entityRow["KEY_ID"] = ee.Result;
                    }

                    // CopyTo writes the entity into the original DataRow. IsDataModified is
                    // cleared before DialogResult closes the window, so OnClosed keeps the saved
                    // values.
                    _entityRow.CopyTo(_dataRow, false);
                    this.IsDataModified = false;
                    this.DialogResult = true;
                });
        }

        protected override void btnCnacelClick()
        {
            // Closing with false lets OnClosed roll back any unsaved edits.
            this.DialogResult = false;
        }
    }
}
