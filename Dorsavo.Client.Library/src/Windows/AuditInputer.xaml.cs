/*
 * Dialog for entering an approval comment, with a context menu of stored phrase templates for the
 * given business and node. The constructor sets the title and default text; PageLoaded fills the
 * menu, and picking an item copies its full phrase into the text box. The edit button opens
 * AuditInputer_Edit and rebuilds the menu when that dialog returns true. OK refuses blank text
 * when a comment is required; callers read AuditDesc after the dialog returns true.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using Dorsavo.DataEntity;

namespace Dorsavo.Windows
{
    public partial class AuditInputer : WindowBase
    {
        public AuditInputer(int busiId, int nodeId, string title, bool isNeedDesc, string defDesc)
        {
            InitializeComponent();

            this._busiId = busiId;
            this._nodeId = nodeId;
            this.Title = title;

            this._title = title;
            this._isNeedDesc = isNeedDesc;
            this.edtAuditDesc.Text = Dorsavo.DataSource.DbValueConvert.ToString(defDesc, "");
            if (this._isNeedDesc)
            {
                // Only the displayed title gets the suffix; _title keeps the plain text for the
                // warning shown by OKButton_Click.
                this.Title += "(必须输入内容)";
            }
        }

        protected override void PageLoaded(RoutedEventArgs e)
        {
            LoadStatementItems(this._busiId, this._nodeId, this.edtAuditDesc.Text, this.cmTemplateItems, StatementItem_Click);
        }

        public static void LoadStatementItems(int busiId, int nodeId, string defFirstItem, ContextMenu cmTemplateItems, RoutedEventHandler Item_Click)
        {
            var table = AppService.ClientLibraryServices.QueryStatementDictTable(Common.LoginUserInfo.Current.EntCode, busiId, nodeId, "同意");

            // The menu is cleared first so a reload after editing replaces the items instead of
            // adding to them.
            cmTemplateItems.Items.Clear();
            int index = 0;
            foreach (System.Data.DataRow dRow in table.Rows)
            {
                string str = Dorsavo.DataSource.DbValueConvert.ToString(dRow["DICT_CONTENT"], "");

                MenuItem item = new MenuItem();
                item.Tag = str;

                // The header drops line breaks and cuts the text to 30 characters plus "...",
                // numbered from 1 as in "1.text"; the Tag keeps the full phrase that the click
                // handler copies.
                string showStr = str.Replace("\r", "").Replace("\n", "");
                if (showStr.Length > 30)
                {
                    showStr = showStr.Substring(0, 30) + "...";
                }
                item.Header = string.Format("{0}.{1}", ++index, showStr);

                item.Click += Item_Click;

                cmTemplateItems.Items.Add(item);
            }
        }

        private void StatementItem_Click(object sender, RoutedEventArgs e)
        {
            MenuItem item = sender as MenuItem;
            // The Tag holds the untruncated phrase set when the menu was built.
            this.edtAuditDesc.Text = Dorsavo.DataSource.DbValueConvert.ToString(item.Tag, "");
        }

        private int _busiId;
        private int _nodeId;
        private string _title;
        private bool _isNeedDesc;

        /// <summary>
        /// 审批意见
        /// </summary>
        public string AuditDesc
        {
            // Trimmed, so leading and trailing spaces never reach the caller.
            get { return this.edtAuditDesc.Text.Trim(); }
        }

        private void btnSelTemplate_Click(object sender, RoutedEventArgs e)
        {
            this.cmTemplateItems.IsOpen = true;
        }

        private void btnEditTemplate_Click(object sender, RoutedEventArgs e)
        {
            AuditInputer_Edit dlg = new AuditInputer_Edit(this._busiId, this._nodeId);
            var ret = dlg.ShowDialog();
            if (ret == true)
            {
                LoadStatementItems(this._busiId, this._nodeId, string.Empty, this.cmTemplateItems, StatementItem_Click);
            }
        }

        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            // Whitespace-only text counts as empty when a comment is required.
            if (this._isNeedDesc && string.IsNullOrWhiteSpace(this.edtAuditDesc.Text))
            {
                this.ShowWarning(String.Format("请输入{0}！", this._title), "", MessageBoxButton.OK);
                return;
            }
            this.DialogResult = true;
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }
    }
}
