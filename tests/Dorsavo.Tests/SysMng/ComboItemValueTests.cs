using System;
using System.Collections;
using System.Data;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Dorsavo.DataSource;
using Dorsavo.Utils;
using Xunit;

namespace Dorsavo.Tests.SysMng
{
    public class ComboItemValueTests
    {
        [Fact]
        public void DictionaryItemsAreReadAsStringItems()
        {
            // the personal calendar's user combo: the page reads the item as TextValueItem<string>,
            // the enterprise page as TextValueItem
            var users = new DataTable();
            users.Columns.Add("USER_ID", typeof(string));
            users.Columns.Add("USER_NAME", typeof(string));
            users.Rows.Add("u01", "张三");
            users.Rows.Add("u02", "李四");
            var items = new ArrayList();

            DbUtils.AddDictToItems(items, users, "USER_NAME", "USER_ID");

            var user = items[1] as TextValueItem<string>;
            Assert.NotNull(user);
            Assert.Equal("李四", user.Text);
            Assert.Equal("u02", ((TextValueItem)items[1]).Value);
        }

        [Fact]
        public void TheComboStyleHandsCallersTheItemValue()
        {
            // the statistics pages fill their organ combo from the organ tree and read
            // SelectedValue through DbValueConvert.ToInt64; the theme gives the combo its path
            var organs = new DataTable();
            organs.Columns.Add("ORGAN_ID", typeof(long));
            organs.Columns.Add("ORGAN_CODE", typeof(string));
            organs.Columns.Add("ORGAN_NAME", typeof(string));
            organs.Rows.Add(5L, "01", "总部");
            organs.Rows.Add(6L, "01001", "财务部");
            var items = new ArrayList();
            DbUtils.AddOrganTreeToItems(items, organs, 0, true);

            string path = ComboSelectedValuePath();
            Assert.Equal(new long[] { 0, 5, 6 }, items.Cast<object>().Select(i => DbValueConvert.ToInt64(ValueOf(i, path), -1)));
            // a typed item gives its own value, not the text form kept by the base class
            Assert.Equal(2, ValueOf(new TextValueItem<int>("只读", 2), path));
        }

        private static string ComboSelectedValuePath()
        {
            // tests/Dorsavo.Tests/bin/<configuration>/net48 -> 003_Dorsavo/Themes/Generic.xaml
            DirectoryInfo testDir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            string root = testDir.Parent.Parent.Parent.Parent.Parent.FullName;
            XElement style = XDocument.Load(Path.Combine(root, "003_Dorsavo", "Themes", "Generic.xaml")).Descendants()
                .Single(e => e.Name.LocalName == "Style" && (string)e.Attribute("TargetType") == "{x:Type ctrl:TelleraComboBox}");
            return style.Elements().Where(e => e.Name.LocalName == "Setter" && (string)e.Attribute("Property") == "SelectedValuePath")
                .Select(e => (string)e.Attribute("Value")).SingleOrDefault();
        }

        // a binding path takes the most derived property of that name, as WPF does for hidden members
        private static object ValueOf(object item, string path)
        {
            for (Type type = item.GetType(); type != null && path != null; type = type.BaseType)
            {
                PropertyInfo property = type.GetProperty(path, BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly);
                if (property != null)
                    return property.GetValue(item, null);
            }
            return item;
        }
    }
}
