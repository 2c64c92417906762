/*
 * Plays real games in a scene built afresh for each test, clicking cards and buttons as a player
 * would and watching the scene's events. The constructor records message-box texts, the
 * trick-owner flag at each trick win and the number of bad-move events. Tests start a game by
 * betting 10 gold, then wait for "Your Turn" before each move. _message is cleared before every
 * move, so a wait cannot be satisfied by the previous turn's message. PlayOn either takes a
 * complete trick or plays the first hand card until the wanted game state comes up.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

public class GameTests : EngineTest
{
    private readonly Scene _scene;
    private string _message;
    private readonly List<string> _messages = new();
    private readonly List<bool> _tricksWon = new();
    private int _badMoveEvents;

    public GameTests()
    {
        _scene = Scene.Build();
        Host.Frame();
        _scene.Listen("updateMessageBox", (s, d) => _messages.Add(_message = d as string));
        // Records whether the player owns the trick at the moment a trick is won, so the owner can
        // be compared afterwards.
        _scene.Listen("wonTrickEvent", (s, d) => _tricksWon.Add(Gm.Player.IsTrickOwner));
        _scene.Listen("playedBadCardEvent", (s, d) => _badMoveEvents++);
    }

    private void StartGame()
    {
        // Opens the bet window, sets the slider to 10 and confirms the bet, which starts the game.
        _scene.UI.showBetWindow();
        _scene.GoldSlider.Value = 10;
        _scene.BetWindow.SetAmountFromSlider();
        _scene.BetWindow.DoBet();
    }

    private GameModel Gm => _scene.Model;

    private A_CardModelBase[] Hand => _scene.PlayerSlots.Select(s => s.TopCard()).Where(c => c != null).ToArray();

    private void WaitForMyTurn() => Run(() => _message == "Your Turn", 15);

    /// <summary>Plays until this player leads a trick that the opponent has answered, and may extend it.</summary>
    private void PlayUntilIMayExtend(System.Func<bool> extendHere)
    {
        StartGame();
        // The 200-move cap turns a game that never reaches the state into a test failure rather
        // than an endless loop.
        for (int moves = 0; moves < 200; moves++)
        {
            WaitForMyTurn();
            _message = null;
            // Stops with two cards in the trick while the player comes next. The callback can also
            // demand a suitable hand, and it may store a card for the test.
            if (Gm.cardsInTrickCount == 2 && Gm.PlayerComesNextRound && extendHere()) return;
            PlayOn();
        }
        Assert.Fail("never got to extend a trick");
    }

    /// <summary>Clicks the trick when it holds a full round of cards, else the first hand card.</summary>
    private void PlayOn()
    {
        // An even, non-zero trick count means both players have answered, so clicking the trick
        // takes it. Otherwise the first hand card is played.
        if (Gm.cardsInTrickCount % 2 == 0 && Gm.cardsInTrickCount > 0) _scene.TrickSlots[0].TopCard().SendMessage("OnMouseDown");
        else Hand[0].SendMessage("OnMouseDown");
    }

    [Fact]
    public void ASelfPlayedGameEndsByTheRules_WithStatisticsThatAddUp()
    {
        bool over = false;
        _scene.Listen("wonGameEvent", (s, d) => over = true);
        _scene.Game.OnToggleSelfPlay();
        StartGame();
        Run(() => over, 180);

        var (me, other, stats) = (Gm.Player, Gm.Opponent, Gm.Stats);
        var (winner, loser) = Gm.PlayerWonLastGame == GameModel.WonState.Won ? (me, other) : (other, me);
        // A game ends only when the winner has at least 7 game points and leads by 2 or more.
        Assert.True(winner.GamePoints >= 7 && winner.GamePoints - loser.GamePoints >= 2);
        // Game points add up from the ways a round is won: 1 for points, 2 for a 16er, 3 for a
        // 24er and 1 for 4-and-last. The same weights apply to the opponent's losses.
        Assert.Equal(me.GamePoints, stats.WonByPoints + 2 * stats.WonBy16er + 3 * stats.WonBy24er + stats.WonBy4AndLast);
        Assert.Equal(other.GamePoints, stats.LostByPoints + 2 * stats.LostBy16er + 3 * stats.LostBy24er + stats.LostBy4AndLast);
        Assert.Equal(stats.WonRounds, stats.WonByPoints + stats.WonBy16er + stats.WonBy24er + stats.WonBy4AndLast);
        Assert.Equal(1, stats.WonGames + stats.LostGames);

        var identity = ClientIdentityManager.Identity;
        bool won = Gm.PlayerWonLastGame == GameModel.WonState.Won;
        // After a bet of 10, gold ends at 110 on a win and 90 on a loss. ELO moves above or below
        // 1000 to match.
        Assert.Equal(won ? 110 : 90, identity.GoldOwned);
        Assert.True(won ? identity.ELO > 1000 : identity.ELO < 1000);
        Assert.Equal(stats.WonTricks, identity.StatsWonTricks);
        Assert.Equal(stats.LostRounds, identity.StatsLostRounds);
        Assert.True(_scene.Statistics.gameObject.activeSelf);
        Assert.Equal("Game Stats", _scene.Statistics.Title.text);
    }

    [Fact]
    public void ExtendingWithACardThatIsNotTrumpIsRefusedAndFlashed_AndRestartsTheRound()
    {
        int rounds = 0, won = 0;
        _scene.Listen("startRoundEvent", (s, d) => rounds++);
        _scene.Listen("wonRoundEvent", (s, d) => won++);
        A_CardModelBase bad = null;
        // Reaches a trick the player may extend while holding a card that isTrickTrump rejects for
        // the current trick cards, and keeps that card in bad.
        PlayUntilIMayExtend(() => (bad = Hand.FirstOrDefault(c => !AIBase.isCardTrump(_scene.Dealer.GetTrickSlotsCards(), c))) != null);
        _messages.Clear();
        // Counters and messages are reset here, so what follows is caused only by the bad click.
        rounds = won = 0;
        var points = (Gm.Player.GamePoints, Gm.Opponent.GamePoints);
        bad.SendMessage("OnMouseDown");

        Assert.Equal("Bad Move", _messages[0]);
        Assert.Equal(1, Gm.Stats.BadMoves);
        Assert.Equal(1, _badMoveEvents);
        Assert.True(_scene.UI.transform.Cast<UnityEngine.Transform>().First(t => t.name == "BadMoveLayer").gameObject.activeSelf);
        // The refused card stays in the hand, and a new round starts with no round won and game
        // points unchanged.
        Assert.Contains(bad, Hand);
        Run(() => rounds == 1);
        Assert.Equal(0, won);
        Assert.Equal(points, (Gm.Player.GamePoints, Gm.Opponent.GamePoints));
    }

    [Fact]
    public void TakingTheTrickClosesItForItsOwner()
    {
        PlayUntilIMayExtend(() => true);
        var trick = _scene.Dealer.GetTrickSlotsCards();
        bool mine = Gm.Player.IsTrickOwner;
        int won = _scene.Dealer.GetCardCountInPlayerWonSlot(mine);
        _tricksWon.Clear();

        // Clicking a trick card with two in the trick takes the trick. It goes to its owner's won
        // slot, and no card stays in a GameSlot.
        trick[0].SendMessage("OnMouseDown");

        Assert.Equal(new[] { mine }, _tricksWon.Take(1));
        Assert.Equal(won + 2, _scene.Dealer.GetCardCountInPlayerWonSlot(mine));
        Assert.All(trick, c => Assert.NotEqual("GameSlot", c.ParentCardSlot.tag));
    }

    [Fact]
    public void HintNamesACard_AndTheTogglesShowTheOpponentSwitchItAndPlayForMe()
    {
        int played = 0;
        _scene.Listen("playedCardEvent", (s, d) => played++);
        StartGame();
        WaitForMyTurn();
        // the hidden start button's pulse stops on its border's own colour (the scene gives it none), not its white fill
        Assert.False(_scene.StartButton.gameObject.activeSelf);
        // A default Color is expected on the border, not the white of its fill.
        Assert.Equal(new Color(), _scene.StartButton.Border.Color);
        _scene.Game.OnButtonHintClicked();
        // The hint's message must be the name of one of the player's hand cards.
        Assert.Contains(_messages.Last(), Hand.Select(c => c.Name));

        var opponent = _scene.Dealer.GetCardsFromSlots(_scene.Dealer.GetOponentSlots());
        _scene.Game.OnToggleDebug();
        Assert.All(opponent, c => Assert.True(c.IsFrontShown));
        _scene.Game.OnToggleDebug();
        Assert.All(opponent, c => Assert.False(c.IsFrontShown));

        _scene.Game.OnToggleQAI();
        // Each QAI toggle swaps the opponent's ELO between the two AI players.
        Assert.Equal(_scene.Qai.ELO, Gm.Opponent.ELO);
        _scene.Game.OnToggleQAI();
        Assert.Equal(_scene.Ai.ELO, Gm.Opponent.ELO);

        // Plays on until the player leads an empty trick, so self-play has a move to make at once.
        while (!(Gm.PlayerComesNextRound && Gm.cardsInTrickCount == 0))
        {
            _message = null;
            PlayOn();
            WaitForMyTurn();
        }
        int before = played;
        _scene.Game.OnToggleSelfPlay();
        // Turning self-play on plays a card straight away, before the method returns.
        Assert.True(played > before);
    }
}
