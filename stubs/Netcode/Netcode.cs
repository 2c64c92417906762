// Stand-in for Netcode for GameObjects (Unity.Netcode), its Unity Transport and Unity.Collections: plain and
// in-process. Starting a host or a client sets the manager's state, spawns the host's player object and
// raises the connection callbacks; a peer that joins the host's relay allocation connects to it. RPC methods
// run where they are called: Unity weaves RPC dispatch into the build, and no stand-in can, so a game between
// two peers cannot run here.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Unity.Collections
{
    public struct FixedString64Bytes
    {
        private readonly string _value;
        public FixedString64Bytes(string value) => _value = value;
        /// <summary>
        /// Stores a string of any length, unlike Unity.Collections, whose FixedString64Bytes has a
        /// fixed byte capacity.
        /// </summary>
        public static implicit operator FixedString64Bytes(string value) => new(value);
        public override string ToString() => _value ?? "";
    }
}

namespace Unity.Netcode
{
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class ServerRpcAttribute : Attribute
    {
        public bool RequireOwnership { get; set; } = true;
    }

    [AttributeUsage(AttributeTargets.Method)]
    public sealed class ClientRpcAttribute : Attribute { }

    public struct ServerRpcReceiveParams
    {
        public ulong SenderClientId;
    }

    public struct ServerRpcParams
    {
        public ServerRpcReceiveParams Receive;
    }

    public enum NetworkVariableReadPermission { Everyone, Owner }
    public enum NetworkVariableWritePermission { Server, Owner }

    public class NetworkVariable<T>
    {
        /// <summary>
        /// The permissions are ignored and the value stays local, unlike Netcode, which sends it to
        /// peers and limits who may write it.
        /// </summary>
        public NetworkVariable(T value = default, NetworkVariableReadPermission readPerm = NetworkVariableReadPermission.Everyone,
            NetworkVariableWritePermission writePerm = NetworkVariableWritePermission.Server) => Value = value;

        public T Value { get; set; }
    }

    public class NetworkBehaviour : MonoBehaviour
    {
        public NetworkManager NetworkManager => NetworkManager.Singleton;
        public bool IsServer => NetworkManager != null && NetworkManager.IsServer;
        public bool IsClient => NetworkManager != null && NetworkManager.IsClient;
        public NetworkObject NetworkObject => GetComponent<NetworkObject>();
        public ulong OwnerClientId => NetworkObject != null ? NetworkObject.OwnerClientId : NetworkManager.ServerClientId;
        public bool IsOwner => NetworkManager != null && NetworkManager.IsListening && OwnerClientId == NetworkManager.LocalClientId;

        public virtual void OnNetworkSpawn() { }
    }

    public class NetworkObject : MonoBehaviour
    {
        public ulong OwnerClientId { get; internal set; }
        public bool IsSpawned { get; internal set; }
    }

    public class NetworkClient
    {
        public ulong ClientId;
        public NetworkObject PlayerObject;
    }

    public abstract class NetworkTransport : MonoBehaviour
    {
        public abstract void Shutdown();
    }

    public class NetworkConfig
    {
        public NetworkTransport NetworkTransport;
        public GameObject PlayerPrefab;
    }

    public class NetworkManager : MonoBehaviour
    {
        public const ulong ServerClientId = 0;

        public class ConnectionApprovalRequest
        {
            public ulong ClientNetworkId;
            public byte[] Payload;
        }

        public class ConnectionApprovalResponse
        {
            public bool Approved;
            public bool CreatePlayerObject;
        }

        private readonly List<NetworkClient> _clients = new();

        public static NetworkManager Singleton { get; private set; }

        public NetworkConfig NetworkConfig = new();
        public bool IsServer { get; private set; }
        public bool IsClient { get; private set; }
        public bool IsHost => IsServer && IsClient;
        public bool IsListening { get; private set; }
        public ulong LocalClientId { get; private set; }
        public IReadOnlyList<NetworkClient> ConnectedClientsList => _clients;
        public IReadOnlyList<ulong> ConnectedClientsIds => _clients.Select(c => c.ClientId).ToList();

