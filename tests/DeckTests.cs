/*
 * Tests the deck and its card slots in a built scene. The first test shows that a seed reproduces
 * the shuffle, and that StartGame and Deal move cards from the shuffled pile into alternating hand
 * slots, whose indices map both ways. The second test moves a card between slots and shows that
 * clicks reach the CardClicked event only while the card's current slot is clickable.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

public class DeckTests : EngineTest
{
    [Fact]
    public void DeckViewSpawnsShufflesAndDealsTheThirtyTwoCards()
    {
        var scene = Scene.Build();
        Host.Frame();
        var spawn = scene.Root.GetComponentsInChildren<CardSlot>().First(s => s.name == "InitialSpawnSlot");
        // One frame after the scene is built, all 32 cards sit in the spawn slot.
        Assert.Equal(32, spawn.GetCardCountInSlot());

        var deck = scene.Dealer.GetComponent<Deck>();
        deck.Shuffle(42);
        var first = deck.GetCards();
        // A different shuffle in between shows that reseeding with 42 reproduces the same order,
        // not merely the last one.
        deck.Shuffle(false);
        deck.Shuffle(42);
        Assert.Equal(first, deck.GetCards());
        // Sorted, the order is exactly the ids 0 to 31, so the shuffle is a permutation. Compared
        // unsorted, it must differ from the identity.
        Assert.Equal(Enumerable.Range(0, 32), first.OrderBy(i => i));
        Assert.NotEqual(Enumerable.Range(0, 32), first);

        var start = scene.Dealer.StartGame(42);
        Run(() => start.IsCompleted);
        Assert.Equal(32, scene.Dealer.GetCardCountInShuffledSlot());
        var dealt = scene.Dealer.Deal(true);
        Run(() => dealt.IsCompleted);
        // Four cards each go to player and opponent, so 32 − 8 = 24 stay in the shuffled pile.
        Assert.Equal(4, dealt.Result);
        Assert.Equal(24, scene.Dealer.GetCardCountInShuffledSlot());
        var player = scene.Dealer.GetCardsFromSlots(scene.Dealer.GetPlayerSlots());
        var opponent = scene.Dealer.GetCardsFromSlots(scene.Dealer.GetOponentSlots());
        // the shuffled pile is dealt from its top, player first
        Assert.Equal(new[] { first[31], first[29], first[27], first[25] }, player.Select(c => c.Id));
        Assert.Equal(new[] { first[30], first[28], first[26], first[24] }, opponent.Select(c => c.Id));
        // The hand index and the card-from-index lookup are inverses for the player's third card.
        Assert.Equal(2, scene.Dealer.GetHandcardIndex(true, player[2]));
        Assert.Same(player[2], scene.Dealer.GetHandcardFromIndex(true, 2));
    }

    [Fact]
    public void ACardMovesBetweenSlots_AndIsClickedOnlyWhileItsSlotIsClickable()
    {
        var scene = Scene.Build();
        var clicked = new List<Component>();
        scene.Listen("CardClicked", (sender, data) => clicked.Add(sender));
        var from = scene.PlayerSlots[0];
        var to = scene.TrickSlots[0];
        var card = Card(A_CardModelBase.CardValue.Ace);
        var other = Card(A_CardModelBase.CardValue.ten);
        Scene.Set(card, ("cardClickedEvent", scene.Event("CardClicked")));
        from.AddCard(card);
        to.AddCard(other);
        // Adding a card to another slot removes it from the old one. The card added last becomes
        // the top card and names the slot as its parent.
        to.AddCard(card);
        Assert.Equal(0, from.GetCardCountInSlot());
        Assert.Same(card, to.TopCard());
        Assert.Same(to, card.ParentCardSlot);

        card.SendMessage("OnMouseDown");
        // The trick slot is not clickable yet, so the click is dropped.
        Assert.Empty(clicked);
        to.CardsAreClickable = true;
        card.SendMessage("OnMouseDown");
        Assert.Equal(new Component[] { card }, clicked);
        // A card not in the player's hand slots gives index −1.
        Assert.Equal(-1, scene.Dealer.GetHandcardIndex(true, card));
    }
}
