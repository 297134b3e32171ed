/*
 * Creates a batch of redeemable tickets on the PHP endpoint, each with a freshly generated code
 * and the configured reward key. SendBatch starts Co_SendBatch, which validates the configuration
 * once per batch. For each ticket it then generates a code, calls Execute and polls _lastResult
 * until OnSuccessResponse, OnFailureResponse or the no-connection listener sets it. A duplicate
 * code is retried with a new code up to a limit. Any other non-ok result, a timeout, cancellation
 * or disabling ends the batch through OnBatchFailed, and finishing every ticket raises
 * OnBatchCompleted. _batchInProgress keeps a second batch from starting while one runs.
 */
using System;
using System.Collections;
using TALLELIX.Api.PhpConnectionSystem;
using TALLELIX.UtilitySystem.AppInfoStats;
using TALLELIX.UtilitySystem.CodeGenerator;
using UnityEngine;
using UnityEngine.Events;

namespace TALLELIX.Api.Tickets
{
    public class Mn_TicketTokenSender : Mn_PhpOperationBase
    {
        /* FIELDS: Inspector - Dependencies */

        [Header("Dependencies")]
        [SerializeField]
        private Mn_Code codeGenerator;

        /// <summary>
        /// When true, each created ticket also fires onSendEmail right after OnTicketCreated.
        /// </summary>
        [SerializeField]
        private bool sendEmail = false;
        

        /* FIELDS: Inspector - Ticket Data */

        [Header("Ticket Data")]
        [Tooltip("Entitlement key (e.g. 'VIP_PASS', 'SKIN_DRAGON', 'COINS_100').")]
        [SerializeField]
        private string rewardKey = "DEFAULT_REWARD";

        [Header("Security (Recommended)")]
        [SerializeField]
        private bool sendApiKey = true;
        [SerializeField]
        private string apiKey = "CHANGE_ME_STRONG";

        /// <summary>
        /// Chooses between the UTC clock and the local clock for the generated_at field.
        /// </summary>
        [Header("Options")]
        [SerializeField]
        private bool useUtcGeneratedAt = true;

        /* FIELDS: Inspector - Events */

        [Header("Ticket Events")]
        [SerializeField]
        public UnityEvent<string> OnTicketCreated;
        [SerializeField]
        public UnityEvent onSendEmail;
        
        [SerializeField]
        public UnityEvent<string> OnTicketDuplicate;

        [SerializeField]
        public UnityEvent<string> OnTicketRejected;

        /// <summary>
        /// Tickets per batch. SendBatch and the increase and decrease methods keep it at 1 or more.
        /// </summary>
        [Header("Batch")]
        [SerializeField]
        private int times = 1;

        [Header("Batch Events")]
        [SerializeField]
        public UnityEvent<int> OnBatchCompleted;     // returns how many tickets created (ok)
        [SerializeField]
        public UnityEvent<string> OnBatchFailed;     // returns reason

        /// <summary>
        /// Duplicate replies allowed per ticket before the batch fails. With 20, the 21st duplicate
        /// for the same ticket ends the batch; with 0, the first duplicate does.
        /// </summary>
        [Min(0)]
        [SerializeField]
        private int maxDuplicateRetriesPerTicket = 20;

        /// <summary>
        /// Unscaled seconds to wait for a result from each request, so setting timeScale to 0 does
        /// not stop this clock.
        /// </summary>
        [Min(1)]
        [SerializeField]
        private float perTicketTimeoutSeconds = 15f;

        /* FIELDS: Private */

        // Operation watcher state
        private Coroutine _batchRoutine;
        /// <summary>
        /// Set when the coroutine starts and cleared on every exit: completion, EndBatchFailed and
        /// CancelBatch.
        /// </summary>
        private bool _batchInProgress = false;

        /// <summary>
        /// Code for the current request. TryGenerateFreshCode replaces it before each attempt, and
        /// BuildFormData reads it.
        /// </summary>
        private string _lastGeneratedCode;
        private string _lastRawJson;

        /// <summary>
        /// Links the callbacks to the coroutine. It is reset to None before each Execute and set by
        /// a response or no-connection handler, and the coroutine keeps waiting while it stays
        /// None.
        /// </summary>
        private E_RequestResult _lastResult = E_RequestResult.None;
        private string _lastResultMessage = "";

        /* ENUMS: Result */

        private enum E_RequestResult
        {
            None = 0,
            Ok = 1,
            Duplicate = 2,
            Rejected = 3,
            Failed = 4,
            NoConnection = 5
        }

