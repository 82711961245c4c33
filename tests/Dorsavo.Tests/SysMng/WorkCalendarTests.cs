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
    }
}
