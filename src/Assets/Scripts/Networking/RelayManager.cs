using System;
using System.Threading.Tasks;
using UnityEngine;
using Unity.Netcode;
using Unity.Netcode.Transports.UTP;
using Unity.Services.Authentication;
using Unity.Services.Lobbies;
using Unity.Services.Lobbies.Models;
using Unity.Services.Relay;
using Unity.Services.Relay.Models;
using Unity.Networking.Transport.Relay; // <-- IMPORTANT: RelayServerData lives here
using System.Globalization; // <— for validating region strings if needed
using System.Linq;

/// <summary>
/// Manages Unity Relay allocations/joins for Netcode for GameObjects (UTP transport).
/// - Call StartRelayHostAsync(...) on the host and share the returned joinCode (e.g., from your Lobby).
/// - Call JoinRelayClientAsync(joinCode, ...) on clients.
/// - Host side also starts NetworkManager; clients call StartClient after configuring transport.
///
/// Usage dependencies:
/// - Unity Services Core/Auth initialized: await UnityServices.InitializeAsync(); await AuthenticationService.Instance.SignInAnonymouslyAsync();
/// - Unity Netcode for GameObjects installed, with UnityTransport component on NetworkManager.
/// </summary>
public class RelayManager : MonoBehaviour
{
    public static RelayManager Instance { get; private set; }

    void Awake()
    {
        // The first instance is kept; any later RelayManager destroys its whole GameObject, not
        // just this component.
        if (Instance == null) { Instance = this; }
        else { Destroy(gameObject); }
    }

    // Cache region & regions so we don't keep selecting random ones
    private string _selectedRegionId;
    private bool _hasLoadedRegions;
    private System.Collections.Generic.List<Region> _availableRegions;

    // Heuristic to detect WebGL player
    private static bool IsWebGL => Application.platform == RuntimePlatform.WebGLPlayer;

    /// <summary>
    /// Ensures a Relay region is selected. We cache the region list after the first call.
    ///
    /// If regionHint is provided and matches a known Relay region (case-insensitive substring of Id/Description),
    /// we keep that. Otherwise we score Relay regions against culture info (country / timezone-ish hints)
    /// and pick the best match so EU clients default to EU, AP clients to APAC, etc.
    /// </summary>
    private async Task<string> EnsureRegionAsync(string regionHint = null)
    {
        // Load available regions once
        if (!_hasLoadedRegions)
        {
            try
            {
                _availableRegions = await RelayService.Instance.ListRegionsAsync();
                // This is set only after a successful list, so a failed ListRegions is tried again
                // on the next call instead of being cached.
                _hasLoadedRegions = true;

                // Debug log what Unity says exists
                if (_availableRegions != null)
                {
                    foreach (var r in _availableRegions)
                    {
                        Debug.Log($"[Relay] Region found: {r.Description}  (Id={r.Id})");
                    }
                }
            }
            catch (Exception e)
            {
                Debug.LogWarning("[Relay] ListRegions failed: " + e.Message);
                _availableRegions = null;
            }
        }

        // If we couldn't enumerate, just bail back to null (Unity will auto-pick global region)
        if (_availableRegions == null || _availableRegions.Count == 0)
            return null;

        // If user explicitly passed a hint (like "poland"), try to honor that first.
        if (!string.IsNullOrWhiteSpace(regionHint))
        {
            // A hint matches an exact Id, ignoring case, or any substring of Description, and the
            // first match in list order wins. A null Description gives null, which compares false.
            var direct = _availableRegions.FirstOrDefault(r =>
                string.Equals(r.Id, regionHint, StringComparison.OrdinalIgnoreCase) ||
                r.Description?.IndexOf(regionHint, StringComparison.OrdinalIgnoreCase) >= 0);

            if (direct != null)
            {
                _selectedRegionId = direct.Id;
                return _selectedRegionId;
            }
        }

        // Derive preferred regions from local culture (LCID) and our textual keyword banks.
        var (country, cityHint, continentKeywords, stableOrder) = BuildRegionPreferenceFromCulture();

        // Score each available region, pick the highest score (with a deterministic fallback).
        var best = _availableRegions
            .Select(reg => new
            {
                r = reg,
                s = ScoreRegion(reg, country, cityHint, continentKeywords, stableOrder)
            })
            .OrderByDescending(x => x.s)
            .ThenBy(x => x.r.Id, StringComparer.Ordinal)
            .First();

        // With a non-empty list a region is always chosen, even when every score is 0; ties go to
        // the ordinally smallest Id.
        _selectedRegionId = best.r.Id;
        Debug.Log($"[Relay] Selected region: {best.r.Description} (Id={_selectedRegionId}, score={best.s})");
        return _selectedRegionId;
    }

