/*
 * Dialog that adds one work-time interval to the weekday held by the given collection. On load, it
 * fills both time combos with half-hour slots. It then binds LayoutRoot to a new WorkTimeObject
 * for that weekday, defaulting to the current hour. On submit, the interval is sent to
 * SetWorkTime. If that call returns false, the in-memory entry with identical begin and end times
 * is removed first. The new object is then added to the caller's collection, and any exception is
 * shown while the dialog stays open.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Dorsavo.AppService;
using Dorsavo.AppService.WorkTime;
using Dorsavo.Common;
using Dorsavo.Query;
using Dorsavo.Utils;
using Dorsavo.Windows;
using Dorsavo.Platform.Controls;

namespace Dorsavo.Platform.FlowMng
{
    public partial class Tellera311_WorkTime : DialogWindow
    {
        public Tellera311_WorkTime(WorkTimeCollection workTimes)
        {
            InitializeComponent();

            this.WorkTimes = workTimes;
        }

        private WorkTimeCollection WorkTimes { get; set; }
        private WorkTimeObject NewObject { get; set; }

        protected override void PageLoaded(RoutedEventArgs e)
        {
            for (int i = 0; i < 24; i++)
            {
                // 48 entries per combo, 00:00 through 23:30. Each Tag is a DateTime on year 1, so
                // only its time part carries meaning.
                this.cmbBeginTime.Items.Add(new TextValueItem() { Text = i.ToString("00") + ":00", Tag = new DateTime(1, 1, 1, i, 0, 0) });
                this.cmbBeginTime.Items.Add(new TextValueItem() { Text = i.ToString("00") + ":30", Tag = new DateTime(1, 1, 1, i, 30, 0) });
                this.cmbEndTime.Items.Add(new TextValueItem() { Text = i.ToString("00") + ":00", Tag = new DateTime(1, 1, 1, i, 0, 0) });
                this.cmbEndTime.Items.Add(new TextValueItem() { Text = i.ToString("00") + ":30", Tag = new DateTime(1, 1, 1, i, 30, 0) });
            }
            this.NewObject = new WorkTimeObject() { WeekDay = this.WorkTimes.DayOfWeek };
            this.NewObject.EntCode = LoginUserInfo.Current.EntCode;
            // For example, opened at 14:47 the defaults are 14:00 to 14:30.
            this.NewObject.BeginTime = new DateTime(1, 1, 1, DateTime.Now.Hour, 0, 0);
            this.NewObject.EndTime = new DateTime(1, 1, 1, DateTime.Now.Hour, 30, 0);
            this.LayoutRoot.DataContext = this.NewObject;
        }

        protected override void btnSubmitClick()
        {
            try
            {
                if (!WorkTimeDataService.SetWorkTime(LoginUserInfo.Current.EntCode, this.NewObject.WeekDay, this.NewObject.BeginHour, this.NewObject.BeginMinute, this.NewObject.EndHour, this.NewObject.EndMinute))
                {
                    // Matches on all four time fields. First throws if nothing matches, and the
                    // catch below then shows that as an error.
                    var oldItems = from obj in this.WorkTimes.WorkTimes
                                   where obj.BeginHour == this.NewObject.BeginHour &&
                                         obj.BeginMinute == this.NewObject.BeginMinute &&
                                         obj.EndHour == this.NewObject.EndHour &&
                                         obj.EndMinute == this.NewObject.EndMinute
                                   select obj;
                    this.WorkTimes.WorkTimes.Remove(oldItems.First<WorkTimeObject>());
                }
                // Added whether or not SetWorkTime returned true, so the caller's list always
                // gains the new object on success.
                this.WorkTimes.WorkTimes.Add(this.NewObject);
                this.DialogResult = true;
            }
            catch (Exception error)
            {
                this.ShowError(error.Message, "", MessageBoxButton.OK);
            }
        }
        protected override void btnCnacelClick()
        {
            this.DialogResult = false;
        }  
    }
}
