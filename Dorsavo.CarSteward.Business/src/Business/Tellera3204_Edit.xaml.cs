/*
 * Shows a dialog for editing one article and its attachments in a two-table data set. Loading runs
 * in the background; the tables are then given names and keys and bound to the form. The
 * attachment buttons first create each attachment record on the server (uploading an image file
 * first) and only then add a matching local row. Submit finishes pending edits, saves the whole
 * set and accepts its changes, so a second submit saves only later edits.
 */
using System;
using System.Data;
using System.IO;
using System.Windows;
using Dorsavo.CarSteward.Services;
using Dorsavo.DataEntity;
using Dorsavo.DataSource;
using Dorsavo.HotService;
using Dorsavo.Windows;

namespace Dorsavo.CarSteward.Business
{
    /// <summary>
    /// 对话框界面：编辑一篇文章（标题、内容、附件内容）
    /// </summary>
    public partial class Tellera3204_Edit : DialogWindow
    {
        /// <summary>
        /// The article being edited. It is used both to load the data and to create new attachment
        /// records on the server.
        /// </summary>
        private int _docId;

        public Tellera3204_Edit(int docId)
        {
            this.InitializeComponent();
            _docId = docId;
        }

        /// <summary>
        /// 文章数据：[0] 文章主表（一行），[1] 文章附件表
        /// </summary>
        public TelleraDataSet DataSet { get; private set; }

        /// <summary>
        /// 是否已保存过
        /// </summary>
        public bool HasSaved { get; private set; }

        protected override void PageLoaded(RoutedEventArgs e)
        {
            base.ShowWaitPromptAsync("加载内容...", ee =>
            {
                ee.Result = ECS_Article_Service.QueryDocDetails(_docId);
            }, ee =>
            {
                // Tables are addressed by position: [0] is the master row and [1] is the
                // attachment list. Their names and keys are set here, before anything is bound or
                // saved.
                this.DataSet = ee.Result as TelleraDataSet;
                this.DataSet[0].TableName = "ECS_DOC_MASTER";
                this.DataSet[0].SetPrimaryKey("DOC_ID");
                this.DataSet[1].TableName = "ECS_DOC_ATTACHS";
                this.DataSet[1].SetPrimaryKey("KEY_ID");
                // The form binds to the first (and only) master row. Submit later ends the edit on
                // that same row view.
                this.DataContext = this.DataSet[0].DefaultView[0];
                dgAttachs.ItemsSource = this.DataSet[1].DefaultView;
                edtTitle.Focus();
            });
        }

        protected override void btnSubmitClick()
        {
            // Submit does nothing while loading has not finished.
            if (this.DataSet == null)
                return;

            if (string.IsNullOrWhiteSpace(edtTitle.Text))
            {
                base.ShowWarning("请输入文章标题！");
                return;
            }

            // 结束正在编辑的单元格和行
            dgAttachs.CommitEdit();
            this.DataSet[0].DefaultView[0].EndEdit();

            try
            {
                this.DataSet.SaveToRemoteDb();
                // Accepting changes only after a successful save means a failed save keeps every
                // change pending, so the next submit can retry it.
                this.DataSet.ForEach(table => table.AcceptChanges());
            }
            catch (Exception ex)
            {
                base.ShowWarning(ex.Message);
                return;
            }

            this.HasSaved = true;
            this.DialogResult = true;
        }

        private void btnAddText_Click(object sender, RoutedEventArgs e)
        {
            // Type 1 is a text attachment with no file, so its content starts as an empty string.
            AddAttach(1, null);
        }

        private void btnAddImage_Click(object sender, RoutedEventArgs e)
        {
            var dlg = new Microsoft.Win32.OpenFileDialog { Filter = "图片文件|*.jpg;*.jpeg;*.png;*.bmp;*.gif" };
            if (dlg.ShowDialog() == true)
                AddAttach(2, dlg.FileName);
        }

        /// <summary>
        /// 服务端生成附件记录（图片先上传），本地行随后只需更新内容
        /// </summary>
        private void AddAttach(int type, string localFile)
        {
            if (this.DataSet == null)
                return;
            var table = this.DataSet[1];
            // New attachments are numbered after the existing rows. For example, with 2 rows the
            // new one gets ORDER_NUM 3.
            int orderNum = table.Rows.Count + 1;
            base.ShowWaitPromptAsync("添加附件...", ee =>
            {
                string content = "";
                if (localFile != null)
                {
                    // An image is uploaded under a new server path built from the local file's
                    // extension, and that path becomes the attachment's CONTENT.
                    content = FileFtpService.NewFullPath(Path.GetExtension(localFile));
                    FileFtpService.UploadToServer(content, localFile);
                }
                // The server creates the record and returns its key, which the background step
                // passes on together with the content.
                ee.Result = new object[] { ECS_Article_Service.DocAttachAdd(_docId, orderNum, type), content };
            }, ee =>
            {
                var result = (object[])ee.Result;
                DataRow row = table.NewRow();
                row["KEY_ID"] = result[0];
                row["DOC_ID"] = _docId;
                row["ORDER_NUM"] = orderNum;
                row["ATTACH_TYPE"] = type;
                table.Rows.Add(row);
                // The row is accepted as already stored, so a save never inserts it a second time.
                // Setting CONTENT afterwards marks only that column as a change, which the next
                // submit saves.
                row.AcceptChanges();
                row["CONTENT"] = result[1];
            });
        }

        protected override void btnCnacelClick()
        {
            this.DialogResult = false;
        }
    }
}
