/*
 * Coordinates one-to-one challenges between players in a shared Unity Lobby, then brings the pair
 * into a Relay-backed Netcode session. A challenger's SendChallenge writes challenge fields into
 * its own lobby player data. The target finds them through CheckForIncomingChallenges, which
 * raises RecievedChallange with a copy of myChallangeStatus. The UI answer returns through
 * onChallangeUIAnswerRecieved, which either publishes a denied status or runs AcceptChallenge,
 * where each side picks host or client from both platforms and the host publishes a Relay join
 * code that the other side polls for. myChallangeStatus and the cached _myPlayerId are shared by
 * every step, and ResetMyChallangeStatus puts the lobby data and local state back to available.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading.Tasks;
using Unity.Netcode;
using Unity.Services.Authentication;
using Unity.Services.Lobbies;
using Unity.Services.Lobbies.Models;
using UnityEngine;

//Manages challenging the guy in the other lobby


public class ChallengeManager : MonoBehaviour
{
    /// <summary>
    /// Inspector-assigned events. The ones raised with a payload receive myChallangeStatus boxed as
    /// object, so listeners get a copy of the struct, not a live reference to this field.
    /// </summary>
    [SerializeField] private GameEvent RecievedChallange = null;
    [SerializeField] private GameEvent AcceptedChallenge = null;
    [SerializeField] private GameEvent DeniedChallange = null;
    [SerializeField] private GameEvent NetworkConnectionEstablished = null;
    
    /// <summary>
    /// Local mirror of the current challenge. Because ChallangeStatus is a struct, assignments like
    /// myChallangeStatus.sourceId = ... change this field in place.
    /// </summary>
    public ChallangeStatus myChallangeStatus;

    /// <summary>
    /// Filled in Start but can be empty if authentication had not finished yet, which is why the
    /// public methods refill it from AuthenticationService when empty.
    /// </summary>
    private string _myPlayerId;
    /// <summary>
    /// Dedupe key for CheckForIncomingChallenges: the source id of the last challenge raised,
    /// paired with _lastRaiseTime.
    /// </summary>
    private string _lastRaisedFromSourceId = null;
    /// <summary>
    /// Starts far in the past so the first comparison against RaiseCooldownSeconds always passes.
    /// </summary>
    private float _lastRaiseTime = -999f;
    /// <summary>
    /// The same challenger is not re-raised within this many real-time seconds. Example: raised at
    /// 10.0s, a poll at 10.1s is skipped, a poll at 10.3s raises again.
    /// </summary>
    private const float RaiseCooldownSeconds = 0.25f;

    /// <summary>
    /// Set by the first instance to run Awake; later instances destroy their GameObject and never
    /// touch it.
    /// </summary>
    public static ChallengeManager Instance { get; private set; }
    private static bool IsWebGL() => Application.platform == RuntimePlatform.WebGLPlayer;
    #region Unity Lifecycle

    private void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
        }
        else
        {
            Destroy(gameObject);
            return;
        }
    }

    private void Start()
    {
        // The null-conditional yields an empty id instead of throwing when the authentication
        // service instance is absent.
        _myPlayerId = AuthenticationService.Instance?.PlayerId ?? string.Empty;
        // Starts as available with every string empty, so later reads of the fields never see
        // null.
        myChallangeStatus = ChallangeStatus.Empty;
        // Runs in Start rather than Awake, so NetworkManager.Singleton must exist by then. If it
        // is missing, no network callbacks are hooked.
        SubscribeToNetworkEvents();
    }
    #endregion
    #region Public Methods
    /// <summary>
    /// Called by the row button on the lobby UI (sender).
    /// Writes our ChallangeStatus into our own PlayerDataObjects.
    /// </summary>
    public async Task<bool> SendChallenge(string targetPlayerId, string targetName)
    {
        // Returns false for no lobby, an empty target, a self-target, or a LobbyServiceException,
        // and true once the player update completes.
        Lobby lobby = LobbyManager.Instance.CurrentLobby;
        if (lobby == null)
        {
            Debug.LogError("❌ SendChallenge: No CurrentLobby.");
            return false;
        }

        if (string.IsNullOrEmpty(_myPlayerId))
        {
            _myPlayerId = AuthenticationService.Instance.PlayerId;
        }

        if (string.IsNullOrEmpty(targetPlayerId))
        {
            Debug.LogError("❌ SendChallenge: targetPlayerId is null/empty.");
            return false;
        }
        if (targetPlayerId == _myPlayerId)
        {
            Debug.LogWarning("⚠️ SendChallenge: Cannot challenge yourself.");
            return false;
        }

        
        // Built before the lobby write, so local state shows challanging even while the update is
        // still in flight.
        myChallangeStatus = new ChallangeStatus
        {
            challangeStatus = challangeStatusValues.challanging,
            targetPlayerId = targetPlayerId,
            targetPlayerName = targetName ?? string.Empty,
            sourcePlayerName = ClientIdentityManager.CurrentPlayerName,
            sourceId = _myPlayerId,
            sourceElo = ClientIdentityManager.Identity.ELO.ToString(),
            sourceLevel = ClientIdentityManager.Identity.playerLevel.ToString(),
        };
        var vis = PlayerDataObject.VisibilityOptions.Member; // lobby peers can read    
        // Written to our own player entry, not the target's; the target learns of it only by
        // reading our data. The key strings come from challangeInfoValues names, so renaming an
        // enum member changes the wire key.
        var data = new Dictionary<string, PlayerDataObject>
        {
            { KeySourceStatus,    new PlayerDataObject(vis, myChallangeStatus.challangeStatus.ToString()) },
            { KeyTargetPlayerId,  new PlayerDataObject(vis, myChallangeStatus.targetPlayerId) },
            { KeySourceId,        new PlayerDataObject(vis, myChallangeStatus.sourceId) },
            { KeySourcePlayerName,new PlayerDataObject(vis, myChallangeStatus.sourcePlayerName) },
            { KeySourceElo,       new PlayerDataObject(vis, myChallangeStatus.sourceElo) },
            { KeySourceLevel,     new PlayerDataObject(vis, myChallangeStatus.sourceLevel) }
        };
        try
        {
            await LobbyService.Instance.UpdatePlayerAsync(
                lobby.Id,
                _myPlayerId,
                new UpdatePlayerOptions { Data = data }
            );
            Debug.Log($"🥷✅ Challenge sent → targetId={targetPlayerId}, targetName={targetName}");
            return true;
        }
        catch (LobbyServiceException e)
        {
            Debug.LogError("❌ Failed to send challenge: " + e.Message);
            return false;
        }
    }

    
    /// <summary>
    /// Scans every other player for a challanging status whose target id equals ours. It does not
    /// stop at the first match, so with two challengers both are raised and myChallangeStatus ends
    /// holding the last one.
    /// </summary>
    public void CheckForIncomingChallenges()
    {
        Lobby lobby = LobbyManager.Instance.CurrentLobby;
        // An empty or missing player list means there is nothing to scan.
        if (lobby == null || lobby.Players == null || lobby.Players.Count == 0)
        {
            return;
        }

        if (string.IsNullOrEmpty(_myPlayerId))
        {
            _myPlayerId = AuthenticationService.Instance.PlayerId;
        }

        List<Player> players = lobby.Players;
        for (int i = 0; i < players.Count; i++)
        {
            Player sourcePlayer = players[i];
            // Skips null entries and our own entry, so a status we published ourselves is never
            // read back as incoming.
            if (sourcePlayer == null || sourcePlayer.Id == _myPlayerId)
            {
                continue;
            }

            Dictionary<string, PlayerDataObject> data = sourcePlayer.Data;
            if (data == null)
            {
                continue;
            }

            if (!data.TryGetValue(KeySourceStatus, out PlayerDataObject statusData))
            {
                continue;
            }
            // Compares against the enum name text, e.g. "challanging"; any other status, including
            // accepted or denied, is ignored.
            if (!string.Equals(statusData.Value, StatusChallanging))
            {
                continue;
            }

            if (!data.TryGetValue(KeyTargetPlayerId, out PlayerDataObject targetData))
            {
                continue;
            }
            string targetPlayerId = targetData.Value;
            // Only challenges aimed at our id count. Ordinal string equality means a null target
            // id never matches a non-null own id.
            if (!string.Equals(targetPlayerId, _myPlayerId))
            {
                continue;
            }

            // The remaining fields are optional; a missing key leaves the out value null and the
            // field becomes an empty string.
            data.TryGetValue(KeySourcePlayerName, out PlayerDataObject nameData);
            string sourcePlayerName = nameData?.Value ?? string.Empty;

            data.TryGetValue(KeySourceId, out PlayerDataObject idData);
            string sourceId = idData?.Value ?? string.Empty;

            data.TryGetValue(KeySourceElo, out PlayerDataObject eloData);
            string challengerElo = eloData?.Value ?? string.Empty;

            data.TryGetValue(KeySourceLevel, out PlayerDataObject levelData);
            string challengerLevel = levelData?.Value ?? string.Empty;
            
            // Skips only a repeat from the same source within the cooldown; a different challenger
            // is raised immediately.
            if (_lastRaisedFromSourceId == sourceId &&
                (Time.realtimeSinceStartup - _lastRaiseTime) < RaiseCooldownSeconds)
            {
                continue;
            }

            // Mutates the shared struct field so the raised payload and later AcceptChallenge read
            // the challenger's data.
            myChallangeStatus.challangeStatus = challangeStatusValues.challanged;
            myChallangeStatus.sourcePlayerName = sourcePlayerName;
            myChallangeStatus.sourceId = sourceId;
            myChallangeStatus.sourceElo = challengerElo;
            myChallangeStatus.sourceLevel = challengerLevel;
            myChallangeStatus.targetPlayerId = targetPlayerId;
            
            Debug.Log($"⚔ Received challenge from {myChallangeStatus.sourcePlayerName} ({myChallangeStatus.sourceId})");
            RecievedChallange.Raise(this, myChallangeStatus);
            // Stamped after raising, so the cooldown window starts from this raise.
            _lastRaisedFromSourceId = sourceId;
            _lastRaiseTime = Time.realtimeSinceStartup;
        }
    }
    #endregion
    
        /// <summary>
        /// Lobby player-data keys for the Relay join code and the WebSocket flag, written by the
        /// host and read by the joining side.
        /// </summary>
        public static readonly string KEY_RELAYCODE = "relayCode";
        public static readonly string KEY_RELAYWS = "relayWs";
        /// <summary>
        /// Works for either role: if our id is the stored source id we sent the challenge,
        /// otherwise we received it. Returns early with no lobby or no opponent found in the lobby.
        /// </summary>
        public async Task AcceptChallenge()
        {
            string challengerId = myChallangeStatus.sourceId;
            Debug.Log($"🥷 Accepeting challange from {challengerId}");
            if (LobbyManager.Instance.CurrentLobby == null)
                return;

            string myPlayerId = AuthenticationService.Instance.PlayerId;
            Debug.Log($"🥷 I am {myPlayerId}");

            // Make sure we aren't in some other relay session
            if (RelayManager.Instance != null)
                await RelayManager.Instance.LeaveRelaySessionAsync(clearLobbyMetadata: true);
            // Raised before any host or client work starts, so listeners see acceptance even if
            // the Relay steps later fail.
            AcceptedChallenge.Raise(this);
            myChallangeStatus.challangeStatus = challangeStatusValues.accepted;
            // Find the current lobby and whether we are the host
            Lobby lobby = LobbyManager.Instance.CurrentLobby;
            
            bool iAmWebGL = IsWebGL();
            
            Player opponent;
            // When we are the challenger the opponent is the stored target; otherwise it is the
            // stored source.
            if (challengerId == myPlayerId)
            {
                opponent = lobby.Players.Find(p => p.Id == myChallangeStatus.targetPlayerId);
            }
            else
            {
                opponent = lobby.Players.Find(p => p.Id == myChallangeStatus.sourceId);
            }
            
            if (opponent == null)
            {
                Debug.LogError("Opponent is null!!");
                return;
            }
            bool opponentIsWebGL = false;
            // The opponent counts as WebGL only when its "platform" data value contains "WebGL";
            // with no such key it is treated as non-WebGL.
            if (opponent != null && opponent.Data != null &&
                opponent.Data.TryGetValue("platform", out PlayerDataObject p))
            {
                opponentIsWebGL = p.Value != null && p.Value.Contains("WebGL");
                Debug.Log($"🥷 oponent Data Obj {p.Value}");
                Debug.Log($"🥷 oponent Is WebGL {opponentIsWebGL}");
            }
            
            bool amIHost;
            // With mixed platforms the non-WebGL side hosts. Example: we are WebGL and the
            // opponent is desktop, so amIHost = !true && false = false. With matching platforms
            // the challenger hosts.
            if (iAmWebGL != opponentIsWebGL)
            {
                Debug.Log($"🥷 Mixed platforms");
                amIHost = !iAmWebGL && opponentIsWebGL;
                Debug.Log($"🥷 I am host {amIHost} | iAmWebGL {iAmWebGL} opponentIsWebGL {opponentIsWebGL}");
            } else {
                amIHost = challengerId == myPlayerId;
            }
            // WebSockets are used whenever either side is WebGL, and the flag is published so the
            // joiner uses the same transport.
            bool useWs = iAmWebGL || opponentIsWebGL;

            if (amIHost)
            {
                Debug.Log($"🥷 Starting Host (ws={useWs})");
                // Start the Relay host
                string joinCode = await RelayManager.Instance.StartRelayHostAsync(maxConnections: 4, useWebSockets: useWs);
                if (string.IsNullOrEmpty(joinCode))
                {
                    Debug.LogError("Failed to start host.");
                    return;
                }
                // Publishes the join code, the transport flag as "1" or "0", and the accepted
                // status on our own player entry for the opponent to read.
                var data = new Dictionary<string, PlayerDataObject>
                {
                    { KEY_RELAYCODE, new PlayerDataObject(PlayerDataObject.VisibilityOptions.Member, joinCode) },
                    { KEY_RELAYWS,  new PlayerDataObject(PlayerDataObject.VisibilityOptions.Member, useWs ? "1" : "0") },
                    { KeySourceStatus, new PlayerDataObject(PlayerDataObject.VisibilityOptions.Member, StatusAccepted)}
                };
                await LobbyService.Instance.UpdatePlayerAsync(
                    lobby.Id,
                    myPlayerId,
                    new UpdatePlayerOptions { Data = data }
                );
            }
            else
            {
                Debug.Log($"I am not host Host (ws={useWs})");
                var data = new Dictionary<string, PlayerDataObject>
                {
                    { KeySourceStatus, new PlayerDataObject(PlayerDataObject.VisibilityOptions.Member, StatusAccepted)}
                };
            // The non-host marks itself accepted first, then polls the host's entry for the join
            // code.
            await LobbyService.Instance.UpdatePlayerAsync(
                    lobby.Id,
                    myPlayerId,
                    new UpdatePlayerOptions { Data = data }
                );
            
                // Wait for the host to write the join code (with simple retries)
                string joinCode = null;
                bool hostWs = false;
                // retries-- > 0 yields at most 12 passes from 12, each after a one-second delay;
                // the loop also ends as soon as a join code is found.
                int retries = 12;              // ~12 seconds total if 1s delay each
                while (string.IsNullOrEmpty(joinCode) && retries-- > 0)
                {
                    Debug.Log($"🥷 waiting 1s");
                    await Task.Delay(1000);
                    Debug.Log($"✅ Delay complete, proceeding with AcceptChallenge logic");

                    // Reads CurrentLobby fresh each pass, so the code appears only once that lobby
                    // snapshot has been replaced or updated between passes.
                    Player hostPlayer = LobbyManager.Instance.CurrentLobby?.Players.Find(p => p.Id == opponent?.Id);
                    if(hostPlayer == null) { Debug.LogError("hostPlayer is null!!");    }

                    if(hostPlayer != null && hostPlayer.Data == null ) { Debug.LogError("hostPlayer.data is null!!"); }
                    if (hostPlayer != null && hostPlayer.Data != null)
                    {
                        Debug.Log($"🥷Trying to fetch relay code");
                        if (hostPlayer.Data.TryGetValue(KEY_RELAYCODE, out PlayerDataObject rc))
                            joinCode = rc.Value;
                        
                        if (hostPlayer.Data.TryGetValue(KEY_RELAYWS, out PlayerDataObject rw))
                            hostWs = (rw.Value == "1");
                    } else
                    {
                        Debug.Log($"🥷 hostPlayer {hostPlayer} and hostPlayer.Data {hostPlayer?.Data}");
                    }
                }

                if (!string.IsNullOrEmpty(joinCode))
                {
                    Debug.Log($"🥷 found joinCode {joinCode} {hostWs})");
                    // On success this side raises NetworkConnectionEstablished itself; the host
                    // raises it from OnClientConnected.
                    bool joined = await RelayManager.Instance.JoinRelayClientAsync(joinCode, useWebSockets: hostWs);
                    if (!joined)
                    {
                        Debug.LogError("🥷 ❌ JoinRelayClientAsync failed.");
                    } else
                    {
                        NetworkConnectionEstablished.Raise(this, myChallangeStatus);
                        Debug.Log("🥷 NetworkConnectionEstablished)"); }
                    
                }
                else
                {
                    Debug.LogError("❌ Could not find join code from host");
                    
                }
            }
        }
        
        #region Relay Manager
        private void OnEnable()
        {
        }
       /// <summary>
       /// Hooks server start, client connect, disconnect and approval callbacks. OnDestroy removes
       /// the same four handlers.
       /// </summary>
       void SubscribeToNetworkEvents()
        {
            var nm = NetworkManager.Singleton;
            if (nm == null)
            {
                Debug.LogError("[NetListeners] No NetworkManager.Singleton in scene.");
                return;
            }

            nm.OnServerStarted            += OnServerStarted;
            nm.OnClientConnectedCallback  += OnClientConnected;
            nm.OnClientDisconnectCallback += OnClientDisconnected;
            nm.ConnectionApprovalCallback += OnConnectionApproval;
        }
        private void OnServerStarted()
        {
            Debug.Log("[Net] Server started (host side).");
        }
        
    /// <summary>
    /// Unsubscribes so the singleton NetworkManager keeps no delegates pointing at a destroyed
    /// component.
    /// </summary>
    private void OnDestroy()
    {
        var nm = NetworkManager.Singleton;
        if (nm == null) return;

        nm.OnServerStarted            -= OnServerStarted;
        nm.OnClientConnectedCallback  -= OnClientConnected;
        nm.OnClientDisconnectCallback -= OnClientDisconnected;
        nm.ConnectionApprovalCallback -= OnConnectionApproval;
    }

    /// <summary>
    /// Every request is approved and gets a player object; no request data is inspected.
    /// </summary>
    private void OnConnectionApproval(
        NetworkManager.ConnectionApprovalRequest req,
        NetworkManager.ConnectionApprovalResponse resp
    )
    {
        // this is the host nm receiving a connection request
        resp.Approved = true;
        resp.CreatePlayerObject = true;

        Debug.Log($"[Net] Approval for client {req.ClientNetworkId}: approved={resp.Approved}");
    }

    private void OnClientConnected(ulong clientId)
    {
        // Only the server side counts connections; on a client the callback just logs whether it
        // was our own connection.
        if (NetworkManager.Singleton.IsServer)
        {
            Debug.Log($"[Net] (HOST) Client connected: {clientId}");
            int count = NetworkManager.Singleton.ConnectedClientsList.Count;
            Debug.Log($"[Net] Connected count = {count}");
            // Two or more connected clients means the opponent has arrived alongside the host's
            // own client, so the match can start.
            if (count >= 2)
            {
                NetworkConnectionEstablished.Raise(this, myChallangeStatus);
                return;
            }
        }
        else  // Client site
        {
            if (clientId == NetworkManager.Singleton.LocalClientId)
            {
                Debug.Log("[Net] (CLIENT) I finished connecting to the host.");
            }
            else
            {
                Debug.Log($"[Net] (CLIENT) Another client joined: {clientId}");
            }
        }
    }
        private void OnClientDisconnected(ulong clientId)
        {
            Debug.Log($"❌ Client {clientId} disconnected.");
        }
        #endregion
        
        private static string ParseRelayCodeFromStatus(string statusValue)
        {
            if (string.IsNullOrEmpty(statusValue)) return null;
            int idx = statusValue.IndexOf("rc=", StringComparison.Ordinal);
            if (idx < 0) return null;
            idx += "rc=".Length;
            int end = statusValue.IndexOfAny(new[] { '|', ';', ',' }, idx);
            return end < 0 ? statusValue.Substring(idx) : statusValue.Substring(idx, end - idx);
        }

        /// <summary>
        /// The UI answered, either Accept or Deny the challenge. 
        /// </summary>
        public async void onChallangeUIAnswerRecieved(Component sender, object data)
        {
            if ((bool)data == true)
            {
                await AcceptChallenge();
            }
            else
            {
                // Only the status key is written, and challangeInfoValues.status.ToString() is the
                // same string as KeySourceStatus, so peers see "denied" where they look for the
                // status.
                myChallangeStatus.challangeStatus = challangeStatusValues.denied;

                var data2 = new Dictionary<string, PlayerDataObject>
                {
                    { challangeInfoValues.status.ToString(), new PlayerDataObject( PlayerDataObject.VisibilityOptions.Member, StatusDenied) }
                };

                await LobbyService.Instance.UpdatePlayerAsync(
                    LobbyManager.Instance.CurrentLobby.Id,
                    AuthenticationService.Instance.PlayerId,
                    new UpdatePlayerOptions { Data = data2 }
                );
            }
        }

        /// <summary>
        /// Resets our player's challengestatus to default values.
        /// </summary>
        /// <returns></returns>
        public async Task ResetMyChallangeStatus()
        {
            if (LobbyManager.Instance.CurrentLobby == null)
            { return; }
            
            if (string.IsNullOrEmpty(_myPlayerId))
            {
                _myPlayerId = AuthenticationService.Instance.PlayerId;
            }

            var vis = PlayerDataObject.VisibilityOptions.Member;
            // Writes available and blanks the target and source ids. The name, Elo and level keys
            // are not in this update.
            var data = new Dictionary<string, PlayerDataObject>(5)
            {
                { KeySourceStatus,   new PlayerDataObject(vis, StatusAvailable) },
                { KeyTargetPlayerId, new PlayerDataObject(vis, string.Empty) },
                { KeySourceId,       new PlayerDataObject(vis, string.Empty) },
            };

            try
            {
                await LobbyService.Instance.UpdatePlayerAsync(
                    LobbyManager.Instance.CurrentLobby.Id,
                    _myPlayerId,
                    new UpdatePlayerOptions { Data = data }
                );

                // Locally mirror the cleared state
                myChallangeStatus = ChallangeStatus.Empty;
                _lastRaisedFromSourceId = null;          // also reset dedupe key
                _lastRaiseTime = -999f;                  // reset cooldown
                Debug.Log("🧹 Player challangestatus reset");
            }
            catch (LobbyServiceException e)
            {
                Debug.LogError("❌ Failed to reset player status: " + e.Message);
            }
        }
        private IEnumerator checkForIncomingChallangesCoroutine(float waitTimeSeconds)
        {
            WaitForSecondsRealtime delay = new WaitForSecondsRealtime(waitTimeSeconds);
            while (true)
            {
                CheckForIncomingChallenges();
                yield return delay;
            }
        }
        
       
        /// <summary>
        /// Value type shared as both local state and event payload. Empty returns a fresh instance
        /// each time it is read.
        /// </summary>
        public struct ChallangeStatus
        {
            public challangeStatusValues challangeStatus;
            public string targetPlayerId;
            public string targetPlayerName;
            public string sourcePlayerName;
            public string sourceId;
            public string sourceElo;
            public string sourceLevel;
            
            public static ChallangeStatus Empty =>
                new ChallangeStatus
                {
                    challangeStatus   = challangeStatusValues.available,
                    targetPlayerId    = string.Empty,
                    targetPlayerName  = string.Empty,
                    sourcePlayerName  = string.Empty,
                    sourceId          = string.Empty,
                    sourceElo         = string.Empty,
                    sourceLevel       = string.Empty
                };
        }

        /// <summary>
        /// Member names double as lobby data keys through ToString, e.g. status becomes "status".
        /// </summary>
        public enum challangeInfoValues { status, targetPlayerId, sourcePlayerName, sourceId, sourceElo, sourceLevel }
        public static readonly string KeySourceStatus     = challangeInfoValues.status.ToString();
        public static readonly string KeyTargetPlayerId   = challangeInfoValues.targetPlayerId.ToString();
        public static readonly string KeySourcePlayerName = challangeInfoValues.sourcePlayerName.ToString();
        public static readonly string KeySourceId         = challangeInfoValues.sourceId.ToString();
        public static readonly string KeySourceElo         = challangeInfoValues.sourceElo.ToString();
        public static readonly string KeySourceLevel         = challangeInfoValues.sourceLevel.ToString();
        public static readonly string KeySourceLocale = "locale";
        public static readonly string KeySourcePlatform = "platform";
        
        /// <summary>
        /// Status texts are the enum member names, e.g. "accepted", and are compared as exact
        /// strings against lobby data.
        /// </summary>
        public static readonly string StatusAccepted    = challangeStatusValues.accepted.ToString();
        public static readonly string StatusAvailable   = challangeStatusValues.available.ToString();
        public static readonly string StatusChallanged  = challangeStatusValues.challanged.ToString();
        public static readonly string StatusChallanging = challangeStatusValues.challanging.ToString();
        public static readonly string StatusDenied      = challangeStatusValues.denied.ToString();
        public static readonly string StatusLoggedOut   = challangeStatusValues.loggedOut.ToString();
        public static readonly string StatusInProgress  = challangeStatusValues.inProgress.ToString();
        public enum challangeStatusValues
        {
            available,
            challanged,
            challanging,
            denied,
            accepted,
            loggedOut,
            inProgress
        }
    
}
