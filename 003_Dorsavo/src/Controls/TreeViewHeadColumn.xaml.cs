using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Markup;

namespace Dorsavo.Controls
{
    /// <summary>
    /// TreeViewHeadColumn.xaml 的交互逻辑
    /// </summary>
    public partial class TreeViewHeadColumn : TreeViewColumn
    {
        public TreeViewHeadColumn()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Hides the inherited binding property: reads always give null, and assignments through
        /// this type are discarded.
        /// </summary>
        public BindingBase DisplayMemberBinding
        {
            get { return null; }
            set { }
        }
    }
}
