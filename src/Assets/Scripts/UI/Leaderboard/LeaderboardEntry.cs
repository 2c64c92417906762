using System;

/// <summary>
/// Represents a single row in the table (Data Source).
/// </summary>
[Serializable]
public class LeaderboardEntry
{
    /// <summary>
    /// One display row; isLocalPlayer makes the list item highlight it.
    /// </summary>
    public string playerName;
    public int score;
    public bool isLocalPlayer;
}
