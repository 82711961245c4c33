/*
 * Checks StringUtils.NumberToChinese on whole, fractional and negative inputs. It also checks that
 * MathUtils.Round sends ties to the even neighbour on both sides of zero.
 */
using Dorsavo.Utils;
using Xunit;

namespace Dorsavo.Tests.Core
{
    public class AmountTests
    {
        [Theory]
        [InlineData("32", "三十二")]
        [InlineData("32.1", "三十二点一")]
        [InlineData("105", "一百零五")]
        [InlineData("5", "五")]
        [InlineData("-20005", "负二万零五")]
        public void NumberToChinese(string value, string expected)
        {
            Assert.Equal(expected, StringUtils.NumberToChinese(value));
        }

        [Theory]
        [InlineData(2.7, 0, 3.0)]
        [InlineData(-2.7, 0, -3.0)]
        [InlineData(2.5, 0, 2.0)]
        [InlineData(-3.5, 0, -4.0)]
        [InlineData(1.26, 1, 1.3)]
        public void RoundsHalfToEvenOnBothSides(double value, int digits, double expected)
        {
            // 2.5 goes to 2.0 and -3.5 to -4.0 because these are ties. 2.7 and 1.26 are not ties
            // and round to the nearest value. The comparison uses 10 decimal places.
            Assert.Equal(expected, MathUtils.Round(value, digits), 10);
        }
    }
}
