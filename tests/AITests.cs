/*
 * Checks the card choices of the AI component by calling DoResponse through one helper, Answer,
 * with a hand, an action mode and the cards already in the trick. Answer fills the rest of the
 * call with defaults: an empty opponent state, a default memory and level 7. Each test builds its
 * hands with Cards and compares the result by reference, so it is the exact card object that must
 * come back.
 */
using System.Collections.Generic;
using Xunit;
using V = A_CardModelBase.CardValue;
using Mode = IAIPlayer.ActionMode;

public class AITests : EngineTest
{
    private readonly AI _ai = new UnityEngine.GameObject("AI").AddComponent<AI>();

    /// <summary>
    /// The trick count passed to DoResponse is always trick.Count, so the two can never disagree.
    /// The owner flag sets only IsTrickOwner on the asking player's state.
    /// </summary>
    private A_CardModelBase Answer(List<A_CardModelBase> hand, Mode mode, List<A_CardModelBase> trick, bool owner = false, List<int> memory = null, int level = 7) =>
        _ai.DoResponse(hand, new GameModel.PlayerState { IsTrickOwner = owner }, new GameModel.PlayerState(), mode, memory ?? Memory(), trick.Count, trick, level);

    [Fact]
    public void LeadsTheMostPlayedValue_KeepingSevensAndPoints()
    {
        var hand = Cards(V.Ace, V.nine, V.King, V.seven);
        // With King recorded at 3 and nine at 1, the King is expected rather than the Ace or the
        // seven.
        Assert.Same(hand[2], Answer(hand, Mode.Coming, new List<A_CardModelBase>(), memory: Memory((V.King, 3), (V.nine, 1))));
        Assert.NotNull(_ai.AIExplanation);
    }

    [Fact]
    public void RespondingTakesWithTheSameValue_ASevenOnlyForPoints_ElseGivesALowCard()
    {
        var hand = Cards(V.nine, V.King, V.seven);
        Assert.Same(hand[1], Answer(hand, Mode.Responding, Cards(V.King)));

        hand = Cards(V.seven, V.eight);
        // Against an Ace, the seven is expected; against a King, the eight is expected instead.
        Assert.Same(hand[0], Answer(hand, Mode.Responding, Cards(V.Ace)));
        Assert.Same(hand[1], Answer(hand, Mode.Responding, Cards(V.King)));

        hand = Cards(V.Ace, V.ten, V.Queen);
        // With no seven and no King in the hand, the Queen is the expected answer to a King, not
        // the Ace or the ten.
        Assert.Same(hand[2], Answer(hand, Mode.Responding, Cards(V.King)));
    }

    [Fact]
    public void ExtendingClosesItsOwnTrick_TakesItBackWithATrump_OrGivesUp()
    {
        var trick = Cards(V.Jack, V.Jack);
        // As trick owner, the AI returns null even though it holds a Jack. Without ownership, the
        // same Jack is played.
        Assert.Null(Answer(Cards(V.Jack, V.nine), Mode.ExtendingOrTakeOrAbandon, trick, owner: true));
        var hand = Cards(V.nine, V.Jack);
        Assert.Same(hand[1], Answer(hand, Mode.ExtendingOrTakeOrAbandon, trick));
        Assert.Null(Answer(Cards(V.nine, V.Ace), Mode.ExtendingOrTakeOrAbandon, trick));
    }

    [Fact]
    public void EvenAtRandomItNeverExtendsWithANonTrump_AndAlwaysAnswers()
    {
        var trick = Cards(V.Queen, V.seven);
        for (int i = 0; i < 50; i++)
        {
            var hand = Cards(V.nine, V.Queen, V.Ace, V.eight);
            var card = Answer(hand, Mode.ExtendingOrTakeOrAbandon, trick, level: 0);
            // At level 0 the choice may vary, so the loop repeats it 50 times. The only card
            // allowed is the Queen, which matches the trick's first card.
            Assert.True(card == null || card == hand[1]);
            Assert.NotNull(Answer(hand, Mode.Responding, Cards(V.ten), level: 0));
        }
    }
}
