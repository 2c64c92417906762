/*
 * Drives the game HUD from game events. Each handler takes a sender and a boxed payload, casts it
 * to GameModel or ChallengeManager.ChallangeStatus, writes a result line to the info box and to a
 * flying text copy, and refreshes the point and profile labels. Start hides most panels, chooses
 * test toggles by build type and starts a pulsing loading indicator, which OnServerStatsLoaded or
 * SetUpNovaUIforGameplay later stop. updatePointsInUI and updateUserInfo rewrite a label only when
 * its text differs, and the counter, ELO, gold and diamond labels shake when they change.
 * ShakeItAsync keeps one live sequence per transform in runningByTarget, so a new shake first
 * finishes the previous one.
 */
using System.Collections.Generic;
using Nova;
using PrimeTween;
using TMPro;
using UnityEngine;


public class NovaUIController : MonoBehaviour
{
    [SerializeField] private MessageBoxController MessageBox;
    /// <summary>
    /// A second message box, shared by the per-game and the all-time statistics views.
    /// </summary>
    [SerializeField] private MessageBoxController Statistics;
    [SerializeField] private ChallangeQuestionBoxController ChallangeQuestionBox;
    [SerializeField] private BetWindowController BetWindow;
    [SerializeField] private PlayerInputController InputBox;
    [SerializeField] private LeaderBoardUIController LeaderBoard;
    [SerializeField] private LobbyUIController Lobby;
    [SerializeField] private MessageBoxController Settings;
    [Space]
    public TextMeshPro InfoBox;
    [SerializeField] private UIBlock2D InfoLoadingFromServer;
    public TextMeshPro PlayerGamepoints;
    public TextMeshPro OponentGamepoints;
    public TextMeshPro PlayerRoundpoints;
    public TextMeshPro OponentRoundpoints;
    [SerializeField] private UIBlock2D innerHUD;
    [SerializeField] private UIBlock GameInfo;
    [SerializeField] private UIBlock2D btnStartGame;
    [SerializeField] private UIBlock2D btnStats;
    [SerializeField] private UIBlock2D btnLeaderBoard;
    [SerializeField] private UIBlock2D btnAwards;
    [SerializeField] private UIBlock2D btnShop;
    [SerializeField] private UIBlock2D btnLobby;
    [SerializeField] private UIBlock2D btnExitGame;
    [SerializeField] private UIBlock2D btnHint;
    [SerializeField] private BadMoveEffectController BadMoveLayer;
    [SerializeField] private NovaUI.WinRoundEffectController WinRoundLayer;
    /// <summary>
    /// Template for flying texts; its own position and rotation become the spawn pose of every
    /// clone.
    /// </summary>
    [SerializeField] GameObject FylingTextPrefab;
    [SerializeField] private UIBlock2D Banner;
    [SerializeField] private TextMeshPro PlayerName;
    [SerializeField] private TextMeshPro PlayerELO;
    [SerializeField] private TextMeshPro PlayerLevel;
    [SerializeField] private TextMeshPro OpponentName;
    [SerializeField] private TextMeshPro OpponentELO;
    [SerializeField] private TextMeshPro OpponentLevel;
    [SerializeField] private TextMeshPro PlayerGold;
    [SerializeField] private UIBlock2D PlayerGoldUIBlock2D;
    [SerializeField] private TextMeshPro PlayerDiamonds;
    [SerializeField] private TextMeshPro UnityPlayerID;
    [SerializeField] private TextMeshPro appStarts;
    [SerializeField] private TextMeshPro ScreenInfo;
    [SerializeField] private UIBlock2D chkFastPlay;
    [SerializeField] private UIBlock2D chkSelfPlay;
    [SerializeField] private UIBlock2D chkDebugPlay;
    [SerializeField] private UIBlock2D chkMusic;
    [SerializeField] private UIBlock2D chkSFX;
    [SerializeField] private TweenSettings InfoLoadingFromServerTweenSettings;

    /// <summary>
    /// Handle for the border pulse on the loading indicator, kept so that OnServerStatsLoaded and
    /// SetUpNovaUIforGameplay can stop it.
    /// </summary>
    private Tween InfoLoadingFromServerTween;
    
