// Stand-in for Unity Gaming Services Lobby (a game's server): in memory and in-process. Lobbies keep their
// players and data; each change reaches the subscribers' callbacks on the main thread, the next frame.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Unity.Services.Authentication;
using Unity.Services.Lobbies.Models;
using UnityEngine;

namespace Unity.Services.Lobbies.Models
{
    public class DataObject
    {
        public enum VisibilityOptions { Public, Member, Private }

        public DataObject(VisibilityOptions visibility, string value = default)
        {
            Visibility = visibility;
            Value = value;
        }

        public VisibilityOptions Visibility { get; }
        public string Value { get; }
        public override string ToString() => Value;
    }

    public class PlayerDataObject
    {
        public enum VisibilityOptions { Public, Member, Private }

        public PlayerDataObject(VisibilityOptions visibility, string value = default)
        {
            Visibility = visibility;
            Value = value;
        }

        public VisibilityOptions Visibility { get; }
        public string Value { get; }
        public override string ToString() => Value;
    }

    public class Player
    {
        public Player(string id = default, string connectionInfo = default, Dictionary<string, PlayerDataObject> data = default)
        {
            Id = id;
            ConnectionInfo = connectionInfo;
            Data = data;
        }

        public string Id { get; set; }
        public string ConnectionInfo { get; set; }
        public Dictionary<string, PlayerDataObject> Data { get; set; }

        internal Player Copy() => new(Id, ConnectionInfo, Data == null ? null : new Dictionary<string, PlayerDataObject>(Data));
    }

    public class Lobby
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string HostId { get; set; }
        public int MaxPlayers { get; set; }
        public int AvailableSlots => MaxPlayers - (Players?.Count ?? 0);
        public List<Player> Players { get; set; } = new();
        public Dictionary<string, DataObject> Data { get; set; }

        /// <summary>
        /// Copies keep every data entry whatever its visibility, so every caller sees them all; the
        /// service hides Member data from non-members and Private data from all but its owner.
        /// </summary>
        internal Lobby Copy() => new()
        {
            Id = Id, Name = Name, HostId = HostId, MaxPlayers = MaxPlayers,
            Players = Players.Select(p => p.Copy()).ToList(),
            Data = Data == null ? null : new Dictionary<string, DataObject>(Data)
        };
    }

    public class QueryResponse
    {
        public List<Lobby> Results { get; set; } = new();
    }
}

namespace Unity.Services.Lobbies
{
    public class CreateLobbyOptions
    {
        public Player Player { get; set; }
        public Dictionary<string, DataObject> Data { get; set; }
    }

    public class JoinLobbyByIdOptions
    {
        public Player Player { get; set; }
    }

    public class UpdateLobbyOptions
    {
        public Dictionary<string, DataObject> Data { get; set; }
    }

    public class UpdatePlayerOptions
    {
        public Dictionary<string, PlayerDataObject> Data { get; set; }
    }

    public enum LobbyExceptionReason
    {
        Unknown, LobbyNotFound, PlayerNotFound, LobbyFull, LobbyConflict, Forbidden,
        AlreadySubscribedToLobby, SubscriptionToLobbyLostWhileBusy, LobbyEventServiceConnectionError
    }

    public class LobbyServiceException : Exception
    {
        public LobbyExceptionReason Reason { get; }
        public LobbyServiceException(LobbyExceptionReason reason, string message) : base(message) => Reason = reason;
    }

    public enum LobbyEventConnectionState { Unknown, Unsubscribed, Subscribing, Subscribed, Unsynced, Error }

    public class ChangedOrRemovedLobbyValue<T>
    {
        public bool Added { get; internal set; }
        public bool Changed { get; internal set; }
        public bool Removed { get; internal set; }
        public T Value { get; internal set; }
        public override string ToString() => Value?.ToString();
    }

    public class LobbyPlayerJoined
    {
        public int PlayerIndex { get; internal set; }
        public Player Player { get; internal set; }
    }

    public class LobbyPlayerChanges
    {
        public ChangedOrRemovedLobbyValue<Dictionary<string, ChangedOrRemovedLobbyValue<PlayerDataObject>>> ChangedData { get; } = new();
        public override string ToString() => string.Join(", ", ChangedData.Value?.Select(p => p.Key + "=" + p.Value) ?? Enumerable.Empty<string>());
    }

