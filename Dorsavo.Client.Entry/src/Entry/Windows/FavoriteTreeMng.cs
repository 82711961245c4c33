/*
 * Lets the logged-in user maintain a tree of favorites, each with a name, a local path or web
 * address, arguments and a description, stored in the SYS_FAVORITE table. FavoriteTreeMng loads
 * the user's rows through ClientEntryService when the page loads and wraps them in a
 * FavoriteTreeModel bound to the tree grid. For add and edit it passes a FavoriteData wrapper of
 * one row to FavoriteTreeMng_Edit, and it attaches a new node only when that dialog returns true.
 * Deleting calls the service first and then prunes both the tree and the table. The static
 * CodeInfo rules are read both by the model's constructor and by code generation for new rows.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Dorsavo.AppService;
using Dorsavo.Controls;
using Dorsavo.Common;
using Dorsavo.DataEntity;
using Dorsavo.DataSource;
using Dorsavo.Platform.Services;
using Dorsavo.Utils;
using Dorsavo.Windows;

namespace Dorsavo.Client.Entry.Windows
{
    /// <summary>
    /// 我的收藏管理
    /// </summary>
    public partial class FavoriteTreeMng : DialogWindow
    {
        /// <summary>
        /// Shows the manager modally; after it closes, returns true if any add, edit or delete
        /// succeeded while it was open.
        /// </summary>
        public static bool ShowWindow( Window owner )
        {
            FavoriteTreeMng dlg = new FavoriteTreeMng();
            dlg.ShowDialog( owner );
            return dlg._isModified;
        }
        
        public FavoriteTreeMng()
        {
            InitializeComponent();
            SelfInit();
        }

        private void SelfInit()
        {
            HasBottom = false;
            HasMinimize = false;
        }

        protected override void PageLoaded( RoutedEventArgs e )
        {
            base.PageLoaded( e );

            // The first table of the returned set is named SYS_FAVORITE and keyed on FAV_ID before
            // the tree model is built over it.
            ShowWaitPrompt( "加载数据中...", () =>
            {
                TelleraDataSet ds = ClientEntryService.QueryFavoriteTree( LoginUserInfo.Current.UserId, false );
                var table = ds[0];
                table.TableName = "SYS_FAVORITE";
                table.SetPrimaryKey( "FAV_ID" );

                // _treeModel gives the later handlers the same DataTable and Root that the grid
                // shows; it stays null until this load has run.
                this.dgFavorite.Model = _treeModel = new FavoriteTreeModel( table );
                if ( table.Rows.Count > 0 )
                    this.dgFavorite.SelectedIndex = 0;//---选中首行
            } );
        }

        private bool _isModified;
        private FavoriteTreeModel _treeModel;

        /// <summary>
        /// The clicked button's Tag picks placement. Tag 0 adds a sibling of the selected node:
        /// under its parent, or at the top level when nothing is selected or a top-level node is
        /// selected. Any other Tag adds a child of the selected node and needs a selection.
        /// parentCode stays empty for top-level additions.
        /// </summary>
        private void btnAdd_Click( object sender, RoutedEventArgs e )
        {
            string parentCode = ""; ;
            int nodeType = DbValueConvert.ToInt32( ( sender as FrameworkElement ).Tag );
            if ( nodeType == 0 )
            {
                if ( this.dgFavorite.SelectedDataItem != null && this.dgFavorite.SelectedDataItem.ParentEntity != null )
                    parentCode = ( this.dgFavorite.SelectedDataItem.ParentEntity as FavoriteData ).FAV_CODE;
            }
            else
            {
                if ( this.dgFavorite.SelectedDataItem == null )
                {
                    this.ShowWarning( "请先选择节点(加入到选择的节点下)！" );
                    return;
                }
                parentCode = ( this.dgFavorite.SelectedDataItem as FavoriteData ).FAV_CODE;
            }

            // The new row gets an id from the sequence service, the user id, server time, and a
            // child code derived from parentCode and the rows already in the table. The node
            // reaches the tree only if the edit dialog is confirmed.
            var dataRow = this._treeModel.DataTable.NewRow();

            //---ID标识构造
            var valList = GlobalService.GetSequenceMaxId( 1 );
            // GetSequenceMaxId returns a list: a success flag first, then either the id or the
            // error message.
            if ( !(bool)valList[0] )
                throw new TelleraException( (string)valList[1] );
            dataRow["FAV_ID"] = valList[1];
            dataRow["USER_ID"] = LoginUserInfo.Current.UserId;
            dataRow["CREATE_TIME"] = DbUtils.GetServerDateTime( 1 );
            dataRow["FAV_CODE"] = DbUtils.GetTableChildCode( FavoriteTreeModel.CodeInfo.CodeRule, FavoriteTreeModel.CodeInfo.CodeSeed, FavoriteTreeModel.CodeInfo.CodeInc,
                this._treeModel.DataTable, FavoriteTreeModel.CodeInfo.CodeField, parentCode, true );

            var currentData = new FavoriteData( dataRow );
            var dlg = new FavoriteTreeMng_Edit( 1, currentData );
            if ( dlg.ShowDialog( this ) )
            {
                _isModified = true;
                // Placement repeats the same selection test as above: a sibling goes into the
                // parent's Children or the root's, a child into the selected node's Children. The
                // new node then becomes the selection.
                if ( nodeType == 0 )
                {
                    if ( this.dgFavorite.SelectedDataItem != null && this.dgFavorite.SelectedDataItem.ParentEntity != null )
                        this.dgFavorite.SelectedDataItem.ParentEntity.Children.Add( currentData );
                    else
                        this._treeModel.Root.Children.Add( currentData );
                }
                else
                {
                    this.dgFavorite.SelectedDataItem.Children.Add( currentData );
                }

                this.dgFavorite.SelectedDataItem = currentData;
            }
        }

        private void btnEdit_Click( object sender, RoutedEventArgs e )
        {
            if ( this.dgFavorite.SelectedDataItem == null )
                return;

            var currentData = this.dgFavorite.SelectedDataItem as FavoriteData;
            var dlg = new FavoriteTreeMng_Edit( 2, currentData );
            if ( dlg.ShowDialog( this ) )
                _isModified = true;
        }

        private void btnDelete_Click( object sender, RoutedEventArgs e )
        {
            if ( this.dgFavorite.SelectedDataItem == null )
                return;

            var dataItem = this.dgFavorite.SelectedDataItem as FavoriteData;
            // Removing a node also removes its descendants, so the confirmation text differs when
            // Children is not empty.
            if ( dataItem.Children.Count > 0 )
            {
                if ( this.ShowWarning( "如果删除当前项，包含的子收藏项也将一并被删除，\r\n确定删除当前项吗？", "我的收藏", MessageBoxButton.YesNo ) == MessageBoxResult.No )
                    return;
            }
            else
            {
                if ( this.ShowWarning( "确定要删除当前收藏项吗？", "我的收藏", MessageBoxButton.YesNo ) == MessageBoxResult.No )
                    return;
            }
            string code = dataItem.FAV_CODE;
            ShowWaitPrompt( "", () =>
            {
                ClientEntryService.DeleteFavoriteTree( LoginUserInfo.Current.UserId, code );
                _isModified = true;
                // Selection moves to the parent, or is cleared for a top-level node, before the
                // node is taken out of its parent's or the root's Children.
                var parentEntity = this.dgFavorite.SelectedDataItem.ParentEntity;
                this.dgFavorite.SelectedDataItem = parentEntity as FavoriteData;
                if ( parentEntity != null )
                    parentEntity.Children.Remove( dataItem );
                else
                    this._treeModel.Root.Children.Remove( dataItem );

                // Rows are matched by code prefix, which takes the node and every descendant. With
                // code 001, rows coded 001 and 001004 match and 002 does not. AcceptChanges then
                // commits the deletions locally, since the server delete has already run.
                var dataRows = this._treeModel.DataTable.Select( string.Format( "{0} LIKE '{1}%'", FavoriteTreeModel.CodeInfo.CodeField, code ) );
                foreach ( var row in dataRows )
                {
                    row.Delete();
                }
                this._treeModel.DataTable.AcceptChanges();
            } );
        }

        private void btnClose_Click( object sender, RoutedEventArgs e )
        {
            this.Close();
        }
    }

    #region --数据及数据集定义--
    /// <summary>
    /// 收藏数据
    /// </summary>
    class FavoriteData : DynamicData
    {
        public FavoriteData()
            : base()
        {
        }

        /// <summary>使用DbRow数据行创建对象</summary>
        public FavoriteData( System.Data.DataRow row )
            : base( row )
        {
        }

        /// <summary>编码</summary>
        public string FAV_CODE
        {
            get { return DbValueConvert.ToString( this["FAV_CODE"] ); }
            set { this["FAV_CODE"] = value; }
        }

        /// <summary>显示名称</summary>
        public string FAV_NAME
        {
            get { return DbValueConvert.ToString( this["FAV_NAME"] ); }
            set { this["FAV_NAME"] = value; }
        }

        /// <summary>地址</summary>
        public string ADDRESS
        {
            get { return DbValueConvert.ToString( this["ADDRESS"] ); }
            set { this["ADDRESS"] = value; }
        }

        /// <summary>运行参数</summary>
        public string ARGUMENTS
        {
            get { return DbValueConvert.ToString( this["ARGUMENTS"] ); }
            set { this["ARGUMENTS"] = value; }
        }

        /// <summary>描述</summary>
        public string DESC
        {
            get { return DbValueConvert.ToString( this["DESC"] ); }
            set { this["DESC"] = value; }
        }

        public bool IS_PUBLIC
        {
            get { return DbValueConvert.ToBoolean( this["IS_PUBLIC"] ); }
            set { this["IS_PUBLIC"] = value; }
        }

        /// <summary>
        /// For a .lnk file (extension compared in lower case), the name comes from the shortcut
        /// file's own name, and the address, arguments and description come from the shortcut. Any
        /// other path is used as the address itself.
        /// </summary>
        public static FavoriteData CreateFavoriteData( System.Data.DataRow row, string filePath )
        {
            var result = new FavoriteData( row );
            string ext = System.IO.Path.GetExtension( filePath ).ToLower();
            if ( ext == ".lnk" )
            {
                var lnkInfo = new FileShortcut();
                lnkInfo.Load( filePath );
                result.FAV_NAME = System.IO.Path.GetFileNameWithoutExtension( filePath );
                result.ADDRESS = lnkInfo.Path;
                result.ARGUMENTS = lnkInfo.Arguments;
                result.DESC = lnkInfo.Description;
            }
            else
            {
                result.ADDRESS = filePath;
            }

            // Blank fields are then filled from the version resource of ADDRESS: the name tries
            // FileDescription, then ProductName, then the file name without extension. If reading
            // the version info throws, only the file-name fallback is applied. For example,
            // app.exe with no version strings ends up named app.
            try
            {
                var verInfo = System.Diagnostics.FileVersionInfo.GetVersionInfo( result.ADDRESS );
                if ( string.IsNullOrWhiteSpace( result.FAV_NAME ) )
                    result.FAV_NAME = verInfo.FileDescription;
                if ( string.IsNullOrWhiteSpace( result.FAV_NAME ) )
                    result.FAV_NAME = verInfo.ProductName;
                if ( string.IsNullOrWhiteSpace( result.FAV_NAME ) )
                    result.FAV_NAME = System.IO.Path.GetFileNameWithoutExtension( result.ADDRESS );
                if ( string.IsNullOrWhiteSpace( result.DESC ) )
                    result.DESC = verInfo.Comments;
            }
            catch
            {
                if ( string.IsNullOrWhiteSpace( result.FAV_NAME ) )
                    result.FAV_NAME = System.IO.Path.GetFileNameWithoutExtension( result.ADDRESS );
            }

            return result;
        }
    }

    // <summary>
    /// 我的收藏树形表模型
    /// </summary>
    class FavoriteTreeModel : TreeListModel<FavoriteData>
    {
        public FavoriteTreeModel( TelleraDataTable favoriteTable )
            : base( favoriteTable, CodeInfo.CodeRule, CodeInfo.IdField, CodeInfo.CodeField, CodeInfo.TextField, "0" )
        {
        }

        /// <summary>
        /// CodeInfo is static and shared by the constructor and by btnAdd_Click's child-code
        /// generation, so changing it affects both tree building and new codes.
        /// </summary>
        public static CodeRuleInfo CodeInfo = new CodeRuleInfo()
        {
            CodeRule = "333333",
            CodeSeed = "001001001001001001",
            CodeInc = "001001001001001001",
            IdField = "FAV_ID",
            CodeField = "FAV_CODE",
            TextField = "FAV_NAME",
        };
    }
    #endregion
}
