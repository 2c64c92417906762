// The example: plays Unity's part for Play7. It builds the scene, runs frames, and takes typed commands, one a
// line on standard input, that do what the screen's buttons and clicks do. Standard output shows what the
// screen shows; the log goes to standard error.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using Nova;
using TMPro;
using UnityEngine;

/// <summary>
/// Programs that redirect input and output can read, after each command, everything the screen
/// would show. The main loop runs frames until the game settles, and only then takes the next
/// command. Scene events and text changes update a few flags that decide when the game counts as
/// settled.
/// </summary>
public static class Program
{
    private static Scene _scene;
    /// <summary>
    /// _gameRunning is set by the match start and game win events. _waitingForPlayer is true only
    /// after a "Your Turn" message, and it is cleared by opponent-turn, bad-move, card-played and
    /// trick-won events.
    /// </summary>
    private static bool _gameRunning, _waitingForPlayer;
    /// <summary>
    /// The board text last printed, so ShowBoard prints the board only when it changes.
    /// </summary>
    private static string _lastBoard = "";
    /// <summary>
    /// Time since the last line was printed; Say restarts it, and the loop treats the game as
    /// settled only after 0.3 s of silence.
    /// </summary>
    private static readonly Stopwatch Quiet = Stopwatch.StartNew();
    /// <summary>
    /// The open or closed state last reported for each box, by name. A box with no entry counts as
    /// closed, so the first report a box gets is its opening.
    /// </summary>
    private static readonly Dictionary<string, bool> Shown = new();
    /// <summary>
    /// The text last seen under each label from OnTextChanged, such as "Lobby Title", which
    /// ShowLobby compares against.
    /// </summary>
    private static readonly Dictionary<string, string> LastText = new();

    public const string Help = "commands: start, bet N, click N, take, hint, debug, fast, selfplay, qai, name NEW-NAME, rules, sysinfo, " +
                               "settings, stats, leaderboard, lobby, leave, challenge N, accept, deny, ok, exit, quit";

    public static int Main()
    {
        Host.EnsureMainThread();
        // The handler is subscribed before the scene is built, so any text changed while building
        // is printed too.
        TextMeshPro.TextChanged += OnTextChanged;
        _scene = Scene.Build(Environment.GetEnvironmentVariable("PLAY7_CONFIG_URL"));
        _scene.Listen("startMatchEvent", (s, d) => _gameRunning = true);
        _scene.Listen("wonGameEvent", (s, d) => _gameRunning = false);
        _scene.Listen("updateMessageBox", (s, d) =>
        {
            if (d as string == "Your Turn") ShowBoard();
            // Messages other than these three leave the flag as it was. The spelling "Oponent"
            // must match the text the game sends.
            if (d as string == "Your Turn" || d as string == "Oponent Turn" || d as string == "Bad Move") _waitingForPlayer = d as string == "Your Turn";
        });
        _scene.Listen("playedCardEvent", (s, d) => { _waitingForPlayer = false; ShowBoard(); });
        _scene.Listen("wonTrickEvent", (s, d) => _waitingForPlayer = false);
        _scene.Listen("playedBadCardEvent", (s, d) => Say("[the screen flashes red]"));
        _scene.Listen("NotValidVersion", (s, d) => Say($"This version is too old: {d} or newer is required."));
        Say(Help);

        var input = new BlockingCollection<string>();
        // Console.ReadLine blocks, so a background thread feeds a queue while the main thread
        // keeps running frames. CompleteAdding at end of input lets the loop stop once the queue
        // is empty.
        new Thread(() =>
        {
            string line;
            while ((line = Console.ReadLine()) != null) input.Add(line);
            input.CompleteAdding();
        }) { IsBackground = true }.Start();

        // A cap on waiting: after 120 s without settling, commands are read anyway; it restarts
        // after each command.
        var busySince = Stopwatch.StartNew();
        while (true)
        {
            Host.Frame();
            ShowBoxes();
            // The game counts as settled when no match runs, or when it is the player's turn and
            // self-play is off, and in either case nothing has been printed for 0.3 s. During the
            // opponent's turn the flag is false, so frames keep running.
            bool idle = (!_gameRunning || (_waitingForPlayer && !_scene.Model.SELFPLAY)) && Quiet.Elapsed.TotalSeconds > 0.3;
            if (!idle && busySince.Elapsed.TotalSeconds < 120)
            {
                Thread.Sleep(5);
                continue;
            }
            // Waits at most 10 ms for a command, then runs another frame. TryTake fails and
            // IsCompleted is true only when input has ended and the queue is empty.
            if (!input.TryTake(out var command, 10))
            {
                if (input.IsCompleted) break;
                continue;
            }
            busySince.Restart();
            // "quit" leaves the loop and runs Quit, while "exit" presses the game's own exit
            // button through Run.
            if (command.Trim() == "quit") break;
            Run(command.Trim());
        }
        Quit();
        return 0;
    }

