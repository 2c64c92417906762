using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Unity.Services.Authentication;
using Unity.Services.CloudCode;
using Unity.Services.Core;
using Unity.Services.Economy;
using Unity.Services.Economy.Model;
using UnityEngine;

/// <summary>
/// UGS Economy Manager that uses Cloud Code for add/spend/set operations and SDK for reads.
/// </summary>
public static class EconomyManager
{
    // Toggle this to true if you ever want to switch reads back to Cloud Code. Therey're disabled for now due to Unity Rate limits.
    private const bool UseCloudCodeForReads = false;
    // Cloud Code script names
    private const string AdjustScriptName = "adjustCurrency";
    private const string SetScriptName = "setCurrency";
    private const string GetScriptName = "getCurrencyValue";   // still used if UseCloudCodeForReads = true

    // Simple in-memory cache to avoid hammering getCurrencyValue / balances.
    // 5 seconds is plenty to smooth UI + no noticeable lag.
    private const int CacheTtlSeconds = 5;
    private static bool _isInitializing = false;
    private static bool _isInitialized = false;
    private static DateTime _lastCacheUpdateUtc = DateTime.MinValue;

    // Local balance cache (performance + reduced rate-limit pressure)
    private static readonly Dictionary<string, long> _balanceCache =
        new Dictionary<string, long>(16);

    public enum CurrenciesValue
    {
        gold,
        diamonds
    }

    private static string[] CURRENCYSTRINGS = { "GOLD", "DIAMONDS" };


    public static bool IsInitialized => _isInitialized;

    // ------------------------------------------------------------
    // Initialization
    // ------------------------------------------------------------
    /// <summary>
    /// Initializes Unity Services, waits for sign-in and syncs
    /// the Economy configuration with UGS. Runs once per session.
    /// </summary>
    public static async Task InitializeAsync(CancellationToken cancellationToken = default)
    {
        if (_isInitialized || _isInitializing)
        {
            Debug.Log("[EconomyManager] InitializeAsync() skipped (already initializing/initialized).");
            while (_isInitializing) await Task.Delay(100, cancellationToken);
            return;
        }

        _isInitializing = true;

        try
        {
            Debug.Log("[EconomyManager] Initializing Unity Services…");
            await UnityServices.InitializeAsync();

            Debug.Log("[EconomyManager] Waiting for Authentication to be signed in…");
            await WaitForAuthenticationAsync(cancellationToken);

            // Warm up Economy Configuration cache from UGS
            Debug.Log("[EconomyManager] Syncing Economy configuration…");
            await EconomyService.Instance.Configuration.SyncConfigurationAsync();

            _isInitialized = true;
            Debug.Log("[EconomyManager] ✅ Initialized.");
        }
        catch (Exception ex)
        {
            Debug.LogError("[EconomyManager] ❌ Initialization failed: " + ex);
            throw;
        }
        finally
        {
            _isInitializing = false;
        }
    }

    // ------------------------------------------------------------
    // READ OPERATIONS (SDK by default, Cloud Code optional)
    // ------------------------------------------------------------
    public static async Task<long> GetBalanceAsync(
        string currencyId,
        bool forceRefresh = false,
        CancellationToken cancellationToken = default)
    {
        await EnsureReadyAsync(cancellationToken);

        // Try fresh cache first if allowed
        if (!forceRefresh && CacheIsFresh() && _balanceCache.ContainsKey(currencyId))
        {
            return _balanceCache[currencyId];
        }

        long serverValue;

        if (UseCloudCodeForReads)
        {
            var res = await CloudCodeService.Instance.CallEndpointAsync<BalanceResult>(
                GetScriptName,
                new Dictionary<string, object>
                {
                    { "currencyId", currencyId }
                });

            serverValue = res.balance;
            UpsertCache(currencyId, serverValue);
        }
        else
        {
            var all = await EconomyService.Instance.PlayerBalances.GetBalancesAsync();
            RefreshCacheFromResult(all);
            serverValue = _balanceCache.ContainsKey(currencyId) ? _balanceCache[currencyId] : 0;
        }

        Debug.Log($"<color=yellow>[EconomyManager] GetBalance {currencyId} = {serverValue}");
        return serverValue;
    }

