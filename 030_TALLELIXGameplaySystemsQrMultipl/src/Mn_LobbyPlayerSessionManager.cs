using System.Collections.Generic;
using TALLELIX.DesignPattern.Singleton;
using TALLELIX.LibrariesExtensions.GameObjectExtension;
using TALLELIX.UtilitySystems.PoolingSystem;
using UnityEngine;
using UnityEngine.Events;

namespace TALLELIX.GameplaySystems.QrMultiplayerSystem
{
    /// <summary>
    /// Gestisce la lobby di gioco dove ogni giocatore di aggiunge alla sessione tramite un codice QR.
    /// </summary>
    public class Mn_LobbyPlayerSessionManager : Mn_Singleton<Mn_LobbyPlayerSessionManager>
    {
        /// <summary>
        /// Numero iniziale di giocatori.
        /// </summary>
        [SerializeField] private int playerNumber = 1;
        /// <summary>
        /// Numero minimo richiesto.
        /// </summary>
        [SerializeField] private int minPlayers = 1;
        /// <summary>
        /// Numero massimo ammissibile.
        /// </summary>
        [SerializeField] private int maxPlayers = 4;
        /// <summary>
        /// Flag che indica se il numero di giocatori viene confermato automaticamente all'avvio.
        /// </summary>
        [SerializeField] private bool autoDecidePlayerNumber = true;
        /// <summary>
        /// Evento lanciato dopo che il numero di giocatori è stato deciso.
        /// </summary>
        [SerializeField] private UnityEvent<int> OnPlayerNumberDecided;
        /// <summary>
        /// Evento lanciato ad ogni modifica del numero di giocatori.
        /// </summary>
        [SerializeField] private UnityEvent<int> OnPlayerNumberChanged;
        /// <summary>
        /// Evento lanciato dopo che un giocatore si è connesso alla sessione.
        /// </summary>
        [SerializeField] private UnityEvent<int> OnPlayerConnected;
        /// <summary>
        /// Evento lanciato dopo che un giocatore si è disconnesso dalla sessione.
        /// </summary>
        [SerializeField] private UnityEvent<int> OnPlayerDisconnected;
        /// <summary>
        /// Evento lanciato quando tutti i giocatori sono connessi.
        /// </summary>
        [SerializeField] private UnityEvent OnAllPlayersConnected;
        /// <summary>
        /// Evento lanciato quando tutti i giocatori sono pronti ricevere una partita.
        /// </summary>
        [SerializeField] private UnityEvent OnAllPlayersReady;

        /// <summary>
        /// Pool that supplies the lobby entries; entries are reused rather than instantiated per
        /// connection.
        /// </summary>
        [SerializeField] private Mn_Pooler playerUiInfoPooler;
        [SerializeField] private GameObject playerUiInfoParent;

        /// <summary>
        /// Lobby entries kept sorted by player id, so their order matches the sibling order under
        /// the parent.
        /// </summary>
        private List<Mn_StartingPlayerUiInfo> startPlayerUiInfos = new List<Mn_StartingPlayerUiInfo>();


        /// <summary>
        /// Counters reset only in OnSessionCreated; they are not bounded by playerNumber and can
        /// exceed it.
        /// </summary>
        private int playersConnected;
        private int playersReady;

        private void Start()
        {
            // When true, the initial playerNumber is announced at startup without waiting for the
            // host.
            if (autoDecidePlayerNumber)
            {
                Confirm();
            }
        }

        /// <summary>
        /// Aumenta di una unità il numero di giocatori.
        /// </summary>
        public void IncreasePlayerNumber()
        {
            // Upper bound is inclusive: with maxPlayers 4 the count stops at 4 and no change event
            // fires.
            if(playerNumber < maxPlayers)
            {
                playerNumber++;
                OnPlayerNumberChanged?.Invoke(playerNumber);
            }
        }
        /// <summary>
        /// Decremente di una unità il numero di giocatori.
        /// </summary>
        public void DecreasePlayerNumber()
        {
            // Lower bound is inclusive; the change event fires only when the value actually moves.
            if (playerNumber > minPlayers)
            {
                playerNumber--;
                OnPlayerNumberChanged?.Invoke(playerNumber);
            }
        }

        /// <summary>
        /// Counts every call, so the same id confirming twice counts as two ready players.
        /// </summary>
        public void PlayerConfirmedReady(int id)
        {
            playersReady++;

            // An id with no lobby entry still counts toward readiness; only the icon is skipped.
            Mn_StartingPlayerUiInfo playerUi = startPlayerUiInfos.Find(x => x.GetId() == id);

            if (playerUi != null)
            {
                playerUi.PlayerReady();
            }

            // With playerNumber 3, the third confirmation fires the event; each later one fires it
            // again.
            if (playersReady >= playerNumber)
            {
                // Ready icons are hidden before the event so the next screen starts from a clean
                // lobby.
                foreach (Mn_StartingPlayerUiInfo playerUiInfo in startPlayerUiInfos)
                {
                    playerUiInfo.DeactivePlayerReady();
                }

                OnAllPlayersReady?.Invoke();
            }
        }