    private static void Say(string line)
    {
        Console.Out.WriteLine(line);
        Console.Out.Flush();
        Quiet.Restart();
    }

    private static void OnTextChanged(TextMeshPro text)
    {
        // Names ending in "(Clone)" are Unity's names for instantiated copies, so only texts that
        // are active and were not instantiated are printed.
        if (!text.gameObject.activeInHierarchy || text.name.EndsWith("(Clone)")) return;
        // Box changes are reported first, so "[X opened]" comes before the texts inside it.
        ShowBoxes();
        // Titles and messages are labelled with their parent's name: a Title under an object named
        // Lobby becomes "Lobby Title".
        var label = text.name == "Title" || text.name == "Message" ? text.transform.parent.name + " " + text.name : text.name;
        LastText[label] = text.text;
        Say($"{label}: {text.text}");
    }

    // The boxes that open and close on the screen.
    private static void ShowBoxes()
    {
        foreach (var box in new Component[] { _scene.MessageBox, _scene.Statistics, _scene.Settings, _scene.ChallengeBox, _scene.BetWindow,
                     _scene.InputBox, _scene.LeaderBoard, _scene.Lobby })
        {
            bool open = box.gameObject.activeInHierarchy;
            // Skips a box whose state has not changed, and a box never reported that is closed.
            if (Shown.TryGetValue(box.name, out var was) ? was == open : !open) continue;
            Shown[box.name] = open;
            Say($"[{box.name} {(open ? "opened" : "closed")}]");
            if (open && box == _scene.Settings)
                Say($"Settings: fast play {_scene.Model.FASTPLAY}, self-play {_scene.Model.SELFPLAY}, debug {_scene.Model.DEBUG_MODE}, Q-learning AI {_scene.Model.USE_QAI}");
        }
    }

    private static string Cards(IEnumerable<CardSlot> slots, bool numbered) =>
        string.Join("  ", slots.Select((s, i) => s.TopCard() == null ? null : (numbered ? $"{i + 1}) " : "") + s.TopCard().Name).Where(c => c != null));

    private static void ShowBoard()
    {
        var board = $"Table: {Cards(_scene.TrickSlots, false)}\nHand: {Cards(_scene.PlayerSlots, true)}";
        if (_scene.Model.DEBUG_MODE) board += $"\nOpponent: {Cards(_scene.OpponentSlots, false)}";
        if (board == _lastBoard) return;
        _lastBoard = board;
        Say(board);
    }

    private static void Click(A_CardModelBase card)
    {
        // SendMessage runs the card's private OnMouseDown, which raises the click event only if
        // the card's slot is clickable.
        if (card == null) Say("No such card.");
        else card.SendMessage("OnMouseDown");
    }

