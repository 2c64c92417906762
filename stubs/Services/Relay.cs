// Stand-in for Unity Gaming Services Relay (a game's server): in memory and in-process. Allocations get join
// codes; joining with an unknown code fails; an allocation's data is what UnityTransport connects through, and
// joining the allocation of the host listening in this process connects to it.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Unity.Networking.Transport.Relay;
using UnityEngine;

namespace Unity.Services.Relay.Models
{
    public class Region
    {
        public string Id { get; set; }
        public string Description { get; set; }
    }

    public class RelayServerEndpoint
    {
        public string Network { get; set; }
        public bool Secure { get; set; }
        public string Host { get; set; }
        public int Port { get; set; }
    }

    public class Allocation
    {
        public Guid AllocationId { get; set; }
        public string Region { get; set; }
        public List<RelayServerEndpoint> ServerEndpoints { get; set; } = new();
        public byte[] ConnectionData { get; set; }
        public byte[] Key { get; set; }
    }

    public class JoinAllocation : Allocation
    {
        public byte[] HostConnectionData { get; set; }
    }

    public static class AllocationUtils
    {
        /// <summary>The relay data for the given connection type ("dtls", "wss", ...).</summary>
        public static RelayServerData ToRelayServerData(this Allocation allocation, string connectionType)
        {
            var endpoint = allocation.ServerEndpoints.FirstOrDefault(e => e.Network == connectionType)
                ?? throw new ArgumentException($"No endpoint for connection type {connectionType}");
            return new RelayServerData
            {
                Endpoint = endpoint.Host + ":" + endpoint.Port,
                ConnectionType = connectionType,
                AllocationId = allocation.AllocationId,
                ConnectionData = allocation.ConnectionData,
                HostConnectionData = (allocation as JoinAllocation)?.HostConnectionData ?? allocation.ConnectionData,
                Key = allocation.Key,
                IsWebSocket = connectionType == "ws" || connectionType == "wss"
            };
        }
    }
}

namespace Unity.Services.Relay
{
    using Unity.Services.Relay.Models;

    public class RelayServiceException : Exception
    {
        public RelayServiceException(string message) : base(message) { }
    }

    public interface IRelayService
    {
        Task<List<Region>> ListRegionsAsync();
        Task<Allocation> CreateAllocationAsync(int maxConnections, string region = null);
        Task<string> GetJoinCodeAsync(Guid allocationId);
        Task<JoinAllocation> JoinAllocationAsync(string joinCode);
    }

    public class RelayService : IRelayService
    {
        private static Dictionary<Guid, (Allocation allocation, int max, int joined)> _allocations = new();
        private static Dictionary<string, Guid> _codes = new();
        /// <summary>
        /// Allocations and join codes are process-wide static state here and are cleared by
        /// Host.Reset, rather than held by the Relay service's servers.
        /// </summary>
        static RelayService() => Host.Resetting += () => { _allocations = new(); _codes = new(); };

        public static IRelayService Instance { get; } = new RelayService();

        /// <summary>
        /// The regions are a fixed list of three in this stub, unlike the real service, which
        /// returns the regions its servers currently offer.
        /// </summary>
        private static readonly List<Region> Regions = new()
        {
            new Region { Id = "europe-central2", Description = "Europe (Warsaw, Poland)" },
            new Region { Id = "us-east1", Description = "North America (South Carolina, United States)" },
            new Region { Id = "asia-northeast1", Description = "APAC (Tokyo, Japan)" }
        };

        private static byte[] Bytes(int n)
        {
            var b = new byte[n];
            System.Random.Shared.NextBytes(b);
            return b;
        }

        public Task<List<Region>> ListRegionsAsync() => Task.FromResult(Regions.ToList());

        public Task<Allocation> CreateAllocationAsync(int maxConnections, string region = null)
        {
            if (maxConnections < 1) throw new RelayServiceException("maxConnections must be at least 1");
            // A null region falls back to the first listed region, where the real service picks
            // one itself. Every endpoint is localhost on a fixed port, unlike the real service,
            // which hands out its relay servers' addresses.
            var allocation = new Allocation
            {
                AllocationId = Guid.NewGuid(), Region = region ?? Regions[0].Id, ConnectionData = Bytes(16), Key = Bytes(64),
                ServerEndpoints = new List<RelayServerEndpoint>
                {
                    new() { Network = "udp", Secure = false, Host = "localhost", Port = 7777 },
                    new() { Network = "dtls", Secure = true, Host = "localhost", Port = 7778 },
                    new() { Network = "wss", Secure = true, Host = "localhost", Port = 7779 }
                }
            };
            _allocations[allocation.AllocationId] = (allocation, maxConnections, 0);
            return Task.FromResult(allocation);
        }

        public Task<string> GetJoinCodeAsync(Guid allocationId)
        {
            if (!_allocations.ContainsKey(allocationId)) throw new RelayServiceException("Allocation not found");
            var code = _codes.FirstOrDefault(c => c.Value == allocationId).Key;
            if (code == null)
            {
                code = new string(Enumerable.Range(0, 6).Select(_ => "ABCDEFGHJKLMNPQRSTUVWXYZ23456789"[System.Random.Shared.Next(32)]).ToArray());
                _codes[code] = allocationId;
            }
            return Task.FromResult(code);
        }

        public Task<JoinAllocation> JoinAllocationAsync(string joinCode)
        {
            if (joinCode == null || !_codes.TryGetValue(joinCode.ToUpperInvariant(), out var id))
                throw new RelayServiceException("Join code not found");
            var (host, max, joined) = _allocations[id];
            if (joined >= max) throw new RelayServiceException("Allocation is full");
            _allocations[id] = (host, max, joined + 1);
            Unity.Netcode.NetworkManager.RelayJoined(id);
            return Task.FromResult(new JoinAllocation
            {
                AllocationId = Guid.NewGuid(), Region = host.Region, ServerEndpoints = host.ServerEndpoints,
                ConnectionData = Bytes(16), Key = Bytes(64), HostConnectionData = host.ConnectionData
            });
        }
    }
}