    private static (string country, string cityHint, string[] continentKeywords, string[] stableOrder) BuildRegionPreferenceFromCulture()
    {
        string country = null;
        string cityHint = null;

        // RegionInfo throws for cultures that have no region, such as the invariant culture.
        // Country then stays null, which means no city hint and the stable continent list.
        try
        {
            // Get ISO country name via .NET RegionInfo (e.g., "Poland", "Japan", "United States")
            country = new RegionInfo(CultureInfo.CurrentCulture.LCID).EnglishName;
        }
        catch
        {
            // ignore
        }

        // Light heuristic for city hints. You can expand this as needed.
        if (country != null)
        {
            // Matching uses the English country name with case-sensitive Contains, and the first
            // branch that matches decides. United States and Brazil list alternatives separated by
            // '|'; ScoreRegion splits these, and any one match earns the city bonus.
            if (country.Contains("Poland")) cityHint = "Warsaw";
            else if (country.Contains("Japan")) cityHint = "Tokyo";
            else if (country.Contains("Finland")) cityHint = "Hamina";
            else if (country.Contains("Netherlands")) cityHint = "Eemshaven";
            else if (country.Contains("United States")) cityHint = "South Carolina|Iowa|Oregon";
            else if (country.Contains("Brazil")) cityHint = "São Paulo|Osasco";
            else if (country.Contains("India")) cityHint = "Mumbai";
            else if (country.Contains("Singapore")) cityHint = "Singapore|Jurong";
            else if (country.Contains("Australia")) cityHint = "Sydney";
        }

        // Continent preferences
        string[] europe = new[] { "Europe" };
        string[] northAmerica = new[] { "North America" };
        string[] asia = new[] { "APAC", "Asia" };
        string[] southAmerica = new[] { "South America" };
        string[] oceania = new[] { "Australia", "Oceania" };

        // Global fallback preference: prefer well-distributed, widely-available continents.
        string[] stable = new[] { "Europe", "North America", "APAC", "South America", "Australia" };
        // A country not listed below keeps the stable list as its continent keywords, so any
        // region matching one of them still gets the 25-point bonus.
        string[] continent = stable;

        if (!string.IsNullOrEmpty(country))
        {
            // Canada and Mexico pick a continent here but get no city hint above.
            if (new[] { "Poland", "Finland", "Netherlands" }.Any(country.Contains))
                continent = europe;
            else if (new[] { "United States", "Canada", "Mexico" }.Any(country.Contains))
                continent = northAmerica;
            else if (new[] { "Japan", "India", "Singapore" }.Any(country.Contains))
                continent = asia;
            else if (country.Contains("Brazil"))
                continent = southAmerica;
            else if (country.Contains("Australia"))
                continent = oceania;
        }

        return (country, cityHint, continent, stable);
    }

    /// <summary>
    /// Scores a region description against country, city and continent preferences.
    /// </summary>
    private static int ScoreRegion(Region reg, string country, string cityHint, string[] continentKeywords, string[] stableOrder)
    {
        string description = reg.Description ?? string.Empty;
        // Weights: country 100, city 50, continent 25, plus an order bonus from 5 (Europe) down to
        // 1 (Australia). Example: a Polish culture and a description containing "Warsaw" and
        // "Europe" but not "Poland" scores 50 + 25 + 5 = 80.
        int score = 0;

        // This needs the full English country name as a substring of the description.
        if (!string.IsNullOrEmpty(country) && description.IndexOf(country, StringComparison.OrdinalIgnoreCase) >= 0)
            score += 100;

        // City hints may list several alternatives separated by '|'
        if (!string.IsNullOrEmpty(cityHint) &&
            cityHint.Split('|').Any(city => description.IndexOf(city, StringComparison.OrdinalIgnoreCase) >= 0))
            score += 50;

        foreach (var keyword in continentKeywords)
        {
            if (description.IndexOf(keyword, StringComparison.OrdinalIgnoreCase) >= 0)
            {
                score += 25;
                // A region gets at most one continent bonus, even when several keywords appear.
                break;
            }
        }

        for (int i = 0; i < stableOrder.Length; i++)
        {
            if (description.IndexOf(stableOrder[i], StringComparison.OrdinalIgnoreCase) >= 0)
            {
                // Earlier entries weigh more: with five entries, index 0 adds 5 and index 4 adds
                // 1. Only the first match counts.
                score += stableOrder.Length - i;
                break;
            }
        }

        return score;
    }

