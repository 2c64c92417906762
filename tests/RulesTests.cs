/*
 * Checks the static card rules in AIBase and the ELO update. Trump is the value that led the trick
 * or any seven. Aces and tens are the point cards. The action mode follows the number of cards in
 * the trick. The better of two cards is judged by play memory, then by counts in hand, then by
 * size.
 */
using System.Collections.Generic;
using Xunit;
using V = A_CardModelBase.CardValue;

public class RulesTests : EngineTest
{
    [Fact]
    public void TrumpIsTheLeadValueOrASeven_AndAnyCardLeadsAnEmptyTrick()
    {
        // Cards gives each card a different suit, so trump rests on value alone: the King led, and
        // a seven counts regardless.
        var trick = Cards(V.King, V.nine);
        Assert.True(AIBase.isCardTrump(trick, Card(V.King, 3)));
        Assert.True(AIBase.isCardTrump(trick, Card(V.seven, 2)));
        Assert.False(AIBase.isCardTrump(trick, Card(V.nine, 2)));
        Assert.True(AIBase.isCardValueTrump(trick, V.seven));
        // An empty trick has no trump value, yet any card counts as trump there.
        Assert.True(AIBase.isCardTrump(new List<A_CardModelBase>(), Card(V.eight)));
        Assert.Equal(V.undefined, AIBase.getTrumpFromTrick(new List<A_CardModelBase>()));
    }

    [Fact]
    public void AcesAndTensScoreAPointEach()
    {
        // Two aces and a ten give 3. A null card is not a point.
        Assert.Equal(3, AIBase.getPointsInTrick(Cards(V.Ace, V.ten, V.King, V.Ace, V.seven)));
        Assert.False(AIBase.isCardPoint(null));
    }

    [Fact]
    public void ActionModeFollowsTheCardsInTheTrick()
    {
        // With 0 cards the player leads, with 1 or 3 it responds, and with 2 the leader extends,
        // takes or abandons.
        Assert.Equal(IAIPlayer.ActionMode.Coming, AIBase.getAIAction(0));
        Assert.Equal(IAIPlayer.ActionMode.Responding, AIBase.getAIAction(1));
        Assert.Equal(IAIPlayer.ActionMode.ExtendingOrTakeOrAbandon, AIBase.getAIAction(2));
        Assert.Equal(IAIPlayer.ActionMode.Responding, AIBase.getAIAction(3));
    }

    [Fact]
    public void CanPlayTrumpPrefersTheLeadValueOverASeven()
    {
        var hand = Cards(V.seven, V.Queen, V.nine);
        // With a Queen led, the Queen and the seven are trump (count 2), and the Queen is
        // preferred. With an Ace led, only the seven qualifies.
        var info = AIBase.isCanPlayTrump(hand, V.Queen);
        Assert.Same(hand[1], info.bestTrumpCard);
        Assert.Equal(2, info.trumpCount);
        Assert.Equal(1, info.sevenCount);

        info = AIBase.isCanPlayTrump(hand, V.Ace);
        Assert.Same(hand[0], info.bestTrumpCard);
        Assert.Equal(1, info.trumpCount);

        Assert.Null(AIBase.isCanPlayTrump(Cards(V.eight), V.Ace).bestTrumpCard);
    }

    [Fact]
    public void BetterCardIsTheLessPlayedValue_ThenTheRarerInHand_ThenTheBigger()
    {
        var nine = Card(V.nine);
        var king = Card(V.King);
        var counts = new int[9];
        // The King was already played once, so the nine wins. With empty memory the rarer card in
        // hand wins: King 1 against nine 2. With both at 2, the bigger value, King, wins.
        Assert.Same(nine, AIBase.ChooseBetterCard(nine, king, counts, Memory((V.King, 1))));
        counts[(int)V.nine] = 2;
        counts[(int)V.King] = 1;
        Assert.Same(king, AIBase.ChooseBetterCard(nine, king, counts, Memory()));
        counts[(int)V.King] = 2;
        Assert.Same(king, AIBase.ChooseBetterCard(nine, king, counts, Memory()));
    }

    [Fact]
    public void EloMovesFromTheLoserToTheWinner_AndBadMovesCostTheWinner()
    {
        int a = 1000, b = 1000;
        // Equal ratings and no extra arguments move 20 points each way. A nonzero first extra
        // argument shrinks the winner's gain.
        EloRating.CalculateNewRatings(ref a, ref b, true, 0, 0, 0, 0, 0, 0, 0, 0);
        Assert.Equal(1020, a);
        Assert.Equal(980, b);

        int c = 1000, d = 1000;
        EloRating.CalculateNewRatings(ref c, ref d, true, 10, 0, 0, 0, 0, 0, 0, 0);
        Assert.True(c < 1020 && c > 1000);

        int strong = 2400, weak = 1000;
        // Here the weaker player wins: 1000 gains at least 39, and 2400 loses at most 16.
        EloRating.CalculateNewRatings(ref strong, ref weak, false, 0, 0, 0, 0, 0, 0, 0, 0);
        Assert.True(1000 + 39 <= weak);
        Assert.True(strong >= 2400 - 16);
    }
}
