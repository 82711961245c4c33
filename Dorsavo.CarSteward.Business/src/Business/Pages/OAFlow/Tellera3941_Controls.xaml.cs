/*
 * Builds a palette for the form designer with one tool button for every TelleraFieldType member.
 * Each button carries its type number in Tag, and a click passes that number to ClickEvent
 * subscribers.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Dorsavo.CarSteward.Model.OAFlow;
using Dorsavo.Controls;
using Dorsavo.DataSource;

namespace Dorsavo.CarSteward.Business.Pages.OAFlow
{
    /// <summary>
    /// 表单设计的控件选择面板: one button per field type.
    /// </summary>
    public partial class Tellera3941_Controls : UserControl
    {
        public Tellera3941_Controls()
        {
            InitializeComponent();

            // Enum.GetValues returns the members in numeric order, so the buttons run from TEXT
            // (0) to IMAGES (100).
            foreach (TelleraFieldType fieldType in Enum.GetValues(typeof(TelleraFieldType)))
            {
                TelleraToolButton btn = new TelleraToolButton();
                btn.Content = Tellera3941_Control.FieldTypeToName((int)fieldType);
                // The type number is kept as an int in Tag, and the click handler reads it back
                // from there.
                btn.Tag = (int)fieldType;
                btn.Width = 100;
                btn.Margin = new Thickness(2);
                btn.Click += new RoutedEventHandler(btnField_Click);
                pnlFieldTypes.Children.Add(btn);
            }
        }

        /// <summary>
        /// 选中的字段类型; -1 关闭面板
        /// </summary>
        public event Action<int> ClickEvent;

        private void btnField_Click(object sender, RoutedEventArgs e)
        {
            // If the Tag cannot be read as a number, -1 is passed instead. Subscribers treat -1 as
            // "close the panel".
            if (ClickEvent != null)
                ClickEvent(DbValueConvert.ToInt32((sender as FrameworkElement).Tag, -1));
        }
    }
}
