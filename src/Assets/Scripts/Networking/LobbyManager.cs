/*
 * Manages the local player's place in a Unity Lobby service lobby. It signs in if needed, then
 * joins the first listed lobby with a free slot or creates its own. While this client owns the
 * lobby it keeps it alive with heartbeats, and every lobby event is passed on to
 * ChallengeManager's challenge state and to the lobby UI. CurrentLobby and myLobbyID are the
 * shared state: myLobbyID holds an id only while this client owns CurrentLobby, and itsMyLobby
 * uses that to decide between delete and leave, to allow status writes and to keep the heartbeat
 * running. Create or join comes first, then the event subscription. Leaving stops the heartbeat,
 * unsubscribes and clears CurrentLobby.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Threading.Tasks;
using Unity.Collections;
using Unity.Services.Authentication;
using Unity.Services.Leaderboards;
using Unity.Services.Lobbies;
using Unity.Services.Lobbies.Models;
using UnityEngine;
using UnityEngine.UIElements;


public class LobbyManager : MonoBehaviour
{

    /// <summary>
    /// Each value is stored as its ToString() text under the "lobbyStatus" lobby data key, so
    /// renaming a member changes the string that other clients read.
    /// </summary>
    public enum LobbyStatusValues
    {
        open,
        full,
        starting,
        inGame,
        closed
    }

    private string playerName;
    /// <summary>
    /// Passed as the max player count when creating a lobby. With 2, the lobby counts as full once
    /// the creator and one joiner are inside.
    /// </summary>
    private int maxPlayerSlots = 2;
    /// <summary>
    /// Subscription handle. It is non-null only while subscribed and is set back to null by
    /// UnsubscribeFromLobbyEvents.
    /// </summary>
    private ILobbyEvents m_LobbyEvents;
    [SerializeField] private GameEvent PlayerJoinedEvent;
    [SerializeField] private GameEvent PlayerLeftEvent;

    /// <summary>
    /// Assigned in Awake, so the last LobbyManager to wake becomes the instance.
    /// </summary>
    public static LobbyManager Instance { get; private set; }
    public Lobby CurrentLobby { get; private set; }

    /// <summary>
    /// Set to the new lobby's id on create and emptied on join and after deleting, so it marks
    /// ownership of CurrentLobby.
    /// </summary>
    public string myLobbyID;

    private bool itsMyLobby
    {
        // All three checks are needed so that a null lobby or an empty id never counts as owned,
        // for example after JoinLobby has cleared myLobbyID.
        get { return CurrentLobby != null && !string.IsNullOrEmpty(myLobbyID) && myLobbyID == CurrentLobby.Id; }
    }

    /// <summary>
    /// Built once in Start, so every join sends the name, ELO and level captured at that moment.
    /// JoinLobby depends on Start having run first.
    /// </summary>
    private JoinLobbyByIdOptions JoinLobbyOptions;
    private Dictionary<string, PlayerDataObject> joinLobbyData;

    [SerializeField] LobbyUIController lobbyUI;
    /// <summary>
    /// Kept so StopHeartbeat can stop the running coroutine before a new one starts or the lobby is
    /// left.
    /// </summary>
    private Coroutine heartbeatCo;


    private void Awake()
    {
        Instance = this;
    }

    void Start()
    {
        JoinLobbyOptions = new JoinLobbyByIdOptions
        {
            Player = CreateLocalPlayer(),
        };
    }

    /// <summary>
    /// Builds the Player under the current authenticated player id. It carries six public data
    /// entries keyed by ChallengeManager constants, so every lobby member can read them. All values
    /// are strings: ELO and level go through ToString(), and the challenge status always starts as
    /// "available".
    /// </summary>
    private static Player CreateLocalPlayer()
    {
        return new Player
        (
            AuthenticationService.Instance.PlayerId,
            null,
            new Dictionary<string, PlayerDataObject>
            {
                { ChallengeManager.KeySourcePlayerName, new PlayerDataObject(
                    PlayerDataObject.VisibilityOptions.Public,
                    ClientIdentityManager.Identity.playerName)},
                { ChallengeManager.KeySourceElo, new PlayerDataObject(
                    PlayerDataObject.VisibilityOptions.Public,
                    ClientIdentityManager.Identity.ELO.ToString())},
                { ChallengeManager.KeySourceLevel, new PlayerDataObject(
                    PlayerDataObject.VisibilityOptions.Public,
                    ClientIdentityManager.Identity.playerLevel.ToString())},
                { ChallengeManager.KeySourceStatus, new PlayerDataObject(
                    PlayerDataObject.VisibilityOptions.Public,
                    ChallengeManager.challangeStatusValues.available.ToString())},
                { ChallengeManager.KeySourcePlatform, new PlayerDataObject(
                    PlayerDataObject.VisibilityOptions.Public,
                    Application.platform.ToString())},
                { ChallengeManager.KeySourceLocale, new PlayerDataObject(
                    PlayerDataObject.VisibilityOptions.Public,
                    CultureInfo.CurrentCulture.Name)},
            }
        );
    }

    /// <summary>
    /// Initializes services and signs in anonymously only when UnityAuthenticator reports it is not
    /// initialized. It then tries each listed lobby in order and falls back to creating one.
    /// </summary>
    public async Task SignInAndJoinLobby()
    {
        {
            if (!UnityAuthenticator._isInitialized)
            {
                await UnityAuthenticator.InitializeUnityServicesWithEnv();
                if (!AuthenticationService.Instance.IsSignedIn)
                {
                    await AuthenticationService.Instance.SignInAnonymouslyAsync();
                }
                Debug.LogWarning("✅ LogManager: Forced Signed in with player ID: " + AuthenticationService.Instance.PlayerId);
            }
        }

        // CreateOwnLobbyAsync writes this cached value as "creatorName", so a lobby created
        // without this method having run gets whatever the field held before, null at first.
        playerName = UnityAuthenticator.UnityPlayerName;

        try
        {
            var queried = await GetLobbies();
            if (queried.Results.Count > 0)
            {

                // Lobbies with no free slot are skipped. For example, with results [A: 0 slots, B:
                // 1 slot], A is passed over and B is joined. JoinLobby swallows its own service
                // errors, so a failed join shows up only as CurrentLobby staying unchanged and the
                // loop goes on.
                for (int i = 0; i < queried.Results.Count; i++)
                {
                    if (queried.Results[i].AvailableSlots > 0)
                    {
                        Debug.Log("Available slots are " +  queried.Results[i].AvailableSlots);
                        await JoinLobby(queried.Results[i].Id, queried.Results[i].Name);
                        if (CurrentLobby != null) break;
                    }
                }


                // Reached when every candidate was full or every join failed, so the player still
                // ends up in a lobby.
                if (CurrentLobby == null)
                {
                    await CreateOwnLobbyAsync();
                }
            }
            else
            {
                await CreateOwnLobbyAsync();
            }
        }
        catch (LobbyServiceException ex)
        {
            Debug.LogError("LobbyManager error: " + ex.Message);
        }
    }

    /// <summary>
    /// async void wrapper for callers that cannot await. An exception thrown inside cannot be
    /// caught by the caller.
    /// </summary>
    public async void CreateOwnLobby()
    {
        await CreateOwnLobbyAsync();
    }

    public async Task CreateOwnLobbyAsync()
    {

        // Only a lobby joined from someone else is left first. That leave runs with cleanup, so
        // the heartbeat and event subscription are torn down before the new lobby exists.
        if (CurrentLobby != null && !itsMyLobby)
        {
            await LeaveCurrentLobbyAsync();
        }

        // Lobby-level public data that describes the creator, using its own literal keys rather
        // than the ChallengeManager player keys. "lobbyStatus" starts as open and is later
        // rewritten by SetLobbyStatus and EvaluateAndUpdateLobbyStatusAsync.
        var createOptions = new CreateLobbyOptions
        {
            Player = CreateLocalPlayer(),
            Data = new System.Collections.Generic.Dictionary<string, DataObject>
            {
                {
                    "creatorId",
                    new DataObject(DataObject.VisibilityOptions.Public, AuthenticationService.Instance.PlayerId)
                },
                {
                    "creatorName",
                    new DataObject(DataObject.VisibilityOptions.Public, playerName)
                },
                {
                    "creatorElo",
                    new DataObject(DataObject.VisibilityOptions.Public, ClientIdentityManager.Identity.ELO.ToString())
                },
                {
                    "creatorLevel",
                    new DataObject(DataObject.VisibilityOptions.Public, ClientIdentityManager.Identity.playerLevel.ToString())
                },
                {
                    "creatorStatus",
                    new DataObject(DataObject.VisibilityOptions.Public, ChallengeManager.challangeStatusValues.available.ToString())
                },
                {
                    "lobbyStatus",
                    new DataObject(DataObject.VisibilityOptions.Public, LobbyManager.LobbyStatusValues.open.ToString())
                },
                {
                    "platform",
                    new DataObject(DataObject.VisibilityOptions.Public, Application.platform.ToString())
                },
                {
                    "locale",
                    new DataObject(DataObject.VisibilityOptions.Public, CultureInfo.CurrentCulture.Name)
                }
            }
        };

        CurrentLobby = await LobbyService.Instance.CreateLobbyAsync(UnityAuthenticator.UnityPlayerName + " Lobby", maxPlayerSlots, createOptions);
        // myLobbyID must be set before StartOrRestartHeartbeat, because the heartbeat only starts
        // when itsMyLobby is already true.
        myLobbyID = CurrentLobby.Id;

        Debug.Log($"Successfully created Lobby {CurrentLobby.Name}");
        StartOrRestartHeartbeat();

        // Subscribes after CurrentLobby is set, since the subscription uses its id.
        await SubscribeToLobbyEventsSafe();

        lobbyUI?.ShowLobbiesAndPlayers();
    }


    /// <summary>
    /// A joined lobby gets an empty myLobbyID. As a result no heartbeat is sent for it, and leaving
    /// it removes this player instead of deleting the lobby.
    /// </summary>
    public async Task JoinLobby(string lobbyID, string lobbyName)
    {
        try
        {
            // Sends the Player built in Start. A service error skips the lines below, so
            // CurrentLobby keeps its previous value.
            CurrentLobby = await LobbyService.Instance.JoinLobbyByIdAsync(lobbyID, JoinLobbyOptions);
            myLobbyID = "";
            Debug.Log($"Joined lobby: {lobbyName}");
            await SubscribeToLobbyEventsSafe();

            lobbyUI.ShowLobbiesAndPlayers();

        }
        catch (LobbyServiceException e)
        {
            Debug.LogError($"JoinLobby failed: {e.Message}");
        }
    }


    //friendly leave – owner closes, member exits
    public void LeaveCurrentLobby() // still used by Button in Lobbyview
    {
        // The returned Task is discarded, so this returns before the leave has finished.
        LeaveCurrentLobbyAsync();
    }

    /// <summary>
    /// Leaves the Relay session first. The owner then deletes the lobby and anyone else removes
    /// only themselves. With no current lobby it only logs, and nothing is reset. Passing
    /// withCleanUp false skips the local teardown, as OnApplicationQuit does after unsubscribing on
    /// its own.
    /// </summary>
    public async Task LeaveCurrentLobbyAsync(bool withCleanUp = true)
    {
        if (CurrentLobby == null)
        {
            Debug.LogWarning("🚪 LeaveCurrentLobby() called but no current lobby exists.");
            return;
        }

        try
        {
            // tell the relay manager we are leaving the Relay session
            if (RelayManager.Instance != null)
            {
                await RelayManager.Instance.LeaveRelaySessionAsync(true);
            }

            if (itsMyLobby)
            {
                //Deleting my Lobby
                Debug.Log("🗑 Deleting my lobby: " + CurrentLobby.Id);
                await LobbyService.Instance.DeleteLobbyAsync(CurrentLobby.Id);
                // Clearing the id makes itsMyLobby false, which also ends the heartbeat loop at
                // its next check.
                myLobbyID = "";
            }
            else
            {
                // Leaving someone else's lobby
                Debug.Log("🚪 Leaving lobby: " + CurrentLobby.Id);
                await LobbyService.Instance.RemovePlayerAsync(
                    CurrentLobby.Id,
                    AuthenticationService.Instance.PlayerId
                );
            }
        }
        catch (LobbyServiceException e)
        {
            Debug.LogError("❌ Failed to leave/delete lobby: " + e.Message);
        }
        finally
        {
            // Runs in finally, so the local challenge state is emptied even when the delete or
            // remove call threw.
            ChallengeManager.Instance.myChallangeStatus = ChallengeManager.ChallangeStatus.Empty;

            if (withCleanUp)
            {
                await CleanUpAfterLobbyExit();
            }
        }
    }

    private async Task CleanUpAfterLobbyExit()
    {
        // Stops the heartbeat and unsubscribes before clearing CurrentLobby, so no heartbeat or
        // event handler runs against a lobby that is gone.
        StopHeartbeat();
        await UnsubscribeFromLobbyEvents();

        CurrentLobby = null;
        Debug.Log("✅ Successfully left the lobby.");

        if (lobbyUI != null)
        {
            // CurrentLobby is already null here, so the title shows the fallback text from
            // GetSafeLobbyName.
            lobbyUI.Title.text = GetSafeLobbyName();
            lobbyUI.ClearLobbyPlayers();
        }
    }

    public string GetSafeLobbyName()
    {
        // Gives a fixed fallback text whenever there is no lobby or the lobby has no name.
        return CurrentLobby?.Name ?? "No Lobby Joined";
    }

    //queries all Lobbies
    public static async Task<QueryResponse> GetLobbies()
    {
        // Uses default query options, so SignInAndJoinLobby walks the results in the order the
        // service returns them.
        QueryResponse lobbies = await LobbyService.Instance.QueryLobbiesAsync();
        foreach (Lobby lobby in lobbies.Results)
        {
            Debug.Log("found " + lobby.Name);
        }
        return lobbies;
    }

    /// <summary>
    /// Returns a new list holding every player in CurrentLobby, the local player included, since
    /// nothing is filtered. Callers can change the list without touching the lobby model. Without a
    /// lobby the list is empty.
    /// </summary>
    public List<Player> GetOtherPlayers()
    {
        var result = new System.Collections.Generic.List<Player>();

        if (CurrentLobby != null && CurrentLobby.Players != null)
        {
            foreach (var p in CurrentLobby.Players)
            {
                result.Add(p);
            }
        }
        else
        {
            Debug.LogWarning("Current Lobby is null, no players to return");
        }
        return result;
    }


    public async Task SetLobbyStatus(LobbyManager.LobbyStatusValues status)
    {
        // Only the owner may write lobby data. Other callers return without a log.
        if (CurrentLobby == null || !itsMyLobby) return;

        try
        {
            // Only the "lobbyStatus" key is sent. The Lobby returned by the update is not kept, so
            // CurrentLobby shows the new value only after OnLobbyChanged applies the matching
            // event.
            await LobbyService.Instance.UpdateLobbyAsync(CurrentLobby.Id, new UpdateLobbyOptions
            {
                Data = new System.Collections.Generic.Dictionary<string, DataObject>
                {
                    { "lobbyStatus",
                      new DataObject(DataObject.VisibilityOptions.Public,
                                     status.ToString())
                    }
                }
            });

            Debug.Log($"lobbyStatus set → {status}");
        }
        catch (LobbyServiceException e)
        {
            Debug.LogError("failed to set lobbyStatus: " + e.Message);
        }
    }

    /// <summary>
    /// Returns true only when the stored status differed from the computed one and the write
    /// succeeded. OnLobbyChanged uses that result to decide whether to refresh the UI.
    /// </summary>
    private async Task<bool> EvaluateAndUpdateLobbyStatusAsync()
    {
        if (CurrentLobby == null || !itsMyLobby)
            return false;

        // Current + max players
        int currentCount = CurrentLobby.Players != null ? CurrentLobby.Players.Count : 0;
        int max = CurrentLobby.MaxPlayers;
        // Example: with MaxPlayers 2 and 2 players the result is "full". After one leaves, 1 of 2
        // gives "open". Any other stored value, such as starting or inGame, differs from this
        // result and is replaced by it.
        string newStatus = (currentCount >= max)
            ? LobbyStatusValues.full.ToString()
            : LobbyStatusValues.open.ToString();

        // Current stored status (if any)
        string oldStatus = null;
        // A missing key or a null entry leaves oldStatus null, which never equals the computed
        // string, so the status gets written.
        if (CurrentLobby.Data != null &&
            CurrentLobby.Data.TryGetValue("lobbyStatus", out var st) &&
            st != null)
        {
            oldStatus = st.Value;
        }

        // Nothing to do
        if (oldStatus == newStatus)
            return false;

        try
        {
            await LobbyService.Instance.UpdateLobbyAsync(CurrentLobby.Id, new UpdateLobbyOptions
            {
                Data = new Dictionary<string, DataObject>
                {
                    { "lobbyStatus", new DataObject(DataObject.VisibilityOptions.Public, newStatus) }
                }
            });

            Debug.Log($"🔄 lobbyStatus updated → {newStatus} (players {currentCount}/{max})");
            return true;
        }
        catch (LobbyServiceException e)
        {
            Debug.LogError($"⚠️ failed to update lobbyStatus: {e.Message}");
            return false;
        }
    }

    /// <summary>
    /// Drops any earlier subscription first, so only one handle is ever held in m_LobbyEvents, then
    /// wires seven callbacks.
    /// </summary>
    private async Task SubscribeToLobbyEventsSafe()
    {
        if (CurrentLobby == null) return;

        await UnsubscribeFromLobbyEvents();

        var callbacks = new LobbyEventCallbacks();
        callbacks.LobbyChanged += OnLobbyChanged;
        callbacks.PlayerJoined += OnPlayerJoined;
        callbacks.PlayerLeft += OnPlayerLeft;
        callbacks.PlayerDataChanged += OnPlayerDataChanged;
        callbacks.DataChanged += OnLobbyDataChanged;
        callbacks.KickedFromLobby += OnKickedFromLobby;
        callbacks.LobbyEventConnectionStateChanged += OnLobbyEventConnectionStateChanged;

        try
        {
            m_LobbyEvents = await LobbyService.Instance.SubscribeToLobbyEventsAsync(CurrentLobby.Id, callbacks);
            Debug.Log("Successfully subscribed to Lobby Events");
        }
        catch (LobbyServiceException ex)
        {
            // An existing subscription is only logged. Every other reason is rethrown to the
            // caller, which leaves m_LobbyEvents null.
            switch (ex.Reason)
            {
                case LobbyExceptionReason.AlreadySubscribedToLobby:
                    Debug.LogWarning("Already subscribed to lobby[" + CurrentLobby.Id + "]. " + ex.Message);
                    break;
                case LobbyExceptionReason.SubscriptionToLobbyLostWhileBusy:
                    Debug.LogError("Subscription lost while busy. " + ex.Message); 
                    throw;
                case LobbyExceptionReason.LobbyEventServiceConnectionError:
                    Debug.LogError("Failed to connect to lobby events. " + ex.Message);
                    throw;
                default:
                    throw;
            }
        }
    }

    /// <summary>
    /// Only logs. The lobby model itself is updated in OnLobbyChanged through ApplyToLobby.
    /// </summary>
    private void OnLobbyDataChanged(Dictionary<string, ChangedOrRemovedLobbyValue<DataObject>> dictionary)
    {
        Debug.Log($"🏷️ LobbyDataChanged: {dictionary.Count} entries");
        foreach (var kvp in dictionary)
        {
            string key = kvp.Key;
            var dataObject = kvp.Value;

            if (dataObject.Changed)
                Debug.Log($"🔹 LobbyData CHANGED key={key} newValue={dataObject.Changed}");
                  
            if (dataObject.Removed)
                Debug.Log($"❌ LobbyData REMOVED key={key}");

            if (dataObject.Added)
                Debug.Log($"➕  LobbyData ADDED key={key} Value={dataObject}");
        }
    }

    /// <summary>
    /// Keyed by player index. Of all changed fields, only the status key triggers any action, and
    /// it reacts to a status change by any player in the lobby. As async void, its exceptions reach
    /// no caller.
    /// </summary>
    private async void OnPlayerDataChanged(Dictionary<int, Dictionary<string, ChangedOrRemovedLobbyValue<PlayerDataObject>>> dictionary)
    {
        Debug.Log($"📨 PlayerDataChanged for {dictionary.Count} player(s)");

        foreach (var kvp in dictionary)
        {
            int playerIndex = kvp.Key;
            var dataDict = kvp.Value;
            Debug.Log($"  ↪ Player index {playerIndex}: {dataDict.Count} data fields changed");

            foreach (var dataChanges in dataDict)
            {
                string key = dataChanges.Key;
                var change = dataChanges.Value;

                if (change.Changed)
                {
                    Debug.Log($"     🔹 PlayerData CHANGED key={key} newValue={change.Value.Value}");
                    if (key == ChallengeManager.KeySourceStatus)
                    {
                        // An accepted status leads to AcceptChallenge only when this client's own
                        // challenge record has itself as source and is not yet accepted, so a
                        // repeated event does not accept twice.
                        if (change.Value.Value.ToString() == ChallengeManager.StatusAccepted)
                        {
                            var cm = ChallengeManager.Instance;
                            if (cm.myChallangeStatus.sourceId == AuthenticationService.Instance.PlayerId &&
                                cm.myChallangeStatus.challangeStatus != ChallengeManager.challangeStatusValues.accepted)
                            {
                                await ChallengeManager.Instance.AcceptChallenge();
                            }
                        }
                        else if (change.Value.Value.ToString() == ChallengeManager.StatusDenied ||
                                 change.Value.Value.ToString() == ChallengeManager.StatusLoggedOut)
                        {
                            await ChallengeManager.Instance.ResetMyChallangeStatus();
                        }
                        else if (change.Value.Value.ToString() == ChallengeManager.StatusChallanging)
                        {
                            ChallengeManager.Instance.CheckForIncomingChallenges();
                        }
                        else
                        {
                            Debug.LogWarning("Unexpected Status Change: " + change.Value.Value);
                        }
                    }
                }
                if (change.Removed)
                    Debug.Log($"     ❌ PlayerData REMOVED key={key}");

                if (change.Added)
                    Debug.Log($"     + PlayerData ADDED key={key} Value={change.Added}");
            }
        }
    }


    /// <summary>
    /// Registered next to LobbyChanged, whose handler also looks at PlayerLeft but resets only when
    /// the leaver was involved. This handler resets on any leave.
    /// </summary>
    private async void OnPlayerLeft(List<int> list)
    {
        Debug.Log($"👋 Players Left count: {list?.Count ?? 0} and in Lobby are now {CurrentLobby.Players.Count} Players remaining");
        foreach (int i in list)
        {
            Debug.Log($"👋 Player Left {i}");
        }

        // the PlayerLeftEvent Callback doesn't provide a PlayerId to compare against the selectedPlayer ...
        // we reset on any player left 
        await ChallengeManager.Instance.ResetMyChallangeStatus(); 

    }
    /// <summary>
    /// Raises PlayerJoinedEvent once for each joined player. For example, two joiners in one event
    /// raise it twice.
    /// </summary>
    private void OnPlayerJoined(List<LobbyPlayerJoined> list)
    {
        Debug.Log($"👋 PlayerJoined count: {list?.Count ?? 0}");
        if (list != null)
        {
            foreach (var p in list)
            {
                PlayerJoinedEvent.Raise();
                Debug.Log($"   ✅ Player joined → index={p.PlayerIndex}, id={p.Player.Id}");
            }
        }
    }


    /// <summary>
    /// Does nothing when not subscribed. The handle is cleared only after the unsubscribe call has
    /// completed.
    /// </summary>
    private async Task UnsubscribeFromLobbyEvents()
    {
        if (m_LobbyEvents != null)
        {
            await m_LobbyEvents.UnsubscribeAsync();
            m_LobbyEvents = null;
            Debug.Log("Unsubscribed from events");
        }
    }

    /// <summary>
    /// Main sync point. It works out who left from the pre-change player list, applies the changes
    /// to CurrentLobby, re-evaluates the open/full status and then refreshes the UI.
    /// </summary>
    async void OnLobbyChanged(ILobbyChanges changes)
    {
        if (CurrentLobby == null)
        {
            Debug.LogWarning("OnLobbyChanged called but CurrentLobby is null.");
            return;
        }

        // Stays true unless players joined, left or changed data. In those cases only the player
        // list is redrawn instead of the whole lobby list.
        bool needsLobbiesUpdate = true;

        if (changes.LobbyDeleted)          // 'changes' is the ILobbyChanges we test
        {
            Debug.Log($"Lobby deleted {CurrentLobby.Id}");

            // Returns before ApplyToLobby, status evaluation and UI refresh, since the lobby no
            // longer exists.
            CurrentLobby = null;
            StopHeartbeat();

            if (lobbyUI != null)
            {
                lobbyUI.ClearLobbyPlayers();
                // The challenge state is reset only when a lobby UI is assigned.
                ChallengeManager.Instance.myChallangeStatus = ChallengeManager.ChallangeStatus.Empty;
            }

            return;                      // ← nothing else matters after deletion
        }

        if (changes.Name.Changed)
        {
            Debug.Log("-- OnLobbyChanged --");
            Debug.Log($"Lobby Name changed {CurrentLobby.Name}");
        }

        if (changes.PlayerJoined.Added)
        { 
            Debug.Log("-- OnLobbyChanged --");
            Debug.Log($"Players Joined {changes.PlayerJoined.Value.Count}");
            needsLobbiesUpdate = false;
        }

        if (changes.PlayerData.Changed)
        {
            Debug.Log("-- OnLobbyChanged PLayerData --");
            foreach (var playerData in changes.PlayerData.Value)
            {
                Debug.Log($"PlayerData changed {playerData.Key} {playerData.Value}");
            }
            needsLobbiesUpdate = false;
        }
        if (changes.PlayerLeft.Added)
        {
            needsLobbiesUpdate = false;
            Debug.Log("-- OnLobbyChanged PlayerLeft.Added --");
            Debug.Log($"Players left {changes.PlayerLeft.Value.Count}");
            Debug.Log($"In Lobby are now {CurrentLobby.Players.Count} Players remaining");
            foreach (var playerIndex in changes.PlayerLeft.Value)
            {
                // indexes not ids and we don't have a list of ids from the event ...
                Debug.Log($"Player {playerIndex} left");
            }
            Debug.Log("-- END OnLobbyChanged PlayerLeft.Added --");

            // Snapshot current Players into a list so we can index into it to find the players that left 
            // build list of ids
            List<Unity.Services.Lobbies.Models.Player> playerSnapshot = null;
            if (CurrentLobby.Players != null && CurrentLobby.Players.Count > 0)
            {
                // ApplyToLobby has not run yet, so this copy is still the player list before the
                // leave, and the event's indices point into it.
                playerSnapshot = new List<Unity.Services.Lobbies.Models.Player>(CurrentLobby.Players);
            }

            // build list of ids that left the lobby
            List<string> leftPlayerIds = null;
            if (changes.PlayerLeft.Added)
            {
                if (changes.PlayerLeft.Value != null && playerSnapshot != null)
                {
                    leftPlayerIds = new List<string>(changes.PlayerLeft.Value.Count);
                    foreach (int index in changes.PlayerLeft.Value)
                    {
                        // Indices outside the snapshot are dropped. Example: players [A, B] and
                        // PlayerLeft [1] give leftPlayerIds [B.Id], while an index of 2 would be
                        // ignored.
                        if (index >= 0 && index < playerSnapshot.Count
                            && playerSnapshot[index] != null)
                        {
                            leftPlayerIds.Add(playerSnapshot[index].Id);
                        }
                    }
                }
            }

            var cm = ChallengeManager.Instance;
            // Reset my status ...
            if (leftPlayerIds != null && leftPlayerIds.Count > 0)
            {
                if (ChallengeManager.Instance != null)
                {
                    // Read once, before either reset, so both case checks test the same starting
                    // status.
                    var status = cm.myChallangeStatus.challangeStatus;
                    
                    // Case 1: I was challenging someone and that someone left
                    if (status == ChallengeManager.challangeStatusValues.challanging &&
                        !string.IsNullOrEmpty(cm.myChallangeStatus.targetPlayerId) &&
                        leftPlayerIds.Contains(cm.myChallangeStatus.targetPlayerId))
                    {
                        Debug.Log("🎯 Target player left the lobby while we were challenging them → resetting our challenge status.");
                        await cm.ResetMyChallangeStatus();
                    }
                    // Case 2: I was challenged and my challenger left
                    if (status == ChallengeManager.challangeStatusValues.challanged &&
                        !string.IsNullOrEmpty(cm.myChallangeStatus.sourceId) &&
                        leftPlayerIds.Contains(cm.myChallangeStatus.sourceId))
                    {
                        Debug.Log("🛡️ Challenger left the lobby while we were challenged → resetting our challenge status.");
                        await cm.ResetMyChallangeStatus();
                    }
                }
            }
        }

        // Merges the event into CurrentLobby in place, so the player count used just below already
        // reflects joins and leaves.
        changes.ApplyToLobby(CurrentLobby);

        bool statusUpdated = await EvaluateAndUpdateLobbyStatusAsync();

        // The UI is refreshed here only when no status write happened in this call.
        if (lobbyUI != null && !statusUpdated)
        {
            lobbyUI.Title.text = GetSafeLobbyName();

            if (needsLobbiesUpdate)
            {
                // Both lobbies + current lobby players UI
                lobbyUI.ShowLobbiesAndPlayers();
            }
            else
            {
                // If no lobbies list update needed, just refresh current players
                lobbyUI.ShowLobbyPlayers();
            }
        }
    }

    // owner has triggered kick lobby command
    async void OnKickedFromLobby()
    {
        // Runs the local teardown without calling the service, and leaves the challenge state as
        // it was.
        Debug.Log("Kicked from LOBBY");

        // Same test as itsMyLobby: the owner is not expected to be kicked from their own lobby.
        if (CurrentLobby != null && !string.IsNullOrEmpty(myLobbyID) && myLobbyID == CurrentLobby.Id)
        {
            Debug.LogError("Kicked from own Lobby ? check the code!");
        }

        await CleanUpAfterLobbyExit();
    }


    void OnLobbyEventConnectionStateChanged(LobbyEventConnectionState state)
    {
        Debug.LogWarning($"Lobby events state: {state}");
    }

    /// <summary>
    /// Any earlier heartbeat is stopped first, so at most one heartbeat coroutine runs. A new one
    /// starts only for an owned lobby, pinging every 15 seconds.
    /// </summary>
    void StartOrRestartHeartbeat()
    {
        StopHeartbeat();
        if (itsMyLobby && CurrentLobby != null)
            heartbeatCo = StartCoroutine(HeartbeatLobbyCoroutine(CurrentLobby.Id, 15));
    }
    void StopHeartbeat()
    {
        if (heartbeatCo != null) { StopCoroutine(heartbeatCo); heartbeatCo = null; }
    }
    IEnumerator HeartbeatLobbyCoroutine(string lobbyId, float waitTimeSeconds)
    {
        // Realtime wait, so Time.timeScale does not stretch the interval.
        var delay = new WaitForSecondsRealtime(waitTimeSeconds);
        // The first ping goes out at once. The condition is checked again after each wait, so the
        // loop ends once the lobby is cleared or myLobbyID no longer matches it.
        while (CurrentLobby != null && itsMyLobby)
        {
            // Not awaited. Each ping is sent and the loop moves straight to the wait.
            LobbyService.Instance.SendHeartbeatPingAsync(lobbyId);
            yield return delay;
        }
    }



    /// <summary>
    /// Runs its steps in order: leave the Relay session, unsubscribe from events, reset the
    /// challenge state, then leave or delete the lobby without cleanup, since unsubscribing already
    /// happened. LeaveCurrentLobbyAsync also makes its own Relay leave call, passing true.
    /// </summary>
    private async void OnApplicationQuit()
    {
        Debug.Log("App quits");

        if (RelayManager.Instance != null)
        {
            // owner quitting (migration false)
            await RelayManager.Instance.LeaveRelaySessionAsync(false);
        }

        await UnsubscribeFromLobbyEvents();

        if (ChallengeManager.Instance != null)
        {
            await ChallengeManager.Instance.ResetMyChallangeStatus();
        }
        
        await LeaveCurrentLobbyAsync(false);
    }

}
