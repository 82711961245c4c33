/*
 * Edits a header or footer block's grid position in two text boxes and hands the remaining label
 * settings to an embedded label editor; ShowToInterface loads values and SaveToSetting writes them
 * back.
 */
using System.Windows.Controls;
using System.Windows.Markup;

namespace Dorsavo.Controls.DataGridPrinters
{
    public partial class GridLabelConfig : UserControl
    {

        public GridLabelConfig ()
        {
            this.InitializeComponent();
        }

        public void ShowToInterface (GridTextLabel setting)
        {
            // A Row or Column of 0 or less shows as an empty box, and an empty or whitespace box
            // saves as 0, so 0 round-trips unchanged.
            if (setting.Row > 0)
            {
                this.edtRow.Text = setting.Row.ToString();
            }
            else
            {
                this.edtRow.Text = string.Empty;
            }

            if (setting.Column > 0)
            {
                this.edtColumn.Text = setting.Column.ToString();
            }
            else
            {
                this.edtColumn.Text = string.Empty;
            }

            this.labelConfig.ShowToInterface(setting);
        }

        public void SaveToSetting (GridTextLabel setting)
        {
            if (!string.IsNullOrWhiteSpace(this.edtRow.Text))
            {
                setting.Row = this.edtRow.AsInteger;
            }
            else
            {
                setting.Row = 0;
            }

            if (!string.IsNullOrWhiteSpace(this.edtColumn.Text))
            {
                setting.Column = this.edtColumn.AsInteger;
            }
            else
            {
                setting.Column = 0;
            }

            this.labelConfig.SaveToSetting(setting);
        }

    }
}
