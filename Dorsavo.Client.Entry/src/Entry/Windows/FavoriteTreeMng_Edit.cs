/*
 * Add/edit dialog for one favorite. The FavoriteData passed in is bound to the layout and added to
 * DataEntities when the page loads, and is edited in place. On submit it is saved by DataSaves,
 * after checking that the name and address are filled in and that no other row in the same table
 * has the same address, ignoring case. operType 1 titles the window for adding, 2 for editing.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Dorsavo.Common;
using Dorsavo.Controls;
using Dorsavo.DataSource;
using Dorsavo.Utils;
using Dorsavo.Windows;

namespace Dorsavo.Client.Entry.Windows
{
    /// <summary>
    /// 我的收藏管理-增改
    /// </summary>
    public partial class FavoriteTreeMng_Edit : DialogWindow
    {
        internal FavoriteTreeMng_Edit( int operType, FavoriteData data )
        {
            InitializeComponent();
            _operType = operType;
            _currentData = data;
            SelfInit();
        }
        private int _operType;
        private FavoriteData _currentData;

        private void SelfInit()
        {
            HasMinimize = false;
            HasMaximize = false;
            if ( _operType == 1 )
                this.Title = "管理我的收藏 - 增加";
            else if ( _operType == 2 )
                this.Title = "管理我的收藏 - 修改";
        }

        protected override void PageLoaded( RoutedEventArgs e )
        {
            base.PageLoaded( e );

            this.LayoutRoot.DataContext = _currentData;
            this.DataEntities.Add( _currentData );
        }

        /// <summary>
        /// A picked file always replaces ADDRESS, but it fills name, arguments and description only
        /// where they are still blank, so text the user already typed is kept. Errors from picking
        /// or reading the file are shown as a warning.
        /// </summary>
        private void btnAddress_Click( object sender, RoutedEventArgs e )
        {
            try
            {
                string existsFile = _currentData.ADDRESS;
                string path = FileUtils.SelectFilePath( "", "", existsFile );
                if ( !string.IsNullOrEmpty( path ) )
                {
                    var data = FavoriteData.CreateFavoriteData( null, path );
                    if ( string.IsNullOrWhiteSpace( _currentData.FAV_NAME ) )
                        _currentData.FAV_NAME = data.FAV_NAME;
                    _currentData.ADDRESS = data.ADDRESS;
                    if ( string.IsNullOrWhiteSpace( _currentData.ARGUMENTS ) )
                        _currentData.ARGUMENTS = data.ARGUMENTS;
                    if ( string.IsNullOrWhiteSpace( _currentData.DESC ) )
                        _currentData.DESC = data.DESC;
                }
            }
            catch ( Exception ex )
            {
                ShowWarning( ex.Message );
            }
        }

        private void lblRunParam_Click( object sender, RoutedEventArgs e )
        {
            MainInterface.ShowMacroVariableWindow();
        }

        protected override void btnSubmitClick()
        {
            if ( string.IsNullOrWhiteSpace( _currentData.FAV_NAME ) )
            {
                this.ShowWarning( "请输入显示名称！" );
                return;
            }
            if ( string.IsNullOrWhiteSpace( _currentData.ADDRESS ) )
            {
                this.ShowWarning( "请输入本机软件路径或网址！" );
                return;
            }

            // The address is trimmed before the duplicate scan so surrounding spaces don't hide a
            // match. The row being edited is skipped, so saving an unchanged address isn't
            // flagged.
            _currentData.ADDRESS = _currentData.ADDRESS.Trim();
            foreach ( System.Data.DataRow row in _currentData.DataRow.Table.Rows )
            {
                if ( row == _currentData.DataRow )
                    continue;
                if ( string.Compare( DbValueConvert.ToString( row["ADDRESS"] ), _currentData.ADDRESS, true ) == 0 )
                {
                    this.ShowWarning( "本机文件路径或网址已经加入过！" );
                    return;
                }
            }

            // DialogResult becomes true only after DataSaves returns without throwing; the caller
            // checks that value to mark changes.
            ShowWaitPrompt( "保存数据中...", () =>
            {
                this.DataSaves( 0 );
                this.DialogResult = true;
            } );
        }

        protected override void btnCnacelClick()
        {
            this.DialogResult = false;
        }
    }
}
