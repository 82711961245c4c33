/*
 * Home-page module that shows the current user's favorites as a tree and, when any exist, shared
 * favorites under a separate node. DataRefresh gets a two-table data set from the platform
 * service. It builds the user's tree from the first table with the code-rule settings, styles the
 * parent nodes, then adds the shared rows. Each favorite item carries a FavoriteData wrapper in
 * TelleraTag; clicking an item with an address checks that address, replaces macros in its
 * arguments and starts it through FileUtils.StartProcess. The second link button opens the
 * favorites manager and then reloads the tree.
 */
using System;
using System.Data;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using Dorsavo.AppService;
using Dorsavo.Common;
using Dorsavo.Controls;
using Dorsavo.DataEntity;
using Dorsavo.DataSource;
using Dorsavo.HomeModule;
using Dorsavo.Platform.Services;
using Dorsavo.Utils;
using Dorsavo.Windows;

namespace Dorsavo.Platform.Designer.HomeModule
{
    /// <summary>
    /// 我的收藏
    /// </summary>
    public sealed partial class Public_MyFavorite : TelleraTitleModule
    {
        public Public_MyFavorite(ModuleContainer container, int moduleNum)
            : base(container, moduleNum)
        {
            InitializeComponent();

            // Only the second link button is used, as the entry point to managing favorites.
            LinkButton1Visible = Visibility.Collapsed;
            LinkButton2Visible = Visibility.Visible;
            LinkButton2Content = "管理收藏...";

            tvFavoriteTree.ItemClick += TvFavoriteTree_ItemClick;
        }

        protected override void DataRefresh(object sender, EventArgs e)
        {
            // Nothing is loaded while the container is in edit mode; otherwise the tree is cleared
            // before rebuilding so items are not duplicated.
            if (Container.IsEditMode) return;

            tvFavoriteTree.Items.Clear();
            ShowFavoriteTree();
        }

        private void ShowFavoriteTree()
        {
            try
            {
                TelleraDataSet ds = PlatformDesingerService.Public_MyFavorite_ShowFavoriteTree(LoginUserInfo.Current.UserId);

                // The first table gets its name and the key (USER_ID, FAV_CODE) before
                // BuildCodeTree reads it; SetFavoriteItemData is passed to BuildCodeTree as the
                // per-row callback, and SetFavoriteParentIcon then restyles items that ended up
                // with children.
                var table = ds[0];
                table.TableName = "SYS_FAVORITE";
                table.SetPrimaryKey("USER_ID", "FAV_CODE");
                //创建目录树
                DbUtils.BuildCodeTree(tvFavoriteTree, table, FavoriteCodeInfo.CodeRule, FavoriteCodeInfo.IdField,
                                              FavoriteCodeInfo.CodeField, FavoriteCodeInfo.TextField, "", false, "",
                                              SetFavoriteItemData, true);

                //设置父项图标
                SetFavoriteParentIcon(tvFavoriteTree.Items, table);


                //创建公开的收藏节点
                var publicTable = ds[1];
                // The shared node is added only when the second table has rows; it has no
                // TelleraTag, so clicking it returns early in TvFavoriteTree_ItemClick.
                if (publicTable.Rows.Count > 0)
                {
                    var item = new TelleraTreeViewItem("共享的收藏");
                    item.Name = "_PublicFavorite";
                    tvFavoriteTree.Items.Add(item);

                    foreach (DataRow row in publicTable.Rows)
                    {
                        AddPublicFavoriteItem(item, row);
                    }
                }



                // The manage link is shown after a successful load and hidden, with a warning, if
                // any step throws.
                LinkButton2Visible = Visibility.Visible;
            }
            catch (Exception ex)
            {
                LinkButton2Visible = Visibility.Collapsed;
                this.ShowWarning(ex.Message, "", MessageBoxButton.OK);
            }
        }

        /// <summary>
        /// Typed view over a favorite row through DynamicData's indexer; the string getters fall
        /// back to an empty string and IS_PUBLIC falls back to false when a value cannot be
        /// converted.
        /// </summary>
        private class FavoriteData : DynamicData
        {
            public FavoriteData()
            {

            }

            public FavoriteData(DataRow row)
                : base(row)
            {
            }

            public String FAV_CODE
            {
                get { return DbValueConvert.ToString(this["FAV_CODE"], ""); }
                set { this["FAV_CODE"] = value; }
            }
            public String FAV_NAME
            {
                get { return DbValueConvert.ToString(this["FAV_NAME"], ""); }
                set { this["FAV_NAME"] = value; }
            }
            public String ADDRESS
            {
                get { return DbValueConvert.ToString(this["ADDRESS"], ""); }
                set { this["ADDRESS"] = value; }
            }
            public String ARGUMENTS
            {
                get { return DbValueConvert.ToString(this["ARGUMENTS"], ""); }
                set { this["ARGUMENTS"] = value; }
            }
            public String DESC
            {
                get { return DbValueConvert.ToString(this["DESC"], ""); }
                set { this["DESC"] = value; }
            }

            public Boolean IS_PUBLIC
            {
                get { return DbValueConvert.ToBoolean(this["IS_PUBLIC"], false); }
                set { this["IS_PUBLIC"] = value; }
            }
        }