        /// <summary>
        /// Conferma il numero di giocatori.
        /// </summary>
        public void Confirm()
        {
            OnPlayerNumberDecided?.Invoke(playerNumber);
        }

        public int GetPlayerNumber () { return playerNumber; }


        /// <summary>
        /// Must run before any connection of a new session, otherwise counters and entries from the
        /// previous one carry over.
        /// </summary>
        public void OnSessionCreated()
        {
            playersConnected = 0;
            playersReady = 0;

            ClearPlayerUiInfo();
        }
        /// <summary>
        /// Aggiorna lo stato dopo la connessione di un giocatore alla sessione.
        /// </summary>
        /// <param name="playerId_str">Id del giocatore connesso confornato in stringa. L'evento su cui è boundata la funzione che triggera e che la lancera ha un singolo parametro tipo stringa </param>
        public void OnPlayerConnect(string playerId_str)
        {
            // Throws on a non-numeric id before any counter changes.
            int playerId = int.Parse(playerId_str);
            playersConnected++;

            // The entry is spawned before the connection event, so listeners can already find it; a
            // reconnecting id keeps the entry it has.
            if (!startPlayerUiInfos.Exists(x => x.GetId() == playerId)) SpawnNewPlayerUiInfo(playerId);

            OnPlayerConnected?.Invoke(playerId);

            // Uses >=, so connections beyond playerNumber fire the all-connected event again.
            if (playersConnected >= playerNumber)
            {
                OnAllPlayersConnected?.Invoke();
            }
        }
        /// <summary>
        /// Aggiorna lo stato dopo la disconnessione di un giocatore dalla sessione.
        /// </summary>
        /// <param name="playerId_str">Id del giocatore connesso confornato in stringa. L'evento su cui è boundata la funzione che triggera e che la lancera ha un singolo parametro tipo stringa </param>
        public void OnPlayerDisconnect(string playerId_str)
        {
            int playerId = int.Parse(playerId_str);

            // The lobby entry stays in the list, so a reconnecting id finds it again.
            playersConnected--;


            OnPlayerDisconnected?.Invoke(playerId);
        }

        /// <summary>
        /// All'interno della lobby, spawna il playerInfo in modo che possa essere visualizzato durante l'attesa di tutti
        /// </summary>
        /// <param name="playerId">id del player che si è appena collegato</param>
        protected virtual void SpawnNewPlayerUiInfo(int playerId)
        {
            Mn_StartingPlayerUiInfo playerUiInfo = playerUiInfoPooler.GetFirstAvailableComponent<Mn_StartingPlayerUiInfo>();

            // Entry is taken from the pool and activated before being moved under the lobby
            // parent.
            playerUiInfoPooler.ActivateComponent(playerUiInfo, false);

            // false keeps the local layout values, as UI layout groups expect.
            playerUiInfo.transform.SetParent(playerUiInfoParent.transform, false);

            playerUiInfo.Setup(playerId);

            startPlayerUiInfos.Add(playerUiInfo);

            ReorderPlayerUiInfos();
        }
        /// <summary>
        /// Dopo che viene creato un nuovo playerInfo nella lobby, li riordina in base al loro id.
        /// </summary>
        private void ReorderPlayerUiInfos()
        {
            // Sorting by id then setting sibling indices makes the display order follow ids, e.g.
            // ids 3,1,2 show as 1,2,3.
            startPlayerUiInfos.Sort((a, b) => a.GetId().CompareTo(b.GetId()));

            for (int i = 0; i < startPlayerUiInfos.Count; i++)
            {
                startPlayerUiInfos[i].transform.SetSiblingIndex(i);
            }
        }
        /// <summary>
        /// Quando l'host si ricollega alla sessione o crea una nuova lobby, pulisce la lista dei playerInfo.
        /// </summary>
        protected virtual void ClearPlayerUiInfo()
        {
            // The list is emptied along with destroying the parent's children, so no stale
            // reference is looked up afterwards.
            startPlayerUiInfos.Clear();

            playerUiInfoParent.DestroyAllChildren();
        }

        public void ChangeNickname(int playerId, string newNickname)
        {
            // Unknown ids are ignored silently.
            Mn_StartingPlayerUiInfo playerInfoToChange = startPlayerUiInfos.Find(x => x.GetId() == playerId);

            if (playerInfoToChange != null)
            {
                playerInfoToChange.ChangeNickname(newNickname);
            }
        }

        public void ChangeCharacter(int id, string value)
        {
            Mn_StartingPlayerUiInfo playerInfoToChange = startPlayerUiInfos.Find(x => x.GetId() == id);

            if (playerInfoToChange != null)
            {
                playerInfoToChange.ChangeCharacter(value);
            }
        }
    }
}
