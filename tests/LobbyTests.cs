using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Nova;
using Unity.Netcode.Transports.UTP;
using Unity.Services.Authentication;
using Unity.Services.Lobbies;
using Unity.Services.Lobbies.Models;
using Unity.Services.Relay;
using UnityEngine;
using Xunit;

/// <summary>The online lobby and challenges; the other player is played through the same service calls under its own id.</summary>
public class LobbyTests : EngineTest
{
    /// <summary>
    /// Both the other's own writes and this player's target key refer to this id.
    /// </summary>
    private const string OtherId = "other-player";
    private static ILobbyService Lobbies => LobbyService.Instance;

    /// <summary>The other player as its LobbyManager joins: its name, ELO, level, status and platform.</summary>
    private static Player Other() => new(OtherId, null, new Dictionary<string, string>
    {
        { ChallengeManager.KeySourcePlayerName, "Other_Player" }, { ChallengeManager.KeySourceElo, "1234" },
        { ChallengeManager.KeySourceLevel, "7" }, { ChallengeManager.KeySourceStatus, ChallengeManager.StatusAvailable },
        { ChallengeManager.KeySourcePlatform, "LinuxPlayer" }
    }.ToDictionary(p => p.Key, p => new PlayerDataObject(PlayerDataObject.VisibilityOptions.Public, p.Value)));

    /// <summary>
    /// Writes with Member visibility and blocks until the call returns, so this player's managers
    /// can see the data on their next poll.
    /// </summary>
    private static void OtherWrites(string lobbyId, params (string key, string value)[] data) =>
        Lobbies.UpdatePlayerAsync(lobbyId, OtherId, new UpdatePlayerOptions
        {
            Data = data.ToDictionary(p => p.key, p => new PlayerDataObject(PlayerDataObject.VisibilityOptions.Member, p.value))
        }).Wait();

    /// <summary>
    /// Reads from the service rather than the scene's cached lobby, so assertions see what was
    /// really stored. Single throws if the id is absent.
    /// </summary>
    private static Lobby Stored(string lobbyId) => Lobbies.QueryLobbiesAsync().Result.Results.Single(l => l.Id == lobbyId);

    /// <summary>
    /// Throws when the player or the key is missing, which makes the assertion fail.
    /// </summary>
    private static string Data(Lobby lobby, string playerId, string key) => lobby.Players.Single(p => p.Id == playerId).Data[key].Value;

    private static string MyId => AuthenticationService.Instance.PlayerId;

    /// <summary>
    /// Single requires the label name to occur exactly once under the scene root.
    /// </summary>
    private static string Text(Scene scene, string name) => scene.Root.GetComponentsInChildren<TMPro.TextMeshPro>().Single(t => t.name == name).text;

    /// <summary>
    /// Pumps engine frames until the task completes. A faulted task also counts as completed, and
    /// its exception is not rethrown here.
    /// </summary>
    private static void Await(Task task) => Run(() => task.IsCompleted);

    /// <summary>This player in a lobby with the other, the other having joined this player's lobby.</summary>
    private static (Scene scene, string lobbyId) InLobbyWithOther()
    {
        var scene = Scene.Build();
        Host.Frame();
        // With no open lobby, signing in makes this player the host of a new one.
        Await(scene.Lobbies.SignInAndJoinLobby());
        string id = scene.Lobbies.CurrentLobby.Id;
        // The other joins through the service directly, so this player's manager learns of it only
        // by polling, hence the wait for two players.
        Lobbies.JoinLobbyByIdAsync(id, new JoinLobbyByIdOptions { Player = Other() }).Wait();
        Run(() => scene.Lobbies.CurrentLobby.Players.Count == 2);
        return (scene, id);
    }