    /// <summary>
    /// Gets all balances using SDK (no Cloud Code), cached.
    /// </summary>
    public static async Task<Dictionary<string, long>> GetAllBalancesAsync(
        bool forceRefresh = false,
        CancellationToken cancellationToken = default)
    {
        await EnsureReadyAsync(cancellationToken);

        if (!forceRefresh && CacheIsFresh() && _balanceCache.Count >= CURRENCYSTRINGS.Length)
        {
            return new Dictionary<string, long>(_balanceCache);
        }

        var all = await EconomyService.Instance.PlayerBalances.GetBalancesAsync();
        RefreshCacheFromResult(all);

        Debug.Log(
            $"<color=yellow>[EconomyManager] GetAllBalances -> {_balanceCache.Count} currency entries.");

        return new Dictionary<string, long>(_balanceCache);
    }

    // ------------------------------------------------------------
    // WRITE OPERATIONS (Cloud Code; SDK-free to avoid rate limits)
    // ------------------------------------------------------------

    public static async Task<long> AddAsync(
        CurrenciesValue value,
        long amount,
        CancellationToken cancellationToken = default)
    {
        string valueStr = "";
        switch (value)
        {
            case CurrenciesValue.gold:
                valueStr = CURRENCYSTRINGS[0];
                break;

            case CurrenciesValue.diamonds:
                valueStr = CURRENCYSTRINGS[1];
                break;

        }
        return await AddAsync(valueStr, amount, cancellationToken);
    }

    /// <summary>
    /// Add a positive amount to a currency (calls Cloud Code "adjustCurrency" with delta = amount).
    /// Returns the new absolute balance as reported by Cloud Code.
    /// </summary>
    public static async Task<long> AddAsync(
        string currencyId,
        long amount,
        CancellationToken cancellationToken = default)
    {
        await EnsureReadyAsync(cancellationToken);
        // Cloud Code uses int; cast is safe if you keep values < 2,147,483,647.
        int amount32 = CheckedToInt(amount);

        var result = await CloudCodeService.Instance.CallEndpointAsync<AdjustResult>(
            AdjustScriptName,
            new Dictionary<string, object>
            {
                { "currencyId", currencyId },
                { "amount", amount32 }
            });
        UpdateCacheAfterWrite(currencyId, result.newBalance);

        Debug.Log($"<color=yellow>[EconomyManager] Add {currencyId} {amount32} -> {result.newBalance}");
        return result.newBalance;
    }

    /// <summary>
    /// Spend (subtract) a positive amount from a currency.
    /// Uses adjustCurrency with delta = -amount, no extra SDK calls.
    /// </summary>
    public static async Task<long> SpendAsync(
        string currencyId,
        long amount,
        CancellationToken cancellationToken = default)
    {
        if (amount <= 0)
            throw new ArgumentException("SpendAsync expects amount > 0");

        await EnsureReadyAsync(cancellationToken);

        int amount32 = CheckedToInt(amount);

        var result = await CloudCodeService.Instance.CallEndpointAsync<AdjustResult>(
            AdjustScriptName,
            new Dictionary<string, object>
            {
                { "currencyId", currencyId },
                { "amount", -amount32 }   // negative delta to spend
            });

        UpdateCacheAfterWrite(currencyId, result.newBalance);

        Debug.Log($"<color=yellow>[EconomyManager] Spend {currencyId} -{amount32} -> {result.newBalance}");
        return result.newBalance;
    }

