/*
 * Checks the client identity kept in client_identity.json in the test's data folder. The identity
 * keeps the same guid and name across a restart and is stored with an ENC: prefix. A corrupt or
 * plain-JSON file is replaced. A new player name is taken only when it passes the input rules.
 * Each launch goes through Start, which resets the host, builds the scene and runs one frame so
 * the identity is loaded before any assertion reads it.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

public class IdentityTests : EngineTest
{
    /// <summary>
    /// The tests read this file raw to see its stored form, and write it to plant bad content
    /// before a launch.
    /// </summary>
    private string IdentityFile => Path.Combine(DataPath, "client_identity.json");

    private static Scene Start()
    {
        // Resetting before Build lets a second call act as a fresh launch over the same data
        // folder, which is how LaunchesCount goes from 1 to 2.
        Host.Reset();
        var scene = Scene.Build();
        Host.Frame();
        return scene;
    }

    [Fact]
    public void TheIdentityIsKeptEncryptedAcrossARestart_AndEachStartCountsALaunch()
    {
        Start();
        var first = ClientIdentityManager.Identity;
        Assert.Equal(1, first.LaunchesCount);
        Assert.StartsWith("ENC:", File.ReadAllText(IdentityFile));

        // The second launch must load the saved identity rather than make a new one, so guid and
        // name match, and the AppStarts label shows the same count.
        var scene = Start();
        var second = ClientIdentityManager.Identity;
        Assert.Equal(first.guid, second.guid);
        Assert.Equal(first.playerName, second.playerName);
        Assert.Equal(2, second.LaunchesCount);
        Assert.Equal("AppStarts: 2", scene.Root.GetComponentsInChildren<TMPro.TextMeshPro>().First(t => t.name == "AppStarts").text);
    }

    [Theory]
    [InlineData("ENC:not-base64-at-all")]
    [InlineData("{\"guid\":\"plain\",\"playerName\":\"Plain_Name\"}")]
    public void ACorruptedOrUnencryptedIdentityIsReplaced(string content)
    {
        // Both inputs must be dropped: one has the prefix but no readable payload, and the other
        // is JSON without the prefix. Each yields a new guid, a count of 1 and a file rewritten
        // with the prefix.
        File.WriteAllText(IdentityFile, content);
        Start();
        var identity = ClientIdentityManager.Identity;
        Assert.NotEqual("plain", identity.guid);
        Assert.Equal(1, identity.LaunchesCount);
        Assert.False(string.IsNullOrEmpty(identity.playerName));
        Assert.StartsWith("ENC:", File.ReadAllText(IdentityFile));
    }

    [Fact]
    public void ANameIsRefusedUnlessItHasSevenToFiftyLettersDigitsOrDashes_ElseSavedAndShown()
    {
        var scene = Start();
        var before = ClientIdentityManager.Identity.playerName;
        // Each pair is the entered name and what the field shows afterwards. "abc" is too short
        // and stays as typed. "bad name!" loses its space and "!". 51 x's are cut to 50. All three
        // are refused even where the shown form would fit.
        foreach (var (bad, shown) in new[] { ("abc", "abc"), ("bad name!", "badname"), (new string('x', 51), new string('x', 50)) })
        {
            scene.UI.ShowUserInput();
            scene.NameInput.text = bad;
            scene.InputBox.onOkClick();
            // A refusal keeps the box open, turns the rules text red and leaves the stored name
            // untouched.
            Assert.True(scene.InputBox.gameObject.activeSelf);
            Assert.Equal(Color.red, scene.InputRules.color);
            Assert.Equal(shown, scene.NameInput.text);
            Assert.Equal(before, ClientIdentityManager.Identity.playerName);
        }

        scene.NameInput.text = "GoodName_1";
        scene.InputBox.onOkClick();
        // An accepted name closes the box, shows in the info box and flags the identity as
        // renamed. The launch after it proves it reached the file.
        Assert.False(scene.InputBox.gameObject.activeSelf);
        Assert.Equal("GoodName_1", scene.UI.InfoBox.text);
        Assert.True(ClientIdentityManager.Identity.HasChangedPlayerName);

        Start();
        Assert.Equal("GoodName_1", ClientIdentityManager.Identity.playerName);
    }
}
