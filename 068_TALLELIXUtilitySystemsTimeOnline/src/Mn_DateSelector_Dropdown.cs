using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using TMPro;
using UnityEngine;

namespace TALLELIX.UtilitySystems.TimeOnlineSystem
{
    /// <summary>
    /// Keeps three dropdowns in sync. The day list always matches the selected year and month, and
    /// the selection is mirrored into zero-padded strings read by SelectedDate_YYYY_MM_DD.
    /// </summary>
    public class Mn_DateSelector_Dropdown : MonoBehaviour
    {
        [Header("Dropdowns (TextMeshPro)")]
        [SerializeField] private TMP_Dropdown yearDropdown;
        [SerializeField] private TMP_Dropdown monthDropdown;
        [SerializeField] private TMP_Dropdown dayDropdown;

        [Header("Year Range (Inspector Driven)")]
        [SerializeField] private int yearMin = 1900;
        [SerializeField] private int yearMax = 2100;

        [Header("Month Display")]
        [SerializeField] private MonthDisplayMode monthDisplay = MonthDisplayMode.Numbers_01_12;

        [SerializeField] private MonthNameSource monthNameSource = MonthNameSource.Culture;

[Tooltip("Used only if MonthNameSource = Culture. Example: it-IT, en-US. Leave empty to use current culture.")]
        [SerializeField] private string cultureCode = "it-IT";

        [Tooltip("Used only if MonthNameSource = CustomList. Must contain 12 entries (Jan..Dec).")]
        [SerializeField]
        private List<string> customMonthNames =
            new List<string>(12)
            {
                "Gennaio", "Febbraio", "Marzo", "Aprile", "Maggio", "Giugno",
                "Luglio", "Agosto", "Settembre", "Ottobre", "Novembre", "Dicembre"
            };

        [Header("Optional: Initial Selection (Inspector)")]
        [Tooltip("If true, the dropdowns will be initialized to this date (clamped in range).")]
        [SerializeField] private bool useInitialDate = false;
        [SerializeField] private int initialYear = 1900;
        [Range(1, 12)]
        [SerializeField] private int initialMonth = 1;
        [Range(1, 31)]
        [SerializeField] private int initialDay = 1;

        [Header("Selected Values (strings with padded zeroes)")]
        [SerializeField] private string selectedYear = "1900";
        [SerializeField] private string selectedMonth = "01";
        [SerializeField] private string selectedDay = "01";

        public string SelectedYear => selectedYear;
        public string SelectedMonth => selectedMonth;
        public string SelectedDay => selectedDay;

        /// <returns>"YYYY-MM-DD"</returns>
        public string SelectedDate_YYYY_MM_DD => selectedYear + "-" + selectedMonth + "-" + selectedDay;
        

        /// <summary>
        /// Set only after the dropdowns are wired and filled, so the OnEnable and Start calls
        /// initialize once.
        /// </summary>
        private bool _isInitialized;

        private void Awake() => SanityClampInspector();

        private void OnEnable()
        {
            // Initialization must run before the listeners are hooked, so filling the options does
            // not fire the handlers through onValueChanged.
            TryInitializeIfPossible();
            HookListeners(true);
        }

        private void OnDisable() => HookListeners(false);

        private void Start()
        {
            // If you prefer, you can do initialization in Awake, but Start is safer if other components bind to this later.
            TryInitializeIfPossible();
        }

        private void OnValidate()
        {
            // Keep inspector values consistent; avoid heavy error spam in edit-time.
            SanityClampInspector();

            // Optional: if already playing and dropdowns exist, refresh when inspector params change.
            if (Application.isPlaying) RebuildAllOptions(keepCurrentSelection: true);
        }

        private void SanityClampInspector()
        {
            // The bounds are swapped before clamping, so an inverted range from the Inspector
            // still gives min <= max.
            if (yearMin > yearMax)
            {
                (yearMin, yearMax) = (yearMax, yearMin);
            }

            // 1..9999 is the year range DateTime accepts, so DaysInMonth never throws for a
            // clamped year.
            yearMin = Mathf.Clamp(yearMin, 1, 9999);
            yearMax = Mathf.Clamp(yearMax, 1, 9999);

            // initialYear is clamped after the range is fixed, so it always lies inside the final
            // range.
            initialYear = Mathf.Clamp(initialYear, yearMin, yearMax);
            initialMonth = Mathf.Clamp(initialMonth, 1, 12);
            // The day is only bounded to 31 here. SetDate clamps it to the real month length
            // later.
            initialDay = Mathf.Clamp(initialDay, 1, 31);

            // Keep list length safe
            if (customMonthNames == null) customMonthNames = new List<string>(12);
            while (customMonthNames.Count < 12) customMonthNames.Add(string.Empty);
            // The list is forced to exactly 12 entries, one per month. Missing names become empty
            // strings, which PopulateMonths shows as numbers.
            if (customMonthNames.Count > 12) customMonthNames.RemoveRange(12, customMonthNames.Count - 12);
        }

