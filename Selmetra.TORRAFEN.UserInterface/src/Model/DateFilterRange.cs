/*
 * Holds an inclusive date range whose Start is always midnight of some day and whose End comes
 * from GetLastMomentOfDay. Each setter keeps Start no later than End by moving the other bound
 * when one crosses it. SetEnd and SetStart report whether anything changed.
 */
using System;
using System.Threading.Tasks;
using Selmetra.TORRAFEN.Common;

namespace Selmetra.TORRAFEN.UserInterface.Model
{
    /// <summary>
    /// Task: Defines range of DateTime objects
    /// </summary>
    public class DateFilterRange
    {
        public DateTime Start { get; private set; }

        public DateTime End { get; private set; }

        public DateFilterRange(int days=1)
        {
            if (days <= 0)
            {
                throw new ArgumentOutOfRangeException();
            }

            End = DateTimeExt.GetLastMomentOfDay(DateTime.Now);
            // With days=7, Start is midnight six days before End's date, so the range covers seven
            // calendar days; days=1 covers End's day only.
            Start = End.Date.AddDays(-days + 1);
        }

        public bool Contains(DateTime date)
        {
            // Both bounds are inclusive.
            return date >= Start && date <= End;
        }

        public void SetDay(DateTime day)
        {
            Start = day.Date;
            End = day.GetLastMomentOfDay();
        }

        /// <summary>
        /// Only widens the range; a day already inside leaves both bounds unchanged.
        /// </summary>
        public void AddDay(DateTime day)
        {
            var start = day.Date;
            var end = day.GetLastMomentOfDay();

            if (start < Start)
            {
                Start = start;
            }

            if (end > End)
            {
                End = end;
            }
        }

        /// <summary>
        /// Returns false when End already matches; if the new End falls before Start, Start is
        /// pulled to End's date so the range stays ordered.
        /// </summary>
        public bool SetEnd(DateTime day)
        {
            DateTime newEnd = day.GetLastMomentOfDay();

            if (End == newEnd)
            {
                return false;
            }

            End = newEnd;

            if(Start > End)
            {
                Start = End.Date;
            }

            return true;
        }

        /// <summary>
        /// Returns false when the date is unchanged; a Start past End pushes End to the last moment
        /// of the Start day.
        /// </summary>
        public bool SetStart(DateTime day)
        {
            DateTime start = day.Date;

            if (Start == start)
            {
                return false;
            }

            Start = day.Date;

            if(Start > End)
            {
                End = Start.GetLastMomentOfDay();
            }

            return true;
        }
    }
}
