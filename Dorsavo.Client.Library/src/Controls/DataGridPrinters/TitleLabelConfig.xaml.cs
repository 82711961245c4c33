/*
 * Edits a title label's text, its width and height in millimetres, its visibility and its
 * expression flag. The text styling is handed to the nested labelConfig panel, which receives the
 * same setting object.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace Dorsavo.Controls.DataGridPrinters
{
    public partial class TitleLabelConfig : UserControl
    {
        public TitleLabelConfig()
        {
            InitializeComponent();
        }

        public void ShowToInterface(TitleTextLabel setting)
        {
            edtText.Text = setting.Text ?? string.Empty;
            // A width or height of 0 or less is shown as an empty field; width converts on the X
            // axis and height on the Y axis.
            if (setting.Width > 0)
                edtWidth.Text = DataGridPrinter.XPixelToMM(setting.Width).ToString();
            else
                edtWidth.Text = string.Empty;
            if (setting.Height > 0)
                edtHeight.Text = DataGridPrinter.YPixelToMM(setting.Height).ToString();
            else
                edtHeight.Text = string.Empty;
            cbVisibility.IsChecked = (setting.Visibility == Visibility.Visible);
            cbIsExpression.IsChecked = setting.IsExpression;
            labelConfig.ShowToInterface(setting);
        }

        public void SaveToSetting(TitleTextLabel setting)
        {
            setting.Text = edtText.Text;
            if (!String.IsNullOrWhiteSpace(edtWidth.Text))
                setting.Width = DataGridPrinter.MMToXPixel(edtWidth.AsDouble);
            else
                setting.Width = 0;
            if (!String.IsNullOrWhiteSpace(edtHeight.Text))
                setting.Height = DataGridPrinter.MMToYPixel(edtHeight.AsDouble);
            else
                setting.Height = 0;
            // Unchecking gives Collapsed, not Hidden, so a hidden title takes no layout space.
            if (cbVisibility.IsChecked ?? false)
                setting.Visibility = Visibility.Visible;
            else
                setting.Visibility = Visibility.Collapsed;
            setting.IsExpression = cbIsExpression.IsChecked ?? false;
            // The nested panel writes its styling after the title fields, into the same object.
            labelConfig.SaveToSetting(setting);
        }

        private void btnMacro_Click(object sender, RoutedEventArgs e)
        {
            DataGridPrinter.ShowMacroVariableWindow();
        }
    }
}