    /// <summary>
    /// Maps a transform's instance ID to its current shake sequence, so a second shake on the same
    /// label can complete the first before starting. Entries are removed once their sequence is no
    /// longer alive.
    /// </summary>
    private readonly Dictionary<int, Sequence> runningByTarget = new Dictionary<int, Sequence>();

    
    [SerializeField] private GameEvent BetStartGameEvent;
    
    
    // Start is called before the first frame update

    void Start()
    {

        // Debug builds show the fast-play and self-play toggles and the lobby button, and switch
        // the music toggle off. Release builds hide the fast, self and debug play toggles, while
        // chkDebugPlay keeps its scene state in debug builds.
        if(Debug.isDebugBuild)
        {
            Debug.Log("Running a debug Build. Activating Test features");
            chkFastPlay.gameObject.SetActive(true);
            chkSelfPlay.gameObject.SetActive(true);
            chkMusic.GetComponent<global::NovaSamples.UIControls.Toggle>().ToggledOn = false;
            btnLobby.gameObject.SetActive(true);
        }
        else
        {
            chkFastPlay.gameObject.SetActive(false);
            chkSelfPlay.gameObject.SetActive(false);
            chkDebugPlay.gameObject.SetActive(false);
        }


        // Fills the profile labels from the local identity before any server data arrives.
        updateUserInfo();

        // The pulse started here keeps running until OnServerStatsLoaded or SetUpNovaUIforGameplay
        // stops it.
        showInfoLoadingFromServer();

        innerHUD.gameObject.SetActive(false);
        GameInfo.gameObject.SetActive(false);
        btnHint.gameObject.SetActive(false);
        LeaderBoard.gameObject.SetActive(false);
        BetWindow.gameObject.SetActive(false);
        Settings.gameObject.SetActive(false);
        BadMoveLayer.gameObject.SetActive(false);
        WinRoundLayer.gameObject.SetActive(false);
        
        // Nulls are enough because updateScreenInfo ignores both of its arguments.
        updateScreenInfo(null, null);
        
    }

    /// <summary>
    /// Prefers the name from UnityAuthenticator and falls back to the stored identity name while
    /// that is null.
    /// </summary>
    private static string getSafeUserName() =>
        UnityAuthenticator.UnityPlayerName == null
            ? ClientIdentityManager.Identity.playerName
            : UnityAuthenticator.UnityPlayerName;
    
    /// <summary>
    /// Stops the pulse and hides the indicator, then redraws the profile labels, so any value that
    /// changed with the loaded stats shakes.
    /// </summary>
    public void OnServerStatsLoaded()
    {
        InfoLoadingFromServerTween.Stop();
        InfoLoadingFromServer.gameObject.SetActive(false);
        updateUserInfo();
    }

    public void OnBadMove(Component sender, object data)
    {
        // The layer is activated first because Start leaves it inactive.
        BadMoveLayer.gameObject.SetActive(true);
        BadMoveLayer.Flash();
    }

    public void OnUpdateInfoBox(Component sender, object data)
    {
        updateUserInfo();

        // A payload that is not a string throws InvalidCastException here.
        string str = (string)data;
        
        DoFlyingText(str);
        InfoBox.text = str;
    }

    public void OnWonTrick(Component sender, object data)
    {
        // The hint button stays hidden between tricks; OnStartTrick and OnCardPlayed show it again
        // when it is the player's turn.
        btnHint.gameObject.SetActive(false);

        GameModel gm = (GameModel)data;
        
        // Reads ownership after the trick is resolved: owning it means "won", anything else means
        // "lost".
        string str = "You " + (gm.Player.IsTrickOwner ? "won" : "lost") + " the trick";

        DoFlyingText(str);
        InfoBox.text = str;
        
        updatePointsInUI(sender, data);
    }

    public void OnStartTrick(Component sender, object data)
    {
        GameModel gm = (GameModel)data;

        btnHint.gameObject.SetActive(gm.Player.isMyTurn);

        string str = "new trick";
        
        DoFlyingText(str);
        InfoBox.text = str;
        // Refreshes the opponent ELO every trick, replacing the prefix-less value written by
        // OnNetworkConnectionEstablished.
        OpponentELO.text = "ELO: " + gm.Opponent.ELO;
        
        updatePointsInUI(sender, data);
    }

