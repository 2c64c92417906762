/*
 * DoResponse draws a careless flag from the level, then hands the choice to Lead, Respond or
 * Extend. Each returns through Explain, which records a reason in AIExplanation. The card tests
 * used here, for trumps, points, the pair bluff and the best trump, are inherited from AIBase.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// The built-in player. It leads any card, always answers with a card, and when it may extend it plays a
/// trump (the trick's value or a seven) or returns null to close the trick. Level 7 is its best play;
/// below that it plays more and more cards at random, still by the rules.
/// </summary>
public class AI : AIBase, IAIPlayer
{
    [SerializeField] private int elo = 1000;

    public int ELO => elo;

    public string AIExplanation { get; private set; }

    public A_CardModelBase DoResponse(List<A_CardModelBase> myHandCards, GameModel.PlayerState myState, GameModel.PlayerState opponentState, IAIPlayer.ActionMode action, List<int> cardsPlayedMemory, int cardsPlayedCount, List<A_CardModelBase> trickCards, int playerLevel)
    {
        // Random.Range over ints gives 0 to 6. At level 7 play is never careless; at level 1 the
        // values 1 to 6 make it careless 6 times in 7; at level 0 or below it is always careless.
        bool careless = Random.Range(0, 7) >= playerLevel;
        switch (action)
        {
            case IAIPlayer.ActionMode.Coming:
                return Lead(myHandCards, myState, opponentState, cardsPlayedMemory, careless);
            case IAIPlayer.ActionMode.Responding:
                return Respond(myHandCards, cardsPlayedMemory, trickCards, careless);
            // The default branch handles ExtendingOrTakeOrAbandon.
            default:
                return Extend(myHandCards, myState, trickCards, careless);
        }
    }

    private A_CardModelBase Lead(List<A_CardModelBase> hand, GameModel.PlayerState me, GameModel.PlayerState opponent, List<int> memory, bool careless)
    {
        if (careless)
            return Explain(DoRandomCard(hand), "leads a random card");

        var counts = HandCounts(hand);
        // The first card, other than a seven, whose value the hand holds at least twice.
        var pair = hand.FirstOrDefault(c => c.Value != A_CardModelBase.CardValue.seven && counts[(int)c.Value] >= 2);
        // The inherited isBluff flag is set again on every careful lead.
        isBluff = pair != null && PaarBluff(opponent.RoundPoints, me.RoundPoints);
        if (isBluff)
            return Explain(pair, "leads a pair to draw the opponent's trumps");

        // Prefers cards that are neither sevens nor points, then any non-seven card; a hand of
        // only sevens leads a seven.
        var candidates = Prefer(hand, c => c.Value != A_CardModelBase.CardValue.seven && !isCardPoint(c),
            c => c.Value != A_CardModelBase.CardValue.seven);
        SortByPlayCount(candidates, memory);
        return Explain(candidates[0], "leads the value that was played most");
    }

    private A_CardModelBase Respond(List<A_CardModelBase> hand, List<int> memory, List<A_CardModelBase> trick, bool careless)
    {
        if (careless)
            return Explain(DoRandomCard(hand), "answers with a random card");

        var trump = getTrumpFromTrick(trick);
        var info = isCanPlayTrump(hand, trump);
        // Holding more trumps than sevens means a same-value card other than a seven is in hand,
        // so it is played ahead of a seven.
        if (info.trumpCount > info.sevenCount)
            return Explain(info.bestTrumpCard, "takes the trick with the same value");
        // A seven is spent only when the trick already holds points.
        if (info.sevenCount > 0 && getPointsInTrick(trick) > 0)
            return Explain(info.bestTrumpCard, "takes the points with a seven");

        // Prefers cards that neither take the trick nor carry points, then any non-seven card.
        var candidates = Prefer(hand, c => !isCardTrump(trick, c) && !isCardPoint(c), c => c.Value != A_CardModelBase.CardValue.seven);
        var counts = HandCounts(hand);
        // Folds the candidates pairwise, keeping the card ChooseBetterCard prefers, judged by the
        // hand counts and the play memory.
        var card = candidates.Aggregate((best, c) => ChooseBetterCard(best, c, counts, memory));
        return Explain(card, "gives the trick away");
    }

    private A_CardModelBase Extend(List<A_CardModelBase> hand, GameModel.PlayerState me, List<A_CardModelBase> trick, bool careless)
    {
        var info = isCanPlayTrump(hand, getTrumpFromTrick(trick));
        if (careless)
        {
            var trumps = hand.Where(c => isCardTrump(trick, c)).ToList();
            // A careless extend plays a random trump half of the time; otherwise it returns null
            // and closes the trick.
            var card = Random.value < 0.5f ? DoRandomCard(trumps) : null;
            return Explain(card, card == null ? "closes the trick" : "extends with a random trump");
        }
        // A trick it already owns is closed, never extended.
        if (me.IsTrickOwner)
            return Explain(null, "closes the trick it owns");
        if (info.trumpCount > info.sevenCount)
            return Explain(info.bestTrumpCard, "takes the trick back with the same value");
        if (info.sevenCount > 0 && getPointsInTrick(trick) > 0)
            return Explain(info.bestTrumpCard, "takes the points back with a seven");
        return Explain(null, "gives up the trick");
    }

    private A_CardModelBase Explain(A_CardModelBase card, string why)
    {
        // Overwritten on every call, so it always describes the latest choice.
        AIExplanation = "AI " + why + (card != null ? ": " + card.Name : "");
        return card;
    }

    private static int[] HandCounts(List<A_CardModelBase> hand)
    {
        // Sized to include undefined, so every CardValue has a slot.
        var counts = new int[(int)A_CardModelBase.CardValue.undefined + 1];
        foreach (var c in hand)
            counts[(int)c.Value]++;
        return counts;
    }

    // The cards that fit the first rule, else those that fit the second, else all of them.
    private static List<A_CardModelBase> Prefer(List<A_CardModelBase> hand, System.Func<A_CardModelBase, bool> first, System.Func<A_CardModelBase, bool> second)
    {
        var list = hand.Where(first).ToList();
        if (list.Count == 0) list = hand.Where(second).ToList();
        // A new list in every case, so callers can reorder it without touching the hand.
        return list.Count > 0 ? list : new List<A_CardModelBase>(hand);
    }
}
