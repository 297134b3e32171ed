/*
 * Covers the date dropdowns, the online-time helpers against the stub server and the date stepper,
 * with the local zone forced through TZ. The constructor sets a fixed zone three hours ahead of
 * UTC and maps timeapi.io to the server before each test. Dispose restores both, so later tests
 * see the machine's own zone. TimeZoneInfo.ClearCachedData follows every TZ change so that the
 * local zone is read again. Ask wraps the callback-style helpers and runs engine frames until a
 * reply comes.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using TALLELIX.UtilitySystems.TimeOnlineSystem;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using Xunit;

namespace TALLELIX.Tests
{
    /// <summary>
    /// The collection shares one ServerFixture, which xUnit passes to the constructor.
    /// </summary>
    [Collection("server")]
    public class P068_TimeOnlineTests : EngineTest
    {
        const int ZoneHours = 3;
        /// <summary>
        /// Captured at field initialisation, before the constructor overwrites TZ, so Dispose can
        /// put it back.
        /// </summary>
        readonly string _tz = Environment.GetEnvironmentVariable("TZ");
        TMP_Dropdown _years, _months, _days;

        /// <summary>The machine runs three hours ahead of UTC, and timeapi.io reaches the stub server.</summary>
        public P068_TimeOnlineTests(ServerFixture server)
        {
            // Etc zone names invert the sign, so Etc/GMT-3 is three hours ahead of UTC.
            Environment.SetEnvironmentVariable("TZ", "Etc/GMT-" + ZoneHours);
            TimeZoneInfo.ClearCachedData();
            Environment.SetEnvironmentVariable("UNITY_URL_MAP", "https://timeapi.io=" + server.Url);
        }

        public override void Dispose()
        {
            Environment.SetEnvironmentVariable("UNITY_URL_MAP", null);
            Environment.SetEnvironmentVariable("TZ", _tz);
            TimeZoneInfo.ClearCachedData();
            base.Dispose();
        }

        Mn_DateSelector_Dropdown Selector(params (string field, object value)[] fields)
        {
            var selector = Host.Add<Mn_DateSelector_Dropdown>();
            (_years, _months, _days) = (Host.Add<TMP_Dropdown>(), Host.Add<TMP_Dropdown>(), Host.Add<TMP_Dropdown>());
            // 2000 to 2030 gives 31 year options, index 0 being 2000.
            selector.Set("yearDropdown", _years).Set("monthDropdown", _months).Set("dayDropdown", _days).Set("yearMin", 2000).Set("yearMax", 2030);
            foreach (var (field, value) in fields) selector.Set(field, value);
            selector.gameObject.SetActive(true);
            return selector;
        }

        [Fact]
        public void DateDropdowns_OfferTheRange_AndTheDaysOfALeapFebruary()
        {
            var selector = Selector(("useInitialDate", true), ("initialYear", 2024), ("initialMonth", 1), ("initialDay", 31));
            Assert.Equal(Enumerable.Range(2000, 31).Select(y => y.ToString()), _years.options.Select(o => o.text));
            Assert.Equal(new[] { "01", "12" }, new[] { _months.options[0].text, _months.options[11].text });
            Assert.Equal(("2024-01-31", 31), (selector.SelectedDate_YYYY_MM_DD, _days.options.Count));

            // Setting a dropdown's value fires its change event; February 2024 has 29 days, so day
            // 31 is cut to 29.
            _months.value = 1;
            Assert.Equal(("2024-02-29", 29), (selector.SelectedDate_YYYY_MM_DD, _days.options.Count));
            // Index 23 is 2000 + 23 = 2023, not a leap year, so day 29 is cut to 28.
            _years.value = 23;
            Assert.Equal(("2023-02-28", 28), (selector.SelectedDate_YYYY_MM_DD, _days.options.Count));
            Assert.True(selector.TryGetDate(out DateTime date));
            Assert.Equal(new DateTime(2023, 2, 28), date);
        }

        [Fact]
        public void DateDropdowns_WithoutInitialDate_ShowTheStoredSelection()
        {
            var selector = Selector(("selectedYear", "2010"), ("selectedMonth", "06"), ("selectedDay", "15"));
            Assert.Equal("2010-06-15", selector.SelectedDate_YYYY_MM_DD);
            // Dropdown indices are zero-based offsets: 2010 - 2000 = 10, month 06 is 5 and day 15
            // is 14.
            Assert.Equal((10, 5, 14), (_years.value, _months.value, _days.value));
        }

        (S_OnlineDateTime value, bool error) Ask(Action<MonoBehaviour, Action<S_OnlineDateTime, bool>> call)
        {
            // A Mn_Date serves as the MonoBehaviour passed to the helper as its caller.
            var caller = Host.Add<Mn_Date>();
            caller.gameObject.SetActive(true);
            (S_OnlineDateTime, bool)? reply = null;
            call(caller, (value, error) => reply = (value, error));
            // Up to 3000 frames for the server round trip; the reply is unwrapped only after it
            // has arrived.
            Assert.True(EngineLoop.RunUntil(() => reply.HasValue, 3000));
            return reply.Value;
        }

        [Fact]
        public void OnlineTime_IsTheServersClockInTheLocalZone()
        {
            // Local wall-clock seconds are UTC seconds plus three hours, e.g. 12:00 UTC counts as
            // 15:00, and the online time's seconds must fall between the two readings.
            long before = DateTimeOffset.UtcNow.ToUnixTimeSeconds() + ZoneHours * 3600;
            var (online, error) = Ask(OnlineDataTimeUtils.GetOnlineTime);
            long after = DateTimeOffset.UtcNow.ToUnixTimeSeconds() + ZoneHours * 3600;
            Assert.False(error);
            Assert.InRange(online.GetSeconds(), before, after);

            // A response holds UTC fields: one an hour from now is not past, on this clock three hours ahead.
            var inAnHour = S_TimeAPIResponse.FromUnixMilliseconds(DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() + 3600_000);
            // Read as local time, UTC plus one hour would sit two hours behind this UTC+3 clock
            // and count as past.
            Assert.False(inAnHour.IsPast());
            // About 3600 seconds, with a few seconds of slack for the time the lines take.
            Assert.InRange(inAnHour.GetSecondsUntilNow(), 3595, 3601);

            // West of UTC too: five hours behind.
            Environment.SetEnvironmentVariable("TZ", "Etc/GMT+5");
            TimeZoneInfo.ClearCachedData();
            before = DateTimeOffset.UtcNow.ToUnixTimeSeconds() - 5 * 3600;
            (online, error) = Ask(OnlineDataTimeUtils.GetOnlineTime);
            Assert.False(error);
            Assert.InRange(online.GetSeconds(), before, DateTimeOffset.UtcNow.ToUnixTimeSeconds() - 5 * 3600);
        }

        [Fact]
        public void ElapsedTime_IsTheOnlineTimeLessTheGivenOne()
        {
            // Converted implicitly from a local DateTime 90 minutes ago.
            S_OnlineDateTime start = DateTime.Now.AddMinutes(-90);
            var (elapsed, error) = Ask((caller, callback) => OnlineDataTimeUtils.HasPassedTime(caller, start, callback));
            Assert.False(error);
            // 90 minutes is 5400 seconds; the range allows one second early and five late for the
            // round trip.
            Assert.InRange(elapsed.GetSeconds(), 90 * 60 - 1, 90 * 60 + 5);
            // 5400 seconds is 1 whole hour and 0 days.
            Assert.Equal((1, 0), (elapsed.GetHours(), elapsed.GetDays()));
        }

        [Fact]
        public void TestComponent_LogsTheOnlineTimePassedOverItsWait()
        {
            using var log = new LogCapture();
            Host.Add<Mn_TimeOnlineSystemTest>().gameObject.SetActive(true);
            // Fails unless the component logs its result within 3000 frames.
            Assert.True(EngineLoop.RunUntil(() => log.Text.Contains("Time passed: "), 3000));
            // The logged online difference stays within 0 to 2 seconds although Time.time has
            // reached 5, so engine frames advance game time faster than the wall clock here.
            Assert.InRange(int.Parse(Regex.Match(log.Text, @"Time passed: (-?\d+)").Groups[1].Value), 0, 2);
            Assert.True(Time.time >= 5f);
        }

        [Fact]
        public void DateStepper_CarriesAcrossMonthAndYearEnds_AndKeepsTheDayInTheMonth()
        {
            var stepper = Host.Add<Mn_Date>();
            var changed = new UnityEvent();
            int changes = 0;
            changed.AddListener(() => changes++);
            // The change event is set before activation; each of the seven steps below raises it
            // once, giving the count of 7.
            stepper.Set("onTimeChangeEvent", changed).gameObject.SetActive(true);
            stepper.s_TimeAPIResponse = new S_TimeAPIResponse { year = 2023, month = 12, day = 31, hour = 23, minute = 59, seconds = 59 };
            DateTime Now() { var r = stepper.s_TimeAPIResponse; return new DateTime(r.year, r.month, r.day, r.hour, r.minute, r.seconds); }

            // One second past 2023-12-31 23:59:59 carries through every field to 2024-01-01
            // 00:00:00.
            stepper.IncreaseSecond();
            Assert.Equal(new DateTime(2024, 1, 1), Now());
            // A minute back borrows across the year again, to 2023-12-31 23:59:00.
            stepper.DecreaseMinute();
            Assert.Equal(new DateTime(2023, 12, 31, 23, 59, 0), Now());
            stepper.IncreaseMonth();
            Assert.Equal(new DateTime(2024, 1, 31, 23, 59, 0), Now());
            // January 31 plus a month is cut to February 29, as 2024 is a leap year.
            stepper.IncreaseMonth();
            Assert.Equal(new DateTime(2024, 2, 29, 23, 59, 0), Now());
            // A year on is 2025, whose February has 28 days, so day 29 becomes 28.
            stepper.IncreaseYear();
            Assert.Equal(new DateTime(2025, 2, 28, 23, 59, 0), Now());
            stepper.DecreaseDay();
            stepper.DecreaseHour();
            Assert.Equal(new DateTime(2025, 2, 27, 22, 59, 0), Now());
            Assert.Equal(7, changes);
        }
    }
}