        private void TryInitializeIfPossible()
        {
            if (_isInitialized) return;

            if (!AreDropdownsValid(out var error))
            {
                if (!string.IsNullOrEmpty(error)) Debug.LogWarning($"[Mn_DateSelector_Dropdown] {error}", this);
                return;
            }

            RebuildAllOptions(keepCurrentSelection: !useInitialDate);

            if (useInitialDate)
                SetDate(initialYear, initialMonth, initialDay);
            else
                ApplySelectionFromDropdowns();

            _isInitialized = true;
        }

        private bool AreDropdownsValid(out string error)
        {
            error = null;

            if (yearDropdown == null || monthDropdown == null || dayDropdown == null)
            {
                error = "One or more TMP_Dropdown references are missing (year/month/day).";
                return false;
            }

            return true;
        }

        private void HookListeners(bool hook)
        {
            // Avoid null refs if not valid
            if (!AreDropdownsValid(out _)) return;

            if (hook)
            {
                // Prevent duplicates
                yearDropdown.onValueChanged.RemoveListener(OnYearChanged);
                monthDropdown.onValueChanged.RemoveListener(OnMonthChanged);
                dayDropdown.onValueChanged.RemoveListener(OnDayChanged);

                yearDropdown.onValueChanged.AddListener(OnYearChanged);
                monthDropdown.onValueChanged.AddListener(OnMonthChanged);
                dayDropdown.onValueChanged.AddListener(OnDayChanged);
            }
            else
            {
                yearDropdown.onValueChanged.RemoveListener(OnYearChanged);
                monthDropdown.onValueChanged.RemoveListener(OnMonthChanged);
                dayDropdown.onValueChanged.RemoveListener(OnDayChanged);
            }
        }

        // -------------------------
        // Rebuild / Options
        // -------------------------

        [ContextMenu("Rebuild Options (Keep Selection)")]
        public void RebuildOptions_KeepSelection() => RebuildAllOptions(keepCurrentSelection: true);

        [ContextMenu("Rebuild Options (Reset Selection)")]
        public void RebuildOptions_ResetSelection() => RebuildAllOptions(keepCurrentSelection: false);

        private void RebuildAllOptions(bool keepCurrentSelection)
        {
            if (!AreDropdownsValid(out _)) return;

            // Capture current selection (if any) before rebuild
            int preservedYear = keepCurrentSelection ? GetSelectedYearIntSafe() : Mathf.Clamp(initialYear, yearMin, yearMax);
            int preservedMonth = keepCurrentSelection ? GetSelectedMonthIntSafe() : Mathf.Clamp(initialMonth, 1, 12);
            int preservedDay = keepCurrentSelection ? GetSelectedDayIntSafe() : Mathf.Clamp(initialDay, 1, 31);

            // Years and months must be filled before UpdateDays, because it reads both dropdowns
            // to size the day list.
            PopulateYears();
            PopulateMonths();
            UpdateDays();

            // Apply preserved selection
            SetDate(preservedYear, preservedMonth, preservedDay);
        }

        private void PopulateYears()
        {
            // Max(0, …) guards against a negative capacity. For example, 1900..2100 gives 201
            // entries.
            var yearOptions = new List<string>(Mathf.Max(0, yearMax - yearMin + 1));
            for (int y = yearMin; y <= yearMax; y++)
                yearOptions.Add(y.ToString(CultureInfo.InvariantCulture));

            yearDropdown.ClearOptions();
            yearDropdown.AddOptions(yearOptions);
            yearDropdown.RefreshShownValue();
        }

