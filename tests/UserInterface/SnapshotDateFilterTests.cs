/*
 * Tests DateFilterRange, which holds whole days from the first tick of its start day to the last
 * tick of its end day. Times passed in are reduced to their days. SetDay, AddDay, SetStart and
 * SetEnd keep the start no later than the end. SetStart and SetEnd return whether the range
 * changed.
 */
using System;
using Selmetra.TORRAFEN.UserInterface.Model;
using Xunit;

namespace TORRAFEN.Tests
{
    /// <summary>The date range the snapshot list is filtered by (DateFilterRange, held by SnapshotCollectionModel).</summary>
    public class SnapshotDateFilterTests
    {
        private static readonly DateTime March4 = new DateTime(2019, 3, 4, 9, 5, 7);
        /// <summary>
        /// The last tick of March 4.
        /// </summary>
        private static readonly DateTime EndOfMarch4 = new DateTime(2019, 3, 5).AddTicks(-1);

        [Fact]
        public void ANewRangeEndsWithTodayAndCoversTheGivenNumberOfWholeDays()
        {
            var range = new DateFilterRange(7);
            // Seven days run from six days before today to the end of today. Zero days throws.
            Assert.Equal((DateTime.Today.AddDays(-6), DateTime.Today.AddDays(1).AddTicks(-1)), (range.Start, range.End));
            Assert.Throws<ArgumentOutOfRangeException>(() => new DateFilterRange(0));
        }

        [Fact]
        public void ADayIsContainedFromItsFirstToItsLastTickAndAddingADayOnlyWidens()
        {
            var range = new DateFilterRange();
            range.SetDay(March4);
            Assert.True(range.Contains(March4.Date) && range.Contains(EndOfMarch4));
            // One tick after the end of March 4 is outside.
            Assert.False(range.Contains(EndOfMarch4.AddTicks(1)));

            // March 2 at noon widens the start to March 2 00:00. March 3 is already inside and
            // changes nothing.
            range.AddDay(new DateTime(2019, 3, 2, 12, 0, 0));
            range.AddDay(new DateTime(2019, 3, 3));
            Assert.Equal((new DateTime(2019, 3, 2), EndOfMarch4), (range.Start, range.End));
        }

        [Fact]
        public void MovingOneEndPastTheOtherPullsTheOtherToTheSameDay()
        {
            var range = new DateFilterRange();
            range.SetDay(March4);

            // A start of March 8 lies after the end, so the end moves to the last tick of March 8.
            Assert.True(range.SetStart(new DateTime(2019, 3, 8, 10, 0, 0)));
            Assert.Equal((new DateTime(2019, 3, 8), new DateTime(2019, 3, 9).AddTicks(-1)), (range.Start, range.End));

            // An end of March 4 lies before the start, so the start moves back to March 4 00:00.
            Assert.True(range.SetEnd(March4));
            Assert.Equal((March4.Date, EndOfMarch4), (range.Start, range.End));
        }

        [Fact]
        public void SettingAnEndToTheDayItAlreadyHasReportsNoChange()
        {
            var range = new DateFilterRange();
            range.SetDay(March4);
            // Only the day counts, so a later time on the same day reports no change.
            Assert.False(range.SetStart(March4.AddHours(3)));
            // The end already holds March 4, so passing its midnight is no change either.
            Assert.False(range.SetEnd(March4.Date));
        }
    }
}