    public interface ILobbyChanges
    {
        bool LobbyDeleted { get; }
        ChangedOrRemovedLobbyValue<string> Name { get; }
        ChangedOrRemovedLobbyValue<List<LobbyPlayerJoined>> PlayerJoined { get; }
        ChangedOrRemovedLobbyValue<List<int>> PlayerLeft { get; }
        ChangedOrRemovedLobbyValue<Dictionary<int, LobbyPlayerChanges>> PlayerData { get; }
        ChangedOrRemovedLobbyValue<Dictionary<string, ChangedOrRemovedLobbyValue<DataObject>>> Data { get; }
        void ApplyToLobby(Lobby lobby);
    }

    internal class LobbyChanges : ILobbyChanges
    {
        public bool LobbyDeleted { get; set; }
        public ChangedOrRemovedLobbyValue<string> Name { get; } = new();
        public ChangedOrRemovedLobbyValue<List<LobbyPlayerJoined>> PlayerJoined { get; } = new();
        public ChangedOrRemovedLobbyValue<List<int>> PlayerLeft { get; } = new();
        public ChangedOrRemovedLobbyValue<Dictionary<int, LobbyPlayerChanges>> PlayerData { get; } = new();
        public ChangedOrRemovedLobbyValue<Dictionary<string, ChangedOrRemovedLobbyValue<DataObject>>> Data { get; } = new();

        /// <summary>Brings a copy of the lobby up to date, changing its players' data in place.</summary>
        public void ApplyToLobby(Lobby lobby)
        {
            if (PlayerData.Changed)
                foreach (var (index, changes) in PlayerData.Value)
                {
                    var player = lobby.Players[index];
                    player.Data ??= new Dictionary<string, PlayerDataObject>();
                    foreach (var (key, value) in changes.ChangedData.Value) player.Data[key] = value.Value;
                }
            if (Data.Changed)
            {
                lobby.Data ??= new Dictionary<string, DataObject>();
                foreach (var (key, value) in Data.Value) lobby.Data[key] = value.Value;
            }
            if (PlayerLeft.Added)
                foreach (var index in PlayerLeft.Value.OrderByDescending(i => i)) lobby.Players.RemoveAt(index);
            if (PlayerJoined.Added)
                foreach (var joined in PlayerJoined.Value) lobby.Players.Insert(joined.PlayerIndex, joined.Player.Copy());
        }
    }

    public class LobbyEventCallbacks
    {
        public event Action<ILobbyChanges> LobbyChanged;
        public event Action<List<LobbyPlayerJoined>> PlayerJoined;
        public event Action<List<int>> PlayerLeft;
        public event Action<Dictionary<int, Dictionary<string, ChangedOrRemovedLobbyValue<PlayerDataObject>>>> PlayerDataChanged;
        public event Action<Dictionary<string, ChangedOrRemovedLobbyValue<DataObject>>> DataChanged;
        public event Action KickedFromLobby;
        public event Action<LobbyEventConnectionState> LobbyEventConnectionStateChanged;

        // The whole change first, so that a subscriber's copy is up to date when the parts arrive.
        internal void Deliver(LobbyChanges c)
        {
            LobbyChanged?.Invoke(c);
            if (c.PlayerJoined.Added) PlayerJoined?.Invoke(c.PlayerJoined.Value);
            if (c.PlayerLeft.Added) PlayerLeft?.Invoke(c.PlayerLeft.Value);
            if (c.PlayerData.Changed)
                PlayerDataChanged?.Invoke(c.PlayerData.Value.ToDictionary(p => p.Key, p => p.Value.ChangedData.Value));
            if (c.Data.Changed) DataChanged?.Invoke(c.Data.Value);
        }

        internal void Kick() => KickedFromLobby?.Invoke();
        internal void State(LobbyEventConnectionState state) => LobbyEventConnectionStateChanged?.Invoke(state);
    }

    public interface ILobbyEvents
    {
        LobbyEventCallbacks Callbacks { get; }
        Task UnsubscribeAsync();
    }

    internal class Subscription : ILobbyEvents
    {
        public string LobbyId, PlayerId;
        public SynchronizationContext Context;
        public LobbyEventCallbacks Callbacks { get; set; }
        private bool _unsubscribed;

        public Task UnsubscribeAsync()
        {
            _unsubscribed = true;
            LobbyService.Subscriptions.Remove(this);
            Callbacks.State(LobbyEventConnectionState.Unsubscribed);
            return Task.CompletedTask;
        }

        /// <summary>
        /// With no synchronization context, as off Unity's main thread, callbacks run at once
        /// inside the call that made the change, where the service always delivers them later.
        /// </summary>
        public void Post(Action<LobbyEventCallbacks> call)
        {
            // Nothing reaches a subscriber after it unsubscribed, even what was on its way.
            if (Context != null) Context.Post(_ => { if (!_unsubscribed) call(Callbacks); }, null);
            else call(Callbacks);
        }
    }

