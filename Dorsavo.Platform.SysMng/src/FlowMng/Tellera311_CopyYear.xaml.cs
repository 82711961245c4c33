/*
 * Dialog that collects a source year and a target year for copying the dated work calendar,
 * defaulting to this year and next year. Submit accepts only differing years from 1900 to 9999,
 * asks the user to confirm that existing target settings are cleared, and only then sets
 * DialogResult true.
 */
using System.Windows;
using System.Windows.Controls;
using Dorsavo.Windows;

namespace Dorsavo.Platform.FlowMng
{
	public partial class Tellera311_CopyYear : DialogWindow
	{
        /// <summary>
        /// Public fields that the caller reads after DialogResult is true; they can hold rejected
        /// values when it is not.
        /// </summary>
        public int SourceYear;
        public int DestYear;

        public Tellera311_CopyYear()
        {
            InitializeComponent();
        }
        protected override void PageLoaded(RoutedEventArgs e)
        {
            this.edtSource.AsInteger = System.DateTime.Now.Year;
            this.edtDest.AsInteger = System.DateTime.Now.Year + 1;
        }
        protected override void btnSubmitClick()
        {
            SourceYear = this.edtSource.AsInteger;
            if (SourceYear < 1900 || SourceYear > 9999)
            {
                this.ShowError("源年度只能在 1900 至 9999 之间！", "", MessageBoxButton.OK);
                return;
            }
            DestYear = this.edtDest.AsInteger;
            if (DestYear < 1900 || DestYear > 9999)
            {
                this.ShowError("目标年度只能在 1900 至 9999 之间！", "", MessageBoxButton.OK);
                return;
            }
            // Copying a year onto itself is refused, even though both years are in range.
            if (SourceYear == DestYear)
            {
                this.ShowError("源年度和目标年度不能相同！", "", MessageBoxButton.OK);
                return;
            }
            if (this.ShowQuestion("如果目标年度已经有设置，复制前将先清除设置，确定复制吗？", "", MessageBoxButton.YesNo) == MessageBoxResult.No)
                return;
            this.DialogResult = true;
        }
        protected override void btnCnacelClick()
        {
            this.DialogResult = false;
        }
	}
}