        private void PopulateMonths()
        {
            var monthOptions = new List<string>(12);

            if (monthDisplay == MonthDisplayMode.Numbers_01_12)
            {
                for (int m = 1; m <= 12; m++)
                    monthOptions.Add(m.ToString("D2", CultureInfo.InvariantCulture));
            }
            else
            {
                if (monthNameSource == MonthNameSource.CustomList)
                {
                    // Use user-provided list (index 0..11)
                    for (int i = 0; i < 12; i++)
                    {
                        string name = (customMonthNames != null && i < customMonthNames.Count)
                            ? customMonthNames[i]
                            : string.Empty;

                        // A blank custom name falls back to the two-digit number, so no month
                        // label is empty.
                        if (string.IsNullOrWhiteSpace(name))
                            name = (i + 1).ToString("D2", CultureInfo.InvariantCulture);

                        monthOptions.Add(name);
                    }
                }
                else
                {
                    var culture = GetCultureSafe();
                    var dtfi = culture.DateTimeFormat;

                    // GetMonthName(1..12)
                    for (int m = 1; m <= 12; m++)
                    {
                        string name = dtfi.GetMonthName(m); // e.g., "gennaio"
                        if (string.IsNullOrWhiteSpace(name))
                            name = m.ToString("D2", CultureInfo.InvariantCulture);

                        // Capitalize first letter (nice UI), culture-aware
                        name = char.ToUpper(name[0], culture) + name.Substring(1);
                        monthOptions.Add(name);
                    }
                }
            }

            monthDropdown.ClearOptions();
            monthDropdown.AddOptions(monthOptions);
            monthDropdown.RefreshShownValue();
        }

        private CultureInfo GetCultureSafe()
        {
            try
            {
                // An unknown culture code throws. The catch falls back to the current culture.
                if (!string.IsNullOrWhiteSpace(cultureCode))
                    return CultureInfo.GetCultureInfo(cultureCode);
            }
            catch
            {
                // ignore and fallback
            }

            // Unity default: current culture, ensure not null
            return CultureInfo.CurrentCulture ?? CultureInfo.InvariantCulture;
        }

        private void UpdateDays()
        {
            if (!AreDropdownsValid(out _)) return;

            int year = GetYearFromDropdownIndex(yearDropdown.value);
            // The month index maps to 1..12 because PopulateMonths always adds exactly 12 options.
            int month = Mathf.Clamp(monthDropdown.value + 1, 1, 12);

            int daysInMonth;
            try
            {
                daysInMonth = DateTime.DaysInMonth(year, month);
            }
            catch
            {
                daysInMonth = 31; // fallback (should not happen given clamps)
            }

            var dayOptions = new List<string>(daysInMonth);
            for (int d = 1; d <= daysInMonth; d++)
                dayOptions.Add(d.ToString("D2", CultureInfo.InvariantCulture));

            // The old day index is clamped to the new list. For example, day 31 (index 30) in
            // February 2024 becomes index 28, which is the 29th.
            int preservedDayDropdownIndex = Mathf.Clamp(dayDropdown.value, 0, Mathf.Max(0, dayOptions.Count - 1));

            dayDropdown.ClearOptions();
            dayDropdown.AddOptions(dayOptions);

            // Keep day index if possible
            dayDropdown.value = preservedDayDropdownIndex;
            dayDropdown.RefreshShownValue();

            // Recompute selected day (and thus selectedDay string)
            OnDayChanged(dayDropdown.value);
        }

        // -------------------------
        // Index <-> Year Mapping
        // -------------------------

        private int GetYearFromDropdownIndex(int index)
        {
            // Index 0 is yearMin. Indexes past the end clamp to yearMax.
            return Mathf.Clamp(yearMin + index, yearMin, yearMax);
        }

        private int GetDropdownIndexFromYear(int year)
        {
            year = Mathf.Clamp(year, yearMin, yearMax);
            // For example, with a range of 1900..2100, the year 2024 gives index 124.
            return Mathf.Clamp(year - yearMin, 0, Mathf.Max(0, yearMax - yearMin));
        }

        private void ApplySelectionFromDropdowns()
        {
            OnYearChanged(yearDropdown.value);
            OnMonthChanged(monthDropdown.value);
            OnDayChanged(dayDropdown.value);
        }

        // -------------------------
        // Listeners
        // -------------------------

        public void OnYearChanged(int dropdownIndex)
        {
            int year = GetYearFromDropdownIndex(dropdownIndex);
            selectedYear = year.ToString(CultureInfo.InvariantCulture);

            // Day count depends on year/month => update days
            UpdateDays();
        }

