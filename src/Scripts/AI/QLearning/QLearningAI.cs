using System.Collections.Generic;
using UnityEngine;
using QLearning;
using System.Linq;
using System.IO;
using System.Collections.Concurrent;

/// <summary>
/// Q-learning player. DoResponse records a state and action, and a later ApplyTrainingStep rewards
/// that pair.
/// </summary>
public class QLearningAI : MonoBehaviour, IAIPlayer
{
    // This struct holds the minimal game state needed to serialize and restore an exact GameModel state.
    // This is useful for reproducing the same training scenario snapshot.
    public struct GameStateSnapshot
    {
        public int myPoints;                 // My total points
        public int opponentPoints;           // Opponent's total points
        public bool myFirstTrick;            // Is it my first trick?
        public bool opponentFirstTrick;      // Is it opponent's first trick?
        public int cardsPlayedCount;         // Number of cards already played in this round
        public List<int> cardsPlayedMemory; // Memory of which cards have been played before
    }

    // Internal state tracking for learning
    private static string lastAction;                 // The last action taken (e.g. "Play_Ace", "CloseTrick")
    private static QLearning.State_Class lastState;   // The state representation at the time of action
    private static List<A_CardModelBase> lastHandCards; // The last known hand cards

    private static IAIPlayer.ActionMode lastActionMode;

    // Static AI used for fallback actions if required
    [SerializeField]
    private AI staticAI;

    // Reference to the brain responsible for storing and updating Q-values
    [SerializeField]
    private OpenQLearningBrain botBrain;

    [SerializeField]
    private int responseCount;

    [SerializeField]
    private bool resetStatsOnStart = true;

    [SerializeField]
    private long statesCreated;

    [SerializeField]
    private long statesFound;
    [SerializeField]
    private float roundWinRate;

    [SerializeField]
    private float CumulativeReward;
    private int rewardUpdateCounter = 0;

    [SerializeField]
    private float roundReward;

    [SerializeField]
    private int tricksPlayedCount;

    [SerializeField]
    private float trickWinRate;

    [SerializeField]
    private int roundsPlayed;

    [SerializeField]
    private int gamesPlayed;

    private string statsLogPath;
    private bool csvInitialized = false;

    public int ELO { get; private set; }



    public string AIExplanation { get; private set; }


    /// <summary>
    /// This AI plays as the game model's Opponent (see ApplyTrainingStep), so the statistics' lost
    /// rounds and tricks are logged as its wins.
    /// </summary>
    public void LogRoundStats(int ELO, GameModel.Statistics stats)
    {

        roundsPlayed++;       
        // roundsPlayed has just been incremented, so this divisor is at least 1.
        float avgReward = CumulativeReward / roundsPlayed;
        roundWinRate = (float)stats.LostRounds / roundsPlayed; // Absolute update
        if (roundsPlayed != stats.LostRounds + stats.WonRounds)
        {
            Debug.LogError("Error in Calculation of totalrounds");
        }
        tricksPlayedCount       = stats.LostTricks + stats.WonTricks;
        var wonTricks = stats.LostTricks;
        var wonRounds = stats.LostRounds;
        trickWinRate = (float)wonTricks / tricksPlayedCount;

        // === CSV LOGGING ===

        // Create header if not existing
        if (!csvInitialized && !File.Exists(statsLogPath))
        {
            File.WriteAllText(statsLogPath,
                        "RoundsPlayed,RoundsWon,roundWinrate,RoundReward,CumulativeReward,avgReward,Response Count,States created,States found,Trick Played count,WonTricks,TrickWinRate,ELO,Epsilon\n");
            csvInitialized = true;
        }
    

        // Append a new entry
        string entry = $"{roundsPlayed}," +
                       $"{wonRounds}," +
                       $"{roundWinRate:F3}," +
                       $"{roundReward:F2}," +
                       $"{CumulativeReward:F3}," +
                       $"{avgReward:F2}," +
                       $"{responseCount}," +
                       $"{statesCreated}," +
                       $"{statesFound}," +
                       $"{tricksPlayedCount}," +
                       $"{wonTricks}," +
                       $"{trickWinRate}," +
                       $"{ELO}," +
                       $"{botBrain.epsilon}" +
                       $"\n";

        File.AppendAllText(statsLogPath, entry);

        // Reset after logging so RoundReward in each row covers a single round.
        roundReward = 0;
    }

