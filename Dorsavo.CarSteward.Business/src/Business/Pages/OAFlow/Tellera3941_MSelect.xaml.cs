using System;
using System.Windows;
using System.Windows.Controls;

namespace Dorsavo.CarSteward.Business.Pages.OAFlow
{
    /// <summary>
    /// 表单设计中选择字段的一个选项
    /// </summary>
    public partial class Tellera3941_MSelect : UserControl
    {
        private string _configValue = "";

        public Tellera3941_MSelect()
        {
            InitializeComponent();
        }

        /// <summary>
        /// 选项内容: the text as edited; setting it also sets the value that ValueIsChanged compares with.
        /// </summary>
        public string ConfigValue
        {
            get { return edtConfigValue.Text; }
            set
            {
                _configValue = value ?? "";
                edtConfigValue.Text = _configValue;
            }
        }

        /// <summary>
        /// 选项内容是否已修改
        /// </summary>
        public bool ValueIsChanged
        {
            get { return edtConfigValue.Text != _configValue; }
        }

        /// <summary>
        /// 0 删除本选项, 1 在本选项后添加选项
        /// </summary>
        public event Action<Tellera3941_MSelect, int> ClickEvent;

        private void btnRemove_Click(object sender, RoutedEventArgs e)
        {
            if (ClickEvent != null)
                ClickEvent(this, 0);
        }

        private void btnAdd_Click(object sender, RoutedEventArgs e)
        {
            if (ClickEvent != null)
                ClickEvent(this, 1);
        }
    }
}