        /* METHODS: Public */

        public void IncreaseTimes() => times = Mathf.Max(1, times + 1);

        /// <summary>
        /// Floors at 1, so calling this when the value is 1 leaves it at 1.
        /// </summary>
        public void DecreaseTimes() => times = Mathf.Max(1, times - 1);

        /// <summary>
        /// Sends a whole batch of the current size, not a single code.
        /// </summary>
        public void SendNewCode() => SendBatch();

        public void SendBatch()
        {
            // A second request during a batch is reported on OnTicketRejected rather than
            // OnBatchFailed, so the running batch is not marked as failed.
            if (_batchInProgress)
            {
                if (debugMode)
                    Debug.LogWarning("[Mn_TicketTokenSender] Batch already in progress.", this);
                OnTicketRejected?.Invoke("Batch already in progress.");
                return;
            }

            // Clamps values set in the inspector, so 0 or -3 become 1 before the count is handed
            // to the coroutine.
            times = Mathf.Max(1, times);
            _batchRoutine = StartCoroutine(Co_SendBatch(times));
        }

        public void CancelBatch()
        {
            // Does nothing when no batch is running, so OnBatchFailed fires only for a real batch.
            if (!_batchInProgress)
                return;

            if (_batchRoutine != null)
                StopCoroutine(_batchRoutine);

            _batchRoutine = null;
            _batchInProgress = false;
            OnBatchFailed?.Invoke("Cancelled by user.");
        }

        public void SetRewardKey(string newRewardKey)
        {
            rewardKey = newRewardKey; 
        }
        
        /* METHODS: Unity */

        protected override void Awake()
        {
            base.Awake();

            // Subscribes so that a lost connection becomes a result the waiting coroutine can act
            // on. OnDestroy removes the same listener.
            if (OnNoConnection != null)
                OnNoConnection.AddListener(HandleNoConnection);
        }

        private void OnDestroy()
        {
            if (OnNoConnection != null)
                OnNoConnection.RemoveListener(HandleNoConnection);
        }

        private void OnDisable()
        {
            // Unity stops the batch coroutine on disable, so its state is cleared here.
            if (_batchInProgress)
                EndBatchFailed("Disabled during batch.");
        }

        private void HandleNoConnection()
        {
            _lastResult = E_RequestResult.NoConnection;
            _lastResultMessage = "No internet connection.";
        }

        /* METHODS: Core - Batch */

        private IEnumerator Co_SendBatch(int count)
        {
            // StartCoroutine runs the body synchronously up to its first yield, so this flag is
            // already true when SendBatch returns.
            _batchInProgress = true;

            // Checking once here turns configuration problems into an OnBatchFailed reason instead
            // of exceptions from BuildFormData.
            if (!ValidateConfig(out string cfgErr))
            {
                EndBatchFailed(cfgErr);
                yield break;
            }

            int okCreated = 0;

            for (int i = 0; i < count; i++)
            {
                bool createdThisTicket = false;
                int duplicateRetries = 0;

                // Repeats for the same ticket only after a duplicate; every other outcome either
                // sets createdThisTicket or leaves the coroutine.
                while (!createdThisTicket)
                {
                    if (!TryGenerateFreshCode(out string genErr))
                    {
                        EndBatchFailed("Code generation failed: " + genErr);
                        yield break;
                    }

                    // Cleared before sending so that a result left from the previous request
                    // cannot end the wait below.
                    _lastResult = E_RequestResult.None;
                    _lastResultMessage = "";

                    Execute(); // async php request

                    // The timer restarts for each request, so a ticket that hits 3 duplicates
                    // before an ok can take up to four timeouts in total.
                    float t = 0f;
                    while (_lastResult == E_RequestResult.None)
                    {
                        t += Time.unscaledDeltaTime;
                        if (t >= perTicketTimeoutSeconds)
                        {
                            EndBatchFailed($"Timeout waiting server response (ticket {i + 1}/{count}).");
                            yield break;
                        }
                        // Waits one frame between checks, giving the response handlers a chance to
                        // set _lastResult.
                        yield return null;
                    }

                    switch (_lastResult)
                    {
                        case E_RequestResult.Ok:
                            okCreated++;
                            createdThisTicket = true;
                            break;

                        // Does not leave the while loop; the next pass generates a new code and
                        // sends it again.
                        case E_RequestResult.Duplicate:
                            duplicateRetries++;
                            if (duplicateRetries > maxDuplicateRetriesPerTicket)
                            {
                                EndBatchFailed($"Too many duplicates for ticket {i + 1}/{count} (retries={duplicateRetries}).");
                                yield break;
                            }
                            break;

                        case E_RequestResult.NoConnection:
                            EndBatchFailed($"No connection (ticket {i + 1}/{count}).");
                            yield break;

                        case E_RequestResult.Rejected:
                            EndBatchFailed($"Rejected (ticket {i + 1}/{count}): {_lastResultMessage}");
                            yield break;

                        case E_RequestResult.Failed:
                        default:
                            EndBatchFailed($"Failure (ticket {i + 1}/{count}): {_lastResultMessage}");
                            yield break;
                    }
                }
            }

            // Reached only after every ticket has reported Ok, so okCreated equals count here.
            _batchRoutine = null;
            _batchInProgress = false;
            OnBatchCompleted?.Invoke(okCreated);
        }

