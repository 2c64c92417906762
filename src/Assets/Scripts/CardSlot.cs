using System.Collections.Generic;
using UnityEngine;

/// <summary>A place on the table that holds a stack of cards; the last card added is on top.</summary>
public class CardSlot : MonoBehaviour
{
    private readonly List<A_CardModelBase> _cards = new List<A_CardModelBase>();

    public bool CardsAreClickable { get; set; }

    /// <summary>Puts the card on top of this slot, taking it from the slot that held it.</summary>
    public void AddCard(A_CardModelBase card)
    {
        if (card.ParentCardSlot != null)
            card.ParentCardSlot._cards.Remove(card);
        _cards.Add(card);
        card.ParentCardSlot = this;
    }

    public A_CardModelBase TopCard()
    {
        return _cards.Count > 0 ? _cards[_cards.Count - 1] : null;
    }

    public int GetCardCountInSlot()
    {
        return _cards.Count;
    }
}