    public void OnCardPlayed(Component sender, object data)
    {
        GameModel gm = (GameModel)data;

        // Re-evaluated after every card, so the hint button is visible only while the player is to
        // move.
        btnHint.gameObject.SetActive(gm.Player.isMyTurn);
    }

    public void OnStartRound(Component sender, object data)
    {
        GameModel gm = (GameModel)data;
        // Closes any result or statistics box still open from the previous round.
        MessageBox.gameObject.SetActive(false);
        Statistics.gameObject.SetActive(false);

        InfoBox.text = "New Round";

        OpponentELO.text = "ELO: " + gm.Opponent.ELO;
    }

    public void OnStartGame(Component sender, object data)
    {
        GameInfo.gameObject.SetActive(true);
        // Hides the menu buttons for the length of the game; OnBtnExitGame and OnWonGame bring
        // them back.
        SetButtonsToGameMode(true);
        
        updatePointsInUI(sender, data);
    }

    /// <summary>
    /// true hides the start, stats and leaderboard buttons and false shows them again; no other
    /// button is touched.
    /// </summary>
    private void SetButtonsToGameMode(bool gameModeOn)
    {
        btnStartGame.gameObject.SetActive(!gameModeOn);
        btnStats.gameObject.SetActive(!gameModeOn);
        btnLeaderBoard.gameObject.SetActive(!gameModeOn);
    }

    public void OnBtnExitGame()
    {
        // Only the menu buttons are restored; the game info panel and the HUD keep their current
        // state.
        SetButtonsToGameMode(false);
    }

    public void OnWonGame(Component sender, object data)
    {
        // Any exception from the cast or from the UI updates is logged and not rethrown to the
        // event raiser.
        try
        {
            GameModel gm = (GameModel)data;
            
            SetButtonsToGameMode(false);
            
            // Every state other than Won is reported as a loss.
            string str = "You " + (gm.PlayerWonLastGame == GameModel.WonState.Won ? "won" : "lost") + " the Game";

            DoFlyingText(str);
            InfoBox.text = str;
        
            updatePointsInUI(sender, data);

            updateUserInfo();

            // Opens the per-game statistics box, titled with the same won or lost line.
            ShowStatisticsMessageBox(gm, str);
            
        }
        catch (System.Exception ex)
        {
            Debug.LogError(ex.ToString());
        }
        
    }
    
    /// <summary>
    /// Because the method is async void, the raiser does not wait for the punch animation, and an
    /// exception thrown after the await does not reach it.
    /// </summary>
    public async void OnWonRound(Component sender, object data)
    {
        GameModel gm = (GameModel)data;
        
        updatePointsInUI(sender, data);

        // Stays "Error!" when LastRoundResult matches none of the four cases below.
        string reason = "Error!";
        switch (gm.LastRoundResult)
        {
            case GameModel.RoundWonResult.byPoints:
                reason = "Points";
                break;
            case GameModel.RoundWonResult.by16er:
                reason = "16er";
                break;
            case GameModel.RoundWonResult.by24er:
                reason = "24er";
                break;
            case GameModel.RoundWonResult.by4andLast:
                reason = "4 and last";
                break;
        }
        
        // Example: WonState.Won with by16er gives "You won by 16er"; any other state gives "You
        // lost by ..." with the same reason.
        string str = "You " + (gm.Player.WonLastRound == GameModel.WonState.Won ? "won" : "lost") + " by " + reason;

        DoFlyingText(str);
        InfoBox.text = str;
        
        updateUserInfo();

        OpponentELO.text = "ELO: " + gm.Opponent.ELO;

        // The punch effect plays only for rounds the player won; a lost round shows the text
        // alone.
        if (gm.Player.WonLastRound == GameModel.WonState.Won)
        {
            await WinRoundLayer.PunchAsync();
        }
        
    }

    public void OnWonMatch(Component sender, object data)
    {
        GameModel gm = (GameModel)data;
        
        string str = "You " + (gm.PlayerWonLastMatch == GameModel.WonState.Won ? "won" : "lost") + " the Match";
        
        DoFlyingText(str);
        InfoBox.text = str;
        
        updatePointsInUI(sender, data);
    }
    
