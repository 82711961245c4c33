/*
 * Round-trips values through StoreBase's byte and string forms. The static ToBytes/FromBytes pair
 * carries lists, dictionaries, exceptions and tables, with or without compression. A StoreBase
 * subclass extends SaveToStream and ReadFromStream by calling the base first and then writing or
 * reading its own fields in the same order.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using Dorsavo;
using Dorsavo.DataEntity;
using Dorsavo.Serializers;
using Xunit;

namespace Dorsavo.Tests.Core
{
    public class StoreBaseTests
    {
        [Fact]
        public void CompressedRoundTripKeepsListDictionaryExceptionAndTable()
        {
            var table = new TelleraDataTable("CAR");
            table.Columns.Add("ID", typeof(int));
            table.Columns.Add("NAME", typeof(string));
            table.Rows.Add(1, "一号车");
            // The flag is set after the rows are added, so the round trip must carry this
            // table-level setting as well as the data.
            table.KeyAllowZeroValue = true;

            var list = (List<string>)StoreBase.FromBytes(StoreBase.ToBytes(new List<string> { "a", "b" }, true));
            var dict = (Dictionary<string, int>)StoreBase.FromBytes(StoreBase.ToBytes(new Dictionary<string, int> { { "x", 7 } }, true));
            var error = (Exception)StoreBase.FromBytes(StoreBase.ToBytes(new TelleraException("失败"), true));
            var back = (TelleraDataTable)StoreBase.FromBytes(StoreBase.ToBytes(table, true));

            Assert.Equal(new[] { "a", "b" }, list);
            Assert.Equal(7, dict["x"]);
            Assert.IsAssignableFrom<TelleraException>(error);
            Assert.Equal("失败", error.Message);
            Assert.Equal("一号车", back.Rows[0]["NAME"]);
            Assert.True(back.KeyAllowZeroValue);
        }

        [Fact]
        public void NegativeSByteRoundTrips()
        {
            // A negative value checks that the sign survives, and the boxed result must still be
            // an sbyte for Assert.Equal to match.
            Assert.Equal((sbyte)-5, StoreBase.FromBytes(StoreBase.ToBytes((sbyte)-5, false)));
        }

        class Setting : StoreBase
        {
            public string Name { get; set; }

            public override void SaveToStream(Stream stream)
            {
                base.SaveToStream(stream);
                // Fields are read back in exactly this order, after the base class's own data, or
                // ReadString would pick up the wrong bytes.
                WriteValue(stream, Name);
            }

            public override void ReadFromStream(Stream stream)
            {
                base.ReadFromStream(stream);
                Name = ReadString(stream);
            }
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void SaveToStringReadsBack(bool compress)
        {
            string text = null;
            // The text comes back through the ref argument. ReadFromString is not told whether
            // compression was used, yet both cases read back, so the text itself carries that
            // choice.
            new Setting { Name = "服务器" }.SaveToString(ref text, compress);

            var back = new Setting();
            back.ReadFromString(text);

            Assert.Equal("服务器", back.Name);
        }
    }
}