        public void OnMonthChanged(int dropdownIndex)
        {
            // Index 0 is January.
            int month = Mathf.Clamp(dropdownIndex + 1, 1, 12);
            selectedMonth = month.ToString("D2", CultureInfo.InvariantCulture);

            // Day count depends on year/month => update days
            UpdateDays();
        }

        public void OnDayChanged(int dropdownIndex)
        {
            // The day is bounded only to 1..31 here. UpdateDays limits the real range through the
            // option count.
            int day = Mathf.Clamp(dropdownIndex + 1, 1, 31);
            selectedDay = day.ToString("D2", CultureInfo.InvariantCulture);
        }

        // -------------------------
        // Public API
        // -------------------------

        /// <summary>
        /// Sets the year range and rebuilds dropdown options (keeping current date when possible).
        /// </summary>
        public void SetYearRange(int minYear, int maxYear, bool rebuildNow = true, bool keepCurrentSelection = true)
        {
            yearMin = minYear;
            yearMax = maxYear;
            // Reuses the Inspector clamp, so API input gets the same swap and 1..9999 bounds.
            SanityClampInspector();

            // Outside Play mode only the fields change. The options are rebuilt on the next
            // initialization.
            if (rebuildNow && Application.isPlaying)
                RebuildAllOptions(keepCurrentSelection);
        }

        /// <summary>
        /// Changes month display mode (numbers or names) and optionally rebuilds.
        /// </summary>
        public void SetMonthDisplay(MonthDisplayMode display, MonthNameSource source, string culture = null, bool rebuildNow = true, bool keepCurrentSelection = true)
        {
            monthDisplay = display;
            monthNameSource = source;
            // A null or blank culture keeps the current cultureCode.
            if (!string.IsNullOrWhiteSpace(culture)) cultureCode = culture;

            if (rebuildNow && Application.isPlaying)
                RebuildAllOptions(keepCurrentSelection);
        }

