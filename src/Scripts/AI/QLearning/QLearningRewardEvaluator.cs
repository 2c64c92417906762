/*
 * Scores the AI's last move for Q-learning. The score sums a trick result term scaled by trick
 * points, a fixed ±10 for the round result, and a term picked by the action mode that grades the
 * card that was played. Played cards are looked up by value in the trick, not the hand.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Linq;

public static class QLearningRewardEvaluator
{
    /// <summary>
    /// Example: winning a trick worth 2 points gives +3; winning the round as well adds 10 more,
    /// before the mode term.
    /// </summary>
    public static float Evaluate(
        string lastAction,                      // The last action chosen by the AI (serialized as a string)
        List<A_CardModelBase> lastHandCards,    // The AI's hand at the time of decision
        List<A_CardModelBase> trickCards,       // Cards played in the current trick
        IAIPlayer.ActionMode lastActionMode,    // The action mode at the time of the decision
        GameModel.WonState myTrickWinState, //: Did the AI win the trick?
        GameModel.WonState myRoundWinState, // Did the AI win the round?
        int pointsInTrick)
    {
        float reward = 0f;

        // === Reward based on the results ===
        if (myTrickWinState == GameModel.WonState.Won)
        {
            // The +1 keeps a pointless trick worth ±1 instead of 0.
            reward += 1f * (pointsInTrick+1);
        }
        else if(myTrickWinState == GameModel.WonState.Lost)
        {
            reward -= 1f * (pointsInTrick + 1);
        }

        // A round result adds the same ±10 whatever trick outcome was scored.
        if (myRoundWinState == GameModel.WonState.Won)
        {
            reward += 10f;
        }
        else if (myRoundWinState == GameModel.WonState.Lost)
        {
            reward -= 10f;
        }

        // === Reward based on action quality ===
        switch (lastActionMode)
        {
            // Each mode term is added on top of the result terms above.
            case IAIPlayer.ActionMode.Coming:
                reward += EvaluateComing(lastAction, lastHandCards, trickCards);
                break;
            case IAIPlayer.ActionMode.Responding:
                reward += EvaluateResponding(lastAction, lastHandCards, trickCards);
                break;
            case IAIPlayer.ActionMode.ExtendingOrTakeOrAbandon:
                reward += EvaluateExtending(lastAction, lastHandCards, trickCards);
                break;
            default:
                Debug.LogError("Unknown ActionMode in RewardEvaluator");
                reward += 0f; // Neutral fallback
                break;
        }

        return reward;
    }

    private static A_CardModelBase getCardFromAction(string action, List<A_CardModelBase> trickCards)
    {
        // Expects a "Play_" prefix; the rest is matched against card value names.
        string valueString = action.Substring("Play_".Length);
        A_CardModelBase playedCard = QActionMapper.MapToCards(valueString, trickCards);
        return playedCard;
    }

    /// <summary>
    /// A card missing from the trick costs a flat -5.
    /// </summary>
    private static float EvaluateComing(string action, List<A_CardModelBase> handCards, List<A_CardModelBase> trickCards)
    {
        // What AI Played
        float returnValue = 0f;
        A_CardModelBase playedCard = getCardFromAction(action, trickCards);
        if (playedCard == null)
        {
            Debug.LogError($"EvaluateComing: Played card '{action}' not found in trickCards.");
            return -5f;
        }
        // How many Cards of that Value remain in hand?
        int remainingSameCards = handCards.Count(card => card.Value == playedCard.Value);

        // 2 + (n - 2) equals n, so for n of at least 1 the hand count of the played value is
        // added; with 3 copies it adds 3.
        if(remainingSameCards >=1)
        {
            returnValue += 2 + (remainingSameCards - 2);
        }
        return returnValue;
    }
    private static float EvaluateExtending(string action, List<A_CardModelBase> handCards, List<A_CardModelBase> trickCards)
    {

        // Closing the trick adds nothing; playing a card is graded like a response.
        if (action == "CloseTrick")
        {
            return 0;
        }
        else
        {
            return EvaluateResponding(action, handCards, trickCards);

        }
    }
    /// <summary>
    /// Only trumps score: +1 for trump, +1 more unless it is a seven, plus the trick's aces and
    /// tens. Example: King led, King played, trick holds a ten, score 3.
    /// </summary>
    private static float EvaluateResponding(string action, List<A_CardModelBase> handCards, List<A_CardModelBase> trickCards)
    {
        float returnValue = 0;
        A_CardModelBase playedCard = getCardFromAction(action, trickCards);

        if (AIBase.isCardTrump(trickCards, playedCard))
        {
            returnValue += 1;
            if (playedCard.Value != A_CardModelBase.CardValue.seven)
            {
                returnValue += 1;
            }
            // The played card is already in the trick, so it counts if it is a point card.
            returnValue += AIBase.getPointsInTrick(trickCards);
        }
        return returnValue;
    }
}
