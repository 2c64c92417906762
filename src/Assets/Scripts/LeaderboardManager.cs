/*
 * Fetches and submits scores on Unity Leaderboards for two boards, ELO and level, and publishes
 * the results through static lists and a static entry shared by every caller. Each network method
 * first runs InitializeAsync, which initializes services through UnityAuthenticator when its flag
 * is unset and signs in anonymously if no player is signed in. GetScoresAsync refreshes the ELO
 * board in a fixed order: the top 100, then the local player's entry, then the ranks around it, a
 * step that needs MyScore from the previous one. Submission sends ELO and level from
 * ClientIdentityManager.Identity before that refresh.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Unity.Services.Authentication;
using Unity.Services.Leaderboards;
using UnityEngine;
using Unity.Services.Leaderboards.Exceptions;
using Unity.Services.Leaderboards.Models;

/// <summary>
/// Manages fetching and submitting leaderboard scores.
/// Supports multiple leaderboards (e.g. ELO and Level) but displays only one at a time.
/// </summary>

[System.Serializable]
public class PlayerScore
{
    /// <summary>
    /// Copied from the service entry; GetSurroundingScoresAsync uses the local player's rank to
    /// place its window.
    /// </summary>
    public int Rank;
    public double Score;
    public string PlayerId;
    public string PlayerName;
    /// <summary>
    /// Set by comparing the signed-in player ID with the entry's ID; GetMyScoreAsync never sets it,
    /// so MyScore keeps false.
    /// </summary>
    public bool isLocalPlayer = false;
}

public class LeaderboardManager : MonoBehaviour
{
    /// <summary>
    /// Cleared and refilled in place rather than replaced, so any reference a caller holds sees
    /// each refresh.
    /// </summary>
    public static List<PlayerScore> LeaderBoard { get; private set; } = new List<PlayerScore>();
    
    /// <summary>
    /// Returned unchanged from the previous call when the local player has no entry.
    /// </summary>
    public static List<PlayerScore> MySurroundingScores { get; private set; } = new List<PlayerScore>();

    /// <summary>
    /// Null when the player has no entry on the board or the fetch failed with a
    /// LeaderboardsException.
    /// </summary>
    public static PlayerScore MyScore { get; private set; }

    private const string EloLeaderboardId = "SedmaElo";
    private const string LevelLeaderboardId = "PlayerLevels";

    /// <summary>
    /// Starts submit-then-refresh without awaiting it, so this returns before any request finishes.
    /// </summary>
    public void UpdateScores()
    {
        UpdateScoresAsync();
    }

    public void GetTopScores()
    {
        GetScoresAsync();
    }

    public static async Task GetScoresAsync()
    {
        // MyScore must be fetched before the surrounding window, which is computed from its rank.
        await GetTopScoresAsync(EloLeaderboardId, limit: 100);
        await GetMyScoreAsync(EloLeaderboardId);
        await GetSurroundingScoresAsync(25, EloLeaderboardId);
    }

    private static async Task InitializeAsync()
    {
        // If initialization throws, the error is logged and the method returns early, skipping the
        // anonymous sign-in below.
        if (!UnityAuthenticator._isInitialized)
        {
            try
            {
                await UnityAuthenticator.InitializeUnityServicesWithEnv();
                Debug.LogWarning($"✅ LeaderBoardManager: Forced Signed in with player ID: {AuthenticationService.Instance.PlayerId}");
            }
            catch (System.Exception ex)
            {
                Debug.LogError($"Unity Services initialization failed: {ex.Message}");
                return;
            }
        }

        // Exceptions from the anonymous sign-in are not caught here and propagate to the caller.
        if (!AuthenticationService.Instance.IsSignedIn)
        {
            // Sign in anonymously if not already signed in
            await AuthenticationService.Instance.SignInAnonymouslyAsync();
            Debug.Log("LeaderboardManager signed in as: " + AuthenticationService.Instance.PlayerId);
        }
    }

    /// <summary>
    /// Submits the current ELO and Level to their respective leaderboards.
    /// </summary>
    private async Task UpdateScoresAsync()
    {
        // Submitting first means the fetched ranks include the scores just sent.
        await SubmitScoreAsync();
        await GetScoresAsync();
    }

    private async Task SubmitScoreAsync()
    {
        await InitializeAsync();

        var identity = ClientIdentityManager.Identity;

        // Nothing is submitted without an identity, but UpdateScoresAsync still goes on to refresh
        // the scores.
        if (identity == null)
        {
            Debug.LogWarning("ClientIdentity is null. Cannot submit score.");
            return;
        }

        try
        {
            // If the ELO submission throws, the level submission is skipped; both failures end
            // only in the log.
            await LeaderboardsService.Instance.AddPlayerScoreAsync(EloLeaderboardId, identity.ELO);
            await LeaderboardsService.Instance.AddPlayerScoreAsync(LevelLeaderboardId, identity.playerLevel);
            Debug.Log("Succesfully submitted PlayerScore and Level");
        }
        catch (System.Exception ex)
        {
            Debug.LogError($"Failed to submit user score: {ex.Message}");
        }
    }

    /// <summary>
    /// Fetches and updates the LeaderBoard list with top N players.
    /// </summary>
    private static async Task<List<PlayerScore>> GetTopScoresAsync(string leaderboardId = EloLeaderboardId, int limit = 100)
    {
        await InitializeAsync();
        try
        {
            
            var response = await LeaderboardsService.Instance.GetScoresAsync(
                leaderboardId,
                new GetScoresOptions { Limit = limit });

            // Cleared only after a successful response, so a request that throws leaves the
            // previous list intact.
            LeaderBoard.Clear(); // Clear current list

            foreach (var entry in response.Results)
            {
                // Trim playerName to remove hash suffix if needed
                string cleanName = entry.PlayerName;
                // For "Alex#1234", LastIndexOf gives 4 and the name becomes "Alex"; index 0 or -1
                // keeps the name whole, and a null name becomes "Unknown".
                int hashIndex = cleanName?.LastIndexOf('#') ?? -1;
                if (hashIndex > 0)
                    cleanName = cleanName.Substring(0, hashIndex);

                bool isMe = AuthenticationService.Instance.PlayerId == entry.PlayerId;

                LeaderBoard.Add(new PlayerScore
                {
                    Rank = entry.Rank,
                    Score = entry.Score,
                    PlayerId = entry.PlayerId,
                    PlayerName = cleanName ?? "Unknown",
                    isLocalPlayer = isMe
                });
            }
        }
        catch (System.Exception ex)
        {
            Debug.LogError("Failed to fetch leaderboard: " + ex.Message);
        }

        // Returns the shared static list itself, not a copy.
        return LeaderBoard;
    }

    public static async Task<PlayerScore> GetMyScoreAsync(string leaderboardId = EloLeaderboardId)
    {
        await InitializeAsync();

        try
        {
            // Empty options fetch the entry of the currently signed-in player.
            var entry = await LeaderboardsService.Instance.GetPlayerScoreAsync(
                leaderboardId,
                new GetPlayerScoreOptions { }
                );

            string cleanName = entry.PlayerName;
            int hashIndex = cleanName?.LastIndexOf('#') ?? -1;
            if (hashIndex > 0)
                cleanName = cleanName.Substring(0, hashIndex);

            MyScore = new PlayerScore
            {
                Rank = entry.Rank,
                Score = entry.Score,
                PlayerId = entry.PlayerId,
                PlayerName = cleanName ?? "Unknown",
            };

            return MyScore;
        }
        catch (LeaderboardsException ex)
        {
            // EntryNotFound means the player has no score yet and is treated as unranked without
            // logging; other reasons are logged, and exception types other than
            // LeaderboardsException propagate.
            if (ex.Reason == LeaderboardsExceptionReason.EntryNotFound)
            {
                MyScore = null;
                return null;
            }

            Debug.LogError("Error fetching player score: " + ex.Message);
            MyScore = null;
            return null;
        }
    }

    public static async Task<List<PlayerScore>> GetSurroundingScoresAsync(int range = 25, string leaderboardId = EloLeaderboardId)
    {
        await InitializeAsync();

        // If MyScore is missing, try to fetch it first
        if (MyScore == null)
        {
            // A MyScore already set is reused as is, even if it was fetched from a different
            // board.
            await GetMyScoreAsync(leaderboardId);

            if (MyScore == null)
            {
                Debug.LogWarning("No surrounding scores available – player not ranked.");
                return MySurroundingScores; // leftover from previous call
            }
        }

        // With rank 10 and range 25, the offset is max(0, -15) = 0; with rank 100 it is 75, and
        // limit is 51 either way.
        int offset = Mathf.Max(0, MyScore.Rank - range);
        int limit = range * 2 + 1;

        try
        {
            var response = await LeaderboardsService.Instance.GetScoresAsync(
                leaderboardId,
                new GetScoresOptions
                {
                    Offset = offset,
                    Limit = limit
                });

            // Cleared only after the request succeeds, so a failure leaves the previous window.
            MySurroundingScores.Clear();

            foreach (var entry in response.Results)
            {
                string cleanName = entry.PlayerName;
                int hashIndex = cleanName?.LastIndexOf('#') ?? -1;
                if (hashIndex > 0)
                    cleanName = cleanName?.Substring(0, hashIndex);

                MySurroundingScores.Add(new PlayerScore
                {
                    Rank = entry.Rank,
                    Score = entry.Score,
                    PlayerId = entry.PlayerId,
                    PlayerName = cleanName ?? "Unknown",
                    isLocalPlayer = AuthenticationService.Instance.PlayerId == entry.PlayerId
                });
            }
        }
        catch (System.Exception ex)
        {
            Debug.LogError("Failed to fetch surrounding scores: " + ex.Message);
        }

        return MySurroundingScores;
    }


    // Utility: fetch top scores of a specific leaderboard
    public async Task<List<PlayerScore>> GetTopEloScores(int limit = 100)
    {
        // Instance wrapper fetching the ELO board; it fills the same shared LeaderBoard list.
        return await GetTopScoresAsync(EloLeaderboardId, limit);
    }

    public async Task<List<PlayerScore>> GetTopLevelScores(int limit = 100)
    {
        // Fetches the level board into LeaderBoard, replacing any ELO entries stored there.
        return await GetTopScoresAsync(LevelLeaderboardId, limit);
    }
}
