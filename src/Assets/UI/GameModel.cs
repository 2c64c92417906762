/*
 * Holds the match state as public fields on a MonoBehaviour: player count, mode flags, per-player
 * PlayerState, Statistics, trick and round bookkeeping, and the deck size rule. Its only logic is
 * the DeckSize property, which reads and writes deckSize.
 */
using System;
using System.Collections.Generic;
using UnityEngine;


public class GameModel : MonoBehaviour
{
    /// <summary>
    /// Passes reads and writes straight through to the deckSize field, which defaults to SMALLDECK.
    /// </summary>
    public Deck.DeckSizes DeckSize
    {
        get => deckSize;
        set => deckSize = value;
    }

    /// <summary>
    /// The members after undefined take 1, 2, 3 and so on in the order they are declared, so
    /// comparing values follows this sequence.
    /// </summary>
    public enum GameProgessionState
    {
        undefined = 0,
        initialized,
        rulesdefined,
        created,
        inititated,
        shuffled,
        faned,
        lastCardChosen,
        dealed,
        playing,
        wonRound,
        wonGame,
        wonMatch
    }

    /// <summary>
    /// The underlying values equal the number of players, so casting to int gives the count.
    /// </summary>
    public enum PlayerCounts
    {
        two = 2,
        three = 3,
        four = 4
    }

    public PlayerCounts PlayerCount = PlayerCounts.two;
    public bool DEBUG_MODE = false;
    public bool SELFPLAY = false;
    public bool FASTPLAY = false;

    public bool USE_QAI = false;

    /// <summary>
    /// Struct for holding a player's state information
    /// </summary>
    [Serializable]
    public struct PlayerState
    {
        public bool HasNoTrick; // Spieler hat keinen Stich mehr auf der Hand
        public bool IsTrickOwner; // Holt der Spieler die Karten vom Tisch?
        public bool isMyTurn; // Ist der Spieler dran

        public int RoundPoints;
        public int GamePoints;

        public int PlayerLevel;
        public int ELO;

        public int lastELOChange;

        public WonState WonLastTrick;
        public WonState WonLastRound;

        public int BetGold;
    }

    public enum RoundWonResult
    {
        byPoints,
        by16er,
        by24er,
        by4andLast
    }

    /// <summary>
    /// Unlike PlayerState this struct is not marked Serializable, so Unity does not serialize the
    /// Stats field.
    /// </summary>
    public struct Statistics
    {
        public int WonTricks;
        public int LostTricks;
        public int WonRounds;
        public int LostRounds;
        public int WonGames;
        public int LostGames;
        public int WonMatches;
        public int LostMatches;

        public int WonPoints;
        public int LostPoints;

        public int WonByPoints;
        public int LostByPoints;
        public int WonBy16er;
        public int LostBy16er;
        public int WonBy24er;
        public int LostBy24er;
        public int WonBy4AndLast;
        public int LostBy4AndLast;

        public int BadMoves;
        public int BadMovesOponent;
    }

    public Statistics Stats;

    public bool isNetworkGame;
    public int ShufflingSeed;
    public int cardsPlayedInRoundCount;

    /// <summary>
    /// Starts with 52 zero entries, so indexes 0 to 51 exist before any card is recorded.
    /// </summary>
    public List<int> CardsPlayedMemory = new(new int[52]);
    public A_CardModelBase.CardValue lastPlayedCardValue;

    public int cardsInTrickCount;

    public int PointsInTrick;

    public bool DealerIsPlayer = false;
    public bool PlayerComesNextRound = false;
    public RoundWonResult LastRoundResult;

    
    
    [SerializeField] public PlayerState Player;


    [SerializeField] public PlayerState Opponent;


    
    /// <summary>
    /// Because undefined is 0, every WonState field that has not been set reads as undefined.
    /// </summary>
    public enum WonState
    {
        undefined = 0,
        Won,
        Lost
    }

    public WonState PlayerWonLastGame;
    public WonState PlayerWonLastMatch;

    // GameRULES:
    public Deck.DeckSizes deckSize = Deck.DeckSizes.SMALLDECK;

    public string LastAI_Explanation; // Explanation of the last AI decision, if any
}
