using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Unity.Services.Authentication;
using Unity.Services.Leaderboards;
using UnityEngine;
using Xunit;

/// <summary>Sign-in, leaderboard and gold through the Unity Gaming Services stand-ins; other players submit under their own ids.</summary>
public class OnlineTests : EngineTest
{
    private static T Await<T>(Task<T> task)
    {
        Run(() => task.IsCompleted);
        return task.GetAwaiter().GetResult();
    }

    /// <summary>
    /// Unlike the generic form, this one never observes the task's result or failure.
    /// </summary>
    private static void Await(Task task) => Run(() => task.IsCompleted);

    /// <summary>Another player, signed in under its own profile, submits an ELO score.</summary>
    private static void OtherScores(string profile, int elo)
    {
        var auth = AuthenticationService.Instance;
        auth.SignOut();
        auth.SwitchProfile(profile);
        Await(auth.SignInAnonymouslyAsync());
        Await(auth.UpdatePlayerNameAsync(profile));
        Await(LeaderboardsService.Instance.AddPlayerScoreAsync("SedmaElo", elo));
        auth.SignOut();
        auth.SwitchProfile("default");
    }

    [Fact]
    public void ScoresAreSubmittedAndFetched_TrimmedMarkedAndWindowedAroundMyRank()
    {
        var scene = Scene.Build();
        Host.Frame();
        Await(UnityAuthenticator.InitializeUnityServicesWithEnv());
        // The service-side name is the identity name followed by "#" and more text.
        Assert.StartsWith(ClientIdentityManager.Identity.playerName + "#", UnityAuthenticator.UnityPlayerName);
        Await(LeaderboardManager.GetScoresAsync());
        // Before any submission there is no own score, and the board says so.
        Assert.Null(LeaderboardManager.MyScore);
        scene.UI.ShowLeaderBoard();
        Assert.StartsWith("No score submitted.", scene.LeaderBoard.transform.Cast<Transform>().First(t => t.name == "LocalScoresInfo").GetComponent<TMPro.TextMeshPro>().text);

        AuthenticationService.Instance.SignOut();
        // Thirty others score 2000 down to 1971, and one scores 500. With this player that makes
        // 32 entries.
        for (int i = 0; i < 30; i++) OtherScores("Other_" + i, 2000 - i);
        OtherScores("Weaker", 500);
        Await(AuthenticationService.Instance.SignInAnonymouslyAsync());
        scene.Leaderboards.UpdateScores();
        Run(() => LeaderboardManager.MySurroundingScores.Count > 0);

        var me = ClientIdentityManager.Identity;
        // Rank is zero-based: 30 players above gives 30, shown in the title as 31.
        Assert.Equal(30, LeaderboardManager.MyScore.Rank);
        Assert.Equal(me.playerName, LeaderboardManager.MyScore.PlayerName);
        Assert.Equal(32, LeaderboardManager.LeaderBoard.Count);
        Assert.Equal("Other_0", LeaderboardManager.LeaderBoard[0].PlayerName);
        Assert.True(LeaderboardManager.LeaderBoard.Single(s => s.isLocalPlayer).Score == me.ELO);
        // The window holds ranks 5 to 31, which is 27 entries reaching the last rank, and includes
        // this player once.
        Assert.Equal(Enumerable.Range(5, 27), LeaderboardManager.MySurroundingScores.Select(s => s.Rank));
        Assert.Single(LeaderboardManager.MySurroundingScores, s => s.isLocalPlayer);

        scene.UI.ShowLeaderBoard();
        Assert.Equal($"Your Rank: 31 on Level {me.playerLevel}", scene.LeaderBoard.transform.Cast<Transform>().First(t => t.name == "Title").GetComponent<TMPro.TextMeshPro>().text);

        // My row, bound to another player's entry, keeps none of my highlight.
        var row = scene.LeaderBoard.gameObject.GetComponentsInChildren<LeaderboardListItem>().First(r => r.RankText.Text == "->");
        row.SetData(new LeaderboardEntry { playerName = "Other_29", score = 1971 }, 29);
        Assert.All(new[] { row.RankText, row.NameText, row.ScoreText }, t => Assert.Equal(Color.white, t.Color));
    }

    [Fact]
    public void GoldIsAddedSpentSetAndRead_AndBadAmountsAreRefused()
    {
        // A second call waits for the first one's initialization; a write on the empty cache leaves the other currencies to be read.
        var set = EconomyManager.SetAsync("DIAMONDS", 7);
        var all = EconomyManager.GetAllBalancesAsync();
        Await(UnityAuthenticator.InitializeUnityServicesWithEnv());
        Assert.Equal(7, Await(set));
        Assert.Equal(new Dictionary<string, long> { { "GOLD", 0 }, { "DIAMONDS", 7 } }, Await(all));
        // Add and Spend return the new balance: 0 + 50 = 50, then 50 − 20 = 30.
        Assert.Equal(50, Await(EconomyManager.AddAsync("GOLD", 50)));
        Assert.Equal(30, Await(EconomyManager.SpendAsync("GOLD", 20)));
        Assert.Equal(7, Await(EconomyManager.SetAsync("DIAMONDS", 7)));
        // forceRefresh reads from the service rather than the cache, and it must agree.
        Assert.Equal(30, Await(EconomyManager.GetBalanceAsync("GOLD", forceRefresh: true)));
        Assert.Equal(7, Await(EconomyManager.GetAllBalancesAsync(forceRefresh: true))["DIAMONDS"]);

        // A zero spend and a negative set are refused with ArgumentException, and 2^32 with
        // ArgumentOutOfRangeException. The refresh after shows the balance is still 30.
        Assert.ThrowsAsync<ArgumentException>(() => EconomyManager.SpendAsync("GOLD", 0)).GetAwaiter().GetResult();
        Assert.ThrowsAsync<ArgumentException>(() => EconomyManager.SetAsync("GOLD", -1)).GetAwaiter().GetResult();
        Assert.ThrowsAsync<ArgumentOutOfRangeException>(() => EconomyManager.AddAsync("GOLD", 1L << 32)).GetAwaiter().GetResult();
        Assert.Equal(30, Await(EconomyManager.GetBalanceAsync("GOLD", forceRefresh: true)));
    }

    [Fact]
    public void AFinishedGamesGoldReachesTheBalanceOnceSignedIn_AndItsEloTheLeaderboard()
    {
        var scene = Scene.Build();
        Host.Frame();
        bool over = false;
        scene.Listen("wonGameEvent", (s, d) => over = true);
        scene.Game.OnToggleSelfPlay();
        scene.UI.showBetWindow();
        // The bet of 10 gold is taken from the slider. The self-play game gets up to 180 s to
        // finish.
        scene.GoldSlider.Value = 10;
        scene.BetWindow.SetAmountFromSlider();
        scene.BetWindow.DoBet();
        Run(() => over, 180);
        // The score reaches the leaderboard only after the game ends, so the test waits for it.
        Run(() => LeaderboardManager.MyScore != null);

        // Gold started at 0, so it ends at +10 after a win and −10 for any other outcome.
        int won = scene.Model.PlayerWonLastGame == GameModel.WonState.Won ? 10 : -10;
        Assert.Equal(won, Await(EconomyManager.GetBalanceAsync("GOLD", forceRefresh: true)));
        Assert.Equal(ClientIdentityManager.Identity.ELO, LeaderboardManager.MyScore.Score);
    }
}
