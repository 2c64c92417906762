/*
 * Shared static helpers for the card AI: reading the trick's lead value, testing trump and point
 * cards, counting points, picking an action mode from the trick size, scanning a hand for trumps,
 * ranking two candidate cards, and random picks. Trump is always judged from the first card of the
 * trick, with a seven counting as trump too. Card values double as indexes into per-value count
 * lists, such as a played-cards memory and hand counts.
 */
using System.Collections.Generic;
using UnityEngine;

public abstract class AIBase : MonoBehaviour
{
    protected static bool isBluff = false;

    /// <summary>
    /// Result of scanning a hand for trumps: the card to play, how many trumps were found, and how
    /// many of those were sevens.
    /// </summary>
    public struct PlayTrumpInfo
    {
        public A_CardModelBase bestTrumpCard;
        public short trumpCount;
        public short sevenCount;
    }

    /// <summary>
    /// The lead card's value sets the trump for the trick; an empty trick or a null first card
    /// yields undefined.
    /// </summary>
    public static A_CardModelBase.CardValue getTrumpFromTrick(List<A_CardModelBase> trickCards)
    {
        if (trickCards.Count == 0) return A_CardModelBase.CardValue.undefined;
        if (trickCards[0] == null)
        {
            return A_CardModelBase.CardValue.undefined;
        }

        return trickCards[0].Value;
    }

    /// <summary>
    /// While no trump is set (empty trick), every value counts as trump; otherwise only the lead
    /// value or a seven does.
    /// </summary>
    public static bool isCardValueTrump(List<A_CardModelBase> trickCards, A_CardModelBase.CardValue value)
    {
        A_CardModelBase.CardValue trumpValue = getTrumpFromTrick(trickCards);

        if (trumpValue == A_CardModelBase.CardValue.undefined) return true;
        return (value == trumpValue || value == A_CardModelBase.CardValue.seven);
    }

    /// <summary>
    /// Same rule as isCardValueTrump, applied to a card; the card itself must be non-null once a
    /// trump is set.
    /// </summary>
    public static bool isCardTrump(List<A_CardModelBase> trickCards, A_CardModelBase card)
    {
        A_CardModelBase.CardValue trumpValue = getTrumpFromTrick(trickCards);

        if (trumpValue == A_CardModelBase.CardValue.undefined) return true;
        return (card.Value == trumpValue || card.Value == A_CardModelBase.CardValue.seven);
    }

    /// <summary>
    /// Only aces and tens count as point cards; a null entry counts as no point.
    /// </summary>
    public static bool isCardPoint(A_CardModelBase card)
    {
        if (card == null) return false;

        return (card.Value == A_CardModelBase.CardValue.Ace
            || card.Value == A_CardModelBase.CardValue.ten);
    }
    /// <summary>
    /// Counts point cards, one point each, so a trick of Ace, ten, King scores 2.
    /// </summary>
    public static int getPointsInTrick(List<A_CardModelBase> trickCards)
    {
        int pointsInTrick = 0;
        foreach (A_CardModelBase card in trickCards)
        {
            if (isCardPoint(card))
                pointsInTrick++;
        }
        return pointsInTrick;
    }

    /// <summary>
    /// True when floor((opponentScore - myScore + 1) * Random.value) exceeds 1. Example: opponent
    /// 5, me 2 gives 4 * value, true once value reaches 0.5. With the opponent at most one point
    /// ahead the product stays below 2, so a bluff then happens only if Random.value hits exactly
    /// 1.
    /// </summary>
    public static bool PaarBluff(int opponentScore, int myScore)
    {
        return Mathf.FloorToInt((opponentScore - myScore + 1) * Random.value) > 1;
    }

    /// <summary>
    /// Action mode follows the trick size: 0 cards means leading, an odd count means answering, and
    /// a non-zero even count means the trick can be extended, taken or abandoned.
    /// </summary>
    public static IAIPlayer.ActionMode getAIAction(int cardsInTrickCount)
    {
        if (cardsInTrickCount == 0)
        {
            return IAIPlayer.ActionMode.Coming;
        }
        else if (cardsInTrickCount % 2 == 1)
        {
            return IAIPlayer.ActionMode.Responding;
        }
        else
        {
            return IAIPlayer.ActionMode.ExtendingOrTakeOrAbandon;
        }
    }

    /// <summary>
    /// The best card is an exact trump-value match when one exists, else a seven; sevens add to
    /// both counters.
    /// </summary>
    public static PlayTrumpInfo isCanPlayTrump(List<A_CardModelBase> cards, A_CardModelBase.CardValue trumpValue)
    {
        PlayTrumpInfo playTrumpInfo = new PlayTrumpInfo();
        bool foundTrump = false;

        if (cards == null)
        {
            Debug.LogError("cards can not be null, when searching for Trump");
        }

        // When several cards match, the last one in list order becomes the best card.
        for (int i = 0; i < cards.Count; ++i)
        {
            if (cards[i].Value == trumpValue)
            {
                playTrumpInfo.bestTrumpCard = cards[i];
                foundTrump = true;
                playTrumpInfo.trumpCount += 1;
            }
        }

        // A seven replaces the best card only if no exact match was found, so exact matches always
        // win over sevens.
        for (int i = 0; i < cards.Count; ++i)
        {
            if (cards[i].Value== A_CardModelBase.CardValue.seven)
            {
                if (!foundTrump)
                {
                    playTrumpInfo.bestTrumpCard = cards[i];
                }
                playTrumpInfo.sevenCount += 1;
                playTrumpInfo.trumpCount += 1;
            }
        }

        return playTrumpInfo;
    }

    /// <summary>
    /// Ranks by how often each value has already been played, then by how many copies the hand
    /// holds, then by the higher enum value. Example: both values played once, hand holds two of
    /// the first and one of the second, so the second is returned.
    /// </summary>
    public static A_CardModelBase ChooseBetterCard(A_CardModelBase first, A_CardModelBase second, int[] handCounts, List<int> cardsPlayed)
    {
        int firstValue = (int)first.Value;
        int secondValue = (int)second.Value;

        // Both lists are indexed by the card's enum value, so they need an entry for every value.
        int firstPlayed = cardsPlayed[firstValue];
        int secondPlayed = cardsPlayed[secondValue];

        // 1. Lower played count wins
        if (firstPlayed < secondPlayed) return first;
        if (secondPlayed < firstPlayed) return second;

        // 2. Lower my own count wins
        if (handCounts[firstValue] < handCounts[secondValue]) return first;
        if (handCounts[secondValue] < handCounts[firstValue]) return second;

        // 3. Otherwise play the bigger value
        return firstValue > secondValue ? first : second;

    }

    /// <summary>
    /// Sorts in place, most-played values first, because b is compared against a.
    /// </summary>
    public static void SortByPlayCount(List<A_CardModelBase> cards, List<int> memory)
    {
        cards.Sort((a, b) => memory[(int)b.Value].CompareTo(memory[(int)a.Value]));
    }

    /// <summary>
    /// Returns null for an empty list instead of picking.
    /// </summary>
    public static A_CardModelBase DoRandomCard(List<A_CardModelBase> cards)
    {
        if (cards.Count <= 0)
            return null;

        // The upper bound of the integer Random.Range is exclusive, so every index from 0 to
        // Count-1 can be chosen.
        return cards[Random.Range(0, cards.Count)];
    }
}
