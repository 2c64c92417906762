/*
 * Turns the visible game situation into a text key of the form
 * "H:hand|T:trick|P:mine|O:theirs|NTP:x|NTO:y", which the Q-learning brain uses as its state
 * identity. Hands with the same values in any order give the same key.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Linq;

public static class QStateBuilder
{
    /// <summary>
    /// The returned state object carries only the string.
    /// </summary>
    public static QLearning.State_Class Build(List<A_CardModelBase> handCards, int myPoints, int opponentPoints, bool IHaveNoTrick, bool opponentHasNoTrick, IAIPlayer.ActionMode action, List<int> cardsPlayed, int cardsPlayedCount, List<A_CardModelBase> trickCards)
    {
        string stateString = SerializeState(handCards, myPoints, opponentPoints, IHaveNoTrick, opponentHasNoTrick, cardsPlayed, trickCards);

        return new QLearning.State_Class
        {
            stateString = stateString
        };
    }

    private static string SerializeState(List<A_CardModelBase> handCards, int myPoints, int opponentPoints, bool IHaveNoTrick, bool opponentHasNoTrick, List<int> cardsPlayed, List<A_CardModelBase> trickCards)
    {
        // Serialize hand cards sorted by value
        string handCardsString = string.Join(",", handCards.OrderBy(c=>c.Value).Select(c => FormatCard(c)));


        // Trick cards keep play order, since order decides the lead and thus trump.
        string trickCardsString = string.Join(",", trickCards.Select(c => FormatCard(c)));


        // Points are written raw, so every distinct score makes a separate state.
        string myPointsStr       = $"|P:{myPoints}|O:{opponentPoints}"; // short identifiers
        string nt = $"|NTP:{BoolToInt(IHaveNoTrick)}|NTO:{BoolToInt(opponentHasNoTrick)}";

        
        // Example: hand "1,4", empty trick, 2 vs 0 points, neither without a trick gives
        // "H:1,4|T:|P:2|O:0|NTP:0|NTO:0".
        string actionState = $"H:{handCardsString}|T:{trickCardsString}{myPointsStr}{nt}";
        return actionState;
    }


    private static string FormatCard(A_CardModelBase card)
    {
        if (card == null)
        {
            return "X";

        }
     
        // Writes the enum value plus one, so value 3 is written as "4"; a null card is written as
        // "X".
        return $"{(int)card.Value + 1}";

    }
    static int BoolToInt(bool value)
    {
        return value ? 1 : 0;
    }
}
