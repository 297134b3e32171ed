/*
 * Runs the host side of a match over the WebSocket connection that Mn_Socket manages. When the
 * socket opens, it announces host.init_match with the current matchId. OnMessage turns the
 * server's host.init_match, player.join_match, player.leave and player.generic_event messages into
 * UnityEvents, and adopts the match id the server sends back. The static helpers read fields from
 * a data payload that may arrive as a JSON object or as a string holding JSON, nested one or more
 * levels deep. The Create and Send methods build host.to_player and broadcast.to_player payloads
 * with the message fields under data.data and hand them to SendJson. The inherited matchId and
 * _teardownInvoked are shared with the base class, and the first teardown callback to run sends
 * host.close_match before closing the socket.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.Events;

namespace TALLELIX.Api.WebSocketsSystem
{
    public class Mn_Host : Mn_Socket
    {
        [Header("Host Parsed Events")]
        public UnityEvent<string> OnMatchId;          // host.init_match
        public UnityEvent<string> OnPlayerJoin;       // player.join_match
        public UnityEvent<string> OnPlayerLeave;      // player.leave
        public UnityEvent<string, string, string> OnPlayerMessage; // player.generic_event (pid, sub, value)

        /// <summary>
        /// Checked only in Start and only when matchId is blank. It is separate from the base class
        /// flag that generates an id inside Connect.
        /// </summary>
        [SerializeField] private bool autogenerateMatchAtStart = true;

        protected override void Start()
        {
            // When connectOnStart is set, base.Start calls Connect, whose synchronous part may
            // already fill an empty matchId; the check below then has nothing to do.
            base.Start();

            if (autogenerateMatchAtStart && string.IsNullOrWhiteSpace(matchId))
            {
                // Null picks the inspector shortMatchIdLength, which the base class clamps to
                // 4..20.
                GenerateNewMatchIdShort(null);
                Log($"[Mn_Host] Generated short matchId at Start(): {matchId}");
            }

        }

        /// <summary>
        /// Invoked by the base OnOpen handler after OnSocketCreated and OnSocketOpen, inside a
        /// try/catch that logs any exception.
        /// </summary>
        protected override void OnSocketOpened()
        {
            Log("[Mn_Host] OnSocketOpened() → send host.init_match");
            var payload = new JObject
            {
                ["event"] = "host.init_match"
            };
            // An empty matchId leaves the match_id key out of the request. The id the server
            // returns in its host.init_match reply is then stored by OnMessage.
            if (!string.IsNullOrEmpty(matchId))
                payload["match_id"] = matchId;

            SendJson(payload);
        }

        // TEARDOWN
        protected override async void OnApplicationQuit()
        {
            // OnApplicationQuit, OnDestroy and their base versions share _teardownInvoked, so only
            // the first one to run sends host.close_match and closes the socket.
            if (_teardownInvoked)
            {
                Log("[Mn_Host] OnApplicationQuit() skipped");
                return;
            }
            _teardownInvoked = true;
            Log("[Mn_Host] OnApplicationQuit() → send host.close_match + Close()");

            if (!string.IsNullOrEmpty(matchId))
            {
                var payload = new JObject
                {
                    ["event"] = "host.close_match",
                    ["match_id"] = matchId
                };
                SendJson(payload);
                // SendJson does not await the send, so the 40 ms pause gives the close message
                // time to leave before Close shuts the connection.
                await System.Threading.Tasks.Task.Delay(40);
            }
            await Close();
            // The base version now finds _teardownInvoked set and only logs that it skipped.
            base.OnApplicationQuit();
        }

        /// <summary>
        /// Same teardown as OnApplicationQuit, for when the component or its GameObject is
        /// destroyed; whichever of the two runs first takes the flag.
        /// </summary>
        protected override async void OnDestroy()
        {
            if (_teardownInvoked)
            {
                Log("[Mn_Host] OnDestroy() skipped");
                return;
            }
            _teardownInvoked = true;
            Log("[Mn_Host] OnDestroy() → send host.close_match + Close()");

            if (!string.IsNullOrEmpty(matchId))
            {
                var payload = new JObject
                {
                    ["event"] = "host.close_match",
                    ["match_id"] = matchId
                };
                SendJson(payload);
                await System.Threading.Tasks.Task.Delay(40);
            }
            await Close();
            // As above, base.OnDestroy finds the flag set and only logs the skip.
            base.OnDestroy();
        }

        // ---------------- Helpers specifici Host ----------------

        private static JObject TryParseObject(JToken tok)
        {
            // Returns an object token as it is, or parses a string token whose trimmed text starts
            // with { and ends with }. Anything else gives null, including an array, a number, or a
            // braced string that fails to parse. Example: a string token holding {"a":1} yields an
            // object with a = 1.
            if (tok is JObject o) return o;
            if (tok != null && tok.Type == JTokenType.String)
            {
                string s = tok.Value<string>()?.Trim();
                if (!string.IsNullOrEmpty(s) && s.Length >= 2 && s[0] == '{' && s[s.Length - 1] == '}')
                {
                    try { return JObject.Parse(s); }
                    catch { /* ignore */ }
                }
            }
            return null;
        }

        /// <summary>
        /// Walks down through data fields, each an object or a JSON string, until it reaches an
        /// object holding sub_event, value or info. It stops after six levels or when data cannot
        /// be turned into an object, and returns the last object reached even if it lacks those
        /// keys. Example: {data: a string holding {data: {sub_event: x}}} takes two steps and
        /// returns {sub_event: x}.
        /// </summary>
        private static JObject UnwrapInner(JObject o)
        {
            int guard = 6;
            while (o != null && guard-- > 0)
            {
                if (o["sub_event"] != null || o["value"] != null || o["info"] != null)
                    return o;

                var next = TryParseObject(o["data"]);
                if (next == null) break;

                o = next;
            }
            return o;
        }

        /// <summary>
        /// Finds the sub_event/value/info object of a player.generic_event. It expects msg.data =
        /// {player_id, data: {...}} but accepts JSON strings at either level and deeper nesting.
        /// playerId comes from the first level and is null when that level or the key is missing.
        /// Returns null when no level has any of the three keys.
        /// </summary>
        private static JObject GetInnerData(JObject msg, out string playerId)
        {
            playerId = null;

            // 1) msg.data = {player_id, data}
            var dataObj = TryParseObject(msg["data"]) ?? msg["data"] as JObject;
            playerId = dataObj?["player_id"]?.ToString();

            // 2) msg.data.data = {sub_event, value/info}
            var innerData = TryParseObject(dataObj?["data"]);

            // unwrap fino a trovare il livello corretto
            var unwrapped = UnwrapInner(innerData ?? dataObj);
            // The unwrap starts from data.data when it exists, otherwise from data itself. The
            // keys are checked again because UnwrapInner can return an object without them.
            if (unwrapped != null && (unwrapped["sub_event"] != null || unwrapped["value"] != null || unwrapped["info"] != null))
                return unwrapped;

            // 3) fallback: dataObj diretto
            if (dataObj != null && (dataObj["sub_event"] != null || dataObj["value"] != null || dataObj["info"] != null))
            {
                // Reached only when data.data exists, unwrapping it found nothing, and data itself
                // carries the keys. Only the three known keys are copied, so player_id is left
                // behind.
                var flat = new JObject();
                if (dataObj["sub_event"] != null) flat["sub_event"] = dataObj["sub_event"];
                if (dataObj["value"] != null) flat["value"] = dataObj["value"];
                if (dataObj["info"] != null) flat["info"] = dataObj["info"];
                return flat;
            }

            return null;
        }

        /// <summary>
        /// Reads one field of msg.data as a string, whether data is an object or a string holding
        /// JSON, and returns null when data or the key is missing. A key present with JSON null
        /// reads as an empty string, which callers treat like a missing one.
        /// </summary>
        private static string GetFromData(JObject msg, string key)
        {
            // Prova prima come oggetto
            var obj = TryParseObject(msg["data"]) ?? msg["data"] as JObject;
            string val = obj?[key]?.ToString();

            // Se non è stato possibile, prova a vedere se è stringa JSON annidata
            if (val == null && msg["data"] is JValue v)
            {
                // Second attempt for a scalar data value that TryParseObject rejected. A parse
                // failure, including on a non-object or null value, is swallowed and leaves val
                // null.
                string s = v.Value<string>();
                try
                {
                    var inner = JObject.Parse(s);
                    val = inner[key]?.ToString();
                }
                catch { }
            }
            return val;
        }
        // ---------------- ricezione ----------------

        protected override void OnMessage(JObject msg)
        {
            // Runs after the base class has fired OnRawJson and OnEventDispatch for the same
            // message. Exceptions thrown here are caught and logged by the base receive handler.
            var successValue = msg["success"]?.ToObject<int?>();
            // A missing success field counts as success. Any other number than 1, for example 0,
            // is treated as an error and the message goes no further.
            bool ok = (successValue ?? 1) == 1;
            if (!ok)
            {
                Log($"[Mn_Host] RX error: {msg["error"]?.ToString() ?? "unknown"}");
                return;
            }

            var evt = msg["event"]?.ToString();
            switch (evt)
            {
                case "host.init_match":
                    {
                        // Supporta sia msg.data come oggetto sia come stringa JSON annidata
                        var mid = GetFromData(msg, "match_id");
                        Log($"[Mn_Host] RX match_id='{mid}'");
                        // An empty or missing id keeps the current matchId and fires no event.
                        if (string.IsNullOrEmpty(mid)) break;
                        // The server's id replaces the one generated locally or sent in the init
                        // request, and every payload built afterwards uses it.
                        matchId = mid;
                        OnMatchId?.Invoke(matchId);
                        break;
                    }

                case "player.join_match":
                    {
                        // player_id is read from msg.data, not from the top level of the message.
                        var pid = GetFromData(msg, "player_id");
                        Log($"[Mn_Host] RX player.join_match pid='{pid}'");
                        if (string.IsNullOrEmpty(pid)) break;
                        OnPlayerJoin?.Invoke(pid);
                        break;
                    }

                case "player.leave":
                    {
                        var pid = GetFromData(msg, "player_id");
                        Log($"[Mn_Host] RX player.leave pid='{pid}'");
                        if (string.IsNullOrEmpty(pid)) break;
                        OnPlayerLeave?.Invoke(pid);
                        break;
                    }

                case "player.generic_event":
                    {
                        // pid comes from the first data level, while sub_event and value/info come
                        // from whichever deeper level GetInnerData settles on.
                        var innerData = GetInnerData(msg, out string pid);
                        string sub = innerData?["sub_event"]?.ToString() ?? "";
                        string value = innerData?["value"]?.ToString();
                        // info is used only when value is absent. A value key holding an empty
                        // string or JSON null reads as empty, not null, so info is not consulted.
                        // Example: {value: "", info: "x"} delivers an empty value.
                        if (value == null) value = innerData?["info"]?.ToString() ?? "";

                        // Truncation to 128 characters affects only the log line, not the value
                        // passed to listeners.
                        Log($"[Mn_Host] RX player.generic_event pid='{pid}' sub='{sub}' value='{Truncate(value, 128)}'");
                        // Listeners always get non-null strings; a message with no usable data
                        // arrives as three empty strings.
                        OnPlayerMessage?.Invoke(pid ?? "", sub, value);
                        break;
                    }

                default:
                    Log($"[Mn_Host] RX other event='{evt}'");
                    break;
            }
        }

        // ---------------- invio verso player ----------------

        /// <summary>
        /// Costruisce un payload host->player con data.data.sub_event + data.data.info (compat retro).
        /// </summary>
        public JObject CreateHostToPlayerEvent(string targetPlayerId, string subEvent, string info)
        {
            // Builds, without sending, a host.to_player payload addressed to one player, with
            // sub_event and info nested under data.data. Null arguments become empty strings, and
            // match_id is the current matchId.
            Log($"[Mn_Host] CreateHostToPlayerEvent(pid='{targetPlayerId}', sub='{subEvent}', info='{Truncate(info, 128)}')");
            return new JObject
            {
                ["event"] = "host.to_player",
                ["match_id"] = matchId,
                ["player_id"] = targetPlayerId ?? "",
                ["data"] = new JObject
                {
                    ["data"] = new JObject
                    {
                        ["sub_event"] = subEvent ?? "",
                        ["info"] = info ?? ""
                    }
                }
            };
        }

        /// <summary>
        /// Costruisce un payload host->player con data.data come insieme di campi (value, pos, lobby_status, ecc.).
        /// Se innerData non contiene sub_event, viene mergiato automaticamente.
        /// </summary>
        public JObject CreateHostToPlayerEventData(string targetPlayerId, string subEvent, JObject innerData)
        {
            // The caller's innerData object is used directly and gains a sub_event only when it
            // has none, so a sub_event already present wins over the argument. Example: innerData
            // {sub_event: "a"} with subEvent "b" sends "a".
            var inner = innerData ?? new JObject();
            if (inner["sub_event"] == null)
                inner["sub_event"] = subEvent ?? "";

            Log($"[Mn_Host] CreateHostToPlayerEventData(pid='{targetPlayerId}', sub='{subEvent}', innerKeys='{string.Join(",", inner.Properties())}')");

            return new JObject
            {
                ["event"] = "host.to_player",
                ["match_id"] = matchId,
                ["player_id"] = targetPlayerId ?? "",
                ["data"] = new JObject
                {
                    ["data"] = inner
                }
            };
        }

        /// <summary>
        /// Costruisce un payload broadcast (host→tutti) con data.data.sub_event + data.data.info (compat retro).
        /// </summary>
        public JObject CreateBroadcastToPlayerEvent(string subEvent, string info)
        {
            // Same shape as CreateHostToPlayerEvent but addressed to every player, so there is no
            // player_id key.
            Log($"[Mn_Host] CreateBroadcastToPlayerEvent(sub='{subEvent}', info='{Truncate(info, 128)}')");
            return new JObject
            {
                ["event"] = "broadcast.to_player",
                ["match_id"] = matchId,
                ["data"] = new JObject
                {
                    ["data"] = new JObject
                    {
                        ["sub_event"] = subEvent ?? "",
                        ["info"] = info ?? ""
                    }
                }
            };
        }

        /// <summary>
        /// Broadcast con data.data come insieme di campi (value, window_w, window_h, ecc.).
        /// Se innerData non contiene sub_event, viene mergiato automaticamente.
        /// </summary>
        public JObject CreateBroadcastToPlayerEventData(string subEvent, JObject innerData)
        {
            // As in CreateHostToPlayerEventData, the caller's object is modified, and an existing
            // sub_event takes precedence over subEvent.
            var inner = innerData ?? new JObject();
            if (inner["sub_event"] == null)
                inner["sub_event"] = subEvent ?? "";

            Log($"[Mn_Host] CreateBroadcastToPlayerEventData(sub='{subEvent}', innerKeys='{string.Join(",", inner.Properties())}')");

            return new JObject
            {
                ["event"] = "broadcast.to_player",
                ["match_id"] = matchId,
                ["data"] = new JObject
                {
                    ["data"] = inner
                }
            };
        }

        // --------- Send: info (compat retro) ---------
        public void SendHostToPlayerInfo(string targetPlayerId, string subEvent, string info)
        {
            var payload = CreateHostToPlayerEvent(targetPlayerId, subEvent, info);
            Log($"[Mn_Host] SendHostToPlayerInfo(pid='{targetPlayerId}', sub='{subEvent}', info='{Truncate(info, 128)}')");
            // SendJson only logs and drops the payload if Connect has not created a socket yet.
            SendJson(payload);
        }

        // --------- SEND: key/value generico ---------
        /// <summary>
        /// Invia host->player con un payload inner {sub_event, <key>: <val>}.
        /// Se key è null, usa 'info' come chiave di retro-compatibilità.
        /// </summary>
        public void SendHostToPlayerKV(string targetPlayerId, string subEvent, string key, string val)
        {
            // A null key falls back to info. Because sub_event is set first, a key named sub_event
            // overwrites it with val. Example: key pos with val 3,4 gives data.data = {sub_event,
            // pos: "3,4"}.
            var inner = new JObject
            {
                ["sub_event"] = subEvent ?? ""
            };
            string field = key ?? "info";
            inner[field] = val ?? "";

            // inner already has sub_event, so the merge step in CreateHostToPlayerEventData leaves
            // it unchanged.
            var payload = CreateHostToPlayerEventData(targetPlayerId, subEvent, inner);
            Log($"[Mn_Host] SendHostToPlayerKV(pid='{targetPlayerId}', sub='{subEvent}', {key}='{Truncate(val, 128)}')");
            SendJson(payload);
        }

        /// <summary>
        /// Invia host->player con inner payload completo (per pos, lobby_status, ecc).
        /// </summary>
        public void SendHostToPlayerData(string targetPlayerId, string subEvent, JObject innerData)
        {
            // A null innerData sends a data.data that holds only sub_event.
            var payload = CreateHostToPlayerEventData(targetPlayerId, subEvent, innerData);
            Log($"[Mn_Host] SendHostToPlayerData(pid='{targetPlayerId}', sub='{subEvent}')");
            SendJson(payload);
        }

        /// <summary>
        /// Invia un messaggio host->player con un singolo valore generico in data.data.value.
        /// </summary>
        public void SendHostToPlayer(string targetPlayerId, string subEvent, string value)
        {
            // Same layout as SendHostToPlayerInfo, with the string under value instead of info.
            Log($"[Mn_Host] SendHostToPlayer(pid='{targetPlayerId}', sub='{subEvent}', value='{Truncate(value, 128)}')");
            var payload = new JObject
            {
                ["event"] = "host.to_player",
                ["match_id"] = matchId,
                ["player_id"] = targetPlayerId ?? "",
                ["data"] = new JObject
                {
                    ["data"] = new JObject
                    {
                        ["sub_event"] = subEvent ?? "",
                        ["value"] = value ?? ""
                    }
                }
            };
            SendJson(payload);
        }

        // ---------------- BROADCAST ----------------

        public void SendBroadcastInfo(string subEvent, string info)
        {
            var payload = CreateBroadcastToPlayerEvent(subEvent, info);
            Log($"[Mn_Host] SendBroadcastInfo(sub='{subEvent}', info='{Truncate(info, 128)}')");
            SendJson(payload);
        }

        // --------- BROADCAST: key/value generico ---------
        public void SendBroadcastKV(string subEvent, string key, string val)
        {
            // Broadcast counterpart of SendHostToPlayerKV: a null key becomes info, and a key
            // named sub_event replaces the sub_event value.
            var inner = new JObject { ["sub_event"] = subEvent ?? "" };
            string field = key ?? "info";
            inner[field] = val ?? "";

            var payload = CreateBroadcastToPlayerEventData(subEvent, inner);
            Log($"[Mn_Host] SendBroadcastKV(sub='{subEvent}', {key}='{Truncate(val, 128)}')");
            SendJson(payload);
        }

        public void SendBroadcastData(string subEvent, JObject innerData)
        {
            // A null innerData sends a data.data that holds only sub_event.
            var payload = CreateBroadcastToPlayerEventData(subEvent, innerData);
            Log($"[Mn_Host] SendBroadcastData(sub='{subEvent}')");
            SendJson(payload);
        }

        public void SendBroadcast(string subEvent, string value)
        {
            // Broadcast counterpart of SendHostToPlayer, with no player_id and the string under
            // value.
            Log($"[Mn_Host] SendBroadcast(sub='{subEvent}', value='{Truncate(value, 128)}')");
            var payload = new JObject
            {
                ["event"] = "broadcast.to_player",
                ["match_id"] = matchId,
                ["data"] = new JObject
                {
                    ["data"] = new JObject
                    {
                        ["sub_event"] = subEvent ?? "",
                        ["value"] = value ?? ""
                    }
                }
            };
            SendJson(payload);
        }

        /// <summary>
        /// Sends host.close_match with whatever matchId holds, even an empty one. It leaves the
        /// socket open and _teardownInvoked unset, so teardown still sends its own close message
        /// later when matchId is non-empty.
        /// </summary>
        public void SendCloseMatch()
        {
            Log("[Mn_Host] SendCloseMatch()");
            var payload = new JObject
            {
                ["event"] = "host.close_match",
                ["match_id"] = matchId   
            };
            SendJson(payload);
        }

    }
}