    [Fact]
    public void SignInCreatesALobbyWhenNoneIsOpen_JoinsTheOthersOpenLobby_ListsBoth_LeavesAndDeletes()
    {
        var scene = Scene.Build();
        Host.Frame();
        // Creating a lobby before sign-in only logs an error and leaves no current lobby.
        Assert.Contains("Player is not signed in", Logged(() => { scene.Lobbies.CreateOwnLobby(); Host.Frame(); }));
        Assert.Null(scene.Lobbies.CurrentLobby);
        Await(scene.Lobbies.SignInAndJoinLobby());
        // Exactly one lobby must exist: hosted by this player and carrying the identity's name in
        // its player data.
        var own = Lobbies.QueryLobbiesAsync().Result.Results.Single();
        Assert.Equal(MyId, own.HostId);
        Assert.Equal(own.Id, scene.Lobbies.CurrentLobby.Id);
        Assert.Equal(ClientIdentityManager.CurrentPlayerName, Data(own, MyId, ChallengeManager.KeySourcePlayerName));

        // This player is the only member, so leaving deletes the lobby.
        Await(scene.Lobbies.LeaveCurrentLobbyAsync());
        Assert.Empty(Lobbies.QueryLobbiesAsync().Result.Results);
        Assert.Null(scene.Lobbies.CurrentLobby);

        // The lobbyStatus "open" entry lets the next sign-in join this lobby instead of making its
        // own.
        var others = Lobbies.CreateLobbyAsync("Other Lobby", 2, new CreateLobbyOptions
        {
            Player = Other(),
            Data = new Dictionary<string, DataObject> { { "lobbyStatus", new DataObject(DataObject.VisibilityOptions.Public, "open") } }
        }).Result;
        Await(scene.Lobbies.SignInAndJoinLobby());
        // Players are listed in join order: the host first, then this player.
        Assert.Equal(new[] { OtherId, MyId }, Stored(others.Id).Players.Select(p => p.Id));
        scene.UI.ShowLobby();
        // The condition never holds, so this only runs frames for 0.2 s to let the lobby UI fill
        // its rows.
        Host.RunUntil(() => false, 0.2f);
        var rows = scene.Lobby.gameObject.GetComponentsInChildren<NetworkPlayerListItem>().Where(r => r.gameObject.activeInHierarchy).ToList();
        Assert.Equal(new[] { "Other_Player", ClientIdentityManager.CurrentPlayerName },
            rows.Select(r => r.gameObject.GetComponentsInChildren<TextBlock>().First().Text));
        // Only the other's row shows a challenge button; this player's own row does not.
        bool Challengeable(NetworkPlayerListItem row) => row.gameObject.GetComponentsInChildren<UIBlock2D>().Single(b => b.name == "challengeButton").gameObject.activeSelf;
        Assert.True(Challengeable(rows[0]));
        Assert.False(Challengeable(rows[1]));
        // Rebinding the local row to the other's entry must drop the local highlight, leaving
        // every text white.
        rows[1].SetData(new NetworkPlayerEntry { PlayerName = "Other_Player", PlayerId = OtherId, PlayerStatus = ChallengeManager.StatusAvailable }, 1);
        Assert.All(rows[1].gameObject.GetComponentsInChildren<TextBlock>(), t => Assert.Equal(Color.white, t.Color));
        var lobbyRow = scene.Lobby.gameObject.GetComponentsInChildren<LobbyListItem>().First(r => r.gameObject.activeInHierarchy);
        // A lobby marked full hides every button on its row.
        lobbyRow.SetData(new LobbyEntry { lobbyID = "full-lobby", PlayerName = "Third", LobbyStatus = LobbyManager.LobbyStatusValues.full.ToString() }, 0);
        Assert.All(lobbyRow.gameObject.GetComponentsInChildren<UIBlock2D>().Where(b => b.name.EndsWith("Button")), b => Assert.False(b.gameObject.activeSelf));

        // The other still holds this lobby, so leaving removes only this player and the lobby
        // stays.
        Await(scene.Lobbies.LeaveCurrentLobbyAsync());
        Assert.Equal(new[] { OtherId }, Stored(others.Id).Players.Select(p => p.Id));
        Assert.Null(scene.Lobbies.CurrentLobby);
    }

