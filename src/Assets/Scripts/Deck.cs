using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>The card ids in deck order: seven to ace in four suits.</summary>
public class Deck : MonoBehaviour
{
    public enum DeckSizes
    {
        SMALLDECK = 32
    }

    private DeckSizes _deckSize = DeckSizes.SMALLDECK;
    private List<int> _cards = Enumerable.Range(0, (int)DeckSizes.SMALLDECK).ToList();

    public DeckSizes DeckSize
    {
        get => _deckSize;
        set
        {
            _deckSize = value;
            _cards = Enumerable.Range(0, (int)value).ToList();
        }
    }

    public List<int> GetCards()
    {
        return new List<int>(_cards);
    }

    /// <summary>Reorders the cards at random, from a new deck's order when asked.</summary>
    public void Shuffle(bool fromNewDeck)
    {
        if (fromNewDeck)
            _cards.Sort();
        Shuffle(_cards, Random.Range);
    }

    /// <summary>Shuffles a new deck with the seed: the same order on both peers.</summary>
    public void Shuffle(int seed)
    {
        _cards.Sort();
        var rng = new System.Random(seed);
        Shuffle(_cards, rng.Next);
    }

    private static void Shuffle(List<int> cards, System.Func<int, int, int> range)
    {
        for (int i = cards.Count - 1; i > 0; i--)
        {
            int j = range(0, i + 1);
            (cards[i], cards[j]) = (cards[j], cards[i]);
        }
    }
}
