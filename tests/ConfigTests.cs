/*
 * Drives the loader, device-info, key-generation, URL, CSV-logging and ISO 8601 parts of the game
 * inside the engine test host. The config tests serve JSON from a loopback HttpListener on a free
 * port. Before each load they clear the loader's static fields, so a wait on MinVersionRequired or
 * a null check sees only that load. The other tests read back logs, raised events, a written file
 * or returned strings, and they restore any global screen or time-zone state they change.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using TMPro;
using UnityEngine;
using Xunit;

public class ConfigTests : EngineTest
{
    private static readonly string Key = Convert.ToBase64String(new byte[32]), IV = Convert.ToBase64String(new byte[16]);

    /// <summary>
    /// Builds the JSON config the loader reads: key, IV and minimum version. The key can be
    /// overridden to test rejection.
    /// </summary>
    private static string Config(string minVersion, string key = null) =>
        $"{{\"aes_key_base64\":\"{key ?? Key}\",\"aes_iv_base64\":\"{IV}\",\"min_version_required\":\"{minVersion}\"}}";

    private static int FreePort()
    {
        // Binding to port 0 lets the OS pick an unused port. The listener is stopped at once so
        // the port can be reused. With nothing bound to it, the port also serves as an unreachable
        // address.
        var l = new TcpListener(IPAddress.Loopback, 0);
        l.Start();
        int port = ((IPEndPoint)l.LocalEndpoint).Port;
        l.Stop();
        return port;
    }

    /// <summary>The test's own loopback server: serves the named files, 404 otherwise.</summary>
    private static HttpListener Serve(Dictionary<string, string> files, out string url)
    {
        var server = new HttpListener();
        url = $"http://127.0.0.1:{FreePort()}/";
        server.Prefixes.Add(url);
        server.Start();
        // Serves requests on a background task until the listener stops. Disposing the server
        // makes GetContext throw, and the catch then ends the task.
        Task.Run(() =>
        {
            while (server.IsListening)
            {
                try
                {
                    var c = server.GetContext();
                    // The request path minus its leading slash is the lookup key, so "/cfg.json"
                    // finds "cfg.json". A missing key leaves body null, which gives a 404 with an
                    // empty body.
                    files.TryGetValue(c.Request.Url.AbsolutePath.TrimStart('/'), out var body);
                    c.Response.StatusCode = body == null ? 404 : 200;
                    c.Response.OutputStream.Write(Encoding.UTF8.GetBytes(body ?? ""));
                    c.Response.Close();
                }
                catch (Exception) { return; }
            }
        });
        return server;
    }

    private static void ForgetConfig() =>
        RemoteGameDataLoader.AESKeyBase64 = RemoteGameDataLoader.AESIVBase64 = RemoteGameDataLoader.MinVersionRequired = null;

    /// <summary>Loads the configuration through the scene; returns what notValidVersionEvent carried, if raised.</summary>
    private static string Load(string minVersion)
    {
        // Clearing the static fields first keeps values from an earlier load from satisfying the
        // wait below.
        ForgetConfig();
        using var server = Serve(new() { ["cfg.json"] = Config(minVersion) }, out var url);
        var scene = Scene.Build(url + "cfg.json");
        string raised = null;
        scene.Listen("NotValidVersion", (s, d) => raised = (string)d);
        // Waits until the loader has stored a minimum version, which happens after the request
        // completes.
        Run(() => RemoteGameDataLoader.MinVersionRequired != null);
        Assert.Equal(Key, RemoteGameDataLoader.AESKeyBase64);
        Assert.Equal(IV, RemoteGameDataLoader.AESIVBase64);
        Assert.Equal(minVersion, RemoteGameDataLoader.MinVersionRequired);
        return raised;
    }

    [Fact]
    public void MinVersionAboveTheProductsRaisesTheEvent()
    {
        // Ties the product version to the assembly's three-part version, so that Major + 1 is
        // really above it. For example, 1.2.3 gives "2.0.0".
        Assert.Equal(typeof(RemoteGameDataLoader).Assembly.GetName().Version.ToString(3), Application.version);
        var above = (new Version(Application.version).Major + 1) + ".0.0";
        string raised = null;
        var log = Logged(() => raised = Load(above));
        Assert.Equal(above, raised);
        Assert.Contains($"This version ({Application.version}) is below required version {above}", log);
    }

    [Fact]
    public void MinVersionBelowTheProductsStoresTheValues() => Assert.Null(Load("0.0.1"));

    [Fact]
    public void BrokenInvalidOrUnreachableConfigStoresNothingAndSaysWhy()
    {
        // Each file fails differently: truncated JSON, a key the loader rejects, and an empty
        // body. "none.json" is not served and so returns 404.
        using var server = Serve(new() { ["broken.json"] = "{\"aes_key_base64\": ", ["short.json"] = Config("0.0.1", "c2hvcnQ="), ["empty.json"] = "" },
            out var url);
        foreach (var (at, why) in new[]
                 {
                     (url + "broken.json", "Failed to parse game config JSON."), (url + "short.json", "AES key appears invalid."),
                     (url + "empty.json", "Failed to parse game config JSON."), (url + "none.json", "Failed to load game config: HTTP/1.1 404"),
                     ($"http://127.0.0.1:{FreePort()}/cfg.json", "Failed to load game config: ")
                 })
        {
            ForgetConfig();
            Logged(() =>
            {
                var go = new GameObject("RemoteGameDataLoader");
                // The GameObject is inactive while the component is added, which holds back its
                // Awake. ConfigUrl is then set before the object is activated and the loader
                // starts.
                go.SetActive(false);
                Scene.Set(go.AddComponent<RemoteGameDataLoader>(), ("ConfigUrl", at));
                go.SetActive(true);
                Run(() => _log.ToString().Contains(why));
            });
            // Whatever the failure, none of the config values is stored.
            Assert.Null(RemoteGameDataLoader.AESKeyBase64);
            Assert.Null(RemoteGameDataLoader.MinVersionRequired);
        }
    }

    [Fact]
    public void ScreenWatcherRaisesItsEventsAndTheScreenInfoShowsTheNewStatus_SysInfoMarksAnUnknownBattery()
    {
        // Screen orientation and resolution are global, so they are saved here and restored in
        // finally.
        var (orientation, resolution) = (Screen.orientation, Screen.currentResolution);
        try
        {
            var scene = Scene.Build();
            var raised = new List<object>();
            scene.Listen("ScreenOrientationChange", (s, d) => raised.Add(d));
            scene.Listen("ScreenResolutionChange", (s, d) => raised.Add(d));
            var info = Host.FindObjectsOfType<TextMeshPro>().Single(t => t.name == "ScreenInfo");
            // This first frame lets the watcher record the starting screen state, so the later
            // changes count as changes.
            Host.Frame();
            Screen.orientation = ScreenOrientation.Portrait;
            Host.Frame();
            // Only the orientation changed, so only that single event is expected so far.
            Assert.Equal(new object[] { ScreenOrientation.Portrait }, raised);
            Assert.Contains("Portrait", info.text);
            var small = new Resolution { width = 800, height = 600, refreshRateRatio = new RefreshRate { numerator = 30, denominator = 1 } };
            Screen.currentResolution = small;
            Host.Frame();
            Assert.Equal(small, raised.Last());
            // A refresh rate of 30/1 shows as "30Hz", after the size and before the orientation.
            Assert.StartsWith("800 x 600 @ 30Hz Portrait", info.text);
            scene.UI.showSysInfo();
            Assert.Contains("Battery Level: N/A\n", scene.MessageBox.Message.text);
        }
        finally
        {
            (Screen.orientation, Screen.currentResolution) = (orientation, resolution);
        }
    }

    [Fact]
    public void KeyGeneratorLogsAKeyAndAnIVInBase64()
    {
        var log = Logged(() =>
        {
            new GameObject("KeyGenerator").AddComponent<KeyGenerator>();
            Host.Frame();
        });
        // The regex takes the Base64 text after each label. A 32-byte key and a 16-byte IV match
        // AES-256 sizes. The IV label has two spaces, as the logged text is expected to read.
        Assert.Equal(32, Convert.FromBase64String(Regex.Match(log, @"AES Key \(Base64\): (\S+)").Groups[1].Value).Length);
        Assert.Equal(16, Convert.FromBase64String(Regex.Match(log, @"AES IV  \(Base64\): (\S+)").Groups[1].Value).Length);
    }

    [Fact]
    public void URLOpenerOpensOnlyHttpAndHttps()
    {
        var opener = new GameObject("URLOpener").AddComponent<utils.URLOpener>();
        var log = Logged(() =>
        {
            // Invalid URLs include an empty one, a non-HTTP scheme and text that is not a URL at
            // all. Each is logged and not opened.
            foreach (var url in new[] { "", "ftp://play7.example/rules", "no url", "http://play7.example/a", "https://play7.example/b" }) opener.OpenURL(url);
        });
        Assert.Contains("URL is empty.", log);
        Assert.Contains("Legal link URL is invalid: ftp://play7.example/rules", log);
        Assert.Contains("Legal link URL is invalid: no url", log);
        // Only the two web URLs may produce "Opening URL" lines, in call order. TrimEnd drops any
        // trailing carriage return left by the split.
        Assert.Equal(new[] { "Opening URL http://play7.example/a", "Opening URL https://play7.example/b" },
            log.Split('\n').Where(l => l.StartsWith("Opening URL")).Select(l => l.TrimEnd()));
    }

    [Fact]
    public void MatchLoggerWritesItsHeaderOnceAndARowACall()
    {
        // The target path lives in a private static field, so reflection reads it and the test
        // checks the real file.
        var path = (string)typeof(MatchLogger).GetField("filePath", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
        Directory.CreateDirectory(Path.GetDirectoryName(path));
        // Resetting before and after keeps rows from other runs out of the file, so it holds
        // exactly the header and these two rows.
        MatchLogger.ResetLog();
        try
        {
            MatchLogger.Log(1, 1, "AI", "Lead", "7H", "trump", 0, "7H", true, 0, 0);
            MatchLogger.Log(1, 2, "Player", "Follow", "AS", "point", 1, "AS", false, 1, 0);
            // Booleans are written as True/False, and every value is written as given, without
            // quoting.
            Assert.Equal(new[]
            {
                "Round,Trick,Player,ActionType,CardPlayed,Reason,PointsOnTable,LeadCard,IsTrickOwner,MyPoints,OpponentPoints",
                "1,1,AI,Lead,7H,trump,0,7H,True,0,0", "1,2,Player,Follow,AS,point,1,AS,False,1,0"
            }, File.ReadAllLines(path));
        }
        finally { MatchLogger.ResetLog(); }
    }

    [Fact]
    public void Iso8601GivesTheEarlierTimeAndRefusesABadOne()
    {
        string zone = Environment.GetEnvironmentVariable("TZ");
        try
        {
            // An offset and the UTC marker compare as the same clock, away from UTC too.
            Environment.SetEnvironmentVariable("TZ", "America/New_York");
            // TimeZoneInfo caches the local zone, so the cache is cleared after TZ changes and
            // again after it is restored.
            TimeZoneInfo.ClearCachedData();
            // 10:00+00:00 is later than 09:00Z, so the second string comes back unchanged.
            Assert.Equal("2024-05-01T09:00:00Z", myIso8601Utils.GetEarlierIso8601("2024-05-01T10:00:00+00:00", "2024-05-01T09:00:00Z"));
        }
        finally
        {
            Environment.SetEnvironmentVariable("TZ", zone);
            TimeZoneInfo.ClearCachedData();
        }
        // A quoted timestamp is accepted and returned with its quotes kept.
        Assert.Equal("\"2024-04-30T23:59:59Z\"", myIso8601Utils.GetEarlierIso8601("\"2024-04-30T23:59:59Z\"", "2024-05-01T00:00:00Z"));
        Assert.Throws<FormatException>(() => myIso8601Utils.GetEarlierIso8601("2024-05-01T10:00:00Z", "yesterday"));
    }
}