    public interface ILobbyService
    {
        Task<Lobby> CreateLobbyAsync(string lobbyName, int maxPlayers, CreateLobbyOptions options = default);
        Task<Lobby> JoinLobbyByIdAsync(string lobbyId, JoinLobbyByIdOptions options = default);
        Task<QueryResponse> QueryLobbiesAsync();
        Task RemovePlayerAsync(string lobbyId, string playerId);
        Task DeleteLobbyAsync(string lobbyId);
        Task<Lobby> UpdateLobbyAsync(string lobbyId, UpdateLobbyOptions options);
        Task<Lobby> UpdatePlayerAsync(string lobbyId, string playerId, UpdatePlayerOptions options);
        Task<ILobbyEvents> SubscribeToLobbyEventsAsync(string lobbyId, LobbyEventCallbacks callbacks);
        Task SendHeartbeatPingAsync(string lobbyId);
    }

    public class LobbyService : ILobbyService
    {
        private static Dictionary<string, Lobby> _lobbies = new();
        internal static List<Subscription> Subscriptions = new();
        static LobbyService() => Host.Resetting += () => { _lobbies = new(); Subscriptions = new(); };

        public static ILobbyService Instance { get; } = new LobbyService();

        private static Lobby Find(string lobbyId) =>
            lobbyId != null && _lobbies.TryGetValue(lobbyId, out var lobby) ? lobby
                : throw new LobbyServiceException(LobbyExceptionReason.LobbyNotFound, $"Lobby {lobbyId} not found");

        private static int IndexOf(Lobby lobby, string playerId)
        {
            int index = lobby.Players.FindIndex(p => p.Id == playerId);
            return index >= 0 ? index : throw new LobbyServiceException(LobbyExceptionReason.PlayerNotFound, $"Player {playerId} is not in lobby {lobby.Id}");
        }

        private static Player Joining(Player player)
        {
            var p = player?.Copy() ?? new Player();
            p.Id ??= AuthenticationService.Instance.PlayerId;
            if (p.Id == null) throw new LobbyServiceException(LobbyExceptionReason.Forbidden, "Player is not signed in");
            return p;
        }

        private static void Notify(string lobbyId, LobbyChanges changes)
        {
            foreach (var s in Subscriptions.Where(s => s.LobbyId == lobbyId).ToList()) s.Post(cb => cb.Deliver(changes));
        }

        public Task<Lobby> CreateLobbyAsync(string lobbyName, int maxPlayers, CreateLobbyOptions options = default)
        {
            // maxPlayers is taken as given here; the service rejects a value outside its allowed
            // range.
            var creator = Joining(options?.Player);
            var lobby = new Lobby
            {
                Id = Guid.NewGuid().ToString("N").Substring(0, 22), Name = lobbyName, MaxPlayers = maxPlayers, HostId = creator.Id,
                Players = new List<Player> { creator },
                Data = options?.Data == null ? null : new Dictionary<string, DataObject>(options.Data)
            };
            _lobbies[lobby.Id] = lobby;
            return Task.FromResult(lobby.Copy());
        }

        public Task<Lobby> JoinLobbyByIdAsync(string lobbyId, JoinLobbyByIdOptions options = default)
        {
            var lobby = Find(lobbyId);
            var player = Joining(options?.Player);
            if (lobby.Players.Any(p => p.Id == player.Id))
                throw new LobbyServiceException(LobbyExceptionReason.LobbyConflict, "Player is already a member of the lobby");
            if (lobby.AvailableSlots <= 0) throw new LobbyServiceException(LobbyExceptionReason.LobbyFull, "Lobby is full");
            lobby.Players.Add(player);
            var changes = new LobbyChanges();
            changes.PlayerJoined.Added = true;
            changes.PlayerJoined.Value = new List<LobbyPlayerJoined> { new() { PlayerIndex = lobby.Players.Count - 1, Player = player.Copy() } };
            Notify(lobbyId, changes);
            return Task.FromResult(lobby.Copy());
        }

        public Task<QueryResponse> QueryLobbiesAsync() =>
            Task.FromResult(new QueryResponse { Results = _lobbies.Values.Select(l => l.Copy()).ToList() });

