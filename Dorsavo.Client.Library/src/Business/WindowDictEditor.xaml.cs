/*
 * A window that edits the dictionary entries of one type row through an embedded editor control.
 * The static Show opens it modally and returns true when the editor reports modified data, because
 * closing forces DialogResult to true in that case.
 */
using System.Data;
using System.ComponentModel;
using System.Windows;
using Dorsavo.Query;
using Dorsavo.Windows;

namespace Dorsavo.Business
{
    /// <summary>
    /// WindowDictEditor.xaml 的交互逻辑
    /// </summary>
    public partial class WindowDictEditor : WindowBase
    {
        private DataRow _typeRow;
        private DataTable _dictTable;

        public static bool Show(Window owner, DataRow typeRow, DataTable dictTable)
        {
            WindowDictEditor editor = new WindowDictEditor(typeRow, dictTable);
            if (editor.ShowDialog(owner))
            {
                return true;
            }
            return false;
        }

        internal WindowDictEditor(DataRow typeRow, DataTable dictTable)
        {
            InitializeComponent();
            SelfInit(typeRow, dictTable);
        }

        private void SelfInit(DataRow typeRow, DataTable dictTable)
        {
            _typeRow = typeRow;
            _dictTable = dictTable;
            // The title shows the type row's TYPE_NAME value.
            this.Title = string.Format("字典管理 - [{0}]", typeRow["TYPE_NAME"]);
        }

        protected override void PageLoaded(RoutedEventArgs e)
        {
            this.ucDictEditor1.ShowDict(_typeRow, _dictTable);
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            // Forcing true here makes Show return true however the window is closed, as long as
            // the editor changed the data.
            if (this.ucDictEditor1.IsDataModified)
            {
                this.DialogResult = true;
            }

            base.OnClosing(e);
        }
    }
}