        /// <summary>
        /// Common exit for every failure: clears the batch state so SendBatch can start again, then
        /// reports the reason.
        /// </summary>
        private void EndBatchFailed(string reason)
        {
            if (debugMode)
                Debug.LogError("[Mn_TicketTokenSender] Batch failed: " + reason, this);

            _batchRoutine = null;
            _batchInProgress = false;
            OnBatchFailed?.Invoke(reason);
        }

        /* METHODS: Core - Generate + Post */

        private bool ValidateConfig(out string reason)
        {
            // Each failed check puts the same reason on OnTicketRejected and in the out value, so
            // it also reaches OnBatchFailed.
            reason = "";

            if (string.IsNullOrWhiteSpace(tableName))
            {
                reason = "tableName is empty.";
                OnTicketRejected?.Invoke(reason);
                return false;
            }

            if (string.IsNullOrWhiteSpace(phpFileUrl))
            {
                reason = "phpFileUrl is empty.";
                OnTicketRejected?.Invoke(reason);
                return false;
            }

            if (Mn_AppInfo.Instance == null)
            {
                reason = "Mn_AppInfo.Instance is null.";
                OnTicketRejected?.Invoke(reason);
                return false;
            }

            if (string.IsNullOrWhiteSpace(Mn_AppInfo.Instance.AppIdentifier))
            {
                reason = "AppIdentifier is empty in Mn_AppInfo.";
                OnTicketRejected?.Invoke(reason);
                return false;
            }

            if (codeGenerator == null)
            {
                reason = "Missing codeGenerator.";
                OnTicketRejected?.Invoke(reason);
                return false;
            }

            if (string.IsNullOrWhiteSpace(rewardKey))
            {
                reason = "rewardKey is empty.";
                OnTicketRejected?.Invoke(reason);
                return false;
            }

            return true;
        }

        private bool TryGenerateFreshCode(out string reason)
        {
            reason = "";

            if (codeGenerator == null)
            {
                reason = "codeGenerator is null.";
                return false;
            }

            // Force fresh code each ticket:
            codeGenerator.GenerateCode();
            // Read right after GenerateCode; an empty code aborts the batch instead of sending a
            // blank code.
            _lastGeneratedCode = codeGenerator.GetCode();

            if (string.IsNullOrWhiteSpace(_lastGeneratedCode))
            {
                reason = "Generated code is empty.";
                return false;
            }

            return true;
        }

        /// <summary>
        /// Repeats the configuration checks as exceptions, so no form is built from incomplete
        /// settings, even after the coroutine has already validated them.
        /// </summary>
        protected override WWWForm BuildFormData()
        {
            if (string.IsNullOrWhiteSpace(tableName))
                throw new Exception("tableName is empty.");

            if (string.IsNullOrWhiteSpace(phpFileUrl))
                throw new Exception("phpFileUrl is empty.");

            if (Mn_AppInfo.Instance == null)
                throw new Exception("Mn_AppInfo.Instance is null.");

            string appId = Mn_AppInfo.Instance.AppIdentifier;
            if (string.IsNullOrWhiteSpace(appId))
                throw new Exception("AppIdentifier is empty in Mn_AppInfo.");

            if (codeGenerator == null)
                throw new Exception("codeGenerator is null.");

            // If not using TryGenerateFreshCode, we can generate here:
            if (string.IsNullOrWhiteSpace(_lastGeneratedCode))
                _lastGeneratedCode = codeGenerator.GetCode();

            if (string.IsNullOrWhiteSpace(_lastGeneratedCode))
                throw new Exception("No code available. Generate first.");

            if (string.IsNullOrWhiteSpace(rewardKey))
                throw new Exception("rewardKey is empty.");

            WWWForm form = new WWWForm();
            form.AddField("table", tableName);
            form.AddField("app_identifier", appId);
            form.AddField("code", _lastGeneratedCode);
            form.AddField("reward_key", rewardKey);
            // Client clock in the yyyy-MM-dd HH:mm:ss pattern with no zone suffix, in UTC or local
            // time according to useUtcGeneratedAt.
            form.AddField("generated_at", FormatGeneratedAt());

            if (sendApiKey)
                form.AddField("api_key", apiKey);

            return form;
        }

