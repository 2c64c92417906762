// Stand-in for Unity Gaming Services Economy, Cloud Code and Leaderboards (a game's server): in memory and
// in-process. Balances are kept per player and currency, the Cloud Code endpoints that change or read them
// answer as JSON, and leaderboards rank scores.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using Unity.Services.Authentication;
using Unity.Services.Core;
using UnityEngine;

namespace Unity.Services.Economy.Model
{
    public class PlayerBalance
    {
        public string CurrencyId { get; set; }
        public long Balance { get; set; }
    }

    public class GetBalancesResult
    {
        public List<PlayerBalance> Balances { get; set; } = new();
    }
}

namespace Unity.Services.Economy
{
    using Unity.Services.Economy.Model;

    public class EconomyService
    {
        internal static readonly string[] Currencies = { "GOLD", "DIAMONDS" };
        internal static Dictionary<(string player, string currency), long> Balances = new();
        static EconomyService() => Host.Resetting += () => Balances = new();

        public static EconomyService Instance { get; } = new();

        public ConfigurationApi Configuration { get; } = new();
        public PlayerBalancesApi PlayerBalances { get; } = new();

        internal static string SignedInPlayer() =>
            AuthenticationService.Instance.PlayerId ?? throw new RequestFailedException(401, "Player is not signed in.");

        public class ConfigurationApi
        {
            /// <summary>
            /// Does nothing here; the currencies are fixed in Currencies instead of being fetched
            /// from the project's configuration.
            /// </summary>
            public Task SyncConfigurationAsync() => Task.CompletedTask;
        }

        public class PlayerBalancesApi
        {
            public Task<GetBalancesResult> GetBalancesAsync()
            {
                var player = SignedInPlayer();
                var result = new GetBalancesResult();
                foreach (var currency in Currencies)
                    result.Balances.Add(new PlayerBalance { CurrencyId = currency, Balance = Balances.GetValueOrDefault((player, currency)) });
                return Task.FromResult(result);
            }
        }
    }
}

namespace Unity.Services.CloudCode
{
    using Unity.Services.Economy;

    public class CloudCodeException : Exception
    {
        public CloudCodeException(string message) : base(message) { }
    }

    /// <summary>The project's Cloud Code endpoints: adjustCurrency, setCurrency and getCurrencyValue.</summary>
    public class CloudCodeService
    {
        public static CloudCodeService Instance { get; } = new();

        public Task<T> CallEndpointAsync<T>(string function, Dictionary<string, object> args)
        {
            var player = EconomyService.SignedInPlayer();
            // A missing currencyId, amount or value argument throws KeyNotFoundException here,
            // where the real call reports the script's failure as a CloudCodeException.
            var currency = Convert.ToString(args["currencyId"]);
            if (!EconomyService.Currencies.Contains(currency)) throw new CloudCodeException("Unknown currency " + currency);
            var key = (player, currency);
            long balance = EconomyService.Balances.GetValueOrDefault(key);
            object answer;
            switch (function)
            {
                case "adjustCurrency":
                    balance += Convert.ToInt64(args["amount"]);
                    EconomyService.Balances[key] = balance;
                    answer = new { currencyId = currency, newBalance = balance };
                    break;
                case "setCurrency":
                    balance = Convert.ToInt64(args["value"]);
                    EconomyService.Balances[key] = balance;
                    answer = new { currencyId = currency, newBalance = balance };
                    break;
                case "getCurrencyValue":
                    answer = new { currencyId = currency, balance };
                    break;
                default:
                    throw new CloudCodeException("Unknown endpoint " + function);
            }
            var json = JsonSerializer.Serialize(answer);
            // System.Text.Json matches member names case-sensitively, so a T with a NewBalance
            // member stays 0 here, where the real SDK's Newtonsoft.Json deserializer would fill it
            // from newBalance.
            return Task.FromResult(JsonSerializer.Deserialize<T>(json, new JsonSerializerOptions { IncludeFields = true }));
        }
    }
}

