using System;
using Dorsavo.AppService.WorkTime;
using Xunit;

namespace Dorsavo.Tests.SysMng
{
    public class WorkCalendarTests
    {
        [Fact]
        public void DefaultWeekHoldsOneOwnListPerDayAtTheDayIndex()
        {
            DayOfWeekCollection days = DayOfWeekCollection.GetDefault();

            Assert.Equal(7, days.Count);
            for (DayOfWeek day = DayOfWeek.Sunday; day <= DayOfWeek.Saturday; day++)
            {
                Assert.Equal(day, days[(int)day].DayOfWeek);
                Assert.Empty(days[(int)day].WorkTimes);
            }

            days[(int)DayOfWeek.Monday].WorkTimes.Add(new WorkTimeObject { WeekDay = DayOfWeek.Monday });
            Assert.Single(days[(int)DayOfWeek.Monday].WorkTimes);
            Assert.Empty(days[(int)DayOfWeek.Tuesday].WorkTimes);
        }

        [Fact]
        public void WeekNamesStartOnSunday()
        {
            Assert.Equal("星期日", WorkTimeCollection.GetWeekName(DayOfWeek.Sunday));
            Assert.Equal("星期一", WorkTimeCollection.GetWeekName(DayOfWeek.Monday));
            Assert.Equal("星期六", DayOfWeekCollection.GetDefault()[(int)DayOfWeek.Saturday].WeekName);
        }
    }
}