    public void OnRecievedChallange(Component sender, object data)
    {
        Debug.Log("NovaUI recieved Challange");
        ChallengeManager.ChallangeStatus challangeData = (ChallengeManager.ChallangeStatus)data;
        
        // Builds a multi-line prompt from the challenger's name, ELO and level, then shows the
        // question box.
        string challangeMessage = "You recieved a challange from a Player " + challangeData.sourcePlayerName + " \nELO: " +
                                  challangeData.sourceElo + ", \nLevel " + challangeData.sourceLevel + "\n\nDo you accept?";
        ChallangeQuestionBox.Message.text = challangeMessage;
        ChallangeQuestionBox.gameObject.SetActive(true);
    }

    public void OnNetworkConnectionEstablished(Component sender, object data)
    {
        ChallengeManager.ChallangeStatus challengeStatus = (ChallengeManager.ChallangeStatus)data;
        
        OpponentName.text = challengeStatus.sourcePlayerName;
        // The ELO goes in without the "ELO: " prefix that the game handlers add later.
        OpponentELO.text = challengeStatus.sourceElo;
        OpponentLevel.text = challengeStatus.sourceLevel;
        
        SetButtonsToGameMode(true);
    }

    /// <summary>
    /// The caller does not wait for this async void method, so several flying texts can be on
    /// screen at once. Each clone is parented to the banner and destroyed after its animation.
    /// </summary>
    private async void DoFlyingText(string txt)
    {
        GameObject flyTxt = Object.Instantiate(FylingTextPrefab,
            FylingTextPrefab.transform.position, FylingTextPrefab.transform.rotation, Banner.transform);
      
        TextMeshPro tx
            = flyTxt.GetComponent<TextMeshPro>();

        tx.text = txt;

        // The one-second fade starts before the move and runs alongside it. Awaiting it after the
        // 0.5 s move waits out the remaining half second before the clone is destroyed.
        Tween fade = Tween.Custom(Color.white, Color.clear, 1.0f,
            onValueChange: newVal => tx.color = newVal);

        // Moves the clone from the prefab's spawn point to local (0, -333, -666) under the banner.
        await Tween.LocalPosition(flyTxt.transform, new Vector3(0, -333, -666), 0.5f);
        await fade;

        Object.Destroy(flyTxt);
    }

    /// <summary>
    /// Shows the name input with its cancel button.
    /// </summary>
    public void ShowUserInput()
    {
        ShowUserInput(true);
    }
    /// <summary>
    /// hasCancel false hides the cancel button, leaving OK as the box's own way to close. show
    /// false hides the box and leaves the field as it is.
    /// </summary>
    public void ShowUserInput(bool show = true, bool hasCancel = true)
    {
        InputBox.gameObject.SetActive(show);

        if (show)
        {
            // Pre-fills the field with the current name after setPlaceHolder strips it to allowed
            // characters.
            InputBox.setPlaceHolder(getSafeUserName());
            InputBox.btnCancel.gameObject.SetActive(hasCancel);
        }
    }

    public void showInfoLoadingFromServer()
    {
        InfoLoadingFromServer.gameObject.SetActive(true);
        // Animates the border colour between yellow and brown using the serialized tween settings.
        InfoLoadingFromServerTween = Tween.Custom(Color.yellow, Color.brown, InfoLoadingFromServerTweenSettings,
            onValueChange: newVal => { InfoLoadingFromServer.Border.Color = newVal; });
        
        updateUserInfo();
    }

    /// <summary>
    /// Stops the loading pulse, shows the inner HUD with a replay line, and opens the rules during
    /// the early launches.
    /// </summary>
    public void SetUpNovaUIforGameplay()
    {
        // stop userdata fetching hint
        InfoLoadingFromServerTween.Stop();
        InfoLoadingFromServer.gameObject.SetActive(false);

        
        InfoBox.text = "let's play again!";

        innerHUD.gameObject.SetActive(true);

        // only show first two times
        if (ClientIdentityManager.Identity.LaunchesCount <= 2)
        {
            // LaunchesCount values of 1 or 2 show the rules; from the third launch on they are
            // skipped.
            showRulesMessageBox();
        }
    }
    