    /// <summary>
    /// Directly set a currency to an absolute value using Cloud Code.
    /// </summary>
    public static async Task<long> SetAsync(
        string currencyId,
        long absoluteValue,
        CancellationToken cancellationToken = default)
    {
        if (absoluteValue < 0)
            throw new ArgumentException("SetAsync expects absoluteValue >= 0");

        await EnsureReadyAsync(cancellationToken);

        int value32 = CheckedToInt(absoluteValue);

        var result = await CloudCodeService.Instance.CallEndpointAsync<SetResult>(
            SetScriptName,
            new Dictionary<string, object>
            {
                { "currencyId", currencyId },
                { "value", value32 }
            });

        UpdateCacheAfterWrite(currencyId, result.newBalance);

        Debug.Log($"<color=yellow>[EconomyManager] Set {currencyId} = {result.newBalance}");
        return result.newBalance;
    }

    // ------------------------------------------------------------
    // INTERNAL HELPERS
    // ------------------------------------------------------------

    private static async Task EnsureReadyAsync(CancellationToken cancellationToken)
    {
        if (_isInitialized) return;

        // Be forgiving: if caller forgot to call InitializeAsync, do it now.
        await InitializeAsync(cancellationToken);
    }

    /// <summary>
    /// Waits until AuthenticationService.IsSignedIn becomes true
    /// OR the cancellation token is signalled.
    /// </summary>
    private static async Task WaitForAuthenticationAsync(CancellationToken cancellationToken)
    {
        // If someone already signed in earlier in the session, this returns immediately.
        if (AuthenticationService.Instance.IsSignedIn)
        {
            Debug.Log("[EconomyManager] Auth already signed in.");
            return;
        }

        var tcs = new TaskCompletionSource<bool>();
        void SignedInHandler()
        {
            try { tcs.TrySetResult(true); } catch { /* ignore */ }
        }

        AuthenticationService.Instance.SignedIn += SignedInHandler;
        Debug.Log("[EconomyManager] Awaiting UGS Authentication SignedIn event…");

        using (cancellationToken.Register(() => tcs.TrySetCanceled()))
        {
            try
            {
                await tcs.Task; // completes when SignedIn fires
            }
            finally 
            {
                AuthenticationService.Instance.SignedIn -= SignedInHandler;
            }
            
        }

        Debug.Log("[EconomyManager] UGS Authentication completed (SignedIn).");
    }

    private static bool CacheIsFresh() =>
        _lastCacheUpdateUtc != DateTime.MinValue &&
        (DateTime.UtcNow - _lastCacheUpdateUtc).TotalSeconds <= CacheTtlSeconds;

    private static void RefreshCacheFromResult(GetBalancesResult result)
    {
        if (result == null || result.Balances == null)
            return;

        _balanceCache.Clear();
        for (int i = 0; i < result.Balances.Count; i++)
        {
            var pb = result.Balances[i];
            _balanceCache[pb.CurrencyId] = pb.Balance;
        }

        _lastCacheUpdateUtc = DateTime.UtcNow;
    }

    private static void UpsertCache(string currencyId, long value)
    {
        _balanceCache[currencyId] = value;
        _lastCacheUpdateUtc = DateTime.UtcNow;
    }

    /// <summary>
    /// Spend/Add/Set update helper so cache tracks the *server* value in real time.
    /// </summary>
    private static void UpdateCacheAfterWrite(string currencyId, long serverBalance)
    {
        _balanceCache[currencyId] = serverBalance;
        _lastCacheUpdateUtc = DateTime.UtcNow;
    }

    /// <summary>
    /// Cloud Code’s economy helpers are typed as int, so we guard the conversion.
    /// (2,147,483,647 is the max supported value.)
    /// If you ever need full Int64 range, update CloudCode and mirror it here.
    /// </summary>
    private static int CheckedToInt(long value)
    {
        if (value > int.MaxValue || value < int.MinValue)
            throw new ArgumentOutOfRangeException(
                nameof(value),
                "Value exceeds 32-bit range; align Cloud Code and client to 64-bit if needed.");

        return (int)value;
    }

    // ------------------------------------------------------------
    // Private response types for Cloud Code calls
    // ------------------------------------------------------------

    private sealed class AdjustResult
    {
        public string currencyId;
        public long newBalance;
    }

    private sealed class SetResult
    {
        public string currencyId;
        public long newBalance;
    }

    private sealed class BalanceResult
    {
        public string currencyId;
        public long balance;
    }
}