    /// <summary>
    /// Creates a Relay allocation and returns the join code to share with clients.
    /// maxConnections includes the host; the allocation is made for maxConnections - 1 clients.
    /// IMPORTANT: you must set NetworkManager.NetworkConfig.NetworkTransport to UnityTransport on the same object.
    /// </summary>
    public async Task<string> StartRelayHostAsync(int maxConnections = 4, bool useWebSockets = false)
    {
        try
        {
            // The transport mode must be set first, because the connection type below is read back
            // from UseWebSockets.
            if (!EnsureUnityTransportSelected(useWebSockets))
            {
                return null;
            }

            // 1) Create allocation (with timeouts)
            var allocTask = RelayService.Instance.CreateAllocationAsync(System.Math.Max(1, maxConnections - 1), await EnsureRegionAsync());
            // The request above asks for maxConnections - 1 client slots, never below 1: 4 gives
            // 3, and 0 or 1 gives 1. A null region leaves the choice to the service. The wait
            // stops after 8000 ms, but the Relay call itself is not cancelled.
            var first = await Task.WhenAny(allocTask, Task.Delay(8000));
            if (first != allocTask) throw new System.TimeoutException("CreateAllocation timeout");
            // allocTask has completed here, so Result does not block. A faulted task throws an
            // AggregateException here, which the catch below handles.
            Allocation allocation = allocTask.Result;

            // 2) Join code (with timeouts)
            var codeTask = RelayService.Instance.GetJoinCodeAsync(allocation.AllocationId);
            first = await Task.WhenAny(codeTask, Task.Delay(8000));
            if (first != codeTask) throw new System.TimeoutException("GetJoinCode timeout");
            string joinCode = codeTask.Result;

            // 3) Configure UnityTransport with relay data
            var unityTransport = NetworkManager.Singleton.GetComponent<UnityTransport>();
            // The relay data must match the transport mode: "wss" for WebSockets, otherwise
            // "dtls".
            var connectionType = unityTransport.UseWebSockets ? "wss" : "dtls";
            var relayServerData = allocation.ToRelayServerData(connectionType);

            // The relay data has to be in place before StartHost opens the transport.
            unityTransport.SetRelayServerData(relayServerData);

            // 4) Start host
            if (!NetworkManager.Singleton.StartHost())
            {
                Debug.LogError("[Relay] StartHost() returned false.");
                return null;
            }

            Debug.Log($"[Relay] Host started. joinCode={joinCode}, connType={connectionType}");
            return joinCode;
        }
        catch (Exception e)
        {
            Debug.LogError($"[Relay] Host setup error: {e.Message}");
            // Every failure, timeouts included, is reported as a null join code rather than an
            // exception.
            return null;
        }
    }