        /// <summary>
        /// Sets the dropdown values to the given date (clamped), updates internal strings.
        /// </summary>
        public void SetDate(int year, int month, int day)
        {
            if (!AreDropdownsValid(out _)) return;

            year = Mathf.Clamp(year, yearMin, yearMax);
            month = Mathf.Clamp(month, 1, 12);

            int daysInMonth;
            try
            {
                daysInMonth = DateTime.DaysInMonth(year, month);
            }
            catch
            {
                daysInMonth = 31;
            }
            // The day is clamped to the real month length. For example, 31 in April 2023 becomes
            // 30.
            day = Mathf.Clamp(day, 1, daysInMonth);

            int yearIdx = GetDropdownIndexFromYear(year);
            int monthIdx = month - 1;
            int dayIdx = day - 1;

            // Set year/month first
            yearDropdown.value = yearIdx;
            monthDropdown.value = monthIdx;

            // Rebuild days for this month/year (also updates dayOptions and listener state)
            UpdateDays();

            // Then set day (clamped within options)
            dayIdx = Mathf.Clamp(dayIdx, 0, Mathf.Max(0, dayDropdown.options.Count - 1));
            dayDropdown.value = dayIdx;

            // Update shown labels
            yearDropdown.RefreshShownValue();
            monthDropdown.RefreshShownValue();
            dayDropdown.RefreshShownValue();

            // Update internal strings
            selectedYear = year.ToString(CultureInfo.InvariantCulture);
            selectedMonth = month.ToString("D2", CultureInfo.InvariantCulture);
            selectedDay = day.ToString("D2", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Tries to parse selected date into Unity/System DateTime (does not validate future/past or business rules).
        /// </summary>
        public bool TryGetDate(out DateTime date)
        {
            date = default;

            // int.TryParse uses the current culture, but the stored strings are plain ASCII
            // digits.
            if (!int.TryParse(selectedYear, out int y)) return false;
            if (!int.TryParse(selectedMonth, out int m)) return false;
            if (!int.TryParse(selectedDay, out int d)) return false;

            try
            {
                // The DateTime constructor throws on an invalid date, which returns false.
                date = new DateTime(y, m, d);
                return true;
            }
            catch
            {
                return false;
            }
        }

        private int GetSelectedYearIntSafe()
        {
            // Each part falls back to the clamped initial value when its string does not parse.
            if (int.TryParse(selectedYear, out int y)) return Mathf.Clamp(y, yearMin, yearMax);
            return Mathf.Clamp(initialYear, yearMin, yearMax);
        }

        private int GetSelectedMonthIntSafe()
        {
            if (int.TryParse(selectedMonth, out int m)) return Mathf.Clamp(m, 1, 12);
            return Mathf.Clamp(initialMonth, 1, 12);
        }

        private int GetSelectedDayIntSafe()
        {
            if (int.TryParse(selectedDay, out int d)) return Mathf.Clamp(d, 1, 31);
            return Mathf.Clamp(initialDay, 1, 31);
        }

        public enum MonthDisplayMode { Numbers_01_12 = 0, Names = 1 }
        public enum MonthNameSource { Culture = 0, CustomList = 1 }
    }

    /// <summary>
    /// Retrieves current UTC time from timeapi.io
    /// </summary>
    public static class OnlineDataTimeUtils
    {
        /// <summary>
        /// Get current UTC time
        /// </summary>
        /// <param name="monoBehaviour"> Calling MonoBehaviour (required for running coroutine). </param>
        /// <param name="callback"> Callback function to handle the retrieved online time. OnlineDateTime contains the retrieved time, bool indicates if there was an error. </param>
        public static void GetOnlineTime(MonoBehaviour monoBehaviour, Action<S_OnlineDateTime, bool> callback) { monoBehaviour.StartCoroutine(GetOnlineTimeCoroutine(callback)); }

        /// <summary>
        /// Check if current UTC time has passed
        /// </summary>
        /// <param name="monoBehaviour"> Calling MonoBehaviour (required for running coroutine). </param>
        /// <param name="time"> Time to compare against current time. </param>
        /// <param name="callback">
        /// Callback function to handle the result. First bool indicates if the current time has passed since the provided time.
        /// Second bool indicates if there was an error retrieving the time.
        /// S_OnlineDateTime contains the difference between the provided time and the current time.
        /// </param>
        public static void HasPassedTime(MonoBehaviour monoBehaviour, S_OnlineDateTime time, Action<S_OnlineDateTime, bool> callback) 
        {
            GetOnlineTime(monoBehaviour, (onlineTime, hasError) =>
            {
                // The difference is taken even when hasError is true. The fetched time is then
                // zero, so the result is the negative of the given time.
                callback?.Invoke(onlineTime.Difference(time), hasError);
            });
        }

        static IEnumerator GetOnlineTimeCoroutine(Action<S_OnlineDateTime, bool> callback)
        {
            string utcOffsetString;

            // This is a local function, so it reads utcOffsetString when it is called. It is
            // called after the suffix is set.
            string AppendUTCOffset() => "https://timeapi.io/api/time/current/zone?timeZone=Etc%2FGMT" + utcOffsetString;

            // Etc/GMT zone names in the tz database use the inverted sign, so a local offset of +2
            // hours becomes "Etc/GMT-2", which is a zone two hours ahead of UTC, and -5 becomes
            // "Etc/GMT+5" ("+" escaped as %2B in the query).
            TimeSpan localOffset = TimeZoneInfo.Local.GetUtcOffset(DateTime.UtcNow);
            utcOffsetString = string.Empty;

            // Only whole hours add a suffix. A zero offset leaves the bare "Etc/GMT" zone, and the
            // minutes of a half-hour offset are dropped.
            if(localOffset.Hours > 0)
                utcOffsetString = string.Format("-{0}", localOffset.Hours);
            else if(localOffset.Hours < 0)
                utcOffsetString = string.Format("%2B{0}", -localOffset.Hours);

            S_OnlineDateTime onlineDateTime;

            using (UnityEngine.Networking.UnityWebRequest request = UnityEngine.Networking.UnityWebRequest.Get(AppendUTCOffset()))
            {
                yield return request.SendWebRequest();

                if (request.result != UnityEngine.Networking.UnityWebRequest.Result.Success)
                {
                    Debug.LogError("Error: " + request.error);
                    // On failure the callback still runs once, with a zero time and the error flag
                    // set, so callers always get exactly one reply.
                    callback?.Invoke(new S_OnlineDateTime(0), true);
                    yield break;
                }
                else
                {
                    string json = request.downloadHandler.text;

                    S_TimeAPIResponse timeData = UnityEngine.JsonUtility.FromJson<S_TimeAPIResponse>(json);
                    // Only the year through seconds fields of the response go into the Unix time.
                    // Milliseconds are ignored.
                    onlineDateTime = new S_OnlineDateTime(timeData.GetUnixTime());
                }
            }

            callback?.Invoke(onlineDateTime, false);
        }
    }

    /// <summary>
    /// Represents a date and time retrieved from an online source.
    /// </summary>
    [Serializable]
    public struct S_OnlineDateTime
    {
        int _unixTime;

        public S_OnlineDateTime(int unixTime) => _unixTime = unixTime;  

        /// <summary>
        /// Calculates the difference between this OnlineDateTime and another.
        /// </summary>
        /// <param name="other"> The other OnlineDateTime to compare against. </param>
        /// <returns> A new OnlineDateTime representing the difference. </returns>
        public S_OnlineDateTime Difference(S_OnlineDateTime other)
        {
            // Subtraction of plain ints. It is positive when this time is later than other. For
            // example, 1000 - 400 gives 600, which is 10 minutes.
            return new S_OnlineDateTime
            {
                _unixTime = _unixTime - other._unixTime
            };
        }

        /// <summary>
        /// Retrieves time elapsed since most recent update in seconds.
        /// </summary>
        /// <returns> Time elapsed in seconds. </returns>
        public int GetSeconds() => _unixTime;

        /// <summary>
        /// Retrieves time elapsed since most recent update in minutes.
        /// </summary>
        /// <returns> Time elapsed in minutes. </returns>
        public int GetMinutes() => _unixTime / 60;

        /// <summary>
        /// Retrieves time elapsed since most recent update in hours.
        /// </summary>
        /// <returns> Time elapsed in hours. </returns>
        public int GetHours() => _unixTime / 3600;

        /// <summary>
        /// Retrieves time elapsed since most recent update in days.
        /// </summary>
        /// <returns> Time elapsed in days. </returns>
        public int GetDays() => _unixTime / 86400;

        /// <summary>
        /// Retrieves time elapsed since most recent update in weeks.
        /// </summary>
        /// <returns> Time elapsed in weeks. </returns>
        public int GetWeeks() => _unixTime / 604800;

        /// <summary>
        /// Retrieves time elapsed since most recent update in months.
        /// </summary>
        /// <returns> Time elapsed in months. </returns>
        public int GetMonths() => _unixTime / 2628000;

        /// <summary>
        /// Retrieves time elapsed since most recent update in years.
        /// </summary>
        /// <returns> Time elapsed in years. </returns>
        public int GetYears() => _unixTime / 31536000;

        /// <summary>
        /// Prints the raw seconds value, not a formatted date.
        /// </summary>
        public override string ToString() => _unixTime.ToString();

        /// <summary>
        /// Converts a DateTime to an OnlineDateTime.
        /// </summary>
        /// <param name="dateTime"> The DateTime to convert. </param>
        /// <returns> An OnlineDateTime representing the same date and time as the input DateTime. </returns>
        public static implicit operator S_OnlineDateTime(DateTime dateTime)
        {
            // The epoch has Unspecified kind. Subtraction ignores Kind, so the input's own Kind
            // (local or UTC) is not taken into account.
            DateTime UnixStartTime = new DateTime(1970, 1, 1);
            return new S_OnlineDateTime((int)(dateTime - UnixStartTime).TotalSeconds);
        }

        /// <summary>
        /// Converts an OnlineDateTime to a DateTime.
        /// </summary>
        /// <param name="onlineDateTime"> The OnlineDateTime to convert. </param>
        /// <returns> A DateTime representing the same date and time as the input OnlineDateTime. </returns>
        public static implicit operator DateTime(S_OnlineDateTime onlineDateTime)
        {
            DateTime UnixStartTime = new DateTime(1970, 1, 1);
            // The result has Unspecified kind.
            return UnixStartTime.AddSeconds(onlineDateTime._unixTime);
        }
    }

    /// <summary>
    /// Response structure from timeapi.io endpoint
    /// https://timeapi.io/api/time/current/zone?timeZone=Europe%2frome
    /// </summary>
    [Serializable]
    public struct S_TimeAPIResponse
    {
        /// <summary>
        /// Builds a response from the local clock in UTC, with the same shape as the web reply. The
        /// time-zone name still comes from the local zone.
        /// </summary>
        public static S_TimeAPIResponse Now
        {
            get
            {
                DateTime dateTime = DateTime.UtcNow;
                return new S_TimeAPIResponse
                {
                    year = dateTime.Year,
                    month = dateTime.Month,
                    day = dateTime.Day,
                    hour = dateTime.Hour,
                    minute = dateTime.Minute,
                    seconds = dateTime.Second,
                    milliSeconds = dateTime.Millisecond,
                    dateTime = dateTime.ToString("yyyy-MM-ddTHH:mm:ssZ"),
                    date = dateTime.ToString("yyyy-MM-dd"),
                    time = dateTime.ToString("HH:mm:ss"),
                    timeZone = TimeZoneInfo.Local.StandardName,
                    dayOfWeek = dateTime.DayOfWeek.ToString(),
                    dstActive = TimeZoneInfo.Local.IsDaylightSavingTime(dateTime)
                };
            }
        }

        public int year;
        public int month;
        public int day;
        public int hour;
        public int minute;
        public int seconds;
        public int milliSeconds;
        public string dateTime;
        public string date;
        public string time;
        public string timeZone;
        public string dayOfWeek;
        public bool dstActive;

        /// <summary>
        /// Get time in unix format (in seconds).
        /// </summary>
        public int GetUnixTime() 
        {
            // The epoch has Unspecified kind. Subtracting DateTime values ignores Kind, so the
            // result is plain seconds since 1970-01-01 00:00.
            DateTime unixStartTime = new DateTime(1970, 1, 1);
            DateTime responseTime = new DateTime(
                year, month, day,
                hour, minute, seconds, 
                DateTimeKind.Utc);

            // The int cast holds seconds only up to early 2038. Later dates overflow the 32-bit
            // range.
            return (int)(responseTime - unixStartTime).TotalSeconds;
        }

        /// <summary>
        /// Get difference in seconds between this response time and current time.
        /// </summary>
        public int GetSecondsUntilNow()
        {
            // The fields are read as UTC, as GetUnixTime reads them.
            DateTime responseTime = new DateTime(year, month, day, hour, minute, seconds, DateTimeKind.Utc);
            double totalSeconds = (responseTime - DateTime.UtcNow).TotalSeconds;

            // Ceiling rounds toward positive infinity. For example, 2.1 s left gives 3 and -2.9 s
            // gives -2.
            return (int)Math.Ceiling(totalSeconds);
        }

        /// <summary>
        /// Check if this time has passed.
        /// </summary>
        public bool IsPast()
        {
            DateTime responseTime = new DateTime(year, month, day, hour, minute, seconds, DateTimeKind.Utc);
            // A time equal to now counts as past.
            return responseTime <= DateTime.UtcNow;
        }

        /// <summary>
        /// Check if this time is before another time.
        /// </summary>
        public bool IsBefore(S_TimeAPIResponse other)
        {
            DateTime responseTime = new DateTime(year, month, day, hour, minute, seconds, DateTimeKind.Utc);
            DateTime otherTime = new DateTime(
                other.year, other.month, other.day, other.hour, other.minute, other.seconds, DateTimeKind.Utc);

            return responseTime < otherTime;
        }

        /// <summary>
        /// Check if this time is after another time.
        /// </summary>
        public bool IsAfter(S_TimeAPIResponse other)
        {
            DateTime responseTime = new DateTime(year, month, day, hour, minute, seconds, DateTimeKind.Utc);
            DateTime otherTime = new DateTime(
                other.year, other.month, other.day, other.hour, other.minute, other.seconds, DateTimeKind.Utc);

            return responseTime > otherTime;
        }

        public static S_TimeAPIResponse FromUnixMilliseconds(long unixMsUtc)
        {
            DateTime dt = DateTimeOffset.FromUnixTimeMilliseconds(unixMsUtc).UtcDateTime;

            return new S_TimeAPIResponse
            {
                year = dt.Year,
                month = dt.Month,
                day = dt.Day,
                hour = dt.Hour,
                minute = dt.Minute,
                seconds = dt.Second,
                milliSeconds = dt.Millisecond,
                dateTime = dt.ToString("yyyy-MM-ddTHH:mm:ss.fffZ"),
                date = dt.ToString("yyyy-MM-dd"),
                time = dt.ToString("HH:mm:ss"),
                timeZone = "UTC",
                dayOfWeek = dt.DayOfWeek.ToString(),
                dstActive = false
            };
        }

        public long GetUnixTimeMilliseconds()
        {
            var dt = new DateTime(year, month, day, hour, minute, seconds, DateTimeKind.Utc).AddMilliseconds(milliSeconds);
            // The epoch here is explicitly UTC, and milliseconds are kept, unlike GetUnixTime.
            return (long)(dt - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalMilliseconds;
        }
    }
}
