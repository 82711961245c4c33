/*
 * Shows dictionary types grouped under their systems and opens the selected type's entries in
 * ucDictEditor. PageLoaded gets a systems table and a types table in one call and nests each type
 * under the system with the same SYS_ID. Selecting a type node loads its entries for the
 * enterprise code. Non-admins use their own enterprise code and do not see bdrTypePrompt.
 */
namespace Dorsavo.Platform.SysMng
{
    using Dorsavo.AppService;
    using Dorsavo.Business;
    using Dorsavo.Common;
    using Dorsavo.Controls;
    using Dorsavo.DataEntity;
    using Dorsavo.DataSource;
    using Dorsavo.Platform.SysMng.Services;
    using Dorsavo.Windows;
    using System;
    using System.CodeDom.Compiler;
    using System.Data;
    using System.Diagnostics;
    using System.Runtime.CompilerServices;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Ink;
    using System.Windows.Markup;
    using System.Windows.Media;
    using System.Windows.Media.Animation;

    public partial class Tellera112 : Dorsavo.Windows.PageBase
    {
        /// <summary>
        /// Type node whose entries are shown, so a repeated event for that node does not reload
        /// them.
        /// </summary>
        private TelleraTreeViewItem _lastTypeItem;

        public Tellera112()
        {
            this.InitializeComponent();
            this.SelfInit();
        }

        protected override void PageLoaded(RoutedEventArgs e)
        {
            try
            {
                string entCode = LoginUserInfo.Current.IsAdmin ? "" : LoginUserInfo.Current.EntCode;
                this.bdrTypePrompt.Visibility = LoginUserInfo.Current.IsAdmin ? Visibility.Visible : Visibility.Collapsed;
                TelleraDataSet dataSet = SysMngMiscService.Tellera112_PageLoaded(LoginUserInfo.Current.UserId, entCode);
                TelleraTreeViewItem item = null;
                // Table 0 holds the systems and table 1 the types. Select picks each system's
                // types; for example, SYS_ID 3 gives the filter "SYS_ID=3".
                foreach (DataRow row in dataSet[0].Rows)
                {
                    int sysId = DbValueConvert.ToInt32(row["SYS_ID"], 0);
                    // The "SYS_" and "TYPE_" prefixes keep system and type ids apart, since nodes
                    // are selected by TreeId.
                    TelleraTreeViewItem sysItem = new TelleraTreeViewItem(string.Format("{0}({1})", row["SYS_NAME"], row["SYS_ID"])) {
                        TreeId = "SYS_" + sysId,
                        TelleraTag = row
                    };
                    this.tvDictTypes.Items.Add(sysItem);
                    foreach (DataRow typeRow in dataSet[1].Select($"SYS_ID={sysId}"))
                    {
                        TelleraTreeViewItem typeItem = new TelleraTreeViewItem(string.Format("{0}({1})", typeRow["TYPE_NAME"], typeRow["TYPE_ID"])) {
                            TreeId = "TYPE_" + DbValueConvert.ToString(typeRow["TYPE_ID"], ""),
                            TelleraTag = typeRow
                        };
                        // A missing IS_GLOBAL counts as false, so that type keeps the default
                        // color.
                        if (DbValueConvert.ToBoolean(typeRow["IS_GLOBAL"], false))
                        {
                            typeItem.Foreground = new SolidColorBrush(Colors.DeepSkyBlue);
                        }
                        sysItem.Items.Add(typeItem);
                        // The first type found becomes the initial selection. A system with no
                        // types never provides it.
                        if (item == null)
                        {
                            item = typeItem;
                        }
                    }
                }
                // The handler is attached before the initial selection, so the first type's
                // entries load at once.
                this.tvDictTypes.SelectedItemChanged += new RoutedPropertyChangedEventHandler<object>(this.TvDictTypes_SelectedItemChanged);
                if (item != null)
                {
                    this.tvDictTypes.SetSelectedItem(item.TreeId);
                }
            }
            catch (Exception exception)
            {
                WpfCtrlUtils.ShowWarning(null, exception.Message, "", MessageBoxButton.OK);
            }
        }

        private void SelfInit()
        {
            this.tvDictTypes.Items.Clear();
        }

        private void TvDictTypes_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            TelleraTreeViewItem selectedItem = this.tvDictTypes.SelectedItem;
            // Level 0 nodes are systems and have no TYPE_ID, so only type nodes load entries.
            if (((selectedItem != null) && (selectedItem.Level != 0)) && (selectedItem != this._lastTypeItem))
            {
                DataRow telleraTag = selectedItem.TelleraTag as DataRow;
                try
                {
                    int typeId = DbValueConvert.ToInt32(telleraTag["TYPE_ID"], 0);
                    string entCode = LoginUserInfo.Current.IsAdmin ? "" : LoginUserInfo.Current.EntCode;
                    TelleraDataTable table = SysMngMiscService.Tellera112_TvDictTypes_SelectedItemChanged(typeId, entCode);
                    this.ucDictEditor.ShowDict(telleraTag, table);
                    // Set only after ShowDict succeeds, so a failed load is not treated as the
                    // shown type.
                    this._lastTypeItem = selectedItem;
                }
                catch (Exception exception)
                {
                    WpfCtrlUtils.ShowWarning(null, exception.Message, "", MessageBoxButton.OK);
                }
            }
        }
    }
}