namespace Unity.Services.Leaderboards.Models
{
    public class LeaderboardEntry
    {
        public LeaderboardEntry(string playerId, string playerName, int rank, double score)
        {
            PlayerId = playerId;
            PlayerName = playerName;
            Rank = rank;
            Score = score;
        }

        public string PlayerId { get; }
        public string PlayerName { get; }
        public int Rank { get; }
        public double Score { get; }
    }

    public class LeaderboardScoresPage
    {
        public int Offset { get; set; }
        public int Limit { get; set; }
        public int Total { get; set; }
        public List<LeaderboardEntry> Results { get; set; } = new();
    }
}

namespace Unity.Services.Leaderboards.Exceptions
{
    public enum LeaderboardsExceptionReason { Unknown, EntryNotFound, LeaderboardNotFound, Unauthorized }

    public class LeaderboardsException : Exception
    {
        public LeaderboardsExceptionReason Reason { get; }
        public LeaderboardsException(LeaderboardsExceptionReason reason, string message) : base(message) => Reason = reason;
    }
}

namespace Unity.Services.Leaderboards
{
    using Unity.Services.Leaderboards.Exceptions;
    using Unity.Services.Leaderboards.Models;

    public class GetScoresOptions
    {
        public int? Offset { get; set; }
        public int? Limit { get; set; }
    }

    public class GetPlayerScoreOptions { }

    public class LeaderboardsService
    {
        private static Dictionary<string, Dictionary<string, (string name, double score)>> _boards = new();
        static LeaderboardsService() => Host.Resetting += () => _boards = new();

        public static LeaderboardsService Instance { get; } = new();

        private static string SignedIn() => AuthenticationService.Instance.PlayerId ??
            throw new LeaderboardsException(LeaderboardsExceptionReason.Unauthorized, "Player is not signed in.");

        /// <summary>Highest score first; rank 0 at the top.</summary>
        private static List<LeaderboardEntry> Ranked(string leaderboardId)
        {
            if (!_boards.TryGetValue(leaderboardId, out var board)) return new List<LeaderboardEntry>();
            return board.OrderByDescending(p => p.Value.score)
                .Select((p, i) => new LeaderboardEntry(p.Key, p.Value.name, i, p.Value.score)).ToList();
        }

        public Task<LeaderboardEntry> AddPlayerScoreAsync(string leaderboardId, double score)
        {
            var player = SignedIn();
            // Any leaderboard id is accepted: an unknown one is created on its first score and
            // reads as empty before that, where the real service rejects ids not configured in the
            // project.
            if (!_boards.TryGetValue(leaderboardId, out var board)) _boards[leaderboardId] = board = new();
            board[player] = (AuthenticationService.Instance.PlayerName ?? player, score);
            return Task.FromResult(Ranked(leaderboardId).First(e => e.PlayerId == player));
        }

        public Task<LeaderboardScoresPage> GetScoresAsync(string leaderboardId, GetScoresOptions options = null)
        {
            SignedIn();
            var all = Ranked(leaderboardId);
            int offset = options?.Offset ?? 0, limit = options?.Limit ?? 10;
            return Task.FromResult(new LeaderboardScoresPage
            {
                Offset = offset, Limit = limit, Total = all.Count,
                Results = all.Skip(offset).Take(limit).ToList()
            });
        }

        public Task<LeaderboardEntry> GetPlayerScoreAsync(string leaderboardId, GetPlayerScoreOptions options = null)
        {
            var player = SignedIn();
            var entry = Ranked(leaderboardId).FirstOrDefault(e => e.PlayerId == player);
            if (entry == null) throw new LeaderboardsException(LeaderboardsExceptionReason.EntryNotFound, "Leaderboard entry could not be found");
            return Task.FromResult(entry);
        }
    }
}