    public void showRulesMessageBox()
    {
        // TextMeshPro rich-text tags make each heading large, bold and yellow.
        string msg =
        "<size=2em><b><color=#FFFF00>Dealing & Draw:</size></b></color>\n" +
        "Dealer gives 4 cards to each player. Remaining stack is the draw pile.\n" + 
        "After each trick, players draw in trick-winner order back up to four until the pile is empty.\n\n" +
        "<size=2em><b><color=#FFFF00>Leading a trick:</size></b></color>\n" +
        "Trick leader may play any card. That card’s suit becomes the trick suit.\n\n" +
        "<size=2em><b><color=#FFFF00>Playing to the trick:</size></b></color>\n" +
        "You are not obliged to follow suit – play any card you like.\n\n" +
        "<size=2em><b><color=#FFFF00>How a trick is won:</size></b></color>\n" +
        "Who played the last trump (Sevens are always trump) wins the trick.\n" +
        "The trick winner leads the next trick.\n\n" +
        "<size=2em><b><color=#FFFF00>Scoring:</size></b></color>\n" +
        "Ace and Ten giving one point each. On a draw, the last trick winner wins. (4aL)\n" +
        "You get an extra round point for winning all points (16er) and all cards (24er)";

        showMessageBox("Rules", msg);
    }

    public void showMessageBox(string title, string message)
    {
        MessageBox.gameObject.SetActive(true);
        MessageBox.SetTitleAndMessage(title, message);
    }

    public void showSysInfo()
    {
        MessageBox.gameObject.SetActive(true);
        MessageBox.SetTitleAndMessage("SysInfo", SystemInfoDisplay.GetSystemInfoString());
    }

    public void showSettings()
    {
        Settings.gameObject.SetActive(true);
    }

    public void showBetWindow()
    {
        BetWindow.gameObject.SetActive(true);
        BetWindow.SetUp();
    }

    void ShowStatisticsMessageBox(GameModel gm, string title)
    {
        // Combines the stored ELO and level with this game's stats. The ELO change gets a "+" only
        // when positive: 12 shows "( +12 )", -8 shows "( -8 )" and 0 shows "( 0 )".
        string message = "ELO " + ClientIdentityManager.Identity.ELO + " ( " + 
                         (gm.Player.lastELOChange > 0 ? "+" : "") + gm.Player.lastELOChange + 
                         " ) on Level " + ClientIdentityManager.Identity.playerLevel + "\n" +
                         "\nBad Moves " + gm.Stats.BadMoves + 
                         "\nTricks Won " + gm.Stats.WonTricks + " | Lost " + gm.Stats.LostTricks +
                         "\nPoints Won " + gm.Stats.WonPoints + " | Lost " + gm.Stats.LostPoints + 
                         "\n\nRounds Won " + gm.Stats.WonRounds + " | Lost " + gm.Stats.LostRounds + 
                         "\nRounds by Points " + gm.Stats.WonByPoints + " | Lost by Points " +gm.Stats.LostByPoints + 
                         "\nRounds by 4aL " + gm.Stats.WonBy4AndLast + " | Lost by 4aL" +gm.Stats.LostBy4AndLast + 
                         "\nRounds by 16 " + gm.Stats.WonBy16er + " | Lost by 16er " +gm.Stats.LostBy16er + 
                         "\nRounds by 24 " + gm.Stats.WonBy24er + " | Lost by 24er " +gm.Stats.LostBy24er + 
                         "\nPoints " + gm.Player.GamePoints + " | " + gm.Opponent.GamePoints +
                         "\n\nGames Won " + gm.Stats.WonGames + " | Lost " + gm.Stats.LostGames + 
                         
                         "\n----------------------------" 
            ;
        Statistics.gameObject.SetActive(true);
        Statistics.SetTitleAndMessage("Game Stats", message);
    }

