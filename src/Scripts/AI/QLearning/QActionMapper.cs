using System.Collections.Generic;
using UnityEngine;
using System.Linq;

public static class QActionMapper
{
    // Maps a QLearning action (e.g., "Play_Ace" or "CloseTrick") to an actual card in hand
    public static A_CardModelBase MapToHandCard(string action, List<A_CardModelBase> hand)
    {
        if (string.IsNullOrEmpty(action))
        {
            Debug.LogError("QActionMapper: Action is null or empty");
            return null;
        }

        // CloseTrick yields null, which is the same value returned on every failure, so callers
        // read null as "close the trick".
        if (action == "CloseTrick")
        {
            // 🔥 Don't log anything here, this is a valid action
            return null; // Special action: No card
        }

        if (!action.StartsWith("Play_"))
        {
            Debug.LogError("QActionMapper: Invalid action prefix: " + action);
            return null;
        }

        string valueString = action.Substring("Play_".Length); // Strip "Play_" prefix
        return MapToCards(valueString, hand);
    }

    /// <summary>
    /// The match is case-sensitive against the CardValue enum name. With duplicate values, the
    /// first card in the list wins.
    /// </summary>
    public static A_CardModelBase MapToCards(string cardValue, List<A_CardModelBase> cards)
    {
        foreach (var card in cards)
        {
            if (card.Value.ToString() == cardValue)
                return card;
        }

        Debug.LogError($"❌ QActionMapper: Card '{cardValue}' not found in hand. Current hand: " +
            string.Join(", ", cards.Select(c => c.GetShortName())));
        return null;
    }
}
