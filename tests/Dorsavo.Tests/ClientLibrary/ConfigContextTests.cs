/*
 * Checks that a TagConvertContext and a ConfigVariableCollection come back whole after being
 * written to a MemoryStream and read into a fresh object. It also checks how the variable
 * collection reports changes and falls back to a default. Each round trip writes, sets the
 * position back to 0, then reads. Writing leaves the stream at its end, so without the rewind
 * ReadFromStream would start past the data.
 */
using System.Collections.Generic;
using System.IO;
using Dorsavo.Collections;
using Dorsavo.DynamicConfigs;
using Xunit;

namespace Dorsavo.Tests.ClientLibrary
{
    public class ConfigContextTests
    {
        [Fact]
        public void TagConvertContextComesBackFromItsStreamWithNamedVariables()
        {
            var context = new TagConvertContext("ContractTags", "Default") { Document = "合同 {NAME}" };
            context.Variables["NAME"] = "张三";
            context.Variables["AMOUNT"] = 1200.5m;
            context.DataObjects["ROWS"] = 3;

            var copy = new TagConvertContext();
            using (var ms = new MemoryStream())
            {
                context.SaveToStream(ms);
                ms.Position = 0;
                copy.ReadFromStream(ms);
            }

            Assert.Equal("ContractTags", copy.TypeKey);
            Assert.Equal("Default", copy.ConfigName);
            Assert.Equal("合同 {NAME}", copy.Document);
            // The string, decimal and int values must come back as their own types. Here the
            // expected value is compared as an object, so a double 1200.5 would not equal 1200.5m.
            Assert.Equal("张三", copy.Variables["NAME"]);
            Assert.Equal(1200.5m, copy.Variables["AMOUNT"]);
            Assert.Equal(3, copy.DataObjects["ROWS"]);
        }

        [Fact]
        public void ChangingAVariableRaisesItemChangedWhileANewNameIsAdded()
        {
            var variables = new ConfigVariableCollection();
            variables["A"] = 1;
            var changes = new List<NamedCollectionChangeEventArgs>();
            // The handler is attached after the first assignment, so adding "A" is not recorded
            // and changes[0] is the later change.
            variables.CollectionChanged += (s, e) => changes.Add(e);

            variables["A"] = 2;
            variables["B"] = 3;

            Assert.Equal(NamedCollectionChangeType.ItemChanged, changes[0].ChangeType);
            // Assigning an existing name replaces in place, reporting ItemChanged at the index of
            // "A" (0, the only item then). The new name "B" reports Add.
            Assert.Equal(0, changes[0].NewIndex);
            Assert.Equal(NamedCollectionChangeType.Add, changes[1].ChangeType);
            Assert.Equal(2, variables["A"]);
            Assert.Equal(3, variables["B"]);
        }

        [Fact]
        public void VariableWithoutAValueReadsItsDefaultAndKeepsItUnsetWhenStored()
        {
            var variables = new ConfigVariableCollection();
            // The variable gets only a DefaultValue and no value of its own.
            variables.Add(new ConfigVariable("RATE") { DefaultValue = 0.5 });

            var copy = new ConfigVariableCollection();
            using (var ms = new MemoryStream())
            {
                variables.SaveToStream(ms);
                ms.Position = 0;
                copy.ReadFromStream(ms);
            }

            // An unset variable reads as its default after the round trip. Setting 0.8 and then
            // null clears the value again, so the read gives 0.5, not 0.8.
            Assert.Equal(0.5, copy["RATE"]);
            copy["RATE"] = 0.8;
            copy["RATE"] = null;
            Assert.Equal(0.5, copy["RATE"]);
        }
    }
}
