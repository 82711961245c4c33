// Stand-in for the Extended WPF Toolkit's CheckComboBox, with only the members Dorsavo uses: a
// drop-down list of check boxes; SelectedValue and Text hold the checked items joined by commas.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;

namespace Xceed.Wpf.Toolkit
{
    /// <summary>
    /// Checking a box adds its item to a private selection list, which rewrites SelectedValue and
    /// Text in list order; setting SelectedValue splits it on commas and checks the items whose
    /// string form matches. The selection is not exposed as SelectedItems and the delimiter is
    /// fixed, unlike the toolkit, whose SelectedItems and Delimiter are public.
    /// </summary>
    public class CheckComboBox : ItemsControl
    {
        private const string Delimiter = ",";

        public static readonly DependencyProperty SelectedValueProperty = DependencyProperty.Register("SelectedValue",
            typeof(string), typeof(CheckComboBox), new FrameworkPropertyMetadata(null,
                FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, (d, e) => ((CheckComboBox)d).OnSelectedValueChanged()));

        public static readonly DependencyProperty TextProperty = DependencyProperty.Register("Text", typeof(string),
            typeof(CheckComboBox), new PropertyMetadata(string.Empty));

        private static ControlTemplate _template;

        private readonly ObservableCollection<object> _selectedItems = new ObservableCollection<object>();
        private bool _isUpdating;

