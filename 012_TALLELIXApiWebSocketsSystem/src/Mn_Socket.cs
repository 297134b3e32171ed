/*
 * Provides the WebSocket client base for match communication on top of NativeWebSocket. Connect
 * settles the matchId (an override, the saved one, or a freshly generated Base62 id), reads the
 * URL from SO_SocketInfo, closes any previous socket and wires handlers onto a new one. Received
 * text is pumped by Update, passed raw to OnRawJson, parsed, split into event and sub_event for
 * OnEventDispatch, and finally handed to the virtual OnMessage. Subclasses implement
 * OnSocketOpened, may override OnMessage and OnSocketClosedInternal, and send with SendJson. The
 * _teardownInvoked flag lets only the first quit or destroy callback close the socket.
 */
using UnityEngine;
using System;
using System.Threading.Tasks;
using UnityEngine.Serialization;
using Random = UnityEngine.Random;

// NativeWebSocket
using NativeWebSocket;

// Newtonsoft
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace TALLELIX.Api.WebSocketsSystem
{
    /// <summary>
    /// Base WebSocket client for match communication.
    /// Handles connection, dispatching, JSON parse/format helpers and generic events.
    /// </summary>
    public abstract partial class Mn_Socket : MonoBehaviour
    {
        // ---------------------------------------------------------------------
        // Inspector: Url + Match
        // ---------------------------------------------------------------------
        [Header("Config")]
        [SerializeField] protected SO_SocketInfo soSocketInfo;

        /// <summary>
        /// When false, a caller must invoke one of the Connect methods.
        /// </summary>
        [SerializeField, Tooltip("Se true, connette in Start()")]
        private bool connectOnStart = false;

        /// <summary>
        /// Written by ChangeMatchId, the generators, and subclasses such as the host when the
        /// server assigns an id. Outgoing payloads read it at the moment they are built.
        /// </summary>
        [Header("Match Id")]
        [SerializeField, Tooltip("MatchId usato dal socket. Se vuoto, puo' essere generato (short).")]
        protected string matchId = "";

        [SerializeField, Tooltip("Se true, se matchId e' vuoto lo genera automaticamente in Connect().")]
        private bool autogenerateMatchIdOnConnect = true;

        /// <summary>
        /// Range only limits the inspector; GenerateNewMatchIdShort clamps to the same 4..20 for
        /// values set any other way.
        /// </summary>
        [SerializeField, Range(4, 20), Tooltip("Lunghezza ID short (Base62). 8-10 e' ottimo per QR.")]
        private int shortMatchIdLength = 8;

        /// <summary>
        /// Gates Log only; errors and exceptions go to Debug.LogError and Debug.LogException
        /// regardless of this flag.
        /// </summary>
        [HeaderAttribute("Debug")]
        [SerializeField] protected bool debugMode;

        // ---------------------------------------------------------------------
        // Socket
        // ---------------------------------------------------------------------
        protected NativeWebSocket.WebSocket websocket;
        /// <summary>
        /// True from the OnOpen callback until OnClose, Close, or the replacement of the socket in
        /// ConnectInternal.
        /// </summary>
        public bool IsOpen { get; private set; }

        // ---------------------------------------------------------------------
        // Generic events (design pattern comuni)
        // ---------------------------------------------------------------------
        [Header("Generic Events")]
        public UnityEngine.Events.UnityEvent OnSocketCreated; // dopo aver create websocket e dopo OnOpen() ( in questo ordine )
        public UnityEngine.Events.UnityEvent OnSocketOpen; // dopo aver creato websocket e inserito tutta la struttura base ( per l'host che richiede la creazione della match )
        public UnityEngine.Events.UnityEvent OnSocketClosed;
        /// <summary>
        /// Receives the error text reported by NativeWebSocket; the socket is neither closed nor
        /// reset here.
        /// </summary>
        public UnityEngine.Events.UnityEvent<string> OnSocketError;
        /// <summary>
        /// Fires with every received text before parsing, so listeners also see messages that are
        /// not valid JSON.
        /// </summary>
        public UnityEngine.Events.UnityEvent<string> OnRawJson;

        /// <summary>
        /// Set by the first OnApplicationQuit or OnDestroy, in this class or a subclass, and never
        /// cleared in this code, so later teardown calls only log.
        /// </summary>
        protected bool _teardownInvoked = false;
        /// <summary>
        /// Called from the OnOpen handler after OnSocketCreated and OnSocketOpen; exceptions are
        /// caught and logged there.
        /// </summary>
        protected abstract void OnSocketOpened(); // per opzioni interne per quando l'host apre una match e per per quando il player entra

        // ---------------------------------------------------------------------
        // Unity lifecycle
        // ---------------------------------------------------------------------
        protected virtual void Start()
        {
            Log("[Mn_Socket] Start()");
            if (connectOnStart) Connect();
        }

        /// <summary>
        /// NativeWebSocket queues received messages and events, and this call delivers them, so the
        /// handlers set in ConnectInternal run during Update.
        /// </summary>
        protected virtual void Update()
        {
            // Per Editor / standalone va chiamato; su alcune piattaforme non fa male.
            websocket?.DispatchMessageQueue();
        }

        protected virtual async void OnApplicationQuit()
        {
            if (_teardownInvoked)
            {
                Log("[Mn_Socket] OnApplicationQuit() skipped");
                return;
            }

            _teardownInvoked = true;
            Log("[Mn_Socket] OnApplicationQuit() → Close()");
            await Close();
        }

        /// <summary>
        /// Destroy path of the shared teardown: whichever of this and OnApplicationQuit runs first
        /// closes the socket.
        /// </summary>
        protected virtual async void OnDestroy()
        {
            if (_teardownInvoked)
            {
                Log("[Mn_Socket] OnDestroy() skipped");
                return;
            }

            _teardownInvoked = true;
            Log("[Mn_Socket] OnDestroy() → Close()");
            await Close();
        }

        // ---------------------------------------------------------------------
        // MatchId generation (GUID short Base62)
        // ---------------------------------------------------------------------
        private static readonly char[] _base62 =
            "0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz".ToCharArray();

        /// <summary>
        /// Inspector context menu actions that overwrite or fill matchId on the component being
        /// edited.
        /// </summary>
        [ContextMenu("Generate New MatchId (SHORT)")]
        public void Editor_GenerateNewMatchId()
        {
            GenerateNewMatchIdShort();
            Log($"[Mn_Socket] Editor generated matchId='{matchId}'");
        }

        [ContextMenu("Generate MatchId If Empty (SHORT)")]
        public void Editor_GenerateMatchIdIfEmpty()
        {
            if (string.IsNullOrWhiteSpace(matchId))
            {
                GenerateNewMatchIdShort();
                Log($"[Mn_Socket] Editor generated matchId (was empty)='{matchId}'");
            }
            else
            {
                Log("[Mn_Socket] Editor_GenerateMatchIdIfEmpty(): matchId gia' presente, nessuna azione.");
            }
        }

        public void Connect()
        {
            // With no override, ConnectInternal keeps the saved matchId and generates one only if
            // it is blank and autogenerateMatchIdOnConnect allows.
            ConnectInternal();
        }

        /// <summary>
        /// Connette usando il matchId fornito.
        /// Se matchId e' null / empty / solo spazi: usa il matchId gia' salvato e NON ne genera uno nuovo,
        /// a meno che non sia vuoto.
        /// </summary>
        public void Connect(string overrideMatchId)
        {
            ConnectInternal(overrideMatchId);
        }

        // ---------------------------------------------------------------------
        // Opzionale: forza un nuovo short id ad ogni connect (utile per test)
        // ---------------------------------------------------------------------
        /// <summary>
        /// Forza la generazione di un nuovo matchId (short) prima di connettere.
        /// Utile per debug/test. In produzione basta l'autogenerate se vuoto.
        /// </summary>
        public void ConnectWithNewMatchIdShort(int? forcedLength = null)
        {
            // Replaces any existing matchId before connecting. forcedLength is clamped to 4..20,
            // and null uses shortMatchIdLength.
            GenerateNewMatchIdShort(forcedLength);
            Log($"[Mn_Socket] ConnectWithNewMatchIdShort() → forced new matchId='{matchId}'");
            ConnectInternal();
        }

        /// <summary>
        /// Declared async void, so callers cannot await it: it runs synchronously up to the first
        /// await, and later failures are only logged. The matchId is settled before the URL check,
        /// so a missing URL still leaves a generated id behind. Example: an override of "  ab12 "
        /// sets matchId to ab12, while a null override with an empty matchId and the flag on
        /// generates an 8-character id by default.
        /// </summary>
        private async void ConnectInternal(string overrideMatchId = null)
        {
            // Se viene passato un ID non vuoto, lo usiamo
            if (!string.IsNullOrWhiteSpace(overrideMatchId))
            {
                ChangeMatchId(overrideMatchId.Trim());
            }
            else
            {
                Log("[Mn_Socket] Connect(): overrideMatchId null/empty/whitespace → using saved matchId (no regeneration).");
            }

            // Se dopo questo siamo ancora senza matchId, e se il flag lo permette, ridiamo vita a uno short
            if (autogenerateMatchIdOnConnect && string.IsNullOrWhiteSpace(matchId))
            {
                GenerateNewMatchIdShort();
                Log($"[Mn_Socket] Connect(): matchId vuoto → generated short matchId='{matchId}'");
            }

            string url = soSocketInfo != null ? soSocketInfo.GetLink() : null;
            if (string.IsNullOrEmpty(url))
            {
                Debug.LogError("[Mn_Socket] Socket URL mancante.");
                return;
            }

            Log($"[Mn_Socket] Connect() → url='{url}', matchId='{matchId}'");

            // Evita doppie connessioni
            if (websocket != null)
            {
                Log("[Mn_Socket] Connect(): websocket gia' esistente → attempting Close() before creating a new one.");
                // Errors from closing the old socket are ignored. The field and IsOpen are cleared
                // so the new socket starts from a closed state.
                try { await websocket.Close(); } catch { }
                websocket = null;
                IsOpen = false;
            }

            websocket = new NativeWebSocket.WebSocket(url);

            // Order on open: IsOpen, then OnSocketCreated, then OnSocketOpen, then the subclass
            // hook, so UnityEvent listeners run before the subclass sends its opening message.
            websocket.OnOpen += () =>
            {
                IsOpen = true;
                Log("[Mn_Socket] OnOpen()");
                OnSocketCreated?.Invoke();
                OnSocketOpen?.Invoke();
                try { OnSocketOpened(); } catch (Exception ex) { Debug.LogException(ex); }
            };

            websocket.OnError += (e) =>
            {
                Log($"[Mn_Socket] OnError(): {e}");
                OnSocketError?.Invoke(e);
            };

            // OnSocketClosed fires before the subclass hook OnSocketClosedInternal, which receives
            // the close code.
            websocket.OnClose += (code) =>
            {
                IsOpen = false;
                Log($"[Mn_Socket] OnClose(): {code}");
                OnSocketClosed?.Invoke();
                try { OnSocketClosedInternal(code); } catch (Exception ex) { Debug.LogException(ex); }
            };

            websocket.OnMessage += (bytes) =>
            {
                // Each received frame is decoded as UTF-8 text.
                string raw = System.Text.Encoding.UTF8.GetString(bytes);
                Log($"[Mn_Socket] OnMessage() RX: {Truncate(raw, 512)}");

                OnRawJson?.Invoke(raw);
                // This try covers parsing, the OnEventDispatch listeners and the subclass
                // OnMessage. An exception in any of them is logged as a JSON parse error and the
                // message is dropped.
                try
                {
                    JObject msg = JObject.Parse(raw);

                    // Estrai event + sub_event in modo robusto
                    var (ev, sub) = ExtractEventAndSub(msg);
                    Log($"[Mn_Socket] Dispatch ev='{ev}', sub='{sub}'");
                    // Inspector listeners see each message before the subclass OnMessage handles
                    // it.
                    OnEventDispatch?.Invoke(ev, sub, msg);

                    OnMessage(msg);
                }
                catch (Exception ex)
                {
                    Debug.LogError($"[Mn_Socket] JSON parse error: {ex.Message}");
                }
            };

            // Connection failures are logged here and never reach the caller of Connect.
            try
            {
                await websocket.Connect();
                Log("[Mn_Socket] Connect() awaited");
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        /// <summary>
        /// Awaitable shutdown used by teardown; with no socket it just clears IsOpen. IsOpen ends
        /// false whether or not the close succeeds. The websocket reference is kept, so a later
        /// ConnectInternal closes it again before creating a new one.
        /// </summary>
        public async Task Close()
        {
            if (websocket == null)
            {
                Log("[Mn_Socket] Close() ignored: websocket == null");
                IsOpen = false;
                return;
            }

            try
            {
                Log("[Mn_Socket] Close() → await websocket.Close()");
                await websocket.Close();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
            finally
            {
                IsOpen = false;
            }
        }

        /// <summary>
        /// Does nothing by default; subclasses override it to handle parsed messages.
        /// </summary>
        protected virtual void OnMessage(JObject message) { }
        protected virtual void OnSocketClosedInternal(NativeWebSocket.WebSocketCloseCode code) { }

        // ---------------------------------------------------------------------
        // Send helpers
        // ---------------------------------------------------------------------
        protected void SendJson(JObject payload)
        {
            // Requires only that a socket exists, not that IsOpen is true. A null payload sends
            // {}. The text is compact JSON, and SendText is not awaited, so the call returns
            // before the data is written.
            if (websocket == null)
            {
                Log("[Mn_Socket] SendJson() aborted: websocket null");
                return;
            }

            string text = payload?.ToString(Formatting.None) ?? "{}";
            Log($"[Mn_Socket] TX: {Truncate(text, 512)}");
            websocket.SendText(text);
        }

        // ---------------------------------------------------------------------
        // Track changes / helpers
        // ---------------------------------------------------------------------
        public void ChangeMatchId(string _matchId)
        {
            // Null or whitespace clears matchId to empty; otherwise the id is trimmed. Example: "
            // ab12 " becomes ab12.
            if (string.IsNullOrWhiteSpace(_matchId))
            {
                matchId = string.Empty;
                Log("[Mn_Socket] ChangeMatchId(): ricevuto id vuoto → matchId cleared.");
                return;
            }

            matchId = _matchId.Trim();
            Log($"[Mn_Socket] ChangeMatchId('{matchId}')");
        }

        /// <summary>
        /// Example: forcedLength 30 gives 20, 2 gives 4, and null uses shortMatchIdLength.
        /// </summary>
        public void GenerateNewMatchIdShort(int? forcedLength = null)
        {
            int len = Mathf.Clamp(forcedLength ?? shortMatchIdLength, 4, 20);
            matchId = GenerateBase62Id(len);
        }

        /// <summary>
        /// len random characters of _base62.
        /// </summary>
        private static string GenerateBase62Id(int len)
        {
            // Each character is drawn from the 62 symbols of _base62 (digits, upper-case, then
            // lower-case letters) with UnityEngine.Random, whose int Range excludes the upper
            // bound, so indexes run 0 to 61. With the default length of 8 there are 62^8, about
            // 2.2 × 10^14, possible ids.
            char[] id = new char[len];
            for (int i = 0; i < len; i++) id[i] = _base62[Random.Range(0, _base62.Length)];
            return new string(id);
        }

        /// <summary>
        /// Finds the sub_event for OnEventDispatch and accepts data as an object or a JSON string.
        /// It looks first at data.data as an object, then as a JSON string, and only then at
        /// data.sub_event. If data.data is an object without sub_event, the result is null with no
        /// fallback to data.sub_event. A data.data string that fails to parse does fall back.
        /// </summary>
        protected static (string ev, string sub) ExtractEventAndSub(JObject msg)
        {
            string ev = msg["event"]?.ToString();

            var dataToken = msg["data"];
            JObject dataObj = null;

            // Caso standard: data è un oggetto
            if (dataToken is JObject dObj)
            {
                dataObj = dObj;
            }
            // Caso annidato: data è una stringa JSON -> prova a parsare
            else if (dataToken != null && dataToken.Type == JTokenType.String)
            {
                string s = dataToken.Value<string>()?.Trim();
                if (!string.IsNullOrEmpty(s) && s.StartsWith("{") && s.EndsWith("}"))
                {
                    try { dataObj = JObject.Parse(s); } catch { /* ignore */ }
                }
            }

            // data.data.sub_event
            var inner = dataObj?["data"];
            if (inner is JObject innerObj)
            {
                string sub = innerObj["sub_event"]?.ToString();
                return (ev, sub);
            }

            // alcuni backend sbattono data dentro data come stringa JSON:
            // "data": { "data": "{\"sub_event\":\"...\",\"info\":\"...\"}" }
            if (inner != null && inner.Type == JTokenType.String)
            {
                string s = inner.Value<string>()?.Trim();
                if (!string.IsNullOrEmpty(s) && s.StartsWith("{") && s.EndsWith("}"))
                {
                    try
                    {
                        var parsedInner = JObject.Parse(s);
                        string sub = parsedInner["sub_event"]?.ToString();
                        return (ev, sub);
                    }
                    catch { /* ignore */ }
                }
            }

            // fallback: prova data.sub_event direttamente
            string sub2 = dataObj?["sub_event"]?.ToString();
            return (ev, sub2);
        }

        /// <summary>
        /// Log condizionale: stampa solo se debugMode == true.
        /// </summary>
        protected void Log(string s)
        {
            if (debugMode) Debug.Log(s);
        }

        /// <summary>
        /// Null or empty input comes back unchanged; longer strings are cut to max characters plus
        /// three dots. Example: abcdefg with max 5 gives abcde..., eight characters.
        /// </summary>
        protected static string Truncate(string s, int max)
        {
            if (string.IsNullOrEmpty(s)) return s;
            return s.Length > max ? s.Substring(0, max) + "..." : s;
        }

        public string GetMatchId() => matchId;

        // ---------------------------------------------------------------------
        // Event DISPATCH (generico)
        // ---------------------------------------------------------------------
        [Serializable]
        public class EventDispatch : UnityEngine.Events.UnityEvent<string, string, JObject> { } // (eventName, subEvent, msgJson)

        /// <summary>
        /// Evento generico: ogni messaggio viene "splittato" in (event, sub_event, json)
        /// così puoi collegare UnityEvents nell'Inspector senza codice.
        /// </summary>
        public EventDispatch OnEventDispatch = new EventDispatch();
    }

    /// <summary>
    /// Serializable pairing of a sub_event name with a UnityEvent that takes a string, for
    /// Inspector setup.
    /// </summary>
    [System.Serializable]
    public struct S_SubEvent
    {
        public string subEvent;
        public UnityEngine.Events.UnityEvent<string> @event;
    }
}