        protected override void ExecuteOperation(WWWForm formData)
        {
            SendRequest(formData);
        }

        protected override void OnRawJsonReceived(string jsonResponse)
        {
            _lastRawJson = jsonResponse;
        }

        /// <summary>
        /// Turns the server status into _lastResult for the waiting coroutine and into the
        /// per-ticket events. _lastResultMessage keeps "status: message" for use in any failure
        /// reason.
        /// </summary>
        protected override void OnSuccessResponse(PhpResponse baseResp)
        {
            PhpResponse resp = TryParseTicketResponse(_lastRawJson, baseResp);

            string st = resp.status ?? "";
            string msg = resp.message ?? "";

            _lastResultMessage = st + ": " + msg;

            switch (st)
            {
                case "ok":
                    _lastResult = E_RequestResult.Ok;
                    OnTicketCreated?.Invoke(resp.code);
                    if(sendEmail)
                        onSendEmail?.Invoke();
                    break;

                case "duplicate":
                    _lastResult = E_RequestResult.Duplicate;
                    OnTicketDuplicate?.Invoke(resp.code);
                    break;

                // Any status other than ok or duplicate, including an empty one, counts as
                // Rejected and ends the batch.
                default:
                    _lastResult = E_RequestResult.Rejected;
                    OnTicketRejected?.Invoke(st + ": " + msg);
                    break;
            }
        }

        /// <summary>
        /// Marks the request as Failed so the coroutine stops waiting and ends the batch with this
        /// reason.
        /// </summary>
        protected override void OnFailureResponse(PhpResponse baseResp)
        {
            string reason = baseResp != null ? baseResp.status + ": " + baseResp.message : "Failure (null).";
            _lastResult = E_RequestResult.Failed;
            _lastResultMessage = reason;
            OnTicketRejected?.Invoke(reason);
        }

        /* METHODS: Helpers */

        private string FormatGeneratedAt()
        {
            DateTime dt = useUtcGeneratedAt ? DateTime.UtcNow : DateTime.Now;
            return dt.ToString("yyyy-MM-dd HH:mm:ss");
        }

        /// <summary>
        /// Sets every string field to empty when it is null or when the fallback is used, so the
        /// ticket events receive "" rather than null.
        /// </summary>
        private static PhpResponse TryParseTicketResponse(string rawJson, PhpResponse fallback)
        {
            PhpResponse fallbackResponse = new PhpResponse
            {
                status = fallback != null ? fallback.status : "error",
                message = fallback != null ? fallback.message : "No response.",
                code = "",
                app_identifier = "",
                reward_key = "",
                redeemed_at = "",
                redeemed_by_nickname = ""
            };
        
            if (string.IsNullOrWhiteSpace(rawJson))
                return fallbackResponse;    
        
            try
            {
                PhpResponse parsed = JsonUtility.FromJson<PhpResponse>(rawJson);
                if (parsed == null)
                    return fallbackResponse;
        
                // Keep status/message coherent
                if (string.IsNullOrWhiteSpace(parsed.status))
                {
                    parsed.status = fallbackResponse.status;
                    parsed.message = fallbackResponse.message;
                }
        
                // Normalize nulls just in case
                parsed.code ??= "";
                parsed.app_identifier ??= "";
                parsed.reward_key ??= "";
                parsed.redeemed_at ??= "";
                parsed.redeemed_by_nickname ??= "";
        
                return parsed;
            }
            catch
            {
                return fallbackResponse;
            }
        }

        /// <summary>
        /// Changes the same setting as the inspector toggle, and it applies from the next ok reply.
        /// </summary>
        public void SetSendEmail(bool _send)
        {
            sendEmail = _send;
        }
    }
}
