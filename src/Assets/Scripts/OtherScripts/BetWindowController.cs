/*
 * Runs a gold bet dialog. SetUp sizes the slider from the player's gold, the handlers keep
 * _goldBet, the slider and the text in step, and DoBet raises betSetStartGame with the chosen
 * amount.
 */
using UnityEngine;
using NovaSamples.UIControls;
using TMPro;
using UnityEngine.Serialization;

public class BetWindowController : MonoBehaviour
{
    [FormerlySerializedAs("BetGoldAmount")] public TextMeshPro betGoldAmount;
    [FormerlySerializedAs("GoldSLider")] [SerializeField] private Slider goldSLider;
    [FormerlySerializedAs("BetSetStartGame")] [SerializeField] private GameEvent betSetStartGame;

    private int _goldBet;
    private int _minBet = 7;
    private float _maxBetPerc = .9f;
    private float _betDefaultPerc = .5f;

    public void SetUp()
    {
        // The maximum is 90% of owned gold. The minimum is 7 unless the maximum is 7 or less, and
        // then it is 0. Example: 100 gold gives max 90, min 7 and default 45; 5 gold gives max
        // 4.5, min 0 and default 2 after truncation.
        goldSLider.Max = (ClientIdentityManager.Identity.GoldOwned * _maxBetPerc);
        goldSLider.Min = goldSLider.Max <= _minBet ? 0 : _minBet;

        _goldBet = (int)(goldSLider.Max * _betDefaultPerc);
        goldSLider.Value = _goldBet;

        betGoldAmount.text = goldSLider.Value.ToString();
    }

    public void SetMaxAmount()
    {
        // The cast truncates, so a maximum of 4.5 gives a bet of 4.
        _goldBet = (int)goldSLider.Max;
        goldSLider.Value = _goldBet;
        betGoldAmount.text = _goldBet.ToString();
    }

    public void SetMinAmount()
    {
        _goldBet = (int)goldSLider.Min;
        goldSLider.Value = _goldBet;
        betGoldAmount.text = _goldBet.ToString();
    }

    public void SetAmountFromSlider()
    {
        // Reads the slider value back and truncates it to whole gold.
        _goldBet = (int)goldSLider.Value;
        betGoldAmount.text = _goldBet.ToString();
    }

    public void DoBet()
    {
        Debug.Log("<color=yellow>GoldBet= " + _goldBet.ToString());
        betSetStartGame.Raise(this, _goldBet);
    }
}
