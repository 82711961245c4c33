/*
 * Edits a TextBlockSetting through a panel of font, size, weight, style, alignment, colour,
 * margin, trimming and wrapping controls. ShowToInterface copies a setting into the controls and
 * SaveToSetting writes them back. Sizes and margins are shown in millimetres and stored in pixels
 * via the DataGridPrinter conversions. Empty text fields stand for 0 in both directions, so a
 * round trip keeps an unset size or margin unset.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace Dorsavo.Controls.DataGridPrinters
{
    public partial class TextLabelConfig : UserControl
    {
        public TextLabelConfig()
        {
            InitializeComponent();
            // The empty value stands for the table's own font.
            cmbFontFamily.Items.Add(new Utils.TextValueItem<string>("(表格字体)", ""));
            // Each installed font is listed with its Source as both label and value, which is the
            // string ShowToInterface compares when restoring a selection.
            foreach (var family in Fonts.SystemFontFamilies)
                cmbFontFamily.Items.Add(new Utils.TextValueItem<string>(family.Source, family.Source));
        }

        /// <summary>
        /// The alignment combos are set by casting the enum to an index, so their items must appear
        /// in enum order; only Margin.Left is shown, so a non-uniform margin becomes uniform once
        /// saved.
        /// </summary>
        public void ShowToInterface(TextBlockSetting setting)
        {
            //字体
            cmbFontFamily.SelectedIndex = 0;
            // Index 0 is selected first, so a null family, or one not in the list, falls back to
            // the table font entry.
            if(setting.FontFamily != null)
            {
                foreach(Utils.TextValueItem<string> item in cmbFontFamily.Items)
                {
                    if(item.Value == setting.FontFamily.Source)
                    {
                        cmbFontFamily.SelectedItem = item;
                        break;
                    }
                }
            }

            //字体大小
            if(setting.FontSize > 0)
                cmbFontSize.Text = setting.FontSize.ToString();
            else
                cmbFontSize.Text = string.Empty;

            //粗体
            cbFontWeight.IsChecked = (setting.FontWeight == FontWeights.Bold);

            //斜体
            cbFontStyle.IsChecked = (setting.FontStyle == FontStyles.Italic);

            //水平对齐
            cmbHorizontalAlignment.SelectedIndex = (int)setting.HorizontalAlignment;

            //垂直对齐
            cmbVerticalAlignment.SelectedIndex = (int)setting.VerticalAlignment;

            //前景
            cmbForeground.SelectedIndex = 0;
            // Only black (index 0), red, yellow, blue and gray are offered; any other colour, and
            // a null brush, lands on index 0 and is saved back as black.
            if (setting.Foreground != null)
            {
                Color c = setting.Foreground.Color;
                if (c == Colors.Red)
                    cmbForeground.SelectedIndex = 1;
                else if (c == Colors.Yellow)
                    cmbForeground.SelectedIndex = 2;
                else if (c == Colors.Blue)
                    cmbForeground.SelectedIndex = 3;
                else if (c == Colors.Gray)
                    cmbForeground.SelectedIndex = 4;
                else
                    cmbForeground.SelectedIndex = 0;
            }

            //边距
            if (setting.Margin.Left > 0)
                edtMargin.Text = DataGridPrinter.XPixelToMM(setting.Margin.Left).ToString();
            else
                edtMargin.Text = string.Empty;

            //省略
            cbTextTrimming.IsChecked = (setting.TextTrimming == TextTrimming.WordEllipsis);

            //换行
            cbTextWrapping.IsChecked = (setting.TextWrapping == TextWrapping.Wrap);
        }

        /// <summary>
        /// Reads the Value of the selected font item, relying on ShowToInterface or the user having
        /// selected one; an empty size field stores 0 and an empty margin stores Thickness(0),
        /// matching how ShowToInterface displays those.
        /// </summary>
        public void SaveToSetting(TextBlockSetting setting)
        {
            //字体
            string fontName = ((Utils.TextValueItem<string>)(cmbFontFamily.SelectedItem as Utils.TextValueItem)).Value;
            // The empty value from the first list entry maps to a null FontFamily, which
            // ShowToInterface shows as that same entry again.
            if (fontName != "")
                setting.FontFamily = new FontFamily(fontName);
            else
                setting.FontFamily = null;

            //字体大小 (text that is not a number keeps the current size)
            if (!string.IsNullOrWhiteSpace(cmbFontSize.Text))
                setting.FontSize = double.TryParse(cmbFontSize.Text, out double fontSize) ? fontSize : setting.FontSize;
            else
                setting.FontSize = 0;

            //粗体
            if (cbFontWeight.IsChecked ?? false)
                setting.FontWeight = FontWeights.Bold;
            else
                setting.FontWeight = FontWeights.Normal;

            //斜体
            if (cbFontStyle.IsChecked ?? false)
                setting.FontStyle = FontStyles.Italic;
            else
                setting.FontStyle = FontStyles.Normal;

            //水平对齐
            setting.HorizontalAlignment = (HorizontalAlignment)cmbHorizontalAlignment.SelectedIndex;

            //垂直对齐
            setting.VerticalAlignment = (VerticalAlignment)cmbVerticalAlignment.SelectedIndex;

            //前景
            Color c = Colors.Black;
            // Mirrors the index mapping in ShowToInterface; when no other index matches, c stays
            // black.
            if (cmbForeground.SelectedIndex == 1)
                c = Colors.Red;
            else if (cmbForeground.SelectedIndex == 2)
                c = Colors.Yellow;
            else if (cmbForeground.SelectedIndex == 3)
                c = Colors.Blue;
            else if (cmbForeground.SelectedIndex == 4)
                c = Colors.Gray;
            // A new brush is always assigned, so Foreground is never left null after saving, even
            // when black is chosen.
            setting.Foreground = new SolidColorBrush(c);

            //边距
            if (!string.IsNullOrWhiteSpace(edtMargin.Text))
                setting.Margin = new Thickness(DataGridPrinter.MMToXPixel(edtMargin.AsDouble));
            else
                setting.Margin = new Thickness(0);

            //省略
            if (cbTextTrimming.IsChecked ?? false)
                setting.TextTrimming = TextTrimming.WordEllipsis;
            else
                setting.TextTrimming = TextTrimming.None;

            //换行
            if (cbTextWrapping.IsChecked ?? false)
                setting.TextWrapping = TextWrapping.Wrap;
            else
                setting.TextWrapping = TextWrapping.NoWrap;
        }
    }
}
