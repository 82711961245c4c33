/*
 * A dialog that edits one text column of a condition or input-control row: the tree SQL for
 * content type 2, and otherwise the fixed fill list or the fill SQL, chosen by FILLTYPE. The
 * constructor picks the column and loads its text. OK writes the edited text back into that same
 * row, and Cancel leaves it unchanged.
 */
using System.Data;
using System.Windows;
using Dorsavo.DataSource;
using Dorsavo.Platform.Entity;
using Dorsavo.Windows;

namespace Dorsavo.Platform.Designer
{
    /// <summary>
    /// 编辑条件或录入控件的填充内容(类型1)或树形SQL(类型2)
    /// </summary>
    public sealed partial class Tellera401_Content : WindowBase
    {
        private DataRow _row;
        private string _field;

        public Tellera401_Content(int contentType, DataRow row)
        {
            InitializeComponent();
            _row = row;
            // For example, type 1 with FILLTYPE 3 edits FILLSQL, while type 2 ignores FILLTYPE.
            if (contentType == 2)
            {
                Title = "树形SQL";
                lblPrompt.Text = "树形数据的查询语句：";
                _field = DataEntityConst.FIELD_TREESQL;
            }
            // FILLTYPE 0 or 1 fills from the fixed list, any other from FILLSQL (as QueryCreator reads it).
            else if (DbValueConvert.ToInt32(row[DataEntityConst.FIELD_FILLTYPE], 0) <= 1)
            {
                Title = "填充内容";
                lblPrompt.Text = "固定内容，格式：文本|值|文本|值...";
                _field = DataEntityConst.FIELD_FILLFIXED;
            }
            else
            {
                Title = "填充内容";
                lblPrompt.Text = "填充的查询语句：";
                _field = DataEntityConst.FIELD_FILLSQL;
            }
            edtContent.Text = DbValueConvert.ToString(row[_field], "");
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            // The row is changed in place only; nothing here saves it.
            _row[_field] = edtContent.Text;
            DialogResult = true;
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }
    }
}
