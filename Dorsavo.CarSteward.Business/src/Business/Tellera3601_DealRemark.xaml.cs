/*
 * Collects a handling remark for a reject or void action and returns it to the caller in
 * DealRemark. The constructor flags decide whether a remark is required and which prompt the
 * watermark shows. Submit closes with DialogResult true only when the required-remark check
 * passes.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Dorsavo.CarSteward.Business.Pages.OAFlow;
using Dorsavo.CarSteward.Business.Services;
using Dorsavo.CarSteward.Services;
using Dorsavo.DataSource;
using Dorsavo.Platform.Controls;
using Dorsavo.Utils;
using Dorsavo.Windows;

namespace Dorsavo.CarSteward.Business
{
    /// <summary>
    /// 处理意见
    /// </summary>
    public partial class Tellera3601_DealRemark : DialogWindow
    {
        /// <summary>
        /// Filled only on submit; a cancelled dialog leaves it as the empty string.
        /// </summary>
        public string DealRemark = "";

        private bool _isNeedRemark;
        private bool _isReject;

        public Tellera3601_DealRemark(bool isNeedRemark, bool isReject)
        {
            InitializeComponent();

            this._isNeedRemark = isNeedRemark;
            this._isReject = isReject;
        }

        protected override void PageLoaded(RoutedEventArgs e)
        {
            if (_isNeedRemark)
            {
                // The title suffix is the only visual sign that the remark is required.
                this.Title = this.Title + "-必须输入";
            }
            if (_isReject)
            {
                edtDealRemark.Watermark = "请输入驳回意见";
                // Both branches prefill the same default text and differ only in the watermark
                // prompt.
                edtDealRemark.Text = "不同意";
            }
            else
            {
                edtDealRemark.Watermark = "请输入作废意见";
                edtDealRemark.Text = "不同意";
            }
        }

        protected override void btnSubmitClick()
        {
            string dealRemark = this.edtDealRemark.Text.Trim();
            if (_isNeedRemark)
            {
                if (string.IsNullOrWhiteSpace(dealRemark))
                {
                    // The warning reuses the watermark, so the message matches the reject or void
                    // prompt shown.
                    this.ShowWarning(this.edtDealRemark.Watermark + "！");
                    return;
                }
            }

            // When no remark is required, an empty string is accepted and returned.
            this.DealRemark = dealRemark;
            this.DialogResult = true;
        }

        protected override void btnCnacelClick()
        {
            this.DialogResult = false;
        }
    }
}
