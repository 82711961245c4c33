/*
 * A WPF multi-select drop-down that stores each item's checked state as a bool in its Tag and
 * shows the checked values as one comma-joined string. Checkbox clicks, the header buttons and the
 * SelectedValues setter all change the Tag flags and then call CheckBox_Click, which rebuilds that
 * string and the label. A header row of buttons is parsed from XAML and inserted into the
 * drop-down panel when that panel loads. The IsDataReadOnly flag blocks opening the list and
 * swallows key and mouse input, and ValidateData rejects an empty selection.
 */
using Dorsavo.Utils;
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media.Animation;

namespace Dorsavo.Controls
{
    public partial class TelleraCheckedComboBox : UserControl, IDataControlIntf
    {
        /// <summary>
        /// Stays null until CheckBox_Click first runs, so the getter can return null before any
        /// selection is made.
        /// </summary>
        string _selectedValues = null;
        /// <summary>
        /// Keeps the parsed header so that later Loaded events can see it is already in the panel
        /// and not add a second one.
        /// </summary>
        Border _head = null;

        public TelleraCheckedComboBox()
        {
            this.InitializeComponent();
            // Every item must be a TextValueItem, because each loop below casts Items with
            // foreach, which throws InvalidCastException on any other type.
            this.cmbComboBox.SelectionChanged += new SelectionChangedEventHandler(cmbComboBox_SelectionChanged);
        }
        public ComboBox ComboBox
        {
            get { return this.cmbComboBox; }
        }

        bool _isDataReadOnly = false;

        public event EventHandler SelectedChanged;

        public string SelectedValues
        {
            get { return _selectedValues; }
            set
            { 
                // Treating null as empty means a null assignment unchecks every item instead of
                // throwing in Split.
                if (value == null)
                {
                    value = string.Empty;
                }
                // Both ',' and ';' are accepted and blanks are dropped, so "A;B,,C" gives [A, B,
                // C]. Values that match no item are ignored, and matching is exact and
                // case-sensitive.
                string[] selValues = value.Split(new char[] { ',', ';' }, StringSplitOptions.RemoveEmptyEntries);
                foreach (TextValueItem item in this.cmbComboBox.Items)
                {
                    item.Tag = selValues.Contains(item.Value);
                }
                // Passing a null sender rebuilds the text and label without raising
                // SelectedChanged.
                this.CheckBox_Click(null, null);
            }
        }

        void cmbComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Clears the native selection at once, so items act only as checkbox rows and the
            // shown text always comes from lblTextBlock.
            this.cmbComboBox.SelectedItem = null;
        }

        private void StackPanel_Loaded(object sender, RoutedEventArgs e)
        {
            string xaml = @"<Border 
    xmlns=""http://schemas.microsoft.com/winfx/2006/xaml/presentation""
    xmlns:x=""http://schemas.microsoft.com/winfx/2006/xaml""
    BorderBrush=""Gray"" BorderThickness=""0,0,0,1"" Background=""#FFF1F3F6"">
    <Grid Margin=""0,1,0,2"">
        <Grid.ColumnDefinitions>
            <ColumnDefinition Width=""Auto"" />
            <ColumnDefinition Width=""Auto"" />
            <ColumnDefinition Width=""Auto"" />
            <ColumnDefinition />
        </Grid.ColumnDefinitions>
        <Button Grid.Column=""0"" Content=""全选"" BorderThickness=""1"" BorderBrush=""SkyBlue"" Margin=""4,0,0,0"" Width=""40"" Height=""21""  />
        <Button Grid.Column=""1"" Content=""反选"" BorderThickness=""1"" BorderBrush=""SkyBlue"" Margin=""4,0,0,0"" Width=""40"" Height=""21"" />
        <Button Grid.Column=""2"" Content=""清除"" BorderThickness=""1"" BorderBrush=""SkyBlue"" Margin=""4,0,0,0"" Width=""40"" Height=""21"" />
        <Button Grid.Column=""3"" Content=""X"" BorderThickness=""1"" BorderBrush=""SkyBlue"" Margin=""0,0,2,0"" HorizontalAlignment=""Right"" 
            VerticalAlignment=""Top"" Width=""Auto"" Height=""20"" Padding=""4,0"" />
    </Grid>
</Border>";
            StackPanel elem = sender as StackPanel;
            // Loaded can fire more than once for the same panel, and this check stops a second
            // header from being inserted.
            if (!elem.Children.Contains(_head))
            {
                // The Click handlers are wired by child index, so the four buttons must stay in
                // this column order: select all, invert, clear, close.
                _head = (Border)XamlReader.Parse(xaml);
                (((_head.Child as Grid).Children[0]) as Button).Click += new RoutedEventHandler(SelAllButton_Click);
                (((_head.Child as Grid).Children[1]) as Button).Click += new RoutedEventHandler(UnselButton_Click);
                (((_head.Child as Grid).Children[2]) as Button).Click += new RoutedEventHandler(ClearButton_Click);
                (((_head.Child as Grid).Children[3]) as Button).Click += new RoutedEventHandler(CloseButton_Click);
                elem.Children.Insert(0, _head);
            } 
        }

