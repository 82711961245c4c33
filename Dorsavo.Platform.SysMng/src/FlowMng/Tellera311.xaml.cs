/*
 * Maintains an enterprise's working-time calendar in two parts: a weekly grid of time spans per
 * weekday, and a per-year list of dated workday and holiday entries picked on a calendar. Both
 * parts are read and written through WorkTimeDataService, keyed by the logged-in user's EntCode.
 * Page load fills the weekly grid and then the dated list for the year typed in edtYear.
 * btnDayRefresh_Click sets _currentYear and the calendar range, and ShowWorkDay reloads the list;
 * that reload must have run once before the date actions pass IsPrepare. Setting or deleting dated
 * entries ends with another ShowWorkDay call, while Tellera311_WorkDay and Tellera311_CopyYear
 * only collect times or years for this page to send.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Dorsavo.AppService;
using Dorsavo.AppService.WorkTime;
using Dorsavo.Common;
using Dorsavo.Controls;
using Dorsavo.Platform.Controls;
using Dorsavo.Windows;

namespace Dorsavo.Platform.FlowMng
{
	public partial class Tellera311 : PageBase
    {
        /// <summary>
        /// Set once ShowWorkDay's reload has run; IsPrepare refuses the date actions until then.
        /// </summary>
        bool _showedFlag;
        /// <summary>
        /// Year of the dated list, set by btnDayRefresh_Click only after validation, and compared
        /// with the copy target year to decide whether to reload.
        /// </summary>
        int _currentYear;
        /// <summary>
        /// Weekday rows bound to dgWorkTime and indexed by (int)DayOfWeek, so Sunday is row 0 and
        /// Saturday is row 6.
        /// </summary>
        DayOfWeekCollection _dayOfWeeks;
        /// <summary>
        /// Holidays and workdays of _currentYear in one list, where Tag false marks a holiday and
        /// Tag true a workday; btnWorkDayDel_Click relies on this to pick the removal call.
        /// </summary>
        List<WorkDayBase> _workDays;
        /// <summary>
        /// Last handled dgWorkTime row index, starting at 0, so reselecting the same row does
        /// nothing.
        /// </summary>
        int _prevWorkTimeIndex;
        /// <summary>
        /// List box of time spans inside the last selected row; its selection is cleared when
        /// another row is chosen.
        /// </summary>
        ListBox _prevListBox;
        
        /// <summary>
        /// 构造函数。
        /// </summary>
        public Tellera311()
        {
            InitializeComponent();
        }
        /// <summary>
        /// 页面加载处理。
        /// </summary>
        /// <param name="e">参数。</param>
        protected override void PageLoaded(RoutedEventArgs e)
        {
            // Grid and calendar state must exist before the refresh calls below fill them.
            this._dayOfWeeks = DayOfWeekCollection.GetDefault();
            this._workDays = new List<WorkDayBase>();

            this.calCalendar.BorderThickness = new Thickness(1);
            this.calCalendar.IsTodayHighlighted = false;
            // MultipleRange lets several dates be picked at once, and the holiday and workday
            // actions send every date in SelectedDates.
            this.calCalendar.SelectionMode = CalendarSelectionMode.MultipleRange;

            this.edtYear.Text = DateTime.Now.Year.ToString();
            this.dgWorkTime.ItemsSource = this._dayOfWeeks;

            // A null sender makes the weekly refresh skip opening a wait prompt.
            this.btnWorkTimeRefresh_Click(null, null);
            this.btnDayRefresh_Click(null, null);
        }


        private void dgWorkTime_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (this.dgWorkTime.SelectedIndex == this._prevWorkTimeIndex)
                return;
            this._prevWorkTimeIndex = this.dgWorkTime.SelectedIndex;
            // Clearing the previous row's list box leaves at most one selected time span on
            // screen, which is the one btnWorkTimeDel_Click reads from the current row.
            if (this._prevListBox != null)
                this._prevListBox.SelectedIndex = -1;
            if (this.dgWorkTime.SelectedItem != null)
            {
                // Column 1 holds the row's ListBox, which is found among the cell content's
                // children.
                var dataCell = this.dgWorkTime.Columns[1].GetCellContent(this.dgWorkTime.SelectedItem);
                this._prevListBox = dataCell.FindChildren<ListBox>().FirstOrDefault();
            }
            else
            {
                this._prevListBox = null;
            }
        }
        private void btnWorkTimeRefresh_Click(object sender, RoutedEventArgs e)
        {
            if (sender != null)
                this.ShowWaitPrompt("");
            try
            {
                // All weekdays share one fetch; each row is then cleared and refilled with the
                // spans whose WeekDay matches it, so deleted spans disappear and none is added
                // twice.
                var workTimes = WorkTimeDataService.GetWorkTimes(LoginUserInfo.Current.EntCode);
                for (var day = DayOfWeek.Sunday; day <= DayOfWeek.Saturday; day++)
                {
                    var times = this._dayOfWeeks[(int)day].WorkTimes;
                    times.Clear();
                    foreach (var time in workTimes.Where(obj => obj.WeekDay == day))
                    {
                        times.Add(time);
                    }
                }
            }
            catch (Exception ex)
            {
                this.ShowError(ex.Message, "", MessageBoxButton.OK);
            }
            finally
            {
                this.CloseWaitPrompt();
            }
        }
        private void btnWorkTimeAdd_Click(object sender, RoutedEventArgs e)
        {
            if (this.dgWorkTime.SelectedItem == null)
            {
                this.ShowWarning("请先选择星期行！", "", MessageBoxButton.OK);
                return;
            }

            // The dialog receives the selected weekday's collection, and nothing here reloads that
            // collection afterwards.
            Tellera311_WorkTime win = new Tellera311_WorkTime(this.dgWorkTime.SelectedItem as WorkTimeCollection);
            win.ShowDialog();
        }
        private void btnWorkTimeDel_Click(object sender, RoutedEventArgs e)
        {
            if (this.dgWorkTime.SelectedItem == null)
                return;
            // Uses the same column 1 lookup as the selection handler to reach the selected span.
            var dataCell = this.dgWorkTime.Columns[1].GetCellContent(this.dgWorkTime.SelectedItem);
            var lb = dataCell.FindChildren<ListBox>().FirstOrDefault();
            if (lb.SelectedItem == null)
                return;
            var wt = lb.SelectedItem as WorkTimeObject;
            // {1:00} pads to two digits, so a span from 8:30 to 17:00 reads 08:30 to 17:00.
            var text = String.Format("确认要删除{0}的 {1:00}:{2:00}至{3:00}:{4:00} 的工作时间吗？",
                    WorkTimeCollection.GetWeekName(wt.WeekDay), wt.BeginHour, wt.BeginMinute, wt.EndHour, wt.EndMinute);
            if (this.ShowQuestion(text, "", MessageBoxButton.YesNo) == MessageBoxResult.No)
                return;

            this.ShowWaitPrompt("");
            // Disabled while the call runs so the same span cannot be deleted twice, and
            // re-enabled on both success and failure.
            this.btnWorkTimeDel.IsEnabled = false;
            try
            {
                // Removes the span from storage first and then from the bound collection, so a
                // failing call leaves the row unchanged.
                WorkTimeDataService.RemoveWorkTime(LoginUserInfo.Current.EntCode, wt.Id);
                (this.dgWorkTime.SelectedItem as WorkTimeCollection).WorkTimes.Remove(wt);
                this.btnWorkTimeDel.IsEnabled = true;
            }
            catch (Exception ex)
            {
                this.ShowError(ex.Message, "", MessageBoxButton.OK);
                this.btnWorkTimeDel.IsEnabled = true;
            }
            finally
            {
                this.CloseWaitPrompt();
            }
        }


        /// <summary>显示工作日或休息日。</summary>
        private void ShowWorkDay()
        {
            this.ShowWaitPrompt("", () =>
            {
                // Rebuilds _workDays from scratch, adding holidays tagged false and then workdays
                // tagged true.
                var holidays = WorkTimeDataService.GetHoliDays(LoginUserInfo.Current.EntCode, this._currentYear);
                this._workDays.Clear();
                foreach (var day in holidays)
                {
                    day.Tag = false;
                    this._workDays.Add(day);
                }
                var weekdays = WorkTimeDataService.GetWorkDays(LoginUserInfo.Current.EntCode, this._currentYear);
                foreach (var day in weekdays)
                {
                    day.Tag = true;
                    this._workDays.Add(day);
                }

                // Sorted by month, day, then start hour, and grouped by Month; for example, a
                // 08:00 workday and a 10:00 holiday both on 5 March sit under March with the
                // workday first.
                var lcv = new System.Windows.Data.ListCollectionView(
                        this._workDays.OrderBy(day => day.Month).ThenBy(day => day.Day).ThenBy(day => day.BeginHour).ToList());
                lcv.GroupDescriptions.Add(new System.Windows.Data.PropertyGroupDescription("Month"));
                this.dgWorkDay.ItemsSource = lcv;

                // Set only after the list is bound, so IsPrepare passes only once a year has been
                // shown.
                this._showedFlag = true;
            });
        }

        private void btnDayRefresh_Click(object sender, RoutedEventArgs e)
        {
            int year;
            // Non-numeric text is rejected before _currentYear is touched, so it keeps its last
            // value.
            if (!Int32.TryParse(this.edtYear.Text, out year))
            {
                this.ShowWarning("请输入正确的年份数字！", "", MessageBoxButton.OK);
                return;
            }
            // The 9999 cap matches DateTime's largest year, so the dates built below cannot
            // overflow.
            if (year < 1900 || year > 9999)
            {
                this.ShowWarning("年份数字只能在 1900 至 9999 之间！", "", MessageBoxButton.OK);
                return;
            }
            // The calendar range is reset only when the year changes, so refreshing the same year
            // keeps the picked dates.
            if (this.calCalendar.DisplayDateStart == null || this.calCalendar.DisplayDateStart.Value.Year != year)
            {
                DateTime begin = new DateTime(year, 1, 1);
                // DaysInMonth(year, 12) is 31, so the range ends on 31 December.
                DateTime end = new DateTime(year, 12, DateTime.DaysInMonth(year, 12));
                // Dates picked for the old year are dropped before the range moves.
                this.calCalendar.SelectedDates.Clear();
                this.calCalendar.DisplayMode = CalendarMode.Month;
                this.calCalendar.DisplayDateStart = begin;
                this.calCalendar.DisplayDateEnd = end;
            }
            this._currentYear = year;
            this.ShowWorkDay();
        }
        // 设定选中的日期为假日。
        private void SetHoliDays(int beginHour, int beginMinute, int endHour, int endMinute)
        {
            // Each date is sent on its own; a failed date shows its error and the loop goes on
            // with the rest, after which the list is reloaded once.
            foreach (DateTime day in calCalendar.SelectedDates)
            {
                try
                {
                    WorkTimeDataService.SetHoliDay(LoginUserInfo.Current.EntCode, day.Year, day.Month, day.Day, beginHour, beginMinute, endHour, endMinute);
                }
                catch (Exception ex)
                {
                    this.ShowError(ex.Message, "", MessageBoxButton.OK);
                }
            }
            ShowWorkDay();
        }
        /// <summary>
        /// Guard shared by the three date actions: a year must have been shown and at least one
        /// calendar date picked.
        /// </summary>
        private bool IsPrepare()
        {
            if (!this._showedFlag)
            {
                this.ShowWarning("确先输入年度后点击显示再操作！", "", MessageBoxButton.OK);
                return false;
            }
            if (this.calCalendar.SelectedDates.Count == 0)
            {
                this.ShowWarning("确先在日历面板中选择日期！", "", MessageBoxButton.OK);
                return false;
            }
            return true;
        }
        private void btnHoliDayAll_Click(object sender, RoutedEventArgs e)
        {
            if (!this.IsPrepare())
                return;
            // The span sent for this button is 0:00 to 0:00.
            SetHoliDays(0, 0, 0, 0);
        }
        private void btnHoliDayTime_Click(object sender, RoutedEventArgs e)
        {
            if (!this.IsPrepare())
                return;
            Tellera311_WorkDay win = new Tellera311_WorkDay();
            if (win.ShowDialog() == true)
            {
                // Only the hour and minute of the dialog's times are used; their date part is
                // ignored.
                var begin = win.BeginTime.Hour;
                var beginMinute = win.BeginTime.Minute;
                var end = win.EndTime.Hour;
                var endMinute = win.EndTime.Minute;
                SetHoliDays(begin, beginMinute, end, endMinute);
            }
        }
        private void btnWorkDayTime_Click(object sender, RoutedEventArgs e)
        {
            if (!this.IsPrepare())
                return;
            Tellera311_WorkDay win = new Tellera311_WorkDay();
            if (win.ShowDialog() == true)
            {
                var begin = win.BeginTime.Hour;
                var beginMinute = win.BeginTime.Minute;
                var end = win.EndTime.Hour;
                var endMinute = win.EndTime.Minute;
                // This path opens a wait prompt itself and closes it before the ShowWorkDay reload,
                // which opens its own.
                this.ShowWaitPrompt("");
                // Uses the same per-date loop as SetHoliDays, but calls SetWorkDay.
                foreach (DateTime day in calCalendar.SelectedDates)
                {
                    try
                    {
                        WorkTimeDataService.SetWorkDay(LoginUserInfo.Current.EntCode, day.Year, day.Month, day.Day, begin, beginMinute, end, endMinute);
                    }
                    catch (Exception ex)
                    {
                        this.ShowError(ex.Message, "", MessageBoxButton.OK);
                    }
                }
                this.CloseWaitPrompt();
                ShowWorkDay();
            }
        }
        // 删除选定的日期。
        private void btnWorkDayDel_Click(object sender, RoutedEventArgs e)
        {
            if (this.dgWorkDay.SelectedItems.Count == 0)
                return;
            string text = "确认要删除选择的工作日或休息日设置吗？";
            if (this.ShowQuestion(text, "", MessageBoxButton.YesNo) == MessageBoxResult.No)
                return;

            this.ShowWaitPrompt("");
            // Items are WorkDayBase objects from _workDays, each with the bool Tag set by
            // ShowWorkDay, which picks RemoveWorkDay or RemoveHoliDay for its Id.
            foreach (WorkDayBase day in this.dgWorkDay.SelectedItems)
            {
                if ((bool)day.Tag)
                {
                    try
                    {
                        WorkTimeDataService.RemoveWorkDay(LoginUserInfo.Current.EntCode, day.Id);
                    }
                    catch (Exception ex)
                    {
                        this.ShowError(ex.Message, "", MessageBoxButton.OK);
                    }
                }
                else
                {
                    try
                    {
                        WorkTimeDataService.RemoveHoliDay(LoginUserInfo.Current.EntCode, day.Id);
                    }
                    catch (Exception ex)
                    {
                        this.ShowError(ex.Message, "", MessageBoxButton.OK);
                    }
                }
            }
            // Failed removals were reported one by one, and the reload shows what remains.
            this.CloseWaitPrompt();
            ShowWorkDay();
        }
        // 给标记背景着色。
        private void TagBorder_Loaded(object sender, RoutedEventArgs e)
        {
            var bdr = sender as Border;
            // The colour is chosen by the object's type, not its Tag, and is copied from the
            // bdrHoliDay and bdrWorkDay borders.
            if (bdr.DataContext as WorkDayBase is HoliDayObject)
                bdr.Background = bdrHoliDay.Background;
            else
                bdr.Background = bdrWorkDay.Background;
        }
        // 复制年度工作休息日。
        private void btnCopyWorkYear_Click(object sender, RoutedEventArgs e)
        {
            var win = new Tellera311_CopyYear();
            if (win.ShowDialog() == true)
            {
                // CopyYearHoliday reports failure by returning an exception instead of throwing,
                // and a non-null result stops before the success message.
                var ex = WorkTimeDataService.CopyYearHoliday(LoginUserInfo.Current.EntCode, win.SourceYear, win.DestYear) as Exception;
                if (ex != null)
                {
                    this.ShowError(ex.Message, "", MessageBoxButton.OK);
                    return;
                }
                this.ShowInformation("复制成功。", "", MessageBoxButton.OK);
                // The list is reloaded only when the copied-to year is the one on display.
                if (win.DestYear == this._currentYear)
                    this.ShowWorkDay();
            }
        }
	}
}
