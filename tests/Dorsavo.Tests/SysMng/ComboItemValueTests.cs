/*
 * Checks that DbUtils.AddDictToItems adds one item per table row, with the text taken from the
 * named text column and the value from the value column, as TextValueItem<string> objects that can
 * also be read as TextValueItem.
 */
using System.Collections;
using System.Data;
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

            // Index 1 is the second row added, so its text and value come from that row.
            var user = items[1] as TextValueItem<string>;
            Assert.NotNull(user);
            Assert.Equal("李四", user.Text);
            // Cast to the non-generic type, the same item gives the same value, so it is a
            // TextValueItem as well.
            Assert.Equal("u02", ((TextValueItem)items[1]).Value);
        }
    }
}