    public static void Run(string command)
    {
        // Splits into at most two parts, the command word and the rest, so "name Ann Lee" gives
        // the argument "Ann Lee".
        var parts = command.Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
        if (parts.Length == 0) return;
        string arg = parts.Length > 1 ? parts[1].Trim() : "";
        // n stays 0 for a missing or non-numeric argument, which click and challenge reject as out
        // of range.
        int.TryParse(arg, out int n);
        var ui = _scene.UI;
        switch (parts[0])
        {
            // A guarded case comes before the plain case with the same word, because the cases are
            // tried in order.
            case "start" when !_scene.StartButton.gameObject.activeInHierarchy: Say("The start button is not on the screen."); break;
            case "start": ui.showBetWindow(); break;
            case "bet" when !_scene.BetWindow.gameObject.activeInHierarchy: Say("The bet button is not on the screen."); break;
            case "bet":
                // The slider clamps the amount to its range, and the window is hidden by hand
                // after the bet.
                _scene.GoldSlider.Value = n;
                _scene.BetWindow.SetAmountFromSlider();
                _scene.BetWindow.DoBet();
                _scene.BetWindow.gameObject.SetActive(false);
                break;
            case "click": Click(n >= 1 && n <= 4 ? _scene.PlayerSlots[n - 1].TopCard() : null); break;
            case "take": Click(_scene.TrickSlots[0].TopCard()); break;
            case "hint": _scene.Game.OnButtonHintClicked(); break;
            case "debug": _scene.Game.OnToggleDebug(); Say("Debug " + _scene.Model.DEBUG_MODE); break;
            case "fast": _scene.Game.OnToggleFastPlay(); Say("Fast play " + _scene.Model.FASTPLAY); break;
            case "selfplay": _scene.Game.OnToggleSelfPlay(); Say("Self-play " + _scene.Model.SELFPLAY); break;
            case "qai": _scene.Game.OnToggleQAI(); Say("Q-learning AI " + _scene.Model.USE_QAI); break;
            case "name":
                ui.ShowUserInput();
                _scene.NameInput.text = arg;
                _scene.InputBox.onOkClick();
                // The box stays open only when the name was refused, so the red rule text is
                // printed.
                if (_scene.InputBox.gameObject.activeSelf) Say($"InputRules (red): {_scene.InputRules.text}");
                break;
            case "rules": ui.showRulesMessageBox(); break;
            case "sysinfo": ui.showSysInfo(); break;
            case "settings": ui.showSettings(); break;
            case "stats": ui.ShowAllTimeStatisticsMessageBox(); break;
            case "leaderboard":
                _scene.Leaderboards.GetTopScores();
                Host.RunUntil(() => false, 0.5f);
                ui.ShowLeaderBoard();
                ShowList<LeaderboardListItem>(i => $"{i.RankText.Text} {i.NameText.Text} {i.ScoreText.Text}");
                break;
            case "lobby":
                var joined = _scene.Lobbies.SignInAndJoinLobby();
                Host.RunUntil(() => joined.IsCompleted, 10);
                ui.ShowLobby();
                Host.RunUntil(() => false, 0.5f);
                ShowLobby();
                break;
            case "leave": _scene.Lobbies.LeaveCurrentLobby(); break;
            case "challenge":
                var rows = PlayerRows();
                // Rows are numbered in the order PlayerRows returns them, and a player counts only
                // if its challenge button is active.
                if (n >= 1 && n <= rows.Count && ChallengeButton(rows[n - 1]).gameObject.activeInHierarchy) ChallengeButton(rows[n - 1]).Click();
                else Say("No such player to challenge.");
                break;
            // The guard applies to both words, so neither handler runs without an open challenge
            // box.
            case "accept" or "deny" when !_scene.ChallengeBox.gameObject.activeInHierarchy: Say("No challenge to answer."); break;
            case "accept": _scene.ChallengeBox.onButtonAccepted(); break;
            case "deny": _scene.ChallengeBox.onButtonDeDenied(); break;
            case "ok":
                // Closes everything open: message boxes through their OK handlers and the input
                // box through Cancel, so no name is submitted. The leaderboard and lobby are
                // hidden directly.
                foreach (var box in new[] { _scene.MessageBox, _scene.Statistics, _scene.Settings })
                    if (box.gameObject.activeSelf) box.onOkClick();
                if (_scene.InputBox.gameObject.activeSelf) _scene.InputBox.onCancelClick();
                _scene.LeaderBoard.gameObject.SetActive(false);
                _scene.Lobby.gameObject.SetActive(false);
                break;
            case "exit": ui.OnBtnExitGame(); break;
            default: Say("Unknown command. " + Help); break;
        }
    }

    private static void ShowList<T>(Func<T, string> row) where T : Component
    {
        // Only active components are listed, each under its parent object's name.
        foreach (var item in _scene.Root.GetComponentsInChildren<T>().Where(i => i.gameObject.activeInHierarchy))
            Say($"  {item.transform.parent.name}: {row(item)}");
    }

    private static List<NetworkPlayerListItem> PlayerRows() =>
        _scene.Lobby.gameObject.GetComponentsInChildren<NetworkPlayerListItem>().Where(i => i.gameObject.activeInHierarchy).ToList();

    private static UIBlock ChallengeButton(NetworkPlayerListItem row) =>
        (UIBlock)typeof(NetworkPlayerListItem).GetField("challengeButton", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(row);

    private static void ShowLobby()
    {
        ShowBoxes();
        // The title set while the lobby view was closed.
        if (LastText.GetValueOrDefault("Lobby Title") != _scene.Lobby.Title.text) Say($"Lobby Title: {LastText["Lobby Title"] = _scene.Lobby.Title.text}");
        ShowList<LobbyListItem>(i => string.Join(" | ", i.gameObject.GetComponentsInChildren<TextBlock>().Select(t => t.Text)));
        var rows = PlayerRows();
        for (int i = 0; i < rows.Count; i++)
            Say($"  Player {i + 1}: {string.Join(" | ", rows[i].gameObject.GetComponentsInChildren<TextBlock>().Select(t => t.Text))}" +
                (ChallengeButton(rows[i]).gameObject.activeInHierarchy ? "  [challenge]" : ""));
    }

    private static void Quit()
    {
        // SendMessage reaches every behaviour on an object, so Distinct keeps an object with
        // several behaviours from getting OnApplicationQuit more than once.
        foreach (var go in Host.FindObjectsOfType<MonoBehaviour>().Select(m => m.gameObject).Distinct().ToList())
            go.SendMessage("OnApplicationQuit");
        Host.RunUntil(() => false, 0.5f);
    }
}