    [Fact]
    public void TheOthersChallengeAsksWithItsNameEloAndLevel_DenyWritesDenied_ALeavingChallengerResetsIt()
    {
        var (scene, lobbyId) = InLobbyWithOther();
        // The other's challenge consists of three writes: its status, this player as target, and
        // itself as source.
        void Challenged() => OtherWrites(lobbyId, (ChallengeManager.KeySourceStatus, ChallengeManager.StatusChallanging),
            (ChallengeManager.KeyTargetPlayerId, MyId), (ChallengeManager.KeySourceId, OtherId));

        Challenged();
        Run(() => scene.ChallengeBox.gameObject.activeSelf);
        Assert.Contains("Other_Player", scene.ChallengeBox.Message.text);
        Assert.Contains("ELO: 1234", scene.ChallengeBox.Message.text);
        Assert.Contains("Level 7", scene.ChallengeBox.Message.text);
        Assert.Equal(ChallengeManager.challangeStatusValues.challanged, scene.Challenges.myChallangeStatus.challangeStatus);

        // Denying closes the box and writes the denied status into this player's own data. The
        // local status then returns to available.
        scene.ChallengeBox.onButtonDeDenied();
        Assert.False(scene.ChallengeBox.gameObject.activeSelf);
        Assert.Equal(ChallengeManager.StatusDenied, Data(Stored(lobbyId), MyId, ChallengeManager.KeySourceStatus));
        Run(() => scene.Challenges.myChallangeStatus.challangeStatus == ChallengeManager.challangeStatusValues.available);

        Challenged();
        Run(() => scene.Challenges.myChallangeStatus.challangeStatus == ChallengeManager.challangeStatusValues.challanged);
        // Removing the challenger while the challenge is pending resets the local status, clears
        // sourceId and writes available back.
        Lobbies.RemovePlayerAsync(lobbyId, OtherId).Wait();
        Run(() => scene.Challenges.myChallangeStatus.challangeStatus == ChallengeManager.challangeStatusValues.available);
        Assert.Equal("", scene.Challenges.myChallangeStatus.sourceId);
        Assert.Equal(ChallengeManager.StatusAvailable, Data(Stored(lobbyId), MyId, ChallengeManager.KeySourceStatus));

        // Accepting after the challenge is gone changes nothing: the stored status stays available
        // and no network session starts.
        scene.ChallengeBox.onButtonAccepted();
        Host.RunUntil(() => false, 0.2f);
        Assert.Equal(ChallengeManager.StatusAvailable, Data(Stored(lobbyId), MyId, ChallengeManager.KeySourceStatus));
        Assert.False(scene.Network.IsListening);
    }

    [Fact]
    public void AcceptingTheOthersChallengeJoinsItsRelayAsClient_AndReportsTheConnection()
    {
        var (scene, lobbyId) = InLobbyWithOther();
        OtherWrites(lobbyId, (ChallengeManager.KeySourceStatus, ChallengeManager.StatusChallanging),
            (ChallengeManager.KeyTargetPlayerId, MyId), (ChallengeManager.KeySourceId, OtherId));
        Run(() => scene.ChallengeBox.gameObject.activeSelf);

        // Accepting first writes the accepted status. The other then acts as host: it makes a
        // one-slot relay allocation and publishes the join code and KEY_RELAYWS with its own
        // accepted status.
        scene.ChallengeBox.onButtonAccepted();
        Run(() => Data(Stored(lobbyId), MyId, ChallengeManager.KeySourceStatus) == ChallengeManager.StatusAccepted);
        var allocation = RelayService.Instance.CreateAllocationAsync(1).Result;
        string code = RelayService.Instance.GetJoinCodeAsync(allocation.AllocationId).Result;
        OtherWrites(lobbyId, (ChallengeManager.KEY_RELAYCODE, code), (ChallengeManager.KEY_RELAYWS, "0"),
            (ChallengeManager.KeySourceStatus, ChallengeManager.StatusAccepted));

        // The relay join gets a 5 s wait. This player must end as client only, pointed at the
        // allocation's host data. The opponent's level, name and ELO must be taken from the
        // other's lobby data.
        Run(() => scene.Model.isNetworkGame, 5);
        Assert.True(scene.Network.IsClient);
        Assert.False(scene.Network.IsServer);
        Assert.Equal(allocation.ConnectionData, scene.Network.GetComponent<UnityTransport>().RelayServerData.HostConnectionData);
        Assert.Equal(7, scene.Model.Opponent.PlayerLevel);
        Assert.Equal("Other_Player", Text(scene, "OpponentName"));
        Assert.Equal("1234", Text(scene, "OpponentELO"));
        Assert.Equal(1234, scene.Model.Opponent.ELO);
    }

