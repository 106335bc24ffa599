/*
 * One day and 2 hours fold into 26 hours. 3725 s (1 h 2 min 5 s) drops its seconds, 125 s keeps
 * two spaces before the seconds, and 59.9 s is cut to 59s instead of rounded.
 */
using System;
using Xunit;

namespace Game.Tests
{
    public class TimeSpanUtilTests
    {
        [Fact]
        public void DaysFoldIntoHoursAndSecondsDropOnceAnHourRemains()
        {
            TimeSpan span = new TimeSpan(1, 2, 3, 4);

            Assert.Equal("26:03:04", span.GetFormattedTime());
            Assert.Equal("01h 02m", 3725.AsTimeSpanFromSeconds().GetLetterFormattedTime());
            Assert.Equal("02m  05s", 125.AsTimeSpanFromSeconds().GetLetterFormattedTime());
            Assert.Equal("59s", 59.9f.AsTimeSpanFromSeconds().GetLetterFormattedTime());
        }
    }
}