        static CheckComboBox()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(CheckComboBox), new FrameworkPropertyMetadata(typeof(CheckComboBox)));
        }

        public CheckComboBox()
        {
            if (_template == null)
            {
                _template = TemplateHelper.Parse("",
                    "<Grid>" +
                    "<ToggleButton x:Name=\"PART_DropDownButton\" HorizontalContentAlignment=\"Stretch\" Padding=\"4,2\">" +
                    "<DockPanel>" +
                    "<Path DockPanel.Dock=\"Right\" Margin=\"4,0,0,0\" VerticalAlignment=\"Center\" Data=\"M0,0 L3,3 L6,0 Z\" Fill=\"Black\"/>" +
                    "<TextBlock x:Name=\"PART_Text\" TextTrimming=\"CharacterEllipsis\" VerticalAlignment=\"Center\"/>" +
                    "</DockPanel>" +
                    "</ToggleButton>" +
                    "<Popup x:Name=\"PART_Popup\" StaysOpen=\"False\" Placement=\"Bottom\" PlacementTarget=\"{Binding ElementName=PART_DropDownButton}\"" +
                    " IsOpen=\"{Binding IsChecked, ElementName=PART_DropDownButton, Mode=TwoWay}\">" +
                    "<Border Background=\"White\" BorderBrush=\"Gray\" BorderThickness=\"1\" MaxHeight=\"300\"" +
                    " MinWidth=\"{Binding ActualWidth, ElementName=PART_DropDownButton}\">" +
                    "<ScrollViewer VerticalScrollBarVisibility=\"Auto\"><ItemsPresenter Margin=\"2\"/></ScrollViewer>" +
                    "</Border>" +
                    "</Popup>" +
                    "</Grid>");
            }
            SetCurrentValue(TemplateProperty, _template);
            _selectedItems.CollectionChanged += (s, e) => OnSelectedItemsChanged();
        }

        public string SelectedValue
        {
            get { return (string)GetValue(SelectedValueProperty); }
            set { SetValue(SelectedValueProperty, value); }
        }

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            TextBlock text = GetTemplateChild("PART_Text") as TextBlock;
            if (text != null)
            {
                text.SetBinding(TextBlock.TextProperty, new Binding("Text") { Source = this });
            }
            TemplateHelper.BlockToggleWhileOpen(GetTemplateChild("PART_Popup") as Popup,
                GetTemplateChild("PART_DropDownButton") as ToggleButton);
        }

        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            return item is CheckBox;
        }

        protected override DependencyObject GetContainerForItemOverride()
        {
            return new CheckBox { Margin = new Thickness(2) };
        }

        protected override void PrepareContainerForItemOverride(DependencyObject element, object item)
        {
            base.PrepareContainerForItemOverride(element, item);
            CheckBox box = (CheckBox)element;
            box.IsChecked = _selectedItems.Contains(item);
            box.Checked += CheckBox_CheckedChanged;
            box.Unchecked += CheckBox_CheckedChanged;
        }

        protected override void ClearContainerForItemOverride(DependencyObject element, object item)
        {
            CheckBox box = (CheckBox)element;
            box.Checked -= CheckBox_CheckedChanged;
            box.Unchecked -= CheckBox_CheckedChanged;
            base.ClearContainerForItemOverride(element, item);
        }

        protected override void OnItemsChanged(NotifyCollectionChangedEventArgs e)
        {
            base.OnItemsChanged(e);
            // Items added later are checked when the value held names them; removed items are unchecked.
            if (!string.IsNullOrEmpty(SelectedValue))
            {
                SelectItemsFromValue();
            }
        }

        private void CheckBox_CheckedChanged(object sender, RoutedEventArgs e)
        {
            if (_isUpdating)
            {
                return;
            }
            CheckBox box = (CheckBox)sender;
            object item = ItemContainerGenerator.ItemFromContainer(box);
            if (item == DependencyProperty.UnsetValue)
            {
                return;
            }
            if (box.IsChecked == true && !_selectedItems.Contains(item))
            {
                _selectedItems.Add(item);
            }
            else if (box.IsChecked != true)
            {
                _selectedItems.Remove(item);
            }
        }

        /// <summary>SelectedValue and Text follow the checked items, in the order of the list.</summary>
        private void OnSelectedItemsChanged()
        {
            if (_isUpdating)
            {
                return;
            }
            _isUpdating = true;
            try
            {
                List<object> ordered = Items.Cast<object>().Where(_selectedItems.Contains).ToList();
                SetCurrentValue(SelectedValueProperty, string.Join(Delimiter, ordered.Select(GetItemValue)));
                SetCurrentValue(TextProperty, string.Join(Delimiter, ordered.Select(GetItemText)));
                foreach (object item in Items)
                {
                    CheckBox box = ItemContainerGenerator.ContainerFromItem(item) as CheckBox;
                    if (box != null)
                    {
                        box.IsChecked = _selectedItems.Contains(item);
                    }
                }
            }
            finally
            {
                _isUpdating = false;
            }
        }

        private void OnSelectedValueChanged()
        {
            if (!_isUpdating)
            {
                SelectItemsFromValue();
            }
        }

        /// <summary>Checks the items whose values SelectedValue names, and only those.</summary>
        private void SelectItemsFromValue()
        {
            string[] values = (SelectedValue ?? string.Empty).Split(new[] { Delimiter }, StringSplitOptions.RemoveEmptyEntries);
            _isUpdating = true;
            try
            {
                _selectedItems.Clear();
                foreach (object item in Items)
                {
                    if (values.Contains(GetItemValue(item)))
                    {
                        _selectedItems.Add(item);
                    }
                }
            }
            finally
            {
                _isUpdating = false;
            }
            OnSelectedItemsChanged();
        }

        /// <summary>
        /// An item's value is always its string form here, where the toolkit takes it from
        /// ValueMemberPath when that is set.
        /// </summary>
        private static string GetItemValue(object item)
        {
            return Convert.ToString(item);
        }

        /// <summary>The text shown for an item: its DisplayMemberPath property, else the item itself.</summary>
        private string GetItemText(object item)
        {
            if (!string.IsNullOrEmpty(DisplayMemberPath) && item != null)
            {
                PropertyDescriptor property = TypeDescriptor.GetProperties(item).Find(DisplayMemberPath, false);
                if (property != null)
                {
                    return Convert.ToString(property.GetValue(item));
                }
            }
            return Convert.ToString(item);
        }
    }
}