        private void TextBlock_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Disabled or read-only controls ignore the click, so the list cannot be opened
            // through the text area.
            if (this.cmbComboBox.IsEnabled && !_isDataReadOnly)
            {
                this.cmbComboBox.IsDropDownOpen = !this.cmbComboBox.IsDropDownOpen;
            }
        }

        private void SelAllButton_Click(object sender, RoutedEventArgs e)
        {
            foreach (TextValueItem item in this.cmbComboBox.Items)
            {
                item.Tag = true;
            }
            CheckBox_Click(sender, e);
        }
        private void UnselButton_Click(object sender, RoutedEventArgs e)
        {
            foreach (TextValueItem item in this.cmbComboBox.Items)
            {
                // Any Tag that is not a bool counts as unchecked, so such items become checked
                // when inverted.
                if (item.Tag is bool && (bool)item.Tag)
                {
                    item.Tag = false;
                }
                else
                {
                    item.Tag = true;
                }
            }
            CheckBox_Click(sender, e);
        }

        private void ClearButton_Click(object sender, RoutedEventArgs e)
        {
            foreach (TextValueItem item in this.cmbComboBox.Items)
            {
                item.Tag = false;
            }
            CheckBox_Click(sender, e);
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            this.cmbComboBox.IsDropDownOpen = false;
        }

        /// <summary>
        /// 接收选择事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CheckBox_Click(object sender, RoutedEventArgs e)
        {
            // Rebuilds in item order rather than click order. With items A, B and C where A and C
            // are checked, the result is "A,C" and B is skipped.
            this._selectedValues = string.Empty;
            foreach (TextValueItem item in this.cmbComboBox.Items)
            {
                if (item.Tag is bool && (bool)item.Tag)
                {
                    if (this._selectedValues != string.Empty)
                    {
                        this._selectedValues += ",";
                    }
                    this._selectedValues += item.Value;
                }
            }
            this.lblTextBlock.Content = _selectedValues;
            // Only UI-driven calls pass a sender, so programmatic assignment through
            // SelectedValues stays silent.
            if (sender != null && this.SelectedChanged != null)
            {
                this.SelectedChanged(sender, e);
            }
        }

        /// <summary>
        /// This hides rather than overrides the base property, so it applies only when the control
        /// is used through this type. While read-only it reports false even if the base is enabled.
        /// </summary>
        new public bool IsEnabled
        {
            get { return base.IsEnabled && (!this.IsDataReadOnly); }
            set
            {
                base.IsEnabled = value;
                this.cmbComboBox.IsEnabled = value;
            }
        }

        [Category("TelleraDataControl")]
        [DefaultValue(false)]
        public bool IsDataReadOnly
        {
            get
            {
                return _isDataReadOnly;
            }
            set
            {
                if (_isDataReadOnly != value)
                {
                    bool oldValue = _isDataReadOnly;
                    _isDataReadOnly = value;
                    // Raised only on a real change, with the IsEnabled property as the key, so
                    // anything watching enablement sees the switch in read-only state.
                    OnPropertyChanged(new DependencyPropertyChangedEventArgs(IsEnabledProperty, oldValue, value));
                }
            }
        }


        [Category("TelleraDataControl")]
        [DefaultValue(false)]
        public bool ValidateNeed
        {
            get;
            set;
        }

        [Category("TelleraDataControl")]
        [DefaultValue(null)]
        public string ValidateMessage
        {
            get;
            set;
        }

        public bool ValidateData(bool isForce)
        {
            // isForce checks even when ValidateNeed is false. IsNullOrWhiteSpace also covers the
            // null value held before the first rebuild.
            if ((this.ValidateNeed || isForce) && string.IsNullOrWhiteSpace(this.SelectedValues))
            {
                WpfCtrlUtils.SetControlFocus(this);
                WpfCtrlUtils.ShowWarning(this, this.ValidateMessage, "", MessageBoxButton.OK);
                return false;
            }
            return true;
        }
        protected override void OnKeyDown(System.Windows.Input.KeyEventArgs e)
        {
            // Marking the event handled while read-only stops the key from reaching the base
            // handling.
            if (_isDataReadOnly)
            {
                e.Handled = true;
                return;
            }
            base.OnKeyDown(e);
        }

        protected override void OnPreviewKeyDown(System.Windows.Input.KeyEventArgs e)
        {
            // The preview stage runs before the inner combo box sees the key, so handling it here
            // blocks typing into the list.
            if (_isDataReadOnly)
            {
                e.Handled = true;
                return;
            }
            base.OnPreviewKeyDown(e);
        }

        protected override void OnMouseDown(System.Windows.Input.MouseButtonEventArgs e)
        {
            // Swallows mouse presses while read-only so they do not reach the base handling.
            if (_isDataReadOnly)
            {
                e.Handled = true;
                return;
            }
            base.OnMouseDown(e);
        }

        protected override void OnMouseRightButtonDown(System.Windows.Input.MouseButtonEventArgs e)
        {
            // Right-clicks are swallowed the same way while read-only.
            if (_isDataReadOnly)
            {
                e.Handled = true;
                return;
            }
            base.OnMouseRightButtonDown(e);
        }
    }
}
