/*
 * Checks that DynamicBuilder turns a DataRow into an object of a generated DynamicData subtype
 * whose properties read and write the row's columns, so a value set through a property lands in
 * the row.
 */
using System.Data;
using Dorsavo.DataEntity;
using Xunit;

namespace Dorsavo.Tests.Core
{
    public class DynamicBuilderTests
    {
        [Fact]
        public void BuildsAnEntityWhosePropertiesReadAndWriteTheRow()
        {
            var table = new TelleraDataTable("CAR");
            table.Columns.Add("CAR_NUM", typeof(string));
            table.Columns.Add("SEATS", typeof(int));
            table.Rows.Add("京A12345", 5);

            DynamicData car = DynamicBuilder.ToDynamicEntity<DynamicData>(table.Rows[0]);
            var seats = car.GetType().GetProperty("SEATS");
            seats.SetValue(car, 7);

            Assert.Equal("京A12345", car.GetType().GetProperty("CAR_NUM").GetValue(car));
            Assert.Equal(7, table.Rows[0]["SEATS"]);
            Assert.Equal(7, seats.GetValue(car));
            // Building again from a row of the same table gives the very same Type object, so the
            // generated type is reused rather than generated anew.
            Assert.Same(car.GetType(), DynamicBuilder.ToDynamicEntity<DynamicData>(table.Rows[0]).GetType());
        }
    }
}