        public event Action OnServerStarted;
        public event Action<ulong> OnClientConnectedCallback;
        public event Action<ulong> OnClientDisconnectCallback;
        public Action<ConnectionApprovalRequest, ConnectionApprovalResponse> ConnectionApprovalCallback;

        private void Awake() => Singleton = this;

        public bool StartHost()
        {
            if (IsListening) return false;
            IsServer = IsClient = IsListening = true;
            LocalClientId = ServerClientId;
            OnServerStarted?.Invoke();
            Connect(ServerClientId);
            return true;
        }

        public bool StartClient()
        {
            if (IsListening) return false;
            IsClient = IsListening = true;
            // The client connects at once under id 1 and counts the server as a connected client,
            // unlike Netcode, where the client's connection completes later over the transport and
            // the server assigns its id.
            LocalClientId = 1;
            _clients.Add(new NetworkClient { ClientId = ServerClientId });
            Connect(LocalClientId);
            return true;
        }

        /// <summary>A client joins: approval on the host, its player object spawned, the callback raised.</summary>
        private void Connect(ulong clientId)
        {
            var response = new ConnectionApprovalResponse { Approved = true, CreatePlayerObject = true };
            if (IsServer && clientId != ServerClientId)
                ConnectionApprovalCallback?.Invoke(new ConnectionApprovalRequest { ClientNetworkId = clientId }, response);
            if (!response.Approved) return;
            var client = new NetworkClient { ClientId = clientId };
            _clients.Add(client);
            if (response.CreatePlayerObject && NetworkConfig.PlayerPrefab != null)
            {
                var player = Instantiate(NetworkConfig.PlayerPrefab);
                client.PlayerObject = player.GetComponent<NetworkObject>() ?? player.AddComponent<NetworkObject>();
                client.PlayerObject.OwnerClientId = clientId;
                client.PlayerObject.IsSpawned = true;
                foreach (var nb in player.GetComponentsInChildren<NetworkBehaviour>()) nb.OnNetworkSpawn();
            }
            OnClientConnectedCallback?.Invoke(clientId);
        }

        /// <summary>A peer joined the relay allocation that this host listens on: it connects in the next frame.</summary>
        internal static void RelayJoined(Guid allocationId)
        {
            if (Singleton != null && Singleton.IsServer && Singleton.NetworkConfig.NetworkTransport is Transports.UTP.UnityTransport t
                && t.RelayServerData.AllocationId == allocationId)
                Singleton.StartCoroutine(Singleton.ConnectPeer());
        }

        private IEnumerator ConnectPeer()
        {
            yield return null;
            Connect(_clients.Max(c => c.ClientId) + 1);
        }

        public void Shutdown()
        {
            if (!IsListening) return;
            foreach (var c in _clients.ToList())
            {
                if (c.PlayerObject != null) Destroy(c.PlayerObject.gameObject);
                if (c.ClientId != LocalClientId) OnClientDisconnectCallback?.Invoke(c.ClientId);
            }
            _clients.Clear();
            IsServer = IsClient = IsListening = false;
        }
    }
}

namespace Unity.Networking.Transport.Relay
{
    /// <summary>What a relay allocation gives the transport to connect through.</summary>
    public struct RelayServerData
    {
        public string Endpoint;
        public string ConnectionType;
        public Guid AllocationId;
        public byte[] ConnectionData;
        public byte[] HostConnectionData;
        public byte[] Key;
        public bool IsWebSocket;
    }
}

namespace Unity.Netcode.Transports.UTP
{
    public class UnityTransport : NetworkTransport
    {
        public bool UseWebSockets;

        /// <summary>The relay data that the transport connects through.</summary>
        public Unity.Networking.Transport.Relay.RelayServerData RelayServerData { get; private set; }

        public void SetRelayServerData(Unity.Networking.Transport.Relay.RelayServerData serverData) => RelayServerData = serverData;

        /// <summary>
        /// Does nothing in this stub; Unity Transport's Shutdown closes its connections.
        /// </summary>
        public override void Shutdown() { }
    }
}