        /// <summary>
        /// Anyone signed in may remove anyone here; the service lets a player remove only
        /// themselves unless they are the host.
        /// </summary>
        public Task RemovePlayerAsync(string lobbyId, string playerId)
        {
            var lobby = Find(lobbyId);
            int index = IndexOf(lobby, playerId);
            lobby.Players.RemoveAt(index);
            foreach (var s in Subscriptions.Where(s => s.LobbyId == lobbyId && s.PlayerId == playerId).ToList())
            {
                Subscriptions.Remove(s);
                s.Post(cb => cb.Kick());
            }
            if (lobby.Players.Count == 0) return DeleteLobbyAsync(lobbyId);
            // The first remaining player becomes host, but LobbyChanges here carries no host
            // field, so a subscriber's copy keeps the old HostId; the service reports the new host
            // in its lobby change event.
            if (lobby.HostId == playerId) lobby.HostId = lobby.Players[0].Id;
            var changes = new LobbyChanges();
            changes.PlayerLeft.Added = true;
            changes.PlayerLeft.Value = new List<int> { index };
            Notify(lobbyId, changes);
            return Task.CompletedTask;
        }

        /// <summary>
        /// Anyone may delete a lobby here; the service allows only the host.
        /// </summary>
        public Task DeleteLobbyAsync(string lobbyId)
        {
            Find(lobbyId);
            _lobbies.Remove(lobbyId);
            Notify(lobbyId, new LobbyChanges { LobbyDeleted = true });
            Subscriptions.RemoveAll(s => s.LobbyId == lobbyId);
            return Task.CompletedTask;
        }

        /// <summary>
        /// There is no host check here: any caller may change lobby data, where the service allows
        /// only the host.
        /// </summary>
        public Task<Lobby> UpdateLobbyAsync(string lobbyId, UpdateLobbyOptions options)
        {
            var lobby = Find(lobbyId);
            lobby.Data ??= new Dictionary<string, DataObject>();
            var changed = new Dictionary<string, ChangedOrRemovedLobbyValue<DataObject>>();
            foreach (var (key, value) in options?.Data ?? new())
            {
                changed[key] = new ChangedOrRemovedLobbyValue<DataObject> { Added = !lobby.Data.ContainsKey(key), Changed = true, Value = value };
                lobby.Data[key] = value;
            }
            var changes = new LobbyChanges();
            changes.Data.Changed = true;
            changes.Data.Value = changed;
            Notify(lobbyId, changes);
            return Task.FromResult(lobby.Copy());
        }

        /// <summary>
        /// Any caller may change any player's data here, with no check on who asks, unlike the
        /// service, which checks the caller's rights.
        /// </summary>
        public Task<Lobby> UpdatePlayerAsync(string lobbyId, string playerId, UpdatePlayerOptions options)
        {
            var lobby = Find(lobbyId);
            int index = IndexOf(lobby, playerId);
            var player = lobby.Players[index];
            player.Data ??= new Dictionary<string, PlayerDataObject>();
            var playerChanges = new LobbyPlayerChanges();
            playerChanges.ChangedData.Changed = true;
            playerChanges.ChangedData.Value = new();
            foreach (var (key, value) in options?.Data ?? new())
            {
                playerChanges.ChangedData.Value[key] = new ChangedOrRemovedLobbyValue<PlayerDataObject> { Added = !player.Data.ContainsKey(key), Changed = true, Value = value };
                player.Data[key] = value;
            }
            var changes = new LobbyChanges();
            changes.PlayerData.Changed = true;
            changes.PlayerData.Value = new Dictionary<int, LobbyPlayerChanges> { { index, playerChanges } };
            Notify(lobbyId, changes);
            return Task.FromResult(lobby.Copy());
        }

        public Task<ILobbyEvents> SubscribeToLobbyEventsAsync(string lobbyId, LobbyEventCallbacks callbacks)
        {
            Find(lobbyId);
            if (Subscriptions.Any(s => s.LobbyId == lobbyId && s.Callbacks == callbacks))
                throw new LobbyServiceException(LobbyExceptionReason.AlreadySubscribedToLobby, "Already subscribed to lobby " + lobbyId);
            var subscription = new Subscription
            {
                LobbyId = lobbyId, PlayerId = AuthenticationService.Instance.PlayerId, Callbacks = callbacks,
                Context = SynchronizationContext.Current
            };
            Subscriptions.Add(subscription);
            // Only Subscribed is reported here; the service passes through Subscribing first.
            subscription.Post(cb => cb.State(LobbyEventConnectionState.Subscribed));
            return Task.FromResult<ILobbyEvents>(subscription);
        }

        public Task SendHeartbeatPingAsync(string lobbyId)
        {
            // Only checks that the lobby exists; lobbies here never go inactive, where the service
            // stops listing a lobby whose host has stopped sending heartbeats.
            Find(lobbyId);
            return Task.CompletedTask;
        }
    }
}