    /// <summary>
    /// Picks the correct Relay endpoint:
    /// - For WebSockets: prefer network "wss" & secure=true
    /// - For DTLS/UDP: prefer network "dtls" & secure=true
    /// Falls back to the old host/port pair if no server list is given.
    /// </summary>
    private static (string host, ushort port) SelectRelayEndpoint(
        string fallbackIp, ushort fallbackPort, bool useWebSockets,
        System.Collections.Generic.IReadOnlyList<RelayServerEndpoint> endpoints, ushort? wsPortFallback = null)
    {
        // Order of preference: matching network and secure, then any secure endpoint, then the
        // legacy WebSocket port when given, then the fallback pair.
        if (endpoints != null && endpoints.Count > 0)
        {
            string want = useWebSockets ? "wss" : "dtls";
            var ep = endpoints.FirstOrDefault(e =>
                !string.IsNullOrEmpty(e.Network.ToString()) &&
                e.Network.ToString().Equals(want, StringComparison.OrdinalIgnoreCase) &&
                e.Secure);

            if (ep != null)
            {
                Debug.Log($"[Relay] Using endpoint: network={ep.Network} secure={ep.Secure} host={ep.Host} port={ep.Port}");
                // The cast to ushort truncates, so a port above 65535 would wrap instead of
                // failing.
                return (ep.Host, (ushort)ep.Port);
            }

            // Last-ditch: if nothing matched, try *any* secure endpoint
            var anySecure = endpoints.FirstOrDefault(e => e.Secure);
            if (anySecure != null)
            {
                Debug.Log($"[Relay] Using secure fallback endpoint: network={anySecure.Network} host={anySecure.Host} port={anySecure.Port}");
                return (anySecure.Host, (ushort)anySecure.Port);
            }
        }

        // If allocation didn’t provide endpoints, try the legacy behavior.
        if (useWebSockets && wsPortFallback != null)
        {
            Debug.Log($"[Relay] Using legacy WS fallback: host={fallbackIp} wsPort={wsPortFallback}");
            return (fallbackIp, wsPortFallback.Value);
        }

        Debug.Log($"[Relay] Using legacy DTLS fallback: ip={fallbackIp} port={fallbackPort}");
        return (fallbackIp, fallbackPort);
    }


    /// <summary>
    /// Joins a Relay session by join code and starts the client.
    /// Call this on each client after the host has started and you have the joinCode.
    /// </summary>
    public async Task<bool> JoinRelayClientAsync(string joinCode, bool useWebSockets = false)
    {
        // Null, empty or whitespace codes are rejected before any service or transport call.
        if (string.IsNullOrWhiteSpace(joinCode))
        {
            Debug.LogError("[Relay] JoinRelayClientAsync: joinCode is empty.");
            return false;
        }

        try
        {
            if (!EnsureUnityTransportSelected(useWebSockets))
            {
                return false;
            }

            var joinTask = RelayService.Instance.JoinAllocationAsync(joinCode);
            var first = await Task.WhenAny(joinTask, Task.Delay(8000));
            if (first != joinTask) throw new System.TimeoutException("JoinAllocation timeout");
            // As on the host, the task has completed; a fault surfaces as an AggregateException
            // caught below.
            JoinAllocation joinAllocation = joinTask.Result;

            var unityTransport = NetworkManager.Singleton.GetComponent<UnityTransport>();
            string connectionType = unityTransport.UseWebSockets ? "wss" : "dtls";
            var relayServerData = joinAllocation.ToRelayServerData(connectionType);
            unityTransport.SetRelayServerData(relayServerData);

            if (!NetworkManager.Singleton.StartClient())
            {
                Debug.LogError("[Relay] StartClient() returned false.");
                return false;
            }

            Debug.Log($"[Relay] Client started. connType={connectionType}");
            return true;
        }
        catch (Exception e)
        {
            Debug.LogError($"[Relay] Client join error: {e.Message}");
            return false;
        }
    }

    /// <summary>
    /// This runs before every start. Besides checking, it sets UseWebSockets, points NetworkConfig
    /// at this UnityTransport and re-enables it, so the argument decides the mode for that session.
    /// </summary>
    private bool EnsureUnityTransportSelected(bool useWebSockets)
    {
        var networkManager = NetworkManager.Singleton;
        if (networkManager == null)
        {
            Debug.LogError("[Relay] NetworkManager.Singleton is null.");
            return false;
        }

        var unityTransport = networkManager.GetComponent<UnityTransport>();
        if (unityTransport == null)
        {
            Debug.LogError("[Relay] UnityTransport component missing on NetworkManager object.");
            return false;
        }

        // Apply transport mode
        unityTransport.UseWebSockets = useWebSockets;

        // Make sure NetworkConfig points at the UnityTransport instance that performs the connection.
        if (!ReferenceEquals(networkManager.NetworkConfig.NetworkTransport, unityTransport))
        {
            networkManager.NetworkConfig.NetworkTransport = unityTransport;
        }

        // In case some other script disabled it at runtime
        if (!unityTransport.enabled)
        {
            unityTransport.enabled = true;
        }

        Debug.Log($"[Relay] UnityTransport selected. UseWebSockets={unityTransport.UseWebSockets}");
        return true;
    }

