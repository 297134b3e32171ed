/*
 * Posts one play-time value, in seconds, together with the app identifier and the target table.
 * SendTime starts the base Execute. BuildFormData checks the table, the identifier and the time,
 * and throws on any failed check before a form is built. ExecuteOperation sends that form
 * unchanged.
 */
using System;
using System.Globalization;
using TALLELIX.Api.PhpConnectionSystem;
using TALLELIX.DesignPattern.Singleton;
using UnityEngine;

namespace TALLELIX.UtilitySystem.AppInfoStats
{
    [DisallowMultipleComponent]
    public sealed class Mn_AppStatAddTime : Mn_PhpOperationBase
    {
        [Header("Time (seconds)")]
        [SerializeField, Min(0f)] private float timeSeconds = 0f;

        [Tooltip("If true, rounds time to 2 decimals before sending.")]
        [SerializeField] private bool roundTo2Decimals = true;

        /// <summary>
        /// Negative input is clamped to 0, which BuildFormData later rejects.
        /// </summary>
        public void SetTime(float seconds) => timeSeconds = Mathf.Max(0f, seconds);

        [ContextMenu("Send Time")]
        public void SendTime() => Execute();

        protected override WWWForm BuildFormData()
        {
            if (string.IsNullOrWhiteSpace(tableName))
                throw new Exception("[Mn_AppStatAddTime] tableName is empty.");

            string appId = Mn_AppInfo.Instance != null ? Mn_AppInfo.Instance.AppIdentifier : string.Empty;
            if (string.IsNullOrWhiteSpace(appId))
                throw new Exception("[Mn_AppStatAddTime] AppIdentifier is empty.");

            float t = timeSeconds;
            // Rounding runs before the positive check, so 0.004 becomes 0 and is rejected, while
            // 3.456 is sent as 3.46.
            if (roundTo2Decimals)
                t = (float)System.Math.Round(t, 2, System.MidpointRounding.AwayFromZero);

            if (t <= 0f)
                throw new Exception("[Mn_AppStatAddTime] timeSeconds must be > 0.");

            WWWForm form = new WWWForm();
            form.AddField("client_project", appId);
            form.AddField("table", tableName);
            // Invariant culture keeps the decimal point a period, so 3.46 never goes out as
            // "3,46".
            form.AddField("time", t.ToString(CultureInfo.InvariantCulture));
            return form;
        }

        protected override void ExecuteOperation(WWWForm formData)
        {
            SendRequest(formData);
        }
    }
}