    [Fact]
    public void AChallengeAcceptedByTheOtherStartsTheRelayHostInItsRegion_AndWritesItsJoinCode()
    {
        var culture = System.Globalization.CultureInfo.CurrentCulture;
        // The finally restores the culture for later tests. Under ja-JP, the host's relay
        // allocation is expected in asia-northeast1 (checked below).
        System.Globalization.CultureInfo.CurrentCulture = new System.Globalization.CultureInfo("ja-JP");
        try { HostsAcceptedChallenge(); }
        finally { System.Globalization.CultureInfo.CurrentCulture = culture; }
    }

    private void HostsAcceptedChallenge()
    {
        var (scene, lobbyId) = InLobbyWithOther();
        scene.UI.ShowLobby();
        Host.RunUntil(() => false, 0.2f);
        var row = scene.Lobby.gameObject.GetComponentsInChildren<NetworkPlayerListItem>().Single(r => r.gameObject.activeInHierarchy
            && r.gameObject.GetComponentsInChildren<TextBlock>().First().Text == "Other_Player");
        // ELO is set before the click, so the challenge data must carry the current value, written
        // as "1100".
        ClientIdentityManager.Identity.ELO = 1100;
        // The click writes status, target and ELO into this player's lobby data before returning,
        // so the read right after needs no wait.
        row.gameObject.GetComponentsInChildren<UIBlock2D>().Single(b => b.name == "challengeButton").Click();
        var mine = Stored(lobbyId);
        Assert.Equal(ChallengeManager.StatusChallanging, Data(mine, MyId, ChallengeManager.KeySourceStatus));
        Assert.Equal(OtherId, Data(mine, MyId, ChallengeManager.KeyTargetPlayerId));
        Assert.Equal("1100", Data(mine, MyId, ChallengeManager.KeySourceElo));

        // The other's accepted status makes this player host. It starts a relay server and
        // publishes the join code in its own data, which the wait below polls for.
        OtherWrites(lobbyId, (ChallengeManager.KeySourceStatus, ChallengeManager.StatusAccepted));
        Run(() => !string.IsNullOrEmpty(Stored(lobbyId).Players.Single(p => p.Id == MyId).Data.GetValueOrDefault(ChallengeManager.KEY_RELAYCODE)?.Value));
        Assert.True(scene.Network.IsServer && scene.Network.IsListening);
        string code = Data(Stored(lobbyId), MyId, ChallengeManager.KEY_RELAYCODE);
        // Joining with that code from the test side checks the allocation's region. It also checks
        // that the allocation points at this host's connection data.
        var joined = RelayService.Instance.JoinAllocationAsync(code).Result;
        Assert.Equal("asia-northeast1", joined.Region);
        Assert.Equal(scene.Network.GetComponent<UnityTransport>().RelayServerData.ConnectionData, joined.HostConnectionData);
        // The first connected client is the host itself, and its player object carries the
        // identity's name.
        var player = scene.Network.ConnectedClientsList.First().PlayerObject.GetComponent<NetworkPlayerState>();
        Assert.Equal(ClientIdentityManager.CurrentPlayerName, player.DisplayName.Value.ToString());

        int established = 0;
        // The connected event must fire exactly once, even after extra frames past the moment the
        // client list reaches two.
        scene.Listen("NetworkConnectionEstablished", (s, d) => established++);
        Run(() => scene.Model.isNetworkGame);
        Assert.Equal(2, scene.Network.ConnectedClientsList.Count);
        Host.RunUntil(() => false, 0.2f);
        Assert.Equal(1, established);
    }
}