        /// <summary>
        /// 只是基礎目录树的规则
        /// </summary>
        private static CodeRuleInfo FavoriteCodeInfo = new CodeRuleInfo
        {
            CodeRule = "333333",
            CodeSeed = "001001001001001001",
            CodeInc = "001001001001001001",
            IdField = "FAV_ID",
            CodeField = "FAV_CODE",
            TextField = "FAV_NAME",
        };

        /// <summary>
        /// Per-row callback for the user's own favorites: it gives the item the web icon, wraps the
        /// row as its tag and uses DESC as the tooltip only when DESC is not blank.
        /// </summary>
        private void SetFavoriteItemData(TelleraTreeViewItem item, DataRow row)
        {
            item.HasIcon = true;
            item.IconUri = new Uri("/Dorsavo.Client.Entry;component/Images/TabControl/Web.png", UriKind.Relative);

            var favInfo = new FavoriteData(row);
            item.TelleraTag = favInfo;

            if (!string.IsNullOrWhiteSpace(favInfo.DESC))
            {
                item.ToolTip = favInfo.DESC;
            }
        }

        /// <summary>
        /// Walks the whole tree recursively; any item with children gets the folder icons and is
        /// expanded, so all folders start open, while leaves keep the icon from
        /// SetFavoriteItemData.
        /// </summary>
        void SetFavoriteParentIcon(ItemCollection items, DataTable table)
        {
            foreach (TelleraTreeViewItem item in items)
            {
                if (item.HasItems)
                {
                    item.IconUri = new Uri("/Dorsavo.Client.Entry;component/Images/TabControl/WebFolder.png", UriKind.Relative);
                    item.IconExpandedUri = new Uri("/Dorsavo.Client.Entry;component/Images/TabControl/WebOpen.png", UriKind.Relative);
                    item.IsExpanded = true;
                }
                SetFavoriteParentIcon(item.Items, table);
            }
        }

        /// <summary>
        /// Builds a shared-favorite leaf the same way as SetFavoriteItemData, but creates the item
        /// itself from FAV_NAME and adds it under the shared node.
        /// </summary>
        private void AddPublicFavoriteItem(TelleraTreeViewItem parent, DataRow row)
        {
            var favInfo = new FavoriteData(row);
            TelleraTreeViewItem item = new TelleraTreeViewItem(favInfo.FAV_NAME);
            item.HasIcon = true;
            item.IconUri = new Uri("/Dorsavo.Client.Entry;component/Images/TabControl/Web.png", UriKind.Relative);
            item.TelleraTag = favInfo;

            if (!string.IsNullOrWhiteSpace(favInfo.DESC))
            {
                item.ToolTip = favInfo.DESC;
            }

            parent.Items.Add(item);
        }




        private void TvFavoriteTree_ItemClick(TelleraTreeViewItem item, EventArgs e)
        {
            var favInfo = item.TelleraTag as FavoriteData;
            //如果是文件夹或点击文件夹的情况就直接返回
            if (favInfo == null || string.IsNullOrWhiteSpace(favInfo.ADDRESS)) return;

            var address = favInfo.ADDRESS;
            var arguments = favInfo.ARGUMENTS;
            // The address must be a valid URL, a valid mail address or an existing file; anything
            // else is reported as a missing program and nothing is started.
            if (VerifyUtils.IsValidUrl(address) == false
                && VerifyUtils.IsValidMail(address) == false
                && File.Exists(address) == false)
            {
                this.ShowWarning(string.Format("软件 [{0}] 的执行程序已不存在！", favInfo.FAV_NAME), "",
                                 MessageBoxButton.OK);
                return;
            }


            try
            {
                // Macros are replaced only when the arguments are not blank.
                if (string.IsNullOrWhiteSpace(arguments) == false)
                {
                    arguments = SetMacroVariable(arguments);
                }

                string errInfo = string.Empty;
                // A false return becomes a TelleraException, so the catch shows the StartProcess
                // error text like any other failure.
                if (FileUtils.StartProcess(address, arguments, false, ref errInfo) == false)
                {
                    throw new TelleraException(errInfo);
                }
            }
            catch (Exception ex)
            {
                this.ShowWarning(ex.Message, "", MessageBoxButton.OK);
            }
        }

        /// <summary>
        ///替換的宏变量的格式：  {UserId} {UserName} {OrganId} {RoleId} 
        /// </summary>
        static string SetMacroVariable(string strValue)
        {
            // Each Replace is ordinal and case-sensitive, so only the exact spellings change: with
            // UserId 42, the arguments -u {UserId} become -u 42, while {userid} stays as it is.
            strValue = strValue.Replace("{UserId}", LoginUserInfo.Current.UserId);
            strValue = strValue.Replace("{UserName}", LoginUserInfo.Current.UserName);
            strValue = strValue.Replace("{OrganId}", LoginUserInfo.Current.OrganId.ToString());
            strValue = strValue.Replace("{RoleId}", LoginUserInfo.Current.RoleId.ToString());

            return strValue;
        }

        protected override void LinkButton2_Click(object sender, RoutedEventArgs e)
        {
            //打开收藏管理
            PageBase.NavigateToXaml(string.Empty, "FavoriteTreeMng.xaml", null);

            // The tree is reloaded as soon as NavigateToXaml returns, through DataRefresh, which
            // still skips loading in edit mode.
            this.DataRefresh(sender, e);
        }

    }
}
