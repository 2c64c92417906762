/*
 * A serializable record of the player's name, identity, currency, rating and game counters.
 * GenerateNew fills in a first record, and UpdateLastLaunch stamps each later start.
 */
using System;

/// <summary>The local player's identity and all-time statistics, saved encrypted by ClientIdentityManager.</summary>
[Serializable]
public class ClientIdentity
{
    /// <summary>
    /// Fixed when the record is made; sessionID, by contrast, changes on every launch.
    /// </summary>
    public string guid;
    public string sessionID;
    public string buildGUID;
    public string playerName;
    public string email;
    public bool HasChangedPlayerName;
    public string createdAt;
    public string lastLaunch;
    public int LaunchesCount;

    public int ELO;
    public int playerLevel;
    public int GoldOwned;
    public int DiamondsOwned;

    public int StatsWonTricks;
    public int StatsLostTricks;
    public int StatsWonRounds;
    public int StatsLostRounds;
    public int StatsWonGames;
    public int StatsLostGames;
    public int StatsWonMatches;
    public int StatsLostMatches;
    public int StatsWonPoints;
    public int StatsLostPoints;
    public int StatsWonByPoints;
    public int StatsLostByPoints;
    public int StatsWonBy16er;
    public int StatsLostBy16er;
    public int StatsWonBy24er;
    public int StatsLostBy24er;
    public int StatsWonBy4AndLast;
    public int StatsLostBy4AndLast;
    public int StatsBadMoves;

    /// <summary>
    /// Starts at ELO 1000, level 1 and 100 gold, with a null email stored as "". All counters are
    /// 0, and sessionID and lastLaunch stay null until UpdateLastLaunch runs.
    /// </summary>
    public static ClientIdentity GenerateNew(string playerName, string email)
    {
        return new ClientIdentity
        {
            guid = Guid.NewGuid().ToString(),
            playerName = playerName,
            email = email ?? "",
            createdAt = DateTime.UtcNow.ToString("o"),
            ELO = 1000,
            playerLevel = 1,
            GoldOwned = 100,
        };
    }

    /// <summary>Counts this launch and starts a new session.</summary>
    public void UpdateLastLaunch()
    {
        LaunchesCount++;
        lastLaunch = DateTime.UtcNow.ToString("o");
        sessionID = Guid.NewGuid().ToString();
    }
}