    /// <summary>
    /// Called automatically by Unity when the AI GameObject wakes up.
    /// Initializes the Q-learning brain and adds a default blank state if none exist.
    /// </summary>
    private void Awake()
    {

        // One time Initialisation
        if (botBrain == null)
        {
            Debug.LogError("🧠QLearningAI: No brain assigned! Please link OpenQLearningBrain in the Inspector.");
            return;
        }

        // Temporary workaround: clear the brain container every time for fresh start
        botBrain.State_And_Actions.Clear();

        if (botBrain.State_And_Actions.Count == 0)
        {
            QLearning.Open_QBrain_Class starterState = new QLearning.Open_QBrain_Class();
            starterState.State.stateString = "PlayCardActions";

            // A null hand in Extending mode yields only CloseTrick. The other modes would throw on
            // null.
            starterState.Actions = GetAvailableActions(IAIPlayer.ActionMode.ExtendingOrTakeOrAbandon, null, A_CardModelBase.CardValue.seven);

            botBrain.State_And_Actions.Add(starterState);
        }

        botBrain.InitializeQBrain();

        AIExplanation = "🧠Q-Learning AI initialized with # states: " + botBrain.Open_QBrain_Container.Count.ToString();
        Debug.Log(AIExplanation);

        
        // Prepare stats logging
        statsLogPath = Path.Combine(Application.persistentDataPath, "qai_stats.csv");

        // === Optional reset before first run ===
        if (resetStatsOnStart)
        {
            // Deleting the file together with csvInitialized = false makes the next LogRoundStats
            // write a fresh header.
            if (File.Exists(statsLogPath))
            {
                File.Delete(statsLogPath);
                Debug.Log("🧹 QAI Stats log file reset at: " + statsLogPath);
            }

            // Also reset internal counters just in case
            responseCount = 0;
            CumulativeReward = 0;
            roundReward = 0;
            roundsPlayed = 0;
            rewardUpdateCounter = 0;
            csvInitialized = false;
        }

        Debug.Log("📁 QAI Stats will be saved to: " + statsLogPath);

    }
    /// <summary>
    /// Generates a list of all possible actions available to the AI given the current hand and trick state.
    /// </summary>
    /// <param name="mode">The current AI action mode (Coming, Responding, Extending, etc.)</param>
    /// <param name="handCards">List of cards in the AI's hand</param>
    /// <param name="trumpCardValue">The currently required trump card value in the trick</param>
    /// <returns>List of valid action names like "Play_Ace", "Play_Seven", "CloseTrick"</returns>
    private List<string> GetAvailableActions(IAIPlayer.ActionMode mode, List<A_CardModelBase> handCards, A_CardModelBase.CardValue trumpCardValue)
    {
        
        List<string> possibleActions = new List<string>();

        switch (mode)
        {
            case IAIPlayer.ActionMode.Coming:
                // On our first move, we can play any card
                foreach (var card in handCards)
                {
                    possibleActions.Add($"Play_{card.Value}");
                }
                break;

            case IAIPlayer.ActionMode.Responding:
                // Any card in hand may be played as a response
                foreach (var card in handCards)
                {
                    possibleActions.Add($"Play_{card.Value}");
                }
                break;

            case IAIPlayer.ActionMode.ExtendingOrTakeOrAbandon:
                // Game or Trick was already Respond once, for another round we can exted to generate more points.
                // So we can additionally play cards that beat the previous cards, until dead

                if (handCards != null)
                {
                    // Only cards equal to the lead value or sevens may extend, plus CloseTrick.
                    var filteredCards = handCards
                        .Where(card => card.Value == trumpCardValue || card.Value == A_CardModelBase.CardValue.seven)
                        .ToList();

                    foreach (var card in filteredCards)
                    {
                        possibleActions.Add($"Play_{card.Value}");
                    }
                }
                possibleActions.Add("CloseTrick"); // always can close the trick
                break;
            default:
                Debug.LogError("🧠❌ QAI: Unknown ActionMode!");
                possibleActions.Add("CloseTrick"); // fallback
                break;
        }

        return possibleActions;
    }

    /// <summary>
    /// If a given state is missing from the brain, it creates it and assigns default Q-values.
    /// The suggested card (if any) gets a head start (+0.5), other actions are neutral (0.0).
    /// </summary>
    /// <param name="state">The serialized game state</param>
    /// <param name="mode">The current action mode</param>
    /// <param name="handCards">The AI's hand cards</param>
    /// <param name="trickCards">The cards in the current trick</param>
    /// <param name="preferedCard">A card the AI would suggest playing (optional)</param>
    private void EnsureStateInitialized(QLearning.State_Class state, IAIPlayer.ActionMode mode, List<A_CardModelBase> handCards, List<A_CardModelBase> trickCards, A_CardModelBase preferedCard = null)
    {
        if (!botBrain.Open_QBrain_Container.ContainsKey(state))
        {
            // Create a new state-action entry with default Q-values
            var availableActions = GetAvailableActions(mode, handCards, AIBase.getTrumpFromTrick(trickCards));

            // With no suggestion from the static AI, CloseTrick gets the 0.5 head start.
            string preferredAction = preferedCard != null ? $"Play_{preferedCard.Value}" : "CloseTrick";

            var qValues = new ConcurrentDictionary<string, float>();
            foreach (var action in availableActions)
            {
                if (preferredAction == action)
                {
                    qValues[action] = 0.5f;
                }
                else
                {
                    qValues[action] = 0.0f;
                }
            }

            botBrain.Open_QBrain_Container[state] = qValues;
            statesCreated++;
        }
        else
        {
            statesFound++;
        }
    }


