/*
 * Runs the card match: startGameLoop sets up the model and calls playGame, which deals repeatedly
 * and calls playRounds until one side has at least 7 game points and leads by 2. playRounds plays
 * tricks until the round's cards are used up or a bad move ends the round, and handleInteraction
 * handles one card at a time. Each card comes from a human click, the static AI or the QAI. All of
 * this state lives in the shared GameModel. In network games, a click is forwarded to the server,
 * broadcast to every client and acknowledged, and the deck seed travels by ClientRpc. Local and
 * network clicks both finish the same _waitForCardClick task.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.Serialization;
using static GameModel;
using Random = UnityEngine.Random;

namespace Game
{
    /// <summary>
    /// Unity adds GameModel and AI to the GameObject if they are missing, so gm and ai have
    /// components to point at, but the serialized references still have to be wired.
    /// </summary>
    [RequireComponent(typeof(GameModel))]
    [RequireComponent(typeof(AI))]
    public class GameController : NetworkBehaviour
    {
        [SerializeField] private GameModel gm;
        [SerializeField] private DeckView dealer;
        /// <summary>
        /// Phase marker read by OnToggleSelfPlay, which only hands the player's move to the AI
        /// while this is playing.
        /// </summary>
        private GameProgessionState _gameState;
        /// <summary>
        /// The one pending card request: local clicks, network-resolved clicks and the self-play
        /// toggle all complete it, and a new source is created for every wait, replacing the old
        /// one.
        /// </summary>
        private TaskCompletionSource<A_CardModelBase> _waitForCardClick;
        [FormerlySerializedAs("AI")] [SerializeField] private AI ai;
        [FormerlySerializedAs("QAI")] [SerializeField] private QLearningAI qai;
        /// <summary>
        /// Keyed by broadcast sequence number: the task BroadcastPlayAndWaitAsync awaits until
        /// every connected client has acknowledged that sequence.
        /// </summary>
        private readonly Dictionary<ulong, TaskCompletionSource<bool>> _pendingBroadcasts = new();
        /// <summary>
        /// Acknowledgements still outstanding for each sequence number. AckSequence counts them
        /// down and completes the matching task at zero.
        /// </summary>
        private readonly Dictionary<ulong, int> _acksRemaining = new();
    
        public GameEvent startTrickEvent;
        public GameEvent startRoundEvent;
        public GameEvent startGameEvent;
        public GameEvent startMatchEvent;
        
        public GameEvent wonTrickEvent;
        public GameEvent wonRoundEvent;
        public GameEvent wonGameEvent;
        public GameEvent wonMatchEvent;
        
        public GameEvent playedCardEvent;
        public GameEvent playedBadCardEvent;
        public GameEvent updateMessageBox;
        
        /// <summary>
        /// AbandonTrick ends the current trick early, BadMove ends the whole round so it is
        /// redealt, and OK lets the trick go on.
        /// </summary>
        private enum InteractionOutcome { AbandonTrick, BadMove, OK }
        /// <summary>
        /// Grows by one per broadcast, so acknowledgements for a play can be matched to the right
        /// entry.
        /// </summary>
        private ulong _broadcastSeq = 0;

        
        /// <summary>
        /// Fire-and-forget entry point used by the start button and the network handshake. It
        /// returns to its caller at the first await inside playGame.
        /// </summary>
        public async void startGameLoop()
        {
            initializeGame();
            startMatchEvent.Raise(this);
            await playGame();
        }

        /// <summary>
        /// Resets the match to a small deck and two players and clears game points and stats. In
        /// network games it also asks the host to send the first deck seed.
        /// </summary>
        private void initializeGame()
        {
            gm.DeckSize = Deck.DeckSizes.SMALLDECK;
            gm.PlayerCount = PlayerCounts.two;
            gm.PlayerWonLastMatch = WonState.undefined;
            gm.lastPlayedCardValue = A_CardModelBase.CardValue.undefined;
            
            _gameState = GameProgessionState.initialized;
            
            // Only the server actually sends; on a client HostSendDeckSeed logs and returns.
            if (gm.isNetworkGame)
            {
                HostSendDeckSeed();
            }

            gm.Opponent.GamePoints = gm.Player.GamePoints = 0;
            dealer.SetDeckSize(gm.DeckSize);
            _gameState = GameProgessionState.rulesdefined;
            resetGameStats();
            // Network games keep the opponent ELO set from the challenge data in
            // onNetworkConnectionEstablished.
            if (!gm.isNetworkGame) gm.Opponent.ELO = gm.USE_QAI ? qai.ELO : ai.ELO;
        }

        /// <summary>
        /// Called once per startGameLoop, so these counters add up over every round of the game,
        /// and calculateGameWinner feeds the totals into the ELO update.
        /// </summary>
        private void resetGameStats()
        {
            gm.Stats.WonTricks = 0;
            gm.Stats.LostTricks = 0;
            gm.Stats.WonRounds = 0;
            gm.Stats.LostRounds = 0;
            gm.Stats.WonGames = 0;
            gm.Stats.LostGames = 0;
            gm.Stats.WonMatches = 0;
            gm.Stats.LostMatches = 0;

            gm.Stats.WonPoints = 0;
            gm.Stats.LostPoints = 0;
            gm.Stats.WonByPoints = 0;
            gm.Stats.LostByPoints = 0;
            gm.Stats.WonBy16er = 0;
            gm.Stats.LostBy16er = 0;
            gm.Stats.WonBy24er = 0;
            gm.Stats.LostBy24er = 0;
            gm.Stats.WonBy4AndLast = 0;
            gm.Stats.LostBy4AndLast = 0;
            gm.Stats.BadMoves = 0;
            gm.Stats.BadMovesOponent = 0;

            gm.Player.lastELOChange = 0;
        }

        /// <summary>
        /// Each pass of the loop is one deal followed by one playRounds call. Game points from
        /// calculateRoundWinner decide when isGameOn stops the loop; after that the winner is
        /// scored and wonGameEvent is raised.
        /// </summary>
        private async Task playGame()
        {
            do
            {
                gm.PlayerWonLastGame = WonState.undefined;
                startGameEvent.Raise(this, gm);

                // A seed of 0 means none has arrived yet. playRounds sets it back to 0 after each
                // deal, so every new deal waits here, asking the host again once a second, until
                // ReceiveDeckSeedClientRpc stores a fresh one.
                if (gm.isNetworkGame)
                {
                    while (gm.ShufflingSeed == 0)
                    {
                        HostSendDeckSeed();
                        await Task.Delay(1000);
                    }

                    await dealer.StartGame(gm.ShufflingSeed);
                    // The dealer is set to the server only when both round points are zero.
                    // Otherwise the previous dealer stays.
                    if (gm.Player.RoundPoints == 0 && gm.Opponent.RoundPoints == 0)
                    {
                        Debug.Log("Dealer is Server means " + IsServer);
                        gm.DealerIsPlayer = IsServer;
                    }
                }
                else
                {
                    // Offline deals pass seed 0, and the dealer switches sides every deal.
                    await dealer.StartGame(0);
                    gm.DealerIsPlayer = !gm.DealerIsPlayer;
                }
                gm.Player.isMyTurn =  gm.DealerIsPlayer;
                gm.Opponent.isMyTurn = !gm.Player.isMyTurn;
                // The side that is not the dealer leads the first trick. playRounds then sets each
                // side's turn again from this flag.
                gm.PlayerComesNextRound = !gm.DealerIsPlayer;
                await playRounds();
            } while (isGameOn());

            _gameState = GameProgessionState.wonGame;
            calculateGameWinner();
            wonGameEvent.Raise(this, gm);
        }

        /// <summary>
        /// A win needs at least 7 game points and a lead of at least 2, and any other result counts
        /// as a loss. The result sets both ELO ratings and moves BetGold into or out of the
        /// player's gold.
        /// </summary>
        private void calculateGameWinner()
        {
            gm.PlayerWonLastGame = gm.Player.GamePoints >= 7 && (gm.Player.GamePoints - gm.Opponent.GamePoints) >= 2
                ? WonState.Won
                : WonState.Lost;
            if (gm.PlayerWonLastGame == WonState.Won)
            {
                gm.Stats.WonGames++;
            }
            else
            {
                gm.Stats.LostGames++;
            }
            
            //ELO
            var playerELO = ClientIdentityManager.Identity.ELO;
            var opponentELO = gm.Opponent.ELO;
            // EloRating changes both ratings through the ref locals, so the identity ELO still
            // holds the old rating. The player's lastELOChange is the new rating minus that old
            // one.
            EloRating.CalculateNewRatings(ref playerELO, ref opponentELO, gm.PlayerWonLastGame == WonState.Won, gm.Stats.BadMoves, gm.Stats.BadMovesOponent, gm.Stats.WonBy16er, gm.Stats.LostBy16er, gm.Stats.WonBy24er, gm.Stats.LostBy24er, gm.Stats.WonBy4AndLast, gm.Stats.LostBy4AndLast);
            gm.Player.lastELOChange = playerELO - ClientIdentityManager.Identity.ELO;
            gm.Player.ELO = playerELO;
            ClientIdentityManager.Identity.ELO = playerELO;
            // gm.Opponent.ELO is read before it is overwritten, so the difference is the
            // opponent's change in this game.
            gm.Opponent.lastELOChange = opponentELO - gm.Opponent.ELO;
            gm.Opponent.ELO = opponentELO;
            
            // GOLD
            var won = gm.PlayerWonLastGame == WonState.Won ? gm.Player.BetGold : -gm.Player.BetGold;
            // won is +BetGold on a win and -BetGold on a loss. The same amount goes to the local
            // identity and to EconomyManager.
            Debug.Log("<color=yellow>Gold Won/Lost = " + won);
            ClientIdentityManager.Identity.GoldOwned += won;
            EconomyManager.AddAsync(EconomyManager.CurrenciesValue.gold,won);
        }

        /// <summary>
        /// Plays one round made of tricks. It clears round points, per-value play counts and trick
        /// flags, then loops trick by trick until isRoundOn is false. If the round ended because of
        /// a bad move, it returns without scoring, and playGame redeals.
        /// </summary>
        private async Task playRounds()
        {
            _gameState = GameProgessionState.playing;

            bool exitRound = false;
            gm.Opponent.RoundPoints = gm.Player.RoundPoints = 0;
            gm.cardsPlayedInRoundCount = 0;
            // CardsPlayedMemory holds one counter per card value, indexed by (int)CardValue. The
            // AIs and the deck's laid indicators read it.
            for (int i = 0; i < gm.CardsPlayedMemory.Count; i++)
            {
                gm.CardsPlayedMemory[i] = 0;
            }
            dealer.ResetLayedIndicatorForDeck();

            //Player has no trick yet
            gm.Player.HasNoTrick = true;
            // HasNoTrick stays true until a side wins its first trick in this round.
            gm.Opponent.HasNoTrick = true;
            gm.Player.WonLastRound = WonState.undefined;
            gm.Opponent.WonLastRound = WonState.undefined;

            startRoundEvent.Raise(this, gm);

            do
            {
                gm.cardsInTrickCount = 0;
                dealer.SetTrumpAndPointIndicatorForDeck(A_CardModelBase.CardValue.undefined);

                startTrickEvent.Raise(this, gm);

                // The side that leads the next trick is passed to Deal, so dealing follows who
                // comes next.
                await dealer.Deal(gm.PlayerComesNextRound);
                _gameState = GameProgessionState.dealed;

                // Clearing the seed here makes the next playGame pass in a network game wait for a
                // new seed from the host.
                gm.ShufflingSeed = 0;
                if (gm.DEBUG_MODE)
                {
                    dealer.ShowCardsOponent(true);
                }

                // Each pass of the inner loop plays two cards, one from each side. It runs at most
                // this many times and can stop early through AbandonTrick or BadMove.
                int interactionsLeft = dealer.GetFilledPlayerSlots(gm.PlayerComesNextRound);
                
                gm.Player.WonLastTrick = WonState.undefined;
                gm.Opponent.WonLastTrick = WonState.undefined;
                
                while (interactionsLeft > 0)
                {
                    _gameState = GameProgessionState.playing;
                    gm.Player.isMyTurn =  gm.PlayerComesNextRound;
                    gm.Opponent.isMyTurn = !gm.Player.isMyTurn;
                    // player or QAI interaction

                    InteractionOutcome outcome = await handleInteraction(gm.Player.isMyTurn);
                    // After a card is accepted, handleInteraction flips isMyTurn, so the second
                    // call below is made for the other side.
                    if (outcome == InteractionOutcome.BadMove)
                    {
                        // Bad move: restart this round
                        exitRound = true;
                        break;
                    } else if (outcome == InteractionOutcome.AbandonTrick)
                    {
                        break;
                    }

                    // cardsInTrickCount counts the cards on the table in this trick. Its parity
                    // decides whether the trick is clickable and which AI action is used.
                    gm.cardsInTrickCount++;
                    
                    // opponent or player interaction
                    outcome = await handleInteraction(gm.Player.isMyTurn);
                    // Called after the second card, when isMyTurn has already been flipped again
                    // by handleInteraction.
                    teachQAI();

                    if (outcome == InteractionOutcome.BadMove)
                    {
                        // Bad move: restart this round
                        exitRound = true;
                        break;
                    } else if (outcome == InteractionOutcome.AbandonTrick)
                    {
                        break;
                    }

                    gm.cardsInTrickCount++;
                    interactionsLeft--;
                }

                // This block also runs after a break for BadMove or AbandonTrick, so whatever
                // cards are on the table are still scored for the current trick owner.
                var pointsInTrick = AIBase.getPointsInTrick(dealer.GetCardsFromSlots(dealer.GetTrickSlots()));
                gm.PointsInTrick = pointsInTrick;

                // IsTrickOwner is set in handleInteraction by the last card that isCardTrump
                // accepted, and the trick goes to that side.
                if (gm.Player.IsTrickOwner)
                {
                    gm.Player.WonLastTrick = WonState.Won;
                    gm.Opponent.WonLastTrick = WonState.Lost;
                    gm.Player.HasNoTrick = false;
                    gm.Player.RoundPoints += pointsInTrick;
                    gm.Stats.WonPoints += pointsInTrick;
                    gm.Stats.WonTricks++;
                }
                else
                {
                    gm.Player.WonLastTrick = WonState.Lost;
                    gm.Opponent.WonLastTrick = WonState.Won;
                    gm.Opponent.HasNoTrick = false;
                    gm.Opponent.RoundPoints += pointsInTrick;
                    gm.Stats.LostPoints += pointsInTrick;
                    gm.Stats.LostTricks++;
                }
                teachQAI();

                if (gm.DEBUG_MODE)
                {
                    dealer.ShowCardsOponent(false);
                    dealer.HidePlayedTrickCards();
                }

                wonTrickEvent.Raise(this, gm);

                // The trick winner collects the table cards and leads the next trick.
                await dealer.MoveGameFieldCardsToOwnerWonSlot(gm.Player.IsTrickOwner);
                gm.PlayerComesNextRound = gm.Player.IsTrickOwner;
                gm.Player.isMyTurn =  gm.Player.IsTrickOwner;
                gm.Opponent.isMyTurn = !gm.Player.isMyTurn;
            } while (isRoundOn(exitRound));

            // A bad move leaves game points unchanged, so isGameOn stays true and playGame deals
            // again.
            if (exitRound) return;
            calculateRoundWinner();
            _gameState = GameProgessionState.wonRound;
            wonRoundEvent.Raise(this, gm);
        }

        /// <summary>
        /// Trains the QAI only when it is enabled and the player is not on turn, passing the
        /// opponent's hand and the current table cards.
        /// </summary>
        private void teachQAI()
        {
            // apply Opponent step, bc opponent may be QAI
            if (gm.USE_QAI && !gm.Player.isMyTurn)
            {
                qai.ApplyTrainingStep(
                    gm,
                    dealer.GetCardsFromSlots(dealer.GetOponentSlots()),
                    dealer.GetTrickSlotsCards(),
                    false
                );
            }
        }

        /// <summary>
        /// Checks run in a fixed order, and the first match scores: player takes every card (+3),
        /// player has 8 points (+2), player has more than 4 (+1), 4–4 decided by the last trick
        /// owner (+1), then the same three checks for the opponent. Example: player 5, opponent 3
        /// scores player +1 byPoints; 4–4 with the player owning the last trick scores player +1
        /// by4AndLast.
        /// </summary>
        private void calculateRoundWinner()
        {
            // Taking every card is found by counting the cards in the player's won slot against
            // the deck size.
            if (dealer.GetCardCountInPlayerWonSlot(true) == (int)gm.DeckSize)
            {
                gm.Player.GamePoints += 3;
                gm.Stats.WonBy24er++;
                gm.Stats.WonRounds++;
                gm.LastRoundResult = RoundWonResult.by24er;
                gm.Player.WonLastRound = WonState.Won;
                gm.Opponent.WonLastRound = WonState.Lost;
            }
            else if (gm.Player.RoundPoints == 8)
            {
                gm.Player.GamePoints += 2;
                gm.Stats.WonBy16er++;
                gm.Stats.WonRounds++;
                gm.LastRoundResult = RoundWonResult.by16er;
                gm.Player.WonLastRound = WonState.Won;
                gm.Opponent.WonLastRound = WonState.Lost;
            }
            else if (gm.Player.RoundPoints > 4)
            {
                gm.Player.GamePoints++;
                gm.Stats.WonByPoints++;
                gm.Stats.WonRounds++;
                gm.LastRoundResult = RoundWonResult.byPoints;
                gm.Player.WonLastRound = WonState.Won;
                gm.Opponent.WonLastRound = WonState.Lost;
            }
            else if (gm.Player.RoundPoints == 4 && gm.Opponent.RoundPoints == 4)
            {
                // IsTrickOwner still shows the owner of the final trick, because the round ended
                // on it.
                if (gm.Player.IsTrickOwner)
                {
                    gm.Player.GamePoints++;
                    gm.Stats.WonBy4AndLast++;
                    gm.Stats.WonRounds++;
                    gm.Player.WonLastRound = WonState.Won;
                    gm.Opponent.WonLastRound = WonState.Lost;
                }
                else
                {
                    gm.Opponent.GamePoints++;
                    gm.Stats.LostBy4AndLast++;
                    gm.Stats.LostRounds++;
                    gm.Player.WonLastRound = WonState.Lost;
                    gm.Opponent.WonLastRound = WonState.Won;
                }
                gm.LastRoundResult = RoundWonResult.by4andLast;
            }
            else if (dealer.GetCardCountInPlayerWonSlot(false) == (int)gm.DeckSize)
            {
                // The opponent's checks only run once every player win and the 4–4 case have
                // failed.
                gm.Opponent.GamePoints += 3;
                gm.Stats.LostBy24er++;
                gm.Stats.LostRounds++;
                gm.LastRoundResult = RoundWonResult.by24er;
                gm.Player.WonLastRound = WonState.Lost;
                gm.Opponent.WonLastRound = WonState.Won;
            }
            else if (gm.Opponent.RoundPoints == 8)
            {
                gm.Opponent.GamePoints += 2;
                gm.Stats.LostBy16er++;
                gm.Stats.LostRounds++;
                gm.Player.WonLastRound = WonState.Lost;
                gm.Opponent.WonLastRound = WonState.Won;
                gm.LastRoundResult = RoundWonResult.by16er;
            }
            else if (gm.Opponent.RoundPoints > 4)
            {
                gm.Opponent.GamePoints++;
                gm.Stats.LostByPoints++;
                gm.Stats.LostRounds++;
                gm.LastRoundResult = RoundWonResult.byPoints;
                gm.Player.WonLastRound = WonState.Lost;
                gm.Opponent.WonLastRound = WonState.Won;
            }
            else
            {
                Debug.LogError("Something is wrong with the Logic. Can not determine who has won!");
            }

            // The QAI logs round stats against the opponent ELO after every scored round.
            if (gm.USE_QAI)
            {
                qai?.LogRoundStats(gm.Opponent.ELO, gm.Stats);
            }
        }

        /// <summary>
        /// Play goes on until one side has at least 7 points and leads by at least 2. Example: 7–6
        /// keeps playing, and 8–6 ends the game.
        /// </summary>
        private bool isGameOn()
        {
            return (gm.Player.GamePoints < 7 || (gm.Player.GamePoints - gm.Opponent.GamePoints) < 2)
                && (gm.Opponent.GamePoints < 7 || (gm.Opponent.GamePoints - gm.Player.GamePoints) < 2);
        }

        /// <summary>
        /// The round ends on a bad move or once as many cards have been played as the deck holds.
        /// </summary>
        private bool isRoundOn(bool exitRound)
        {
            return !exitRound && gm.cardsPlayedInRoundCount < (int)gm.DeckSize;
        }

        /// <summary>
        /// Gets one card from the side on turn, checks it, and plays it. It returns AbandonTrick
        /// when no card is given or the card already lies on the table, and BadMove when the
        /// trick's leader plays a card that isCardTrump rejects. Otherwise it updates trick
        /// ownership, counters and turn flags and returns OK.
        /// </summary>
        private async Task<InteractionOutcome> handleInteraction(bool isPlayerTurn)
        {
            updateMessageBox.Raise(this, isPlayerTurn ? "Your Turn" : "Oponent Turn");
            
            dealer.SetPlayerHandcardsClickable(isPlayerTurn);
            // The trick can only be clicked on the player's turn with an even number of cards on
            // the table, which is after a complete pair.
            dealer.SetTrickClickable(isPlayerTurn && (gm.cardsInTrickCount % 2) == 0);
            
            // On the player's turn the card comes from self-play AI or a click. On the opponent's
            // turn it comes from the network, the QAI or the static AI, in that order of checks.
            A_CardModelBase cardPlayed = await (
                isPlayerTurn
                    ? gm.SELFPLAY
                        ? GetStaticAIResponse(dealer.GetCardsFromSlots(dealer.GetPlayerSlots()), gm.Player, gm.Opponent)
                        : WaitForCardClick()
                    : gm.isNetworkGame
                        ? WaitForNetworkCardClick()
                        : gm.USE_QAI
                            ? GetQAIResponse(dealer.GetCardsFromSlots(dealer.GetOponentSlots()), gm.Opponent, gm.Player)
                            : GetStaticAIResponse(dealer.GetCardsFromSlots(dealer.GetOponentSlots()), gm.Opponent, gm.Player)
            );

            // Computed before the new card is played, so it counts only the cards already on the
            // table.
            gm.PointsInTrick = AIBase.getPointsInTrick(dealer.GetCardsFromSlots(dealer.GetTrickSlots()));
            
            if (cardPlayed == null)
            {
                // card is null if player wants to take the trick! This is not valid here in interaction!
                gm.lastPlayedCardValue = A_CardModelBase.CardValue.undefined;
                return InteractionOutcome.AbandonTrick;
            }

            gm.lastPlayedCardValue = cardPlayed.Value;
            
            // A card whose slot is tagged GameSlot is already on the table, and it is treated like
            // taking the trick.
            if (cardPlayed.ParentCardSlot.tag == "GameSlot")
            {
                // NO supported anymore! if player wants to take th trick => he pushes the trump partner card to the trick
                // In this case the opponent tries to play a card of another suite
                // Or If the card is already played... should not happen
                gm.lastPlayedCardValue = A_CardModelBase.CardValue.undefined;
                return InteractionOutcome.AbandonTrick;
            }
            
            // The rule applies to the side that leads this trick, checked against the cards
            // already on the table. Each bad move counts against the side that made it.
            if (gm.PlayerComesNextRound == isPlayerTurn && !AIBase.isCardTrump(dealer.GetCardsFromSlots(dealer.GetTrickSlots()), cardPlayed ))
            {
                //if card is not trump, the it is a bad move. Card is not allowed!
                Debug.Log("Move not allowed");
                gm.lastPlayedCardValue = A_CardModelBase.CardValue.undefined;
                updateMessageBox.Raise(this, "Bad Move");
                playedBadCardEvent.Raise((this,cardPlayed.ToString()));
                Debug.Log("2 Bad Move vents raised");
                if (isPlayerTurn)
                {
                    gm.Stats.BadMoves++;
                }
                else
                {
                    gm.Stats.BadMovesOponent++;
                }
                return InteractionOutcome.BadMove;
            }
            
            // A card that isCardTrump accepts makes its side the trick owner. Other cards leave
            // ownership unchanged.
            if (AIBase.isCardTrump(dealer.GetCardsFromSlots(dealer.GetTrickSlots()), cardPlayed))
            {
                gm.Player.IsTrickOwner = isPlayerTurn;
                gm.Opponent.IsTrickOwner = !gm.Player.IsTrickOwner;
            }

            await dealer.PlayCard(cardPlayed);

            // The trick's first card sets the trump and point indicator for the deck.
            if (gm.cardsInTrickCount == 0)
            {
                dealer.SetTrumpAndPointIndicatorForDeck(cardPlayed.Value);
            }
                
            gm.cardsPlayedInRoundCount++;
            // The per-value counter goes up by one, and the deck's laid indicator shows the new
            // count for that value.
            gm.CardsPlayedMemory[(int)cardPlayed.Value]++;
            dealer.SetLayedIndicatorForDeck(cardPlayed.Value, gm.CardsPlayedMemory[(int)cardPlayed.Value]);
            
            // The turn passes only after an accepted card, which is why playRounds can call this
            // twice in a row for alternating sides.
            gm.Player.isMyTurn = !gm.Player.isMyTurn;
            gm.Opponent.isMyTurn = !gm.Player.isMyTurn;
                
            playedCardEvent.Raise(this, gm);
            return InteractionOutcome.OK;
        }

        /// <summary>
        /// Replaces _waitForCardClick with a new source and waits until OnCardClicked, the network
        /// RPCs or OnToggleSelfPlay completes it.
        /// </summary>
        private async Task<A_CardModelBase> WaitForCardClick()
        {
            Debug.Log("<color=cyan>Waiting for user interaction");
            _waitForCardClick = new TaskCompletionSource<A_CardModelBase>();
            return await _waitForCardClick.Task;
        }

        /// <summary>
        /// Works the same way as WaitForCardClick, but the result arrives through
        /// ResolveChosenCardClientRpc on the opponent's turn.
        /// </summary>
        private async Task<A_CardModelBase> WaitForNetworkCardClick()
        {
            Debug.Log("<color=cyan>Waiting for networkuser interaction");
            _waitForCardClick = new TaskCompletionSource<A_CardModelBase>();
            return await _waitForCardClick.Task;
        }

        /// <summary>
        /// Asks the static AI for a card from the given hand. It passes the player's PlayerLevel to
        /// the AI whichever side is moving.
        /// </summary>
        private async Task<A_CardModelBase> GetStaticAIResponse(List<A_CardModelBase> cards, PlayerState myState, PlayerState opponentState)
        {
            // A random pause scaled by the opponent's PlayerLevel. Example: level 2 waits between
            // 0 and 2000 ms.
            await Task.Delay((int)(UnityEngine.Random.RandomRange(0, gm.Opponent.PlayerLevel * 1000.0f)));

            // ai
            A_CardModelBase response = ai.DoResponse(cards,
                myState,
                opponentState,
                AIBase.getAIAction(gm.cardsInTrickCount),
                gm.CardsPlayedMemory,
                gm.cardsPlayedInRoundCount,
                dealer.GetTrickSlotsCards(),
                gm.Player.PlayerLevel
            );
            return response;
        }

        /// <summary>
        /// Like GetStaticAIResponse, but with the QAI and no pause.
        /// </summary>
        private async Task<A_CardModelBase> GetQAIResponse(List<A_CardModelBase> cards, PlayerState myState, PlayerState opponentState)
        {
            Debug.Log("<color=purple>Waiting for QAI response");
            // Get QAI response
            A_CardModelBase response = qai.DoResponse(cards,
                myState,
                opponentState,
                AIBase.getAIAction(gm.cardsInTrickCount),
                gm.CardsPlayedMemory,
                gm.cardsPlayedInRoundCount,
                dealer.GetTrickSlotsCards(),
                gm.Player.PlayerLevel
            );
            return response;
        }

        /// <summary>
        /// Completes the pending wait at most once. A null card, no waiter, or a wait that is
        /// already finished is ignored.
        /// </summary>
        private void TryResolveClickedCard(A_CardModelBase card)
        {
            if (card == null) return;

            var tcs = _waitForCardClick;
            if (tcs == null) return;          // nothing is waiting locally
            if (tcs.Task.IsCompleted) return; // local wait already resolved

            tcs.SetResult(card);
        }

        /// <summary>
        /// The server plays seat 0 and a client plays seat 1, on each machine.
        /// </summary>
        private int LocalSeatIndex() => NetworkManager.Singleton.IsServer ? 0 : 1;
        /// <summary>
        /// On the server, a sender matching the local client id is the host (seat 0), and any other
        /// sender is seat 1.
        /// </summary>
        private int SeatOfClient(ulong clientId) =>
            clientId == NetworkManager.Singleton.LocalClientId ? 0 : 1;

        /// <summary>
        /// Sends a chosen card to every client and returns only when each connected client, the
        /// host included, has acknowledged it. Example: host plus one remote client expects 2 acks.
        /// </summary>
        private async Task BroadcastPlayAndWaitAsync(int seat, int handCardIndex)
        {
            // register a pending broadcast
            var seq = ++_broadcastSeq;
            int numClients = NetworkManager.Singleton.ConnectedClientsIds.Count;
            var tcs = new TaskCompletionSource<bool>();
            // Both entries are stored before the RPC is sent, so no acknowledgement can arrive for
            // an unknown sequence.
            _pendingBroadcasts[seq] = tcs;
            _acksRemaining[seq] = numClients;

            // fire the ClientRpc to all connected clients
            ResolveChosenCardClientRpc(seat, handCardIndex, seq);

            // wait until all clients acknowledge
            await tcs.Task;

            // Entries are removed only here, after the wait, so AckSequence can still find them
            // until then.
            _pendingBroadcasts.Remove(seq);
            _acksRemaining.Remove(seq);
        }

        /// <summary>
        /// Runs on every client. Each machine maps the seat to its own view: seat 0 from the host
        /// is the local hand on the host and the opponent's hand on the remote client.
        /// </summary>
        [ClientRpc]
        private void ResolveChosenCardClientRpc(int seat, int handCardIndex, ulong seq)
        {
            // Compares the local seat from LocalSeatIndex with the seat that played, to choose
            // which hand the index refers to.
            bool seatIsLocal = (NetworkManager.Singleton.IsServer ? 0 : 1) == seat;
                
            try
            {
                var card = dealer.GetHandcardFromIndex(seatIsLocal, handCardIndex);
                TryResolveClickedCard(card);
            }
            catch (Exception e)
            {
                Debug.LogWarning($"[ClientRpc] Could not resolve card seat={seat} idx={handCardIndex}: {e}");
            }
            // Acknowledges even if the card lookup failed, so the server's wait still finishes.
            if (!IsServer) AcknowledgeProcessedServerRpc(seq);
            else AckFromHost(seq);   // just directly decrement the counter
        }

        /// <summary>
        /// Lets the synchronous click and RPC handlers start the awaited broadcast without waiting
        /// for it.
        /// </summary>
        private async void HandlePlayRequestOnServer(int seat, int handCardIndex)
        {
            await BroadcastPlayAndWaitAsync(seat, handCardIndex);
        }
        
        /// <summary>
        /// RequireOwnership=false lets clients that do not own this object send acknowledgements.
        /// </summary>
        [ServerRpc(RequireOwnership = false)]
        private void AcknowledgeProcessedServerRpc(ulong seq, ServerRpcParams rpcParams = default)
        {
            AckSequence(seq);
        }


        private void AckFromHost(ulong seq)
        {
            AckSequence(seq);
        }
        
        /// <summary>
        /// Counts one acknowledgement down. A sequence that is unknown or already removed is
        /// ignored.
        /// </summary>
        private void AckSequence(ulong seq)
        {
            if (!_acksRemaining.TryGetValue(seq, out var left))
                return;

            left--;
            // At zero the broadcaster's task is completed once. Further acks for the same sequence
            // keep the count at 0.
            if (left <= 0)
            {
                if (_pendingBroadcasts.TryGetValue(seq, out var tcs) && !tcs.Task.IsCompleted)
                    tcs.SetResult(true);

                _acksRemaining[seq] = 0; // keep entry until removed by the broadcaster finally
            }
            else
            {
                _acksRemaining[seq] = left;
            }
        }

        /// <summary>
        /// Sets the shared seed on every client, which lets the wait loop in playGame go on to
        /// deal.
        /// </summary>
        [ClientRpc]
        private void ReceiveDeckSeedClientRpc(int seed)
        {
            Debug.Log($"[DeckSync] Client received seed = {seed}");
            if (dealer == null) { Debug.LogError("[DeckSync] Dealer (DeckView) is null on client."); return; }

            gm.ShufflingSeed = seed;
        }
        
        /// <summary>
        /// Resolves a hand index with IsServer as the hand flag. SetResult throws
        /// InvalidOperationException when the pending wait is already finished, and that is caught
        /// below.
        /// </summary>
        [ClientRpc]
        private void ReceiveCardClickedClientRpc(int handCardIndex)
        {
            Debug.LogWarning($"ReceiveCardClickedClientRpc with handCardIndex {handCardIndex}");
            A_CardModelBase res = null;
            try
            {
                res = dealer.GetHandcardFromIndex(IsServer, handCardIndex); // local representation exists
                _waitForCardClick.SetResult(res);
            }
            catch (InvalidOperationException e)
            {
                // When a GameEvent is invoked to fulfill the client task. This is not the event that was expected = InvalidOperationException
                // This is all because of the sequence of raising events by the client and game logic
                Debug.LogWarning($"Invalid GameEvent! We are not waiting for this type of event now");
                Debug.LogWarning($"{res}");
                Debug.LogWarning($"{e}");
            }
        }

        /// <summary>
        /// Callable by any client. The seat comes from the sender id, not from the caller.
        /// </summary>
        [ServerRpc(RequireOwnership =false)]
        private void RequestPlayServerRpc(int handCardIndex, ServerRpcParams rpcParams = default) {
            Debug.LogWarning($"ReceiveCardClickedServerRpc with handCardIndex {handCardIndex}");
            ulong senderId = rpcParams.Receive.SenderClientId;
            int seat = SeatOfClient(senderId);     // who sent it?
            HandlePlayRequestOnServer(seat, handCardIndex);
        }
        
        /// <summary>
        /// Host only: picks a new random seed and sends it to all clients through
        /// ReceiveDeckSeedClientRpc.
        /// </summary>
        public void HostSendDeckSeed()
        {
            if (!IsServer) { Debug.Log("[DeckSync] Not server; ignore HostShuffleAndSendDeck."); return; }
            if (dealer == null) { Debug.LogError("[DeckSync] Dealer (DeckView) is null on host."); return; }

            // A seed of 0 counts as no seed in playGame, so that value would just lead to another
            // send.
            var seed = Guid.NewGuid().GetHashCode();
            Debug.Log($"[DeckSync] Host shuffling with seed = {seed}");
            ReceiveDeckSeedClientRpc(seed);
        }

        /// <summary>
        /// data must be a ChallengeManager.ChallangeStatus with numeric ELO and level strings.
        /// int.Parse throws on any other text.
        /// </summary>
        public void onNetworkConnectionEstablished(Component sender, object data)
        {
            var challengeStatus = (ChallengeManager.ChallangeStatus)data;
            gm.Opponent.ELO = int.Parse(challengeStatus.sourceElo);
            gm.Opponent.PlayerLevel = int.Parse(challengeStatus.sourceLevel);
            gm.isNetworkGame = true;
            startGameLoop(); // Game needs to be triggered by both, server and Client (sync)
        }

        /// <summary>
        /// Shows a hint from the static AI at level 7 for the player's hand. With no card
        /// suggested, it tells the player to take or release the trick and shakes the table cards.
        /// </summary>
        public void OnButtonHintClicked()
        {
            A_CardModelBase response = ai.DoResponse(dealer.GetCardsFromSlots(dealer.GetPlayerSlots()),
                gm.Player,
                gm.Opponent,
                AIBase.getAIAction(gm.cardsInTrickCount),
                gm.CardsPlayedMemory,
                gm.cardsPlayedInRoundCount,
                dealer.GetTrickSlotsCards(),
                7);
            gm.LastAI_Explanation = ai.AIExplanation;
            // A null response means the AI chose the trick itself instead of a hand card.
            if (response == null)
            {
                updateMessageBox.Raise(this, gm.Player.IsTrickOwner ? "Take trick" : "Release trick");
                List<A_CardModelBase> trickCards = dealer.GetCardsFromSlots(dealer.GetTrickSlots());
                foreach (var el in trickCards)
                {
                    el.Shake();
                }
            }
            else
            {
                updateMessageBox.Raise(this, response?.Name);
                response.Shake();
            }

        }

        /// <summary>
        /// data is unboxed as an int gold bet. With null data the previous BetGold stays.
        /// </summary>
        public void OnButtonStartGameClicked(Component sender, object data)
        {
            if (data != null)
            {
                Debug.Log($"<color=yellow>Button StartGame Clicked with {((int)data)} gold bet");
                gm.Player.BetGold = (int)data;
            }   
            startGameLoop();
        }

        /// <summary>
        /// The clicked card is the sender and is located in the player's own hand. Network games
        /// send it through the server broadcast, and local games complete the pending wait
        /// directly.
        /// </summary>
        public void OnCardClicked(Component sender, object data)
        {
            try
            {
                var card = (A_CardModelBase)sender;
                int handCardIndex = dealer.GetHandcardIndex(true, card);

                if (gm.isNetworkGame)
                {
                    if (IsServer)
                    {
                        // host: we ARE the server, so resolve directly
                        HandlePlayRequestOnServer(LocalSeatIndex(), handCardIndex);
                    }
                    else
                    {
                        // client: ask the server
                        RequestPlayServerRpc(handCardIndex);
                    }
                }
                else
                {
                    // SetResult throws InvalidOperationException if this wait has already been
                    // completed, and the catch below handles it.
                    _waitForCardClick.SetResult(card);
                }
            }
            catch (InvalidOperationException e)
            {
                // When a GameEvent is invoked to fulfill the client task. This is not the event that was expected = InvalidOperationException
                // This is all because of the sequence of raising events by the client and game logic
                Debug.LogWarning($"Invalid GameEvent! We are not waiting for this type of event now");
                // Logs the unexpected click instead of stopping the game loop.
                Debug.LogWarning($"{sender}");
                Debug.LogWarning($"{e}");
            }
            
        }

        /// <summary>
        /// Switches debug mode and shows or hides the opponent's cards to match.
        /// </summary>
        public void OnToggleDebug()
        {
            gm.DEBUG_MODE = !gm.DEBUG_MODE;
            dealer.ShowCardsOponent(gm.DEBUG_MODE);
        }

        public void OnToggleFastPlay()
        {
            gm.FASTPLAY = !gm.FASTPLAY;
            dealer.ToggleFastPlay();
        }

        /// <summary>
        /// Switches the offline opponent between QAI and static AI, and the opponent's ELO to that
        /// AI's rating.
        /// </summary>
        public void OnToggleQAI()
        {
            gm.USE_QAI = !gm.USE_QAI;
            gm.Opponent.ELO = gm.USE_QAI ? qai.ELO : ai.ELO;
        }

        public void OnToggleSelfPlay()
        {
            gm.SELFPLAY = !gm.SELFPLAY;
            // Turning self-play on during the player's turn answers the pending wait right away
            // with a level-7 AI card. TrySetResult does nothing if the wait is already finished.
            if (_gameState == GameProgessionState.playing && gm.SELFPLAY && gm.Player.isMyTurn)
            {
                _waitForCardClick.TrySetResult(ai.DoResponse(dealer.GetCardsFromSlots(dealer.GetPlayerSlots()), gm.Player, gm.Opponent, AIBase.getAIAction(gm.cardsInTrickCount), gm.CardsPlayedMemory, gm.cardsPlayedInRoundCount, dealer.GetTrickSlotsCards(), 7));
            }
        }
    }
}
