/*
 * Drives the 3D view of the deck by spawning one card object per id from the sibling Deck and
 * moving those objects between named CardSlots with PrimeTween animations. StartGame gathers the
 * cards, plays a shuffle animation, rewrites the ids and fills the shuffled slot. Deal takes cards
 * from that slot into the hand slots, PlayCard puts a hand card on the next trick slot, and
 * MoveGameFieldCardsToOwnerWonSlot clears the trick. All moves share _parentSequence, and each one
 * completes and stops the previous move before starting its own. Every duration is divided by
 * _animationAccelerator.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using PrimeTween;
using UnityEngine;
using UnityEngine.Serialization;

[RequireComponent(typeof(Deck))]
public class DeckView : MonoBehaviour
{
    /// <summary>
    /// Fetched in Start. If the lookup yields null, Start logs a warning and returns without
    /// spawning cards.
    /// </summary>
    private Deck _deck;
    /// <summary>
    /// Set to this object's world position in Start.
    /// </summary>
    public Vector3 startPos;
    public Vector3 endPos;

    public GameObject cardPrefab;
    /// <summary>
    /// Card objects in spawn order. InternalShuffle writes the Deck's i-th id onto the i-th entry,
    /// and the move methods pick cards by the same index, so firstCardInDeck and count are
    /// positions in this list.
    /// </summary>
    private List<GameObject> _uiCards;

    [FormerlySerializedAs("InitialSpawnSlot")] [SerializeField] CardSlot initialSpawnSlot;
    [FormerlySerializedAs("BaseSlot")] [SerializeField] CardSlot baseSlot;
    [FormerlySerializedAs("DeckUpSlot")] [SerializeField] CardSlot deckUpSlot;
    [FormerlySerializedAs("DeckDevidedR")] [SerializeField] CardSlot deckDevidedR;
    [FormerlySerializedAs("DeckDevidedL")] [SerializeField] CardSlot deckDevidedL;
    [FormerlySerializedAs("ShuffledSlot")] [SerializeField] CardSlot shuffledSlot;
    [FormerlySerializedAs("PlayersWonCardsSlot")] [SerializeField] CardSlot playersWonCardsSlot;
    [FormerlySerializedAs("OponentWonCardsSlot")] [SerializeField] CardSlot oponentWonCardsSlot;

    /// <summary>
    /// PlayCard fills these slots from index 0 and HidePlayedTrickCards reads indexes 0 to 7, so at
    /// least eight slots are needed. ShowCardsOponent likewise reads four opponent slots.
    /// </summary>
    [SerializeField] List<CardSlot> trickSlots = new(capacity: 8);
    [SerializeField] List<CardSlot> playerSlots = new(capacity: 4);
    [SerializeField] List<CardSlot> openentSlots = new(capacity: 4);

    /// <summary>
    /// Card thickness, taken from the depth of the first spawned card's BoxCollider. Each move
    /// multiplies it by the target slot's card count to stack the cards.
    /// </summary>
    private float _cardHeight;
    /// <summary>
    /// Index of the trick slot that the next PlayCard fills. StartGame and Deal reset it to 0.
    /// </summary>
    private int _currentTrickSlot;
    /// <summary>
    /// Divides every animation duration. ToggleFastPlay sets it to 10000 or back to 1.
    /// </summary>
    float _animationAccelerator = 1f;


    List<Sequence> _wrappingSequence;
    bool _isFastPlay;

    /// <summary>
    /// The move animation that is currently running. Completing it before a new move starts makes
    /// the earlier cards jump to their targets instead of stopping midway.
    /// </summary>
    Sequence _parentSequence;

    public List<CardSlot> GetPlayerSlots()
    {
        return playerSlots;
    }

    public List<CardSlot> GetOponentSlots()
    {
        return openentSlots;
    }

    public List<CardSlot> GetTrickSlots()
    {
        return trickSlots;
    }


    public List<A_CardModelBase> GetTrickSlotsCards()
    {
        return GetCardsFromSlots(trickSlots);
    }


    /// <summary>
    /// Returns -1 for a card in a slot tagged GameSlot. Otherwise it returns the index of the hand
    /// slot whose top card is this card. If no slot matches, the loop runs out and the result is
    /// slots.Count, for example 4 with four hand slots.
    /// </summary>
    public int GetHandcardIndex(bool playerSlot, A_CardModelBase card)
    {
        if (card.ParentCardSlot.tag == "GameSlot") return -1;

        var slots = playerSlot ? playerSlots : openentSlots;

        int i = 0;
        for (; i < slots.Count; i++)
        {
            if (card == slots[i].TopCard())
                break;
        }

        Debug.Log($"HandcardIndex for {card.Name} is {i}");
        return i;
    }

    /// <summary>
    /// Inverse of GetHandcardIndex. A negative index stands for the top card of trick slot 0; any
    /// other index reads that hand slot's top card, so it must be below the slot count.
    /// </summary>
    public A_CardModelBase GetHandcardFromIndex(bool playerSlot, int i)
    {
        if (i < 0) return trickSlots[0].TopCard();


        Debug.Log($"HandcardIndex to search for is {i}");

        var slots = playerSlot ? playerSlots : openentSlots;
        var returnCard = slots[i].TopCard();
        Debug.Log($"Returncard is " + returnCard.Name);
        return returnCard;
    }

    /// <summary>
    /// Takes the top card of each non-empty slot in slot order. Empty slots are skipped, so the
    /// result can be shorter than the slot list and its positions do not map back to slots.
    /// </summary>
    public List<A_CardModelBase> GetCardsFromSlots(List<CardSlot> slots)
    {
        List<A_CardModelBase> _returnCards = new List<A_CardModelBase>();

        foreach (var slot in slots)
        {
            if (slot.GetCardCountInSlot() > 0)
            {
                A_CardModelBase card = slot.TopCard();
                _returnCards.Add(card);
            }
        }

        return _returnCards;
    }

    public void SetTrickClickable(bool clickable)
    {
        foreach (var slot in trickSlots)
        {
            slot.CardsAreClickable = clickable;
        }
    }

    public void SetPlayerHandcardsClickable(bool clickable)
    {
        foreach (var slot in playerSlots)
        {
            slot.CardsAreClickable = clickable;
        }
    }

    public int GetCardCountInShuffledSlot()
    {
        return shuffledSlot.GetCardCountInSlot();
    }

    /// <summary>
    /// True gives the player's won-card count, false the opponent's.
    /// </summary>
    public int GetCardCountInPlayerWonSlot(bool getPlayerSlot)
    {
        if (!getPlayerSlot)
            return oponentWonCardsSlot.GetCardCountInSlot();

        return playersWonCardsSlot.GetCardCountInSlot();
    }

    /// <summary>
    /// Only a change of size spawns a new set of card objects into the initial spawn slot. Setting
    /// the current size again does nothing.
    /// </summary>
    public void SetDeckSize(Deck.DeckSizes decksize)
    {
        if (decksize != _deck.DeckSize)
        {
            _deck.DeckSize = decksize;
            CreateUICards(initialSpawnSlot);
        }
    }

    // Start is called before the first frame update
    void Start()
    {
        // The list is created before the null check, so _uiCards exists even when no cards are
        // spawned.
        _deck = GetComponent<Deck>();
        _uiCards = new List<GameObject>();


        if (_deck == null)
        {
            UnityEngine.Debug.LogWarning("Deck is null");
            return;
        }

        startPos = transform.position;

        CreateUICards(initialSpawnSlot);
    }

    /// <summary>
    /// Waits one second and one frame, then resets the trick counter. Tweens are completed before
    /// they are stopped, so cards still moving from the last round snap to their end positions
    /// instead of freezing. A seed of 0 leads to an unseeded shuffle.
    /// </summary>
    public async Task StartGame(int seed = 0)
    {
        await Task.Delay(1000);

        await Task.Yield();
        _currentTrickSlot = 0;

        // Recover cards, if thye are not back after last round
        Tween.CompleteAll();
        Tween.StopAll();

        await MoveCardsAtTheSameTime(targetSlot: initialSpawnSlot, firstCardInDeck: 0, count: (int)_deck.DeckSize,
            animationDuration: 0.5f);


        // Uishuffle
        await UIShuffle();
        InternalShuffle(seed);

        await MoveCardsAtTheSameTime(targetSlot: shuffledSlot, firstCardInDeck: 0, count: (int)_deck.DeckSize,
            animationDuration: 0.5f);
    }

    /// <summary>
    /// Jumps the shared sequence to its end, then every tween on each card transform, so the next
    /// animation starts from settled positions.
    /// </summary>
    void CompleteAllCardAnimations()
    {
        if (_parentSequence.isAlive)
        {
            _parentSequence.Complete();
            _parentSequence.Stop();
        }

        foreach (var Card in _uiCards)
        {
            PrimeTween.Tween.CompleteAll(Card.transform);
        }
    }

    /// <summary>
    /// Punches the card, then moves the top card of the card's slot onto the next trick slot and
    /// advances the counter. The counter only goes back to 0 in StartGame and Deal.
    /// </summary>
    public async Task PlayCard(A_CardModelBase card)
    {
        CompleteAllCardAnimations();

        await PunchCard(card, 0.2f);

        await MoveCardFromSlotToAnother(card.ParentCardSlot, trickSlots[_currentTrickSlot], 0.2f);
        _currentTrickSlot++;
    }

    /// <returns>Count of dealed cards per player</returns>
    public async Task<int> Deal(bool dealerIsPlayer, int seed = 0)
    {
        // Runs up to four passes, and a pass starts only while the shuffled slot still holds
        // cards. In each pass the dealer's side gets a card first, and the count rises only when
        // both sides received one. Example: both hands hold two of four cards, so passes 1 and 2
        // fill the gaps, passes 3 and 4 find no empty slot, and Deal returns 2.
        int dealedCardsPerPlayer = 0;
        _currentTrickSlot = 0;

        for (int j = 0; j < 4; j++)
        {
            if (GetCardCountInShuffledSlot() <= 0) break;

            if (dealerIsPlayer == false)
            {
                if (await dealCard(targetSlots: openentSlots))
                    if (await dealCard(targetSlots: playerSlots))
                        dealedCardsPerPlayer++;
            }
            else
            {
                if (await dealCard(targetSlots: playerSlots))
                    if (await dealCard(targetSlots: openentSlots))
                        dealedCardsPerPlayer++;
            }
        }

        return dealedCardsPerPlayer;
    }

    /// <summary>
    /// Animates a cut-and-merge without changing ids. The cards go one by one onto the base slot,
    /// then the upper half is lifted and set right and the lower half lifted and set left, and
    /// finally all return to base. With 33 cards integer division gives halves 16–31 and 0–15, so
    /// card 32 only takes part in the first and last moves.
    /// </summary>
    async Task UIShuffle()
    {
        await MoveCardsOneAfterAnother(targetSlot: baseSlot, firstCardInDeck: 0, count: (int)_deck.DeckSize,
            animationDuration: 0.1f);

        await MoveCardsAtTheSameTime(targetSlot: deckUpSlot, firstCardInDeck: ((int)_deck.DeckSize / 2),
            count: ((int)_deck.DeckSize / 2), 0.5f);
        await MoveCardsAtTheSameTime(targetSlot: deckDevidedR, firstCardInDeck: ((int)_deck.DeckSize / 2),
            count: ((int)_deck.DeckSize / 2), 0.5f);
        await MoveCardsAtTheSameTime(targetSlot: deckUpSlot, firstCardInDeck: 0, count: ((int)_deck.DeckSize / 2),
            0.5f);
        await MoveCardsAtTheSameTime(targetSlot: deckDevidedL, firstCardInDeck: 0, count: ((int)_deck.DeckSize / 2),
            0.5f);
        await MoveCardsAtTheSameTime(targetSlot: baseSlot, firstCardInDeck: 0, count: ((int)_deck.DeckSize),
            0.5f);
    }

    /// <summary>
    /// A seed of 0 calls the unseeded Deck shuffle; any other value goes to the seeded overload.
    /// The card objects stay where they are and only their ids are rewritten in list order, so
    /// _uiCards needs at least as many entries as the Deck has cards.
    /// </summary>
    public void InternalShuffle(int seed = 0)
    {
        if (seed == 0)
            _deck.Shuffle(false);
        else
            _deck.Shuffle(seed);

        List<int> cards = _deck.GetCards();

        for (int i = 0; i < cards.Count; i++)
        {
            _uiCards[i].GetComponent<A_CardModelBase>().Id = cards[i];
        }
    }

    /// <summary>
    /// Spawns each card as a child of this object and moves it by the spawn slot's local position
    /// and rotation in world space. Card i is then offset by -i card heights along world z, so card
    /// 2 sits two thicknesses from card 0. Trump and point markers start off.
    /// </summary>
    private void CreateUICards(CardSlot spawnSlot)
    {
        var t = spawnSlot.transform;

        var posInParent = new Vector3(t.localPosition.x, t.localPosition.y, t.localPosition.z);
        var rotInParent = new Vector3(t.localRotation.eulerAngles.x, t.localRotation.eulerAngles.y,
            t.localRotation.eulerAngles.z);

        List<int> cards = _deck.GetCards();

        for (int i = 0; i < cards.Count; i++)
        {
            var c = Instantiate(cardPrefab, this.transform);

            if (i == 0)
            {
                _cardHeight = c.GetComponent<BoxCollider>().size.z;
            }

            var modelBase = c.GetComponent<A_CardModelBase>();
            modelBase.Id = cards[i];
            modelBase.setCardIsTrump(false);
            modelBase.setCardIsPoint(false);

            c.transform.Translate(posInParent, relativeTo: Space.World);
            c.transform.Rotate(rotInParent, relativeTo: Space.World);

            c.transform.Translate(new Vector3(0, 0, -i * _cardHeight), relativeTo: Space.World);


            _uiCards.Add(c);
            spawnSlot.AddCard(modelBase);
        }
    }

    /// <summary>
    /// Marks as trump every card whose value equals the given one, plus every seven. Marks as point
    /// every ace and ten, whatever the trump value.
    /// </summary>
    public void SetTrumpAndPointIndicatorForDeck(A_CardModelBase.CardValue cardValue)
    {
        foreach (var uiCard in _uiCards)
        {
            var modelBase = uiCard.GetComponent<A_CardModelBase>();
            modelBase.setCardIsTrump(cardValue == modelBase.Value ||
                                     modelBase.Value == A_CardModelBase.CardValue.seven);
            modelBase.setCardIsPoint(modelBase.Value == A_CardModelBase.CardValue.Ace ||
                                     modelBase.Value == A_CardModelBase.CardValue.ten);
        }
    }

    /// <summary>
    /// Sets the laid count only on cards of the given value. The other cards keep theirs until
    /// ResetLayedIndicatorForDeck sets all of them to 0.
    /// </summary>
    public void SetLayedIndicatorForDeck(A_CardModelBase.CardValue cardValue, int valueLayed)
    {

        foreach (var uiCard in _uiCards)
        {
            var modelBase = uiCard.GetComponent<A_CardModelBase>();
            if (modelBase.Value == cardValue)
                modelBase.setCardLayedCardsIndicator(valueLayed);
        }
    }

    public void ResetLayedIndicatorForDeck()
    {
        foreach (var uiCard in _uiCards)
        {
            var modelBase = uiCard.GetComponent<A_CardModelBase>();
            modelBase.setCardLayedCardsIndicator(0);
        }
    }

    /// <summary>
    /// With 10000 a 0.5 s move lasts 0.00005 s, so fast play finishes animations almost at once
    /// while keeping the same awaits.
    /// </summary>
    public void ToggleFastPlay()
    {
        _isFastPlay = !_isFastPlay;
        _animationAccelerator = _isFastPlay ? 10000 : 1;
    }

    /// <summary>
    /// Moves the trick cards in slot order and stops at the first empty slot, which matches
    /// PlayCard filling slots from index 0 upward.
    /// </summary>
    public async Task MoveGameFieldCardsToOwnerWonSlot(bool playerWon)
    {
        CompleteAllCardAnimations();

        var targetSlot = playerWon ? playersWonCardsSlot : oponentWonCardsSlot;

        for (int i = 0; i < trickSlots.Count; i++)
        {
            if (trickSlots[i].GetCardCountInSlot() == 0) break;
    

            await MoveCardFromSlotToAnother(trickSlots[i], targetSlot: targetSlot, animationDuration: 0.2f);
        }
    }

    /// <summary>
    /// Settles the shared sequence and this card's tweens first, so the punch moves around the
    /// card's resting position along local z with strength 1.
    /// </summary>
    private async Task PunchCard(A_CardModelBase card, float animationDuration = 0.2f) //Currently in an Async Function and we work with tasks so this must be async
    {
        float _acceleratedAnimationDuration = animationDuration / _animationAccelerator;

        if (_parentSequence.isAlive)
        {
            _parentSequence.Complete();
            _parentSequence.Stop();
        }

        PrimeTween.Tween.CompleteAll(card.transform);

        await PrimeTween.Tween.PunchLocalPosition(card.transform, strength: new Vector3(0, 0, 1),
            duration: _acceleratedAnimationDuration);
    }

    /// <summary>
    /// Chains one position-and-rotation group per card, so each card starts when the previous one
    /// lands; 32 cards at 0.1 s take about 3.2 s at normal speed. Each card is added to the slot
    /// before the count is read, so the first card lands one card height above the slot and each
    /// later card one height higher.
    /// </summary>
    private async Task MoveCardsOneAfterAnother(CardSlot targetSlot, int firstCardInDeck, int count,
        float animationDuration = 0.1f)
    {
        Transform t = targetSlot.transform;

        float _acceleratedAnimationDuration = animationDuration / _animationAccelerator;

        if (_parentSequence.isAlive)
        {
            _parentSequence.Complete();
            _parentSequence.Stop();
        }

        _parentSequence = Sequence.Create();

        for (int i = firstCardInDeck; i < firstCardInDeck + count; i++)
        {
            targetSlot.AddCard(_uiCards[i].GetComponent<A_CardModelBase>());
            int cardsInSlot = targetSlot.GetCardCountInSlot();

            Sequence animSequence = Sequence.Create()
                .Group(Tween.LocalPosition(_uiCards[i].transform,
                    t.localPosition + new Vector3(0, cardsInSlot * _cardHeight, 0), _acceleratedAnimationDuration,
                    Ease.InOutSine))
                .Group(Tween.LocalRotation(_uiCards[i].transform, t.localRotation, _acceleratedAnimationDuration,
                    Ease.InOutSine));
            _parentSequence.Chain(animSequence);
        }

        await _parentSequence;
    }

    /// <summary>
    /// Moves only the source slot's top card. It is added to the target before counting, so it
    /// lands one card height above the cards already there.
    /// </summary>
    private async Task MoveCardFromSlotToAnother(CardSlot parentSlot, CardSlot targetSlot,
        float animationDuration = 0.2f)
    {
        Transform t = targetSlot.transform;

        float _acceleratedAnimationDuration = animationDuration / _animationAccelerator;


        var card = parentSlot.TopCard();

        targetSlot.AddCard(card);
        int cardsInSlot = targetSlot.GetCardCountInSlot();

        if (_parentSequence.isAlive)
        {
            _parentSequence.Complete();
            _parentSequence.Stop();
        }

        _parentSequence = Sequence.Create()
            .Group(Tween.LocalPosition(card.transform, t.localPosition + new Vector3(0, cardsInSlot * _cardHeight, 0),
                _acceleratedAnimationDuration, Ease.InOutSine))
            .Group(Tween.LocalRotation(card.transform, t.localRotation, _acceleratedAnimationDuration, Ease.InOutSine));

        await _parentSequence;
    }

    /// <summary>
    /// Uses the same targets as MoveCardsOneAfterAnother, but the groups run in parallel, so the
    /// whole move lasts one duration. Rotation here aims at the slot's world rotation, while the
    /// other move methods use local rotation.
    /// </summary>
    private async Task MoveCardsAtTheSameTime(CardSlot targetSlot, int firstCardInDeck, int count = 1,
        float animationDuration = 0.5f)
    {
        float _acceleratedAnimationDuration = animationDuration / _animationAccelerator;

        Transform t = targetSlot.transform;

        if (_parentSequence.isAlive)
        {
            _parentSequence.Complete();
            _parentSequence.Stop();
        }

        _parentSequence = Sequence.Create();

        for (int i = firstCardInDeck; i < firstCardInDeck + count; i++)
        {
            targetSlot.AddCard(_uiCards[i].GetComponent<A_CardModelBase>());
            int cardsInSlot = targetSlot.GetCardCountInSlot();

            Sequence animSequence = Sequence.Create()
                .Group(Tween.LocalPosition(_uiCards[i].transform,
                    t.localPosition + new Vector3(0, cardsInSlot * _cardHeight, 0), _acceleratedAnimationDuration,
                    Ease.InOutSine))
                .Group(Tween.Rotation(_uiCards[i].transform, t.rotation, _acceleratedAnimationDuration,
                    Ease.InOutSine));

            _parentSequence.Group(animSequence);
        }

        await _parentSequence;
    }

    /// <summary>
    /// True counts the player's hand slots that hold a card, false the opponent's.
    /// </summary>
    public int GetFilledPlayerSlots(bool isDealer)
    {
        List<CardSlot> slots;

        if (isDealer)
        {
            slots = playerSlots;
        }
        else
        {
            slots = openentSlots;
        }

        int filledSlots = 0;
        for (int i = 0; i < slots.Count; i++)
        {
            if (slots[i].GetCardCountInSlot() > 0)
            {
                filledSlots++;
            }
        }

        return filledSlots;
    }

    /// <summary>
    /// Turns the front of each opponent hand card up or down, reading the first four opponent
    /// slots.
    /// </summary>
    public void ShowCardsOponent(bool show)
    {
        for (int i = 0; i < 4; i++)
        {
            if (openentSlots[i].GetCardCountInSlot() > 0)
                openentSlots[i].TopCard().showCardFront(show);
        }
    }

    /// <summary>
    /// Turns every card still in the first eight trick slots face down.
    /// </summary>
    public void HidePlayedTrickCards()
    {
        for (int i = 0; i < 8; i++)
        {
            if (trickSlots[i].GetCardCountInSlot() > 0)
                trickSlots[i].TopCard().showCardFront(false);
        }
    }

    /// <summary>
    /// Moves the shuffled slot's top card into the first empty slot of the list and returns true.
    /// It returns false without moving anything when every slot already holds a card.
    /// </summary>
    async Task<bool> dealCard(List<CardSlot> targetSlots)
    {
        for (int i = 0; i < targetSlots.Count; i++)
        {
            if (targetSlots[i].GetCardCountInSlot() == 0)
            {
                await MoveCardFromSlotToAnother(parentSlot: shuffledSlot, targetSlot: targetSlots[i],
                    animationDuration: 0.2f);

                return true;
            }
        }

        return false;
    }
}
