/*
 * Dialog for choosing a begin and an end time in half-hour steps. On submit it exposes them as
 * BeginTime and EndTime and closes with DialogResult true, and the caller uses only their hour and
 * minute.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Dorsavo.Controls;
using Dorsavo.Utils;
using Dorsavo.Windows;

namespace Dorsavo.Platform.FlowMng
{
	public partial class Tellera311_WorkDay : DialogWindow
	{
        public DateTime BeginTime { get; private set; }
        public DateTime EndTime { get; private set; }

        public Tellera311_WorkDay()
        {
            InitializeComponent();
        }
        protected override void PageLoaded(RoutedEventArgs e)
        {
            for (int i = 0; i < 24; i++)
            {
                // Each list gets 48 slots from 00:00 to 23:30, and each Tag is a DateTime on 1
                // January of year 1, so only its time matters.
                this.cmbBeginTime.Items.Add(new TextValueItem { Text = i.ToString("00") + ":00", Tag = new DateTime(1, 1, 1, i, 0, 0) });
                this.cmbBeginTime.Items.Add(new TextValueItem { Text = i.ToString("00") + ":30", Tag = new DateTime(1, 1, 1, i, 30, 0) });
                this.cmbEndTime.Items.Add(new TextValueItem { Text = i.ToString("00") + ":00", Tag = new DateTime(1, 1, 1, i, 0, 0) });
                this.cmbEndTime.Items.Add(new TextValueItem { Text = i.ToString("00") + ":30", Tag = new DateTime(1, 1, 1, i, 30, 0) });
            }
            // Defaults to the current hour, so at 14:10 the preset span is 14:00 to 14:30.
            this.cmbBeginTime.SelectedValue = new DateTime(1, 1, 1, DateTime.Now.Hour, 0, 0);
            this.cmbEndTime.SelectedValue = new DateTime(1, 1, 1, DateTime.Now.Hour, 30, 0);
        }
        protected override void btnSubmitClick()
        {
            // SelectedValue is cast straight to DateTime, so each list needs a selected slot.
            this.BeginTime = (DateTime)this.cmbBeginTime.SelectedValue;
            this.EndTime = (DateTime)this.cmbEndTime.SelectedValue;
            this.DialogResult = true;
        }
        protected override void btnCnacelClick()
        {
            this.DialogResult = false;
        }
	}
}
