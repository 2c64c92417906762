using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;
using V = A_CardModelBase.CardValue;

// The engine and the project hold static state: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Each test starts from an empty scene, fresh services and its own data folder.</summary>
public abstract class EngineTest : IDisposable
{
    protected readonly string DataPath;

    protected EngineTest()
    {
        // The host is reset on the main thread before any static state is cleared.
        Host.EnsureMainThread();
        Host.Reset();
        UnityAuthenticator._isInitialized = false;
        LeaderboardManager.LeaderBoard.Clear();
        LeaderboardManager.MySurroundingScores.Clear();
        // These private static fields are reached by name, so renaming them breaks every test.
        foreach (var flag in new[] { "_isInitialized", "_isInitializing" })
            typeof(EconomyManager).GetField(flag, BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);
        ((System.Collections.IDictionary)typeof(EconomyManager).GetField("_balanceCache", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null)).Clear();
        // Each test gets a fresh temporary folder, and saved data is redirected into it.
        DataPath = Directory.CreateTempSubdirectory("play7-").FullName;
        Application.persistentDataPath = DataPath;
    }

    public void Dispose()
    {
        // The folder is then deleted with everything in it.
        Host.Reset();
        Directory.Delete(DataPath, true);
    }

    protected static A_CardModelBase Card(V value, int suit = 0)
    {
        var card = new GameObject(value.ToString()).AddComponent<A_CardModelBase>();
        // Each suit takes a block of eight ids, so suit 2 starts at id 16.
        card.Id = suit * 8 + (int)value;
        return card;
    }

    /// <summary>Cards of the values, each of another suit than the one before.</summary>
    protected static List<A_CardModelBase> Cards(params V[] values) => values.Select((v, i) => Card(v, i % 4)).ToList();

    protected static List<int> Memory(params (V value, int played)[] played)
    {
        // 52 slots indexed by card value, zero for values not listed.
        var memory = new List<int>(new int[52]);
        foreach (var (value, count) in played) memory[(int)value] = count;
        return memory;
    }

    protected readonly StringWriter _log = new();

    /// <summary>Runs the action with the log (standard error) going to an emptied _log.</summary>
    protected string Logged(Action act)
    {
        var stderr = Console.Error;
        _log.GetStringBuilder().Clear();
        // Writes are synchronized because the log may be written from more than one thread.
        Console.SetError(TextWriter.Synchronized(_log));
        try { act(); }
        finally { Console.SetError(stderr); }
        return _log.ToString();
    }

    /// <summary>
    /// The test fails with "timed out" if the condition stays false for the given seconds.
    /// </summary>
    protected static void Run(Func<bool> until, float seconds = 10) => Assert.True(Host.RunUntil(until, seconds), "timed out");
}
