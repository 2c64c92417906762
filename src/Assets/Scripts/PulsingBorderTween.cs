/*
 * Pulses a Nova UIBlock2D border's colour and width in a loop while the component is enabled.
 * Awake records the border's starting colour, width and transform scale, OnEnable starts the pulse
 * and OnDisable stops it. StopPulse stops every tween and writes those recorded values back.
 * StartPulse calls it first, so a restart never stacks tweens and always begins from the base
 * look.
 */
using Nova;
using PrimeTween;
using UnityEngine;
using Nova.Animations;
using static PrimeTween.Tween;

public sealed class PulsingBorderTween : MonoBehaviour
{
    [SerializeField] private UIBlock2D border;

    [Header("Pulse")]
    [SerializeField] private float pulseScale = 1.08f;
    [SerializeField] private float duration = 0.6f;
    [SerializeField] private float minAlpha = 0.35f;
    [SerializeField] private float maxAlpha = 0.85f;

    private Color borderBaseColor;
    private Vector3 baseScale;
    private Length baseBorderWidth;
    private Tween scaleTween;
    private Tween alphaTween;
    private Tween borderWidthTween;

    void Awake()
    {
        borderBaseColor = border.Border.Color;
        baseScale = border.transform.localScale;
        baseBorderWidth = border.Border.Width;
    }

    void OnEnable()
    {
        StartPulse();
    }

    void OnDisable()
    {
        StopPulse();
    }

    public void StartPulse()
    {
        StopPulse();

        alphaTween = Tween.Custom(
            borderBaseColor, 
            Color.yellow,
            duration,
            newVal => border.Border.Color = newVal,
            Ease.Default,
            -1, //repeat until toggled
            CycleMode.Yoyo
        );
        
        // Width swings between its base raw value and three times that value, so a raw width of 2
        // yoyos between 2 and 6, with each leg taking duration seconds.
        borderWidthTween = Tween.Custom(
            baseBorderWidth.Raw, 
            baseBorderWidth.Raw * 3,
            duration,
            newVal => border.Border.Width.Raw = newVal,
            Ease.Default,
            -1, //repeat until toggled
            CycleMode.Yoyo
        );
    }

    public void StopPulse()
    {
        scaleTween.Stop();
        alphaTween.Stop();
        borderWidthTween.Stop();

        // The values are restored only after the tweens are stopped, so no later tween update can
        // overwrite them.
        border.Border.Width = baseBorderWidth;
        border.Border.Color = borderBaseColor;
        border.transform.localScale = baseScale;
    }
}
