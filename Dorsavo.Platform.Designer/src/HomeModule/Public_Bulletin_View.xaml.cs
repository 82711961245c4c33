/*
 * Read-only dialog for one bulletin, chosen by the id given to the constructor. After loading, a
 * one-shot timer calls ShowBulletinInfo, which runs in a wait prompt. It marks the bulletin as
 * seen for the current user and fetches the title, content, publisher and time, then fills the
 * form and lists the attachments as download links. Clicking a link saves the file from the server
 * and can open it. When deleting is allowed, the close button removes the user's acceptance row
 * for this bulletin before setting DialogResult to true; otherwise it only sets DialogResult.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Windows;
using System.Windows.Threading;
using Dorsavo.AppService;
using Dorsavo.Common;
using Dorsavo.Controls;
using Dorsavo.DataEntity;
using Dorsavo.DataSource;
using Dorsavo.HotService;
using Dorsavo.Platform.Designer.HomeModule.Bulletin;
using Dorsavo.Query;
using Dorsavo.Utils;
using Dorsavo.Windows;

namespace Dorsavo.Platform.Designer.HomeModule
{
    public sealed partial class Public_Bulletin_View : WindowBase
    {
        /// <summary>
        /// Deleting is allowed by default, so the close button also deletes the user's acceptance
        /// row.
        /// </summary>
        public Public_Bulletin_View(long bi_id) : this(bi_id, true)
        {
        }

        public Public_Bulletin_View(long bi_id, bool allowDelete)
        {
            InitializeComponent();
            _bi_id = bi_id;
            _allowDelete = allowDelete;
        }

        protected override void PageLoaded(RoutedEventArgs e)
        {
            // The attachment border stays hidden until ShowAttachToIntf finds at least one
            // attachment.
            bdrAttach.Visibility = Visibility.Collapsed;
            if (_allowDelete == false)
            {
                btnCloseDel.Visibility = Visibility.Collapsed;
            }

            // Loading is deferred by 100 ms through a timer that stops itself on its first tick,
            // so it runs once and only after PageLoaded has returned.
            var dt = new DispatcherTimer();
            dt.Interval = TimeSpan.FromMilliseconds(100);  //间隔为100毫秒
            dt.Tick += delegate(Object oo, EventArgs ee)
            {
                var timer = oo as DispatcherTimer;
                timer.Stop();  //停止Timer
                ShowBulletinInfo();
                edtContent.Focus();
            };
            dt.Start();  //启动Timer
        }

        void ShowBulletinInfo()
        {
            ShowWaitPromptAsync("", delegate(System.ComponentModel.DoWorkEventArgs ee)
                    {
                        // The update goes in first and the select second; the result index read
                        // below depends on this order.
                        List<QueryNode> selectNodeList = new List<QueryNode>();
                        //更新本人看到时间
                        var updateNode =
                            OQL.Update("SYS_BULLETINACCEPTER",
                                       new SetItem(OQL.Property("BC_LOOKED"), OQL.Constant(1)),
                                       new SetItem(OQL.Property("BC_DATETIME"), Formulas.GetDate()))
                               .Where(OQL.Property("BI_ID") == OQL.Constant(_bi_id) &
                                      (OQL.Property("USER_ID") == OQL.Constant(LoginUserInfo.Current.UserId)));
                        selectNodeList.Add(updateNode);


                        var node =
                            OQL.Select("A.BI_ID", "A.BI_DATETIME", "A.BI_TITLE", "A.BI_CONTENT", "B.USER_NAME")
                               .From("SYS_BULLETININFO", "A")
                               .LeftJoin("SYS_USER", "B")
                               .On(OQL.Property("B.USER_ID") == OQL.Property("A.USER_ID"))
                               .Where(OQL.Property("A.BI_ID") == OQL.Constant(_bi_id));
                        selectNodeList.Add(node);




                        // Index 1 picks the result of the select node, matching its position as
                        // the second entry in the list.
                        TelleraDataTable dt = QueryService.ExecuteSelect(selectNodeList)[1];

                        ee.Result = dt;
                    },
                    delegate(System.ComponentModel.RunWorkerCompletedEventArgs ee)
                    {
                        var dt = ee.Result as TelleraDataTable;
                        // No row means the bulletin id no longer exists: a warning is shown and
                        // DialogResult is set to false without filling any field.
                        if (dt.Rows.Count == 0)
                        {
                            ShowWarning("此公告已不存在！", "", MessageBoxButton.OK);
                            DialogResult = false;
                            return;
                        }

                        lblTitle.Text = dt.Rows[0]["BI_TITLE"].ToString();

                        var content = dt.Rows[0]["BI_CONTENT"].ToString();
                        // An empty value, which includes a database null read through ToString,
                        // shows a placeholder text instead of a blank editor.
                        if (string.IsNullOrEmpty(content))
                        {
                            edtContent.ContentHtml = "没有内容！";
                        }
                        else
                        {
                            edtContent.ContentHtml = content;
                        }
                        edtContent.IsReadOnly = true;
                        edtPromulgator.Text = DbValueConvert.ToString(dt.Rows[0]["USER_NAME"] ?? string.Empty, "");
                        edtDatetime.Text = DbValueConvert.ToString(dt.Rows[0]["BI_DATETIME"] ?? string.Empty, "");
                        // The close button is enabled only here, after a successful load, and
                        // disabled again in the error handler.
                        btnCloseDel.IsEnabled = true;

                        // Attachments are queried only once the bulletin is known to exist, and
                        // kept in _attachTable for ShowAttachToIntf.
                        _attachTable = SysMessageService.QueryBulletinAttachs(_bi_id);
                        ShowAttachToIntf();
                    },
                    ex =>
                    {
                        btnCloseDel.IsEnabled = false;
                        ShowWarning(ex.Message, "", MessageBoxButton.OK);
                    });
        }


        void ShowAttachToIntf()
        {
            // Clearing first keeps a repeated call from duplicating links; each link carries its
            // row in Tag, which lbl_Attach_Click reads back.
            pnlAttachs.Children.Clear();
            foreach (DataRow row in _attachTable.Rows)
            {
                var lblAttach = new TelleraLinkLabel();
                lblAttach.Content = DbValueConvert.ToString(row["ATTACH_NAME"], "");
                lblAttach.Margin = new Thickness(10, 2, 0, 2);
                lblAttach.VerticalAlignment = VerticalAlignment.Center;
                lblAttach.LinkLabelBehavior=LinkLabelBehavior.HoverUnderline;
                lblAttach.Tag = row;
                lblAttach.Click += new RoutedEventHandler(lbl_Attach_Click);
                pnlAttachs.Children.Add(lblAttach);
            }


            if (pnlAttachs.Children.Count > 0)
            {
                bdrAttach.Visibility = Visibility.Visible;
            }
        }

        void lbl_Attach_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var row = (sender as FrameworkElement).Tag as DataRow;
                var displayName = DbValueConvert.ToString(row["ATTACH_NAME"], "");
                var path = DbValueConvert.ToString(row["ATTACH_PATH"], "");
                // The save filter comes from the server path's extension: a path ending in
                // report.pdf gives .pdf and the filter pattern *.pdf, while a path without an
                // extension gives just *.
                var ext = Path.GetExtension(path);
                var dlgFilter = string.Format("所有文件(*{0})|*{0}", ext);
                var toPath = FileUtils.SaveFilePath("保存附件", dlgFilter, displayName);
                // An empty result ends the click without downloading anything.
                if (string.IsNullOrEmpty(toPath)) return;

                FileFtpService.DownloadFromServer(path, toPath, "", 0);
                // Opening is offered only after the download call returns without throwing; a
                // failed start shows the error text that StartProcess filled in.
                if (ShowQuestion("保存到电脑成功，是否打开？", "", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                {
                    string errInfo = string.Empty;
                    if (FileUtils.StartProcess(toPath, "", false, ref errInfo) == false)
                    {
                        ShowWarning(errInfo, "", MessageBoxButton.OK);
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure while reading the row, downloading or starting the file shows the
                // exception message instead of propagating.
                ShowWarning(ex.Message, "", MessageBoxButton.OK);
            }
        }

        void btnCloseDel_Click(object sender, RoutedEventArgs e)
        {
            // Guards the handler even though PageLoaded already collapses the button when deleting
            // is not allowed; in that case it only sets DialogResult to true.
            if (_allowDelete == false)
            {
                DialogResult = true;
                return;
            }


            // Deletes only the current user's row in SYS_BULLETINACCEPTER for this bulletin; the
            // bulletin record itself is not touched.
            var node = OQL.Delete("SYS_BULLETINACCEPTER")
                     .Where(OQL.Property("BI_ID") == OQL.Constant(_bi_id) &
                            (OQL.Property("USER_ID") == OQL.Constant(LoginUserInfo.Current.UserId)));

            // DialogResult is set inside the wait prompt action, so it changes only after
            // ExecuteNonQuery returns.
            ShowWaitPrompt("", () =>
            {
                QueryService.ExecuteNonQuery(node);
                DialogResult = true;
            });
        }

        void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }



        /// <summary>
        /// Id of the shown bulletin, fixed by the constructor and used in every query.
        /// </summary>
        private long _bi_id;
        /// <summary>
        /// Attachment rows, filled only after a successful load.
        /// </summary>
        private TelleraDataTable _attachTable;
        /// <summary>
        /// Decides whether the close button deletes the acceptance row, and also whether that
        /// button is visible.
        /// </summary>
        private bool _allowDelete;
    }
}
