/*
 * Keeps a card's display state beside its id. The trump, point, laid-count and front flags are
 * only stored by their setters, for other code to read. Shake tweens the card's local position for
 * half a second.
 */
using PrimeTween;
using UnityEngine;

/// <summary>
/// The card component. Its id decides its value and name; a click raises the card-clicked GameEvent,
/// with the card as sender, while the slot that holds it is clickable.
/// </summary>
public class A_CardModelBase : MonoBehaviour
{
    public enum CardValue { seven, eight, nine, ten, Jack, Queen, King, Ace, undefined }

    public enum CardSuit { Hearts, Bells, Leaves, Acorns }

    private static readonly string[] ShortValues = { "7", "8", "9", "10", "J", "Q", "K", "A" };

    [SerializeField] private GameEvent cardClickedEvent;

    public int Id { get; set; }
    /// <summary>
    /// Example: Id 13 gives 13 % 8 = 5 (Queen) and 13 / 8 % 4 = 1 (Bells), so the card is "Queen of
    /// Bells". Id % 8 never reaches undefined.
    /// </summary>
    public CardValue Value => (CardValue)(Id % 8);
    public CardSuit Suit => (CardSuit)(Id / 8 % 4);
    public string Name => Value + " of " + Suit;
    public CardSlot ParentCardSlot { get; set; }

    public bool IsTrump { get; private set; }
    public bool IsPoint { get; private set; }
    public int LayedCardsCount { get; private set; }
    public bool IsFrontShown { get; private set; } = true;

    public void setCardIsTrump(bool isTrump) => IsTrump = isTrump;
    public void setCardIsPoint(bool isPoint) => IsPoint = isPoint;
    public void setCardLayedCardsIndicator(int layedCount) => LayedCardsCount = layedCount;
    public void showCardFront(bool show) => IsFrontShown = show;

    /// <summary>
    /// The value's short form plus the suit's first letter, so Queen of Bells gives "QB".
    /// </summary>
    public string GetShortName() => ShortValues[(int)Value] + Suit.ToString()[0];

    public void Shake()
    {
        Debug.Log("Shaking " + Name);
        Tween.ShakeLocalPosition(transform, strength: new Vector3(0.2f, 0.2f, 0), duration: 0.5f);
    }

    private void OnMouseDown()
    {
        // A card outside any slot, or in a slot that is not clickable, ignores the click.
        if (ParentCardSlot != null && ParentCardSlot.CardsAreClickable)
            cardClickedEvent.Raise(this);
    }

    public override string ToString() => Name;
}