    public void ShowAllTimeStatisticsMessageBox()
    {
        // Uses the same layout as the per-game box, but every figure comes from the stored
        // identity totals, with no ELO or game points.
        string message = "Level " + ClientIdentityManager.Identity.playerLevel + 
                         "\n\nBad Moves " + ClientIdentityManager.Identity.StatsBadMoves + 
                         "\nTricks Won " + ClientIdentityManager.Identity.StatsWonTricks + 
                         " | Lost " + ClientIdentityManager.Identity.StatsLostTricks +
            
                         "\nPoints Won " + ClientIdentityManager.Identity.StatsWonPoints + 
                         " | Lost " + ClientIdentityManager.Identity.StatsLostPoints + 
                         
                         "\n\nRounds Won " + ClientIdentityManager.Identity.StatsWonRounds + 
                         " | Lost " + ClientIdentityManager.Identity.StatsLostRounds + 
            
                         "\nRounds by Points " + ClientIdentityManager.Identity.StatsWonByPoints + 
                         " | Lost by Points " + ClientIdentityManager.Identity.StatsLostByPoints + 
            
                         "\nRounds by 4aL " + ClientIdentityManager.Identity.StatsWonBy4AndLast + 
                         " | Lost by 4aL" + ClientIdentityManager.Identity.StatsLostBy4AndLast + 
            
                         "\nRounds by 16 " + ClientIdentityManager.Identity.StatsWonBy16er + 
                         " | Lost by 16er " + ClientIdentityManager.Identity.StatsLostBy16er + 
            
                         "\nRounds by 24 " + ClientIdentityManager.Identity.StatsWonBy24er + 
                         " | Lost by 24er " + ClientIdentityManager.Identity.StatsLostBy24er + 

                         "\n\nGames Won " + ClientIdentityManager.Identity.StatsWonGames + 
                         " | Lost " + ClientIdentityManager.Identity.StatsLostGames + 
                         
                         "\n----------------------------" 
            ;
        Statistics.gameObject.SetActive(true);
        Statistics.SetTitleAndMessage("All Time Stats", message);
    }

    public void ShowLeaderBoard()
    {
        LeaderBoard.gameObject.SetActive(true);
        LeaderBoard.ShowLeaderBoards();
    }

    public void ShowLobby()
    {
        Lobby.gameObject.SetActive(true);
        Lobby.ShowLobbiesAndPlayers();
    }

    public void updateScreenInfo(Component sender, object data)
    {
        // Ignores sender and data and shows ScreenWatcher's current status text.
        ScreenInfo.text = ScreenWatcher.getCurrentStatus();
    }

    private void updatePointsInUI(Component sender, object data)
    {
        // A null payload skips every update; a payload of another type throws here.
        GameModel gm = (GameModel)data;
        if (gm != null)
        {
            // Comparing the text lets only changed counters shake. A label showing "3" with
            // RoundPoints 4 shakes and becomes "4"; with RoundPoints 3 nothing happens.
            if (PlayerRoundpoints.text != gm.Player.RoundPoints.ToString())
            {
                ShakeItAsync(PlayerRoundpoints.transform);
                PlayerRoundpoints.text = gm.Player.RoundPoints.ToString();
            }

            if (OponentRoundpoints.text != gm.Opponent.RoundPoints.ToString())
            {
                ShakeItAsync(OponentRoundpoints.transform);
                OponentRoundpoints.text = gm.Opponent.RoundPoints.ToString();
            }


            if (PlayerGamepoints.text != gm.Player.GamePoints.ToString())
            {
                ShakeItAsync(PlayerGamepoints.transform);
                PlayerGamepoints.text = gm.Player.GamePoints.ToString();
            }

            if (OponentGamepoints.text != gm.Opponent.GamePoints.ToString())
            {
                ShakeItAsync(OponentGamepoints.transform);
                OponentGamepoints.text = gm.Opponent.GamePoints.ToString();
            }
        }
    }

