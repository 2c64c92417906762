using System.Collections.Generic;

/// <summary>A player that the game asks for a card.</summary>
public interface IAIPlayer
{
    public enum ActionMode
    {
        Coming,                     // leads the trick
        Responding,                 // answers the leader's card
        ExtendingOrTakeOrAbandon    // the leader may extend with a trump, or close the trick (null)
    }

    int ELO { get; }

    string AIExplanation { get; }

    A_CardModelBase DoResponse(List<A_CardModelBase> myHandCards, GameModel.PlayerState myState, GameModel.PlayerState opponentState, ActionMode action, List<int> cardsPlayedMemory, int cardsPlayedCount, List<A_CardModelBase> trickCards, int playerLevel);
}
