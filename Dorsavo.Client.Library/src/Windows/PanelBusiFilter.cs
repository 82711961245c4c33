using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Dorsavo.Controls;

namespace Dorsavo.Windows
{
    /// <summary>
    /// 流程页面的业务过滤面板：按业务名称、当前环节、状态过滤实例列表
    /// </summary>
    internal class PanelBusiFilter : Border
    {
        private static readonly string[] FilterColumns = { "BUSI_NAME", "CURR_NODE_NAME", "CURR_STATE_DESC" };
        private static readonly string[] FilterLabels = { "业务名称：", "当前环节：", "状态：" };

        private FlowMainPage _mainPage;
        private readonly ComboBox[] _filterBoxes = new ComboBox[FilterColumns.Length];
        private readonly TelleraButton btnOK;

        public PanelBusiFilter()
        {
            Background = SystemColors.WindowBrush;
            BorderBrush = SystemColors.ActiveBorderBrush;
            BorderThickness = new Thickness(1);
            Padding = new Thickness(4);

            Grid grid = new Grid();
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(180) });
            for (int i = 0; i < FilterColumns.Length; i++)
            {
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                TextBlock label = new TextBlock { Text = FilterLabels[i], VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(2) };
                Grid.SetRow(label, i);
                grid.Children.Add(label);
                _filterBoxes[i] = new ComboBox { Margin = new Thickness(2) };
                Grid.SetRow(_filterBoxes[i], i);
                Grid.SetColumn(_filterBoxes[i], 1);
                grid.Children.Add(_filterBoxes[i]);
            }

            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            StackPanel buttons = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right };
            btnOK = new TelleraButton { Content = "确定", MinWidth = 60, Margin = new Thickness(2) };
            btnOK.Click += btnOK_Click;
            TelleraButton btnCancel = new TelleraButton { Content = "取消", MinWidth = 60, Margin = new Thickness(2) };
            btnCancel.Click += (o, e) => { Visibility = Visibility.Collapsed; };
            buttons.Children.Add(btnOK);
            buttons.Children.Add(btnCancel);
            Grid.SetRow(buttons, FilterColumns.Length);
            Grid.SetColumnSpan(buttons, 2);
            grid.Children.Add(buttons);

            Child = grid;
        }

        /// <summary>
        /// 按新加载的实例列表填充过滤项(空项表示不过滤)
        /// </summary>
        public void InitPanel(FlowMainPage mainPage)
        {
            _mainPage = mainPage;
            for (int i = 0; i < FilterColumns.Length; i++)
            {
                object oldValue = _filterBoxes[i].SelectedItem;
                _filterBoxes[i].Items.Clear();
                _filterBoxes[i].Items.Add(string.Empty);
                if (mainPage._instDataTable.Columns.Contains(FilterColumns[i]))
                {
                    foreach (DataRow row in new DataView(mainPage._instDataTable).ToTable(true, FilterColumns[i]).Rows)
                    {
                        string value = row[0] as string;
                        if (!string.IsNullOrEmpty(value)) _filterBoxes[i].Items.Add(value);
                    }
                }
                _filterBoxes[i].SelectedItem = _filterBoxes[i].Items.Contains(oldValue) ? oldValue : string.Empty;
            }
        }

        public void ShowPanel()
        {
            Visibility = Visibility.Visible;
        }

        /// <summary>
        /// 面板的确定按钮打开过滤；过滤复选框未选中时清除过滤
        /// </summary>
        internal void btnOK_Click(object sender, RoutedEventArgs e)
        {
            if (sender == btnOK)
            {
                _mainPage.cbBusiFilter.IsChecked = true;
                Visibility = Visibility.Collapsed;
            }

            string filter = string.Empty;
            if (_mainPage.cbBusiFilter.IsChecked == true)
            {
                for (int i = 0; i < FilterColumns.Length; i++)
                {
                    string value = _filterBoxes[i].SelectedItem as string;
                    if (string.IsNullOrEmpty(value)) continue;
                    if (filter.Length > 0) filter += " AND ";
                    filter += string.Format("{0} = '{1}'", FilterColumns[i], value.Replace("'", "''"));
                }
            }
            _mainPage._instDataView.RowFilter = filter;
        }
    }
}