    private void updateUserInfo()
    {
        // Player Name
        string name = getSafeUserName();
        // Each label is null-checked, so unassigned inspector fields are simply skipped.
        if (PlayerName != null)
        {
            if (!name.Equals(PlayerName?.text))
            {
                PlayerName.text = name;
            }
        }

        // ELO
        name = "ELO: " + ClientIdentityManager.Identity.ELO;
        if (PlayerELO != null && !name.Equals(PlayerELO.text))
        {
            PlayerELO.text = name;
            // ELO, gold and diamonds shake when they change; the name, level, ID and launch count
            // update silently.
            ShakeItAsync(PlayerELO.gameObject.transform);
        }

        // Gold
        name = ClientIdentityManager.Identity.GoldOwned.ToString();
        if (PlayerGold != null && !name.Equals(PlayerGold.text))
        {
            PlayerGold.text = name;
            ShakeItAsync(PlayerGold.gameObject.transform);
        }

        // Diamonds
        name = ClientIdentityManager.Identity.DiamondsOwned.ToString();
        if (PlayerDiamonds != null && !name.Equals(PlayerDiamonds.text))
        {
            PlayerDiamonds.text = name;
            ShakeItAsync(PlayerDiamonds.gameObject.transform);
        }

        // Level
        name = "Level: " + ClientIdentityManager.Identity.playerLevel;
        if (PlayerLevel != null && !name.Equals(PlayerLevel.text))
        {
            PlayerLevel.text = name;
        }

        // Player ID
        name = (UnityAuthenticator.UnityPlayerId == null)
            ? "LocalID: " + ClientIdentityManager.Identity.guid
            : "ServerID: " + UnityAuthenticator.UnityPlayerId;
        // Shows the server ID once UnityAuthenticator has one and the local guid until then, with
        // the prefix telling which one it is.
        if (UnityPlayerID != null && !name.Equals(UnityPlayerID.text))
        {
            UnityPlayerID.text = name;
        }

        // App Starts
        name = "AppStarts: " + ClientIdentityManager.Identity.LaunchesCount;
        if (appStarts != null && !name.Equals(appStarts.text))
        {
            appStarts.text = name;
        }
    }

    

    /// <summary>
    /// Groups a 0.6 s position shake, a rotation shake and a bounce to 3.5 times the scale, then
    /// chains a 0.2 s ease back to the starting scale. Everything runs on unscaled time, so a zero
    /// time scale does not halt it.
    /// </summary>
    private async void ShakeItAsync
    (Transform objTransform)
    {
        // The instance ID keys the registry, so repeated calls on one label share a single entry.
        int key = objTransform.GetInstanceID();

        //Immediately complete any running animation for this target
        if (runningByTarget.TryGetValue(key, out var seq) && seq.isAlive)
            seq.Complete();
        
        
// 1) Some respectful squash & stretch with a quick ping-back
        Vector3 start    = objTransform.localScale;
        // start is read after any earlier sequence has been completed, so it is the resting scale.
        // Otherwise a half-finished pop would become the new base and the label would grow with
        // every change.
        Vector3 target   = start * 3.5f;     // your desired pop size
        float   sustain  = 0.6f;             // 600 ms “pop” viewing time
        float   release  = 0.2f;             // 200 ms ease back

        
        //    a) Shake and pop out
        //    b) Ease back to exactly where we started
        Sequence mySequence = Sequence.Create()
            .Group(Tween.ShakeLocalPosition(objTransform,
                strength: new Vector3(15f, 15f, 0f),
                duration: sustain,
                frequency: 10f,
                useUnscaledTime: true))
            .Group(Tween.ShakeLocalRotation(objTransform,
                strength: new Vector3(0f, 0f, 15f),
                duration: sustain,
                frequency: 10f,
                useUnscaledTime: true))
            .Group(Tween.Scale(objTransform,
                endValue: target,
                duration: sustain,
                ease: Ease.OutBounce,
                useUnscaledTime: true));
            //1c) release slowly back to normal
        var seq2 = mySequence
            .Chain(Tween.Scale(objTransform,
                endValue: start,
                duration: release,
                ease: Ease.OutQuad,
                useUnscaledTime: true)
            );
        
        
// we’ll “run” seq2
        runningByTarget[key] = seq2;    
        // By now the entry may belong to a newer shake of the same target, so it is removed only
        // when the stored sequence is no longer alive.
        await seq2;               // wait for seq2 to finish

// if seq2 is already done, remove its entry
        if (runningByTarget.TryGetValue(key, out var seqDone) && !seqDone.isAlive)
            runningByTarget.Remove(key);
    }

}
