/*
 * Shows the organisations of one enterprise code as a tree in a dialog, preselects an organ id,
 * and on submit hands the chosen id back through TelleraContext. The id to preselect comes from
 * the constructor, unless the context already holds CONFIG_VALUE, which PageLoaded reads instead.
 * PageLoaded loads the rows, builds the tree and attaches the selection handler that keeps the
 * label in step. Submit writes the chosen id back to CONFIG_VALUE and closes the dialog with
 * DialogResult true; cancel closes it with false.
 */
using Dorsavo.AppService;
using Dorsavo.Common;
using Dorsavo.Controls;
using Dorsavo.DataEntity;
using Dorsavo.DataSource;
using Dorsavo.Query;
using Dorsavo.Utils;
using System.Collections.Generic;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace Dorsavo.Platform.SysRight
{
    public partial class Tellera202_SelectOrgan : Dorsavo.Windows.DialogWindow
    {
        private string _entCode;
        private long _organId;
        public Tellera202_SelectOrgan(string entCode, long organId)
        {
            InitializeComponent();

            _entCode = entCode;
            _organId = organId;
        }

        public Tellera202_SelectOrgan()
        {
            InitializeComponent();
        }

        /// <summary>
        /// A CONFIG_VALUE in TelleraContext overrides the constructor's organId; a value that cannot be
        /// converted becomes 0.
        /// </summary>
        protected override void PageLoaded(RoutedEventArgs e)
        {
            // A blank or whitespace code, including the unset value left by the parameterless
            // constructor, falls back to "DORSAVO".
            if (string.IsNullOrWhiteSpace(_entCode))
                _entCode = "DORSAVO";

            if (this.TelleraContext.List.ContainsKey("CONFIG_VALUE"))
            {
                _organId = Dorsavo.DataSource.DbValueConvert.ToInt64(this.TelleraContext["CONFIG_VALUE"], 0);
            }

            lblSelectedOrgan.Text = string.Empty;

            // Loads only the SYS_ORGAN rows whose ENT_CODE equals _entCode, ordered by ORGAN_CODE,
            // for ShowOrganTree to arrange.
            var roleDs = QueryService.ExecuteSelect(
                OQL.Select("ORGAN_ID", "ORGAN_CODE", "ORGAN_NAME")
                .From("SYS_ORGAN")
                .Where((OQL.Property("ENT_CODE") == OQL.Constant(_entCode)))
                .OrderBy(new Query.OrderByItem(OQL.Property("ORGAN_CODE"))));

            Dorsavo.Utils.DbUtils.ShowOrganTree(this.tvOrganTree, roleDs, 0, false, (item, row) =>
            {
                // Appends the node's id to its caption, so "Head Office" with TreeId "12" is shown
                // as "Head Office(12)".
                item.Header = string.Format("{0}({1})", item.Header, item.TreeId);
            });

            // The lookup uses the id's string form; for 0 or an id not in the tree it returns
            // null, and nothing is preselected.
            var roleItem = this.tvOrganTree.GetNodeByTreeId(_organId.ToString());

            // The handler is attached before SetSelectedItem, so if that call raises
            // SelectedItemChanged, the label already shows the preselected node.
            this.tvOrganTree.SelectedItemChanged += TvRoleTree_SelectedItemChanged;

            if (roleItem != null)
            {
                roleItem.IsExpanded = true;
                this.tvOrganTree.SetSelectedItem(_organId.ToString());
            }
        }

        private void TvRoleTree_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            // Guards against the event firing with no selected node, which would make Header
            // unreachable.
            if (this.tvOrganTree.SelectedItem != null)
                this.lblSelectedOrgan.Text = this.tvOrganTree.SelectedItem.Header.ToString();
        }

        protected override void btnSubmitClick()
        {
            // With nothing selected the warning is shown and DialogResult stays unset, so the
            // dialog remains open.
            if (this.tvOrganTree.SelectedItem == null)
            {
                this.ShowWarning("请选择所属角色！");
                return;
            }

            // The chosen id goes back through TelleraContext["CONFIG_VALUE"] as a long, so the caller
            // reads it there after DialogResult is true.
            string organId = this.tvOrganTree.SelectedItem.TreeId;

            this.TelleraContext["CONFIG_VALUE"] = Dorsavo.DataSource.DbValueConvert.ToInt64(organId, 0);
            this.DialogResult = true;
        }

        protected override void btnCnacelClick()
        {
            // Cancelling leaves CONFIG_VALUE as it was, so the caller must check DialogResult
            // before reading it.
            this.DialogResult = false;
        }
    }
}