    /// <summary>
    /// Stops host (if running) and optionally cleans up player metadata so we don't offer stale join codes.
    /// </summary>
    public async Task StopHostAsync(bool clearLobbyMetadata = true)
    {
        // Host and client leave the same way; the method name only records the caller's role.
        await LeaveRelaySessionAsync(clearLobbyMetadata);
    }

    /// <summary>
    /// Stops client (if running).
    /// </summary>
    public async Task StopClientAsync(bool clearLobbyMetadata = true)
    {
        await LeaveRelaySessionAsync(clearLobbyMetadata);
    }

    public async Task LeaveRelaySessionAsync(bool clearLobbyMetadata = true)
    {
        var networkManager = NetworkManager.Singleton;
        if (networkManager == null)
        {
            Debug.LogWarning("[Relay] LeaveRelaySessionAsync: NetworkManager is null.");
            return;
        }

        if (networkManager != null)
        {
            var unityTransport = networkManager?.GetComponent<UnityTransport>();
            if (unityTransport != null)
            {
                try
                {
                    // The transport is shut down before Netcode. An exception here is logged, and
                    // the rest of the teardown still runs.
                    unityTransport.Shutdown();       // stop UTP cleanly
                    Debug.Log("[Relay] UnityTransport shutdown.");
                }
                catch (Exception te)
                {
                    Debug.LogWarning("[Relay] Transport shutdown exception: " + te.Message);
                }
            }
        }

        // IsServer is also true for a host, so isClient excludes it and the branches below never
        // both apply.
        var isHost = networkManager.IsServer;
        var isClient = networkManager.IsClient && !networkManager.IsServer;
        // Make sure we actually stop Netcode networking
        if (networkManager.IsListening)
        {
            // Shutdown is reached only while listening; a manager that never started or has
            // already stopped is left alone.
            if (isHost)
            {
                try
                {
                    networkManager.Shutdown();
                    Debug.Log("[Relay] Host shutdown called.");
                }
                catch (Exception e)
                {
                    Debug.LogWarning($"[Relay] Host shutdown exception: {e.Message}");
                }
            }
            else if (isClient)
            {
                try
                {
                    networkManager.Shutdown();
                    Debug.Log("[Relay] Client shutdown called.");
                }
                catch (Exception e)
                {
                    Debug.LogWarning($"[Relay] Client shutdown exception: {e.Message}");
                }
            }
            else
            {
                // In odd cases (rare), ensure we still exit network mode
                // Generic Shutdown usually covers host & client, but this is just extra care.
                networkManager.Shutdown();
                Debug.Log("[Relay] Generic shutdown called.");
            }
        }
        // This yields once, so the lobby update runs in a later continuation rather than inside
        // this call.
        await Task.Yield();
        if (clearLobbyMetadata)
        {
            await ClearMyRelayMetadataInLobbyAsync();
        }
    }

    /// <summary>
    /// Clears relay info from my per-player metadata (safe if lobby/player has already left).
    /// </summary>
    public async Task ClearMyRelayMetadataInLobbyAsync()
    {
        var mgr = LobbyManager.Instance;
        // With no lobby there is nothing to clear, and the method returns without error.
        if (mgr == null || mgr.CurrentLobby == null) return;

        string lobbyId = mgr.CurrentLobby.Id;
        string playerId = AuthenticationService.Instance.PlayerId;

        // The keys are overwritten with empty public strings rather than removed, so other players
        // read an empty relay code.
        var empty = new System.Collections.Generic.Dictionary<string, PlayerDataObject>
        {
            { ChallengeManager.KEY_RELAYCODE, new PlayerDataObject(visibility: PlayerDataObject.VisibilityOptions.Public, value: string.Empty) },
            { ChallengeManager.KEY_RELAYWS,   new PlayerDataObject(visibility: PlayerDataObject.VisibilityOptions.Public, value: string.Empty) }
        };

        try
        {
            await LobbyService.Instance.UpdatePlayerAsync(lobbyId, playerId, new UpdatePlayerOptions { Data = empty });
            Debug.Log("[Relay] Cleared my Relay metadata in lobby.");
        }
        catch (LobbyServiceException leEx)
        {
            Debug.LogWarning("[Relay] Failed to clear Relay metadata: " + leEx.Message);
        }
    }
}
