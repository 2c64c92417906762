/*
 * Feeds the lobby screen's two Nova lists from LobbyManager. ShowLobbiesAsync queries the lobbies
 * and turns each lobby's custom data into a LobbyEntry row. ShowLobbyPlayersAsync sets the title
 * to the current lobby name and lists the other players in it. ShowLobbiesAndPlayers lets the
 * lobby query finish before it refreshes the players. Both conversions read string values by key,
 * use "Unknown" for a missing key, and skip entries whose Data is null.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using TMPro;
using Unity.Services.Lobbies.Models;
using UnityEngine;

public class LobbyUIController : MonoBehaviour
{
    [SerializeField] private LobbyUIList lobbyUIList;
    [SerializeField] private PlayerUIList playerUIList;


    public TextMeshPro Title;

    public async void ShowLobbiesAndPlayers()
    {
        // Because of this await, the player list refreshes only after the lobby list is populated,
        // and an exception from the query stops the player refresh.
        await ShowLobbiesAsync();
        ShowLobbyPlayersAsync();

    }

    public void ShowLobbyPlayers()
    {
        ShowLobbyPlayersAsync();
    }

    public void ClearLobbyPlayers()
    {
        playerUIList.Clear();  
    }

    public async Task ShowLobbiesAsync()
    {
        QueryResponse lobbies = await LobbyManager.GetLobbies();

        var lobbyEntries = ConvertToLobbyEntries(lobbies);
        lobbyUIList.Populate(lobbyEntries);   
    }

    private System.Collections.Generic.List<LobbyEntry> ConvertToLobbyEntries(QueryResponse lobbies)
    {
        // Capacity follows Results.Count, but skipped lobbies make the returned list shorter than
        // the query results.
        var entries = new System.Collections.Generic.List<LobbyEntry>(lobbies.Results.Count);

        foreach (var lobby in lobbies.Results)
        {
            if (lobby.Data is not null)
            {
                // Each lookup falls back to "Unknown". A lobby without "lobbyStatus" therefore
                // gets that text, and LobbyListItem shows no Join button for it.
                var creatorName = lobby.Data.TryGetValue("creatorName", out var PlayerName) ? PlayerName.Value : "Unknown";
                var creatorElo = lobby.Data.TryGetValue("creatorElo", out var elo) ? elo.Value : "Unknown";
                var creatorLevel = lobby.Data.TryGetValue("creatorLevel", out var level) ? level.Value : "Unknown";
                var creatorStatus = lobby.Data.TryGetValue("creatorStatus", out var status) ? status.Value : "Unknown";
                var lobbyStatus = lobby.Data.TryGetValue("lobbyStatus", out var lstatus) ? lstatus.Value : "Unknown";
                var Platform = lobby.Data.TryGetValue("platform", out var platform) ? platform.Value : "Unknown";
                var Locale = lobby.Data.TryGetValue("locale", out var locale) ? locale.Value : "Unknown";

                // isMyLobby is true when the lobby's Id equals LobbyManager.Instance.myLobbyID.
                entries.Add(new LobbyEntry
                {
                    PlayerName = creatorName,
                    Elo = creatorElo,
                    PlayerLevel = creatorLevel,
                    PlayerStatus = creatorStatus,
                    LobbyStatus = lobbyStatus,
                    Platform = Platform,
                    Locale = Locale,
                    lobbyID = lobby.Id,
                    isMyLobby = lobby.Id == LobbyManager.Instance.myLobbyID,
                });
            }
            else
            {
                Debug.LogWarning("LobbyData for " + lobby.Id + " is null");
            }
        }
        return entries;
    }

    /// <summary>
    /// Runs synchronously on LobbyManager's instance calls. With no other players, it clears the
    /// list instead of populating it with an empty one.
    /// </summary>
    public void ShowLobbyPlayersAsync()
    {
        Title.text = LobbyManager.Instance.GetSafeLobbyName();
        var otherPlayers = LobbyManager.Instance.GetOtherPlayers();
        if (otherPlayers.Count> 0)
        {
            var playerEntries = ConvertToNetworkPlayerEntries(otherPlayers);
            playerUIList.Populate(playerEntries);
        }
        else
        {
            playerUIList.Clear();
        }
    }

    private System.Collections.Generic.List<NetworkPlayerEntry> ConvertToNetworkPlayerEntries(System.Collections.Generic.List<Player> players)
    {
        var entries = new System.Collections.Generic.List<NetworkPlayerEntry>(players.Count);

        foreach (var player in players)
        {
            if (player.Data is not null)
            {
                // Player fields are read with ChallengeManager's key constants rather than the
                // literal keys used for lobbies, and a missing key becomes "Unknown".
                var playerName = player.Data.TryGetValue(ChallengeManager.KeySourcePlayerName, out var PlayerName) ? PlayerName.Value : "Unknown";
                var playerElo = player.Data.TryGetValue(ChallengeManager.KeySourceElo, out var elo) ? elo.Value : "Unknown";
                var playerLevel = player.Data.TryGetValue(ChallengeManager.KeySourceLevel, out var level) ? level.Value : "Unknown";
                var playerStatus = player.Data.TryGetValue(ChallengeManager.KeySourceStatus, out var status) ? status.Value : "Unknown";
                var playerPlatform = player.Data.TryGetValue(ChallengeManager.KeySourcePlatform, out var platform) ? platform.Value : "Unknown";
                var playerLocale = player.Data.TryGetValue(ChallengeManager.KeySourceLocale, out var locale) ? locale.Value : "Unknown";

                entries.Add(new NetworkPlayerEntry
                {
                    PlayerName = playerName,
                    elo = playerElo,
                    PlayerLevel = playerLevel,
                    PlayerStatus = playerStatus,
                    PlayerId = player.Id,
                    Platform = playerPlatform,
                    Locale = playerLocale
                });
            }
            else
            {
                // Players with null Data are logged and left out, so they never appear in the
                // list.
                Debug.LogWarning("playerData for " + player.Id + " is null");
            }
        }
        return entries;
    }
}