    /// <summary>
    /// Main decision function. Chooses a card or closes trick based on Q-learning evaluation.
    /// Triggers a mock AI call to suggest a good card and builds required state structures.
    /// </summary>
    public A_CardModelBase DoResponse(List<A_CardModelBase> myHandCards, GameModel.PlayerState myState, GameModel.PlayerState opponentState, IAIPlayer.ActionMode action, List<int> cardsPlayedMemory, int cardsPlayedCount, List<A_CardModelBase> trickCards, int playerLevel)
    {
        responseCount++;

        // Step 1: Serialize current state
        var stateObj = QStateBuilder.Build(myHandCards, myState.RoundPoints, opponentState.RoundPoints, myState.HasNoTrick, opponentState.HasNoTrick, action, cardsPlayedMemory, cardsPlayedCount, trickCards);
        lastState = stateObj;
        // Copied so that later changes to the caller's hand list don't alter what the reward
        // evaluator sees.
        lastHandCards = new List<A_CardModelBase>(myHandCards);
        lastActionMode = action;

        // Step 2: Use mock AI to propose a card
        A_CardModelBase suggestedCard = staticAI.DoResponse(myHandCards, myState, opponentState, action, cardsPlayedMemory, cardsPlayedCount, trickCards, 7);

        // Step 3: Ensure this state exists in brain with valid action list
        EnsureStateInitialized(stateObj, action, myHandCards, trickCards, suggestedCard);

        // Step 4: Let the brain select an action (based on Q-values)
        string chosenAction = botBrain.MakeAChoice(stateObj.stateString, stateObj.state_attributes);
        // ApplyTrainingStep rewards this action, so it must be stored before returning.
        lastAction = chosenAction;  // 🔥 Save it for later

        // Step 5: Convert action string back to a card, or return null if "CloseTrick"
        A_CardModelBase cardToPlay = QActionMapper.MapToHandCard(chosenAction, myHandCards);

        AIExplanation = "🧠 ✅ Q-Learning chose action " + chosenAction + " in state " + stateObj.stateString;

        if (cardToPlay != null)
        {
            return cardToPlay;
        }
        else
        {
            return null; // No card = close trick
        }
    }

    /// <summary>
    /// Applies a single training step after a decision has been made, evaluating the reward and updating the brain.
    /// This function does NOT call the AI model again — instead, it applies reward from the result of the previous move.
    /// </summary>
    public void ApplyTrainingStep(GameModel gm, List<A_CardModelBase> handCards, List<A_CardModelBase> trickCards, bool IamPlayer)
    {
        // Nothing to reward until DoResponse has run at least once.
        if (botBrain == null || lastAction == null || lastState == null)
        {
            return;
        }

        // The AI's own side is gm.Opponent here. The mode and the +1 counts are ignored by
        // QStateBuilder, so only hand, trick, points and no-trick flags shape the new state.
        QLearning.State_Class newState = QStateBuilder.Build(handCards, gm.Opponent.RoundPoints, gm.Player.RoundPoints, gm.Opponent.HasNoTrick, gm.Player.HasNoTrick, AIBase.getAIAction(gm.cardsInTrickCount + 1), gm.CardsPlayedMemory, gm.cardsPlayedInRoundCount + 1, trickCards);
        
        float reward = QLearningRewardEvaluator.Evaluate(lastAction, lastHandCards, trickCards, lastActionMode, gm.Opponent.WonLastTrick, gm.Opponent.WonLastRound, gm.PointsInTrick);
        roundReward += reward;
        CumulativeReward += reward;


        rewardUpdateCounter++;
        // Logs every 100 steps and saves the brain every 5000 steps. A run that stops between
        // saves keeps only the last save.
        if (rewardUpdateCounter % 100 == 0)
        {
            Debug.Log($"📊 Cumulative Reward after {rewardUpdateCounter} steps: {CumulativeReward}");
        }
        if(rewardUpdateCounter % 5000 == 0)
        {
            botBrain.Save_Open_QBrain();
            Debug.Log("📊 Saving Brain");
        }

        // Always passed as non-terminal, including at the end of a round.
        botBrain.UpdateReward(reward, newState, false);

    }
}
