/*
 * Page for maintaining one user's personal work days and holidays for one year. On load, it fills
 * the organization combo, and choosing an organization loads its users. The Show button checks the
 * chosen user and year, limits the calendar to that year and saves both values in _currentUserId
 * and _currentYear. It then calls ShowWorkDay, which reloads both kinds of entry into the grouped
 * grid and sets _showedFlag. The holiday and work-day buttons require IsPrepare to pass. They then
 * write every selected calendar date to the service and reload. Delete removes the selected grid
 * rows by their Tag. Edits always use the user and year saved by the last Show, not the current
 * combo values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Dorsavo.AppService;
using Dorsavo.AppService.WorkTime;
using Dorsavo.Common;
using Dorsavo.DataEntity;
using Dorsavo.Query;
using Dorsavo.Utils;
using Dorsavo.Windows;

namespace Dorsavo.Platform.FlowMng
{
    public partial class Tellera312 : PageBase
    {
        public Tellera312()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Set true by the first ShowWorkDay and never reset here. IsPrepare relies on it.
        /// </summary>
        bool _showedFlag;
        string _currentUserId;
        int _currentYear;
        /// <summary>
        /// Mixes holiday and work-day entries; each one's Tag (false or true) tells which kind it
        /// is.
        /// </summary>
        List<WorkDayBase> _workDays;

        protected override void PageLoaded(RoutedEventArgs e)
        {
            this._workDays = new List<WorkDayBase>();

            this.calCalendar.BorderThickness = new Thickness(1);
            this.calCalendar.IsTodayHighlighted = false;
            // Allows many separate dates to be selected; each one is written individually.
            this.calCalendar.SelectionMode = CalendarSelectionMode.MultipleRange;

            long organId = 0;
            // Non-admins see their own organization subtree and their own user id. Admins pass 0
            // and an empty user id.
            if (!LoginUserInfo.Current.IsAdmin)
            {
                organId = LoginUserInfo.Current.OrganId;
            }
            string userId = (LoginUserInfo.Current.IsAdmin) ? "" : LoginUserInfo.Current.UserId;
            var table = GlobalService.GetOrganTable(LoginUserInfo.Current.EntCode, userId);
            DbUtils.AddOrganTreeToItems(this.cmbOrganId.Items, table, organId, LoginUserInfo.Current.IsAdmin);
            if (this.cmbOrganId.Items.Count > 0)
            {
                this.cmbOrganId.SelectionChanged += new SelectionChangedEventHandler(cmbOrganId_SelectionChanged);
                // With several entries the second is selected, otherwise the only one. Because the
                // handler is already attached, this loads users at once.
                if (this.cmbOrganId.Items.Count > 1)
                {
                    this.cmbOrganId.SelectedIndex = 1;
                }
                else
                {
                    this.cmbOrganId.SelectedIndex = 0;
                }
            }
            this.edtYear.Text = DateTime.Now.Year.ToString();
        }

        void cmbOrganId_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            string organId = (string)this.cmbOrganId.SelectedValue;
            var from = OQL.Select("USER_ID", "USER_NAME").From("SYS_USER");
            QueryNode query;
            // Only an admin choosing "0" gets every user of the enterprise. Any other choice
            // filters by ORGAN_ID.
            if (LoginUserInfo.Current.IsAdmin && organId == "0")
            {
                query = from.Where(OQL.Property("ENT_CODE") == OQL.Constant(LoginUserInfo.Current.EntCode));
            }
            else
            {
                query = from.Where(OQL.Property("ENT_CODE") == OQL.Constant(LoginUserInfo.Current.EntCode) &
                                    OQL.Property("ORGAN_ID") == OQL.Constant(organId));
            }
            var table = QueryService.ExecuteSelect(query);
            DbUtils.AddDictToItems(this.cmbUserId.Items, table, "USER_NAME", "USER_ID");
        }

        private void ShowWorkDay()
        {
            this.ShowWaitPrompt("", delegate()
            {
                var holis = WorkTimeDataService.GetUserHoliDays(_currentUserId, _currentYear);
                // Cleared first so that repeated shows do not accumulate entries.
                this._workDays.Clear();
                foreach(var item in holis)
                {
                    item.Tag = false; //标记为休息日设置。
                    this._workDays.Add(item);
                }
                foreach(var item in WorkTimeDataService.GetUserWorkDays(_currentUserId, _currentYear))
                {
                    item.Tag = true; //标记为工作日设置。
                    this._workDays.Add(item);
                }
                // Sorting by month, day and begin hour keeps the month groups and their rows in
                // calendar order. The view gets a sorted copy, so _workDays itself stays in load
                // order.
                var view = new System.Windows.Data.ListCollectionView(this._workDays.OrderBy(day => day.Month).ThenBy(day => day.Day).ThenBy(day => day.BeginHour).ToList());
                view.GroupDescriptions.Add(new System.Windows.Data.PropertyGroupDescription("Month"));
                this.dgWorkDay.ItemsSource = view;

                // Labels with the user currently selected in the combo.
                string lastSecondInfo = ((this.cmbUserId.SelectedItem as TextValueItem<string>).Text);
                this.lblCurrOperId.Text = string.Format("当前人员：{0}，当前年度：{1}年", lastSecondInfo, _currentYear);
                this._showedFlag = true;
            });
        }

        private void btnDayRefresh_Click(object sender, RoutedEventArgs e)
        {
            if (this.cmbUserId.SelectedIndex == -1)
            {
                this.ShowWarning("请先选择人员！");
                return;
            }
            string userId = (string)this.cmbUserId.SelectedValue;
            int year;

            if (!int.TryParse(this.edtYear.Text, out year))
            {
                this.ShowWarning("请输入正确的年份数字！");
                return;
            }
            // Checked before constructing DateTime, whose year cannot exceed 9999.
            if (year < 1900 || year > 9999)
            {
                this.ShowWarning("年份数字只能在 1900 至 9999 之间！");
                return;
            }
            // The range is reset only on the first show (start still null) or when the year
            // changes, so reshowing the same year keeps the selected dates.
            if (this.calCalendar.DisplayDateStart == null || this.calCalendar.DisplayDateStart.Value.Year != year)
            {
                DateTime beginDate = new DateTime(year, 1, 1);
                // December always has 31 days, so this is 31 December of the year.
                DateTime endDate = new DateTime(year, 12, DateTime.DaysInMonth(year,12));

                // Old selections are cleared before the range moves to the new year.
                this.calCalendar.SelectedDates.Clear();
                this.calCalendar.DisplayMode = CalendarMode.Month;
                this.calCalendar.DisplayDateStart = beginDate;
                this.calCalendar.DisplayDateEnd  = endDate;

            }

            this._currentUserId = userId;
            this._currentYear = year;
            this.ShowWorkDay();
        }
        /// <summary>
        /// Writes the given time range as a holiday for each selected date. A failure on one date
        /// is shown, and the loop continues to the rest; afterwards the list reloads.
        /// </summary>
        void SetHoliDays(int beginHour,int beginMinute, int endHour, int endMinute)
        {
            this.ShowWaitPrompt("");
            foreach (DateTime item in this.calCalendar.SelectedDates)
            {
                try
                {
                    WorkTimeDataService.SetUserHoliDay(_currentUserId, item.Year, item.Month, item.Day, beginHour, beginMinute, endHour, endMinute);
                }
                catch (Exception error)
                {
                    this.ShowError(error.Message);
                }
            }
            this.CloseWaitPrompt();
            this.ShowWorkDay();
        }
        bool IsPrepare()
        {
            if (!_showedFlag)
            {
                this.ShowWarning("确先选择人员和输入年度后点击[显示]按钮再操作！");
                return false;
            }
            if (calCalendar.SelectedDates.Count == 0)
            {
                this.ShowWarning("确先在日历面板中选择日期！");
                return false;
            }
            return true;
        }
        private void btnHoliDayAll_Click(object sender, RoutedEventArgs e)
        {
            if (this.IsPrepare())
            {
                // All four times are zero for this button.
                SetHoliDays(0, 0, 0, 0);
            }
        }
        private void btnHoliDayTime_Click(object sender, RoutedEventArgs e)
        {
            if (!this.IsPrepare())
            {
                return;
            }
            // Only the hour and minute of the dialog's BeginTime and EndTime are used.
            var win = new Tellera311_WorkDay();
            if (win.ShowDialog() == true)
            {
                int beginHour = win.BeginTime.Hour;
                int beginMinute = win.BeginTime.Minute;
                int endHour = win.EndTime.Hour;
                int endMinute = win.EndTime.Minute;

                SetHoliDays(beginHour, beginMinute, endHour, endMinute);
            }
        }

        private void btnWorkDayTime_Click(object sender, RoutedEventArgs e)
        {
            if (!this.IsPrepare())
            {
                return;
            }
            var win = new Tellera311_WorkDay();
            if (win.ShowDialog() == true)
            {
                int beginHour = win.BeginTime.Hour;
                int beginMinute = win.BeginTime.Minute;
                int endHour = win.EndTime.Hour;
                int endMinute = win.EndTime.Minute;

                // Same per-date loop and error handling as SetHoliDays, but it writes work days.
                this.ShowWaitPrompt("");
                foreach (DateTime item in this.calCalendar.SelectedDates)
                {
                    try
                    {
                        WorkTimeDataService.SetUserWorkDay(_currentUserId, item.Year, item.Month, item.Day, beginHour, beginMinute, endHour, endMinute);
                    }
                    catch (Exception error)
                    {
                        this.ShowError(error.Message);
                    }
                }
                this.CloseWaitPrompt();
                this.ShowWorkDay();
            }
        }

        private void btnWorkDayDel_Click(object sender, RoutedEventArgs e)
        {
            if (this.dgWorkDay.SelectedItems.Count == 0)
            {
                return;
            }
            if (this.ShowQuestion("确认要删除选择的工作日或休息日设置吗？") == MessageBoxResult.No)
            {
                return;
            }
            this.ShowWaitPrompt("");
            foreach (WorkDayBase item in this.dgWorkDay.SelectedItems)
            {
                // Tag was set in ShowWorkDay: true means a work day, false a holiday. Each row
                // goes to the matching remove call by its Id.
                if ((bool)item.Tag) //如果为工作日，则清除
                {
                    try
                    {
                        WorkTimeDataService.RemoveUserWorkDay(_currentUserId, item.Id);
                    }
                    catch (Exception error)
                    {
                        this.ShowError(error.Message);
                    }
                }
                else //如果为休息日，则清除
                {
                    try
                    {
                        WorkTimeDataService.RemoveUserHoliDay(_currentUserId, item.Id);
                    }
                    catch (Exception error)
                    {
                        this.ShowError(error.Message);
                    }
                }
            }
            this.CloseWaitPrompt();
            this.ShowWorkDay();
        }

        private void TagBorder_Loaded(object sender, RoutedEventArgs e)
        {
            Border item = sender as Border;
            // The colour is chosen by runtime type, not by Tag, and copied from the bdrHoliDay and
            // bdrWorkDay borders.
            if ((item.DataContext as WorkDayBase) is HoliDayPersonal)
            {
                item.Background = this.bdrHoliDay.Background;
            }
            else
            {
                item.Background = this.bdrWorkDay.Background;
            }
        }
    }
}
