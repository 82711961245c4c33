using System;
using System.Windows;
using Dorsavo.CarSteward.Services;
using Dorsavo.DataEntity;
using Dorsavo.DataSource;
using Dorsavo.Windows;

namespace Dorsavo.CarSteward.Business
{
    /// <summary>
    /// 对话框界面：编辑一篇文章（标题、内容、附件内容）
    /// </summary>
    public partial class Tellera3204_Edit : DialogWindow
    {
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
                this.DataSet = ee.Result as TelleraDataSet;
                this.DataContext = this.DataSet[0].DefaultView[0];
                dgAttachs.ItemsSource = this.DataSet[1].DefaultView;
                edtTitle.Focus();
            });
        }

        protected override void btnSubmitClick()
        {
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
                // 表名和主键随服务端返回的数据表一起给出
                this.DataSet.SaveToRemoteDb();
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

        protected override void btnCnacelClick()
        {
            this.DialogResult = false;
        }
    }
}
