/*
 * Holds a calendar date and time in a serialized S_TimeAPIResponse and lets callers step any
 * single field up or down by one. Each public step method calls a private Adjust helper and then
 * raises onTimeChangeEvent once that change and all its carries are done. Carries run upward
 * through the helpers: seconds into minutes, minutes into hours, hours into days, days into months
 * and months into years. Each helper calls the next one only when its own field wraps. The day is
 * kept within the month's length using DateTime.DaysInMonth, so year and month must hold values
 * that it accepts.
 */
using System;
using UnityEngine;
using UnityEngine.Events;

namespace TALLELIX.UtilitySystems.TimeOnlineSystem
{
    public class Mn_Date : MonoBehaviour
    {
        /// <summary>
        /// Date and time fields that every Adjust helper reads and writes directly.
        /// </summary>
        [SerializeField] public S_TimeAPIResponse s_TimeAPIResponse;
        /// <summary>
        /// Raised after the step and any carries finish, so listeners see the final date; the
        /// null-conditional call skips it when unset.
        /// </summary>
        [SerializeField] private UnityEvent onTimeChangeEvent;

        public void IncreaseYear()
        {
            AdjustYear(1); onTimeChangeEvent?.Invoke();
        }

        public void DecreaseYear()
        {
            AdjustYear(-1); onTimeChangeEvent?.Invoke();
        }

        public void IncreaseMonth()
        {
            AdjustMonth(1); onTimeChangeEvent?.Invoke();
        }

        public void DecreaseMonth()
        {
            AdjustMonth(-1); onTimeChangeEvent?.Invoke();
        }

        public void IncreaseDay()
        {
            AdjustDay(1); onTimeChangeEvent?.Invoke();
        }

        public void DecreaseDay()
        {
            AdjustDay(-1); onTimeChangeEvent?.Invoke();
        }

        public void IncreaseHour()
        {
            AdjustHour(1); onTimeChangeEvent?.Invoke();
        }

        public void DecreaseHour()
        {
            AdjustHour(-1); onTimeChangeEvent?.Invoke();
        }

        public void IncreaseMinute()
        {
            AdjustMinute(1); onTimeChangeEvent?.Invoke();
        }

        public void DecreaseMinute()
        {
            AdjustMinute(-1); onTimeChangeEvent?.Invoke();
        }

        public void IncreaseSecond()
        {
            AdjustSecond(1); onTimeChangeEvent?.Invoke();
        }

        public void DecreaseSecond()
        {
            AdjustSecond(-1); onTimeChangeEvent?.Invoke();
        }

        private void AdjustYear(int delta)
        {
            // The day is clamped, so 29 February becomes 28 after a step to a non-leap year.
            s_TimeAPIResponse.year += delta;
            s_TimeAPIResponse.day = Math.Min(s_TimeAPIResponse.day, DateTime.DaysInMonth(s_TimeAPIResponse.year, s_TimeAPIResponse.month));
        }

        /// <summary>
        /// Month wraps within 1..12 and carries one year, so delta is assumed to be +1 or -1. The day is
        /// clamped to the new month's length.
        /// </summary>
        private void AdjustMonth(int delta)
        {
            int currentYear = s_TimeAPIResponse.year;
            // Delta is added before the range check so one branch pair handles both directions.
            // For example, month 12 plus 1 gives 13, which becomes month 1 of the next year.
            int currentMonth = s_TimeAPIResponse.month + delta;

            if (currentMonth > 12)
            {
                currentMonth = 1;
                currentYear++;
            }
            else if (currentMonth < 1)
            {
                currentMonth = 12;
                currentYear--;
            }

            s_TimeAPIResponse.year = currentYear;
            s_TimeAPIResponse.month = currentMonth;
            // For example, 31 March stepped back one month lands in February, so the day drops to
            // 28 or 29.
            s_TimeAPIResponse.day = Math.Min(s_TimeAPIResponse.day, DateTime.DaysInMonth(currentYear, currentMonth));
        }

        private void AdjustDay(int delta)
        {
            int currentYear = s_TimeAPIResponse.year;
            int currentMonth = s_TimeAPIResponse.month;
            // The length comes from the month as it stands before any carry, because the overflow
            // test compares against it.
            int daysInMonth = DateTime.DaysInMonth(currentYear, currentMonth);
            int newDay = s_TimeAPIResponse.day + delta;

            // For example, 31 January plus one day gives 32, which is more than 31, so the month
            // advances and the day becomes 1.
            if (newDay > daysInMonth)
            {
                newDay = 1;
                AdjustMonth(1);
                // AdjustMonth may also have changed the year, so both are read again; otherwise
                // the writes below would put back the old month and year.
                currentYear = s_TimeAPIResponse.year;
                currentMonth = s_TimeAPIResponse.month;
            }
            else if (newDay < 1)
            {
                AdjustMonth(-1);
                currentYear = s_TimeAPIResponse.year;
                currentMonth = s_TimeAPIResponse.month;
                // Stepping back from day 1 lands on the last day of the previous month, so 1 March
                // becomes 28 or 29 February. This overwrites the clamped day that AdjustMonth set.
                newDay = DateTime.DaysInMonth(currentYear, currentMonth);
            }

            s_TimeAPIResponse.year = currentYear;
            s_TimeAPIResponse.month = currentMonth;
            s_TimeAPIResponse.day = newDay;
        }

        private void AdjustHour(int delta)
        {
            int newHour = s_TimeAPIResponse.hour + delta;
            int dayAdjustment = 0;

            // Hour wraps within 0..23, so 23 plus 1 gives 0 and carries one day forward.
            if (newHour >= 24)
            {
                newHour -= 24;
                dayAdjustment = 1;
            }
            else if (newHour < 0)
            {
                newHour += 24;
                dayAdjustment = -1;
            }

            s_TimeAPIResponse.hour = newHour;
            if (dayAdjustment != 0)
            {
                // Only a wrap reaches AdjustDay, so hour steps inside a day leave the date fields
                // untouched.
                AdjustDay(dayAdjustment);
            }
        }

        private void AdjustMinute(int delta)
        {
            int newMinute = s_TimeAPIResponse.minute + delta;
            int hourAdjustment = 0;

            // Uses the same wrap pattern with 60: 59 plus 1 gives 0 and carries one hour, which
            // can cascade all the way up to the year.
            if (newMinute >= 60)
            {
                newMinute -= 60;
                hourAdjustment = 1;
            }
            else if (newMinute < 0)
            {
                newMinute += 60;
                hourAdjustment = -1;
            }

            s_TimeAPIResponse.minute = newMinute;
            if (hourAdjustment != 0)
            {
                AdjustHour(hourAdjustment);
            }
        }

        private void AdjustSecond(int delta)
        {
            int newSecond = s_TimeAPIResponse.seconds + delta;
            int minuteAdjustment = 0;

            // 0 minus 1 gives 59 and borrows a minute. At 00:00:00 on 1 January this ripples to
            // 23:59:59 on 31 December of the previous year.
            if (newSecond >= 60)
            {
                newSecond -= 60;
                minuteAdjustment = 1;
            }
            else if (newSecond < 0)
            {
                newSecond += 60;
                minuteAdjustment = -1;
            }

            s_TimeAPIResponse.seconds = newSecond;
            if (minuteAdjustment != 0)
            {
                AdjustMinute(minuteAdjustment);
            }
        }
    }
}
