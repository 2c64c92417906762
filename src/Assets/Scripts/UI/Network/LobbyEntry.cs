using System;

/// <summary>
/// Represents a single row in the table (Data Source).
/// </summary>
[Serializable]
public class LobbyEntry
{
    /// <summary>
    /// Display strings only; isMyLobby marks the lobby matching LobbyManager's myLobbyID.
    /// </summary>
    public string PlayerName;
    public string PlayerStatus;
    public string lobbyID;
    public string Elo;
    public string PlayerLevel;
    public string Platform;
    public string Locale;
    public string LobbyStatus;
    public bool isMyLobby;
}
