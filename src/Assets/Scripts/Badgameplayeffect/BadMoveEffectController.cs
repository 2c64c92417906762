/*
 * Plays a short red flash on a vignette block by activating it, clearing its own color and fading
 * its shadow's red alpha from zero up to 0.35 and back down.
 */
using Nova;
using PrimeTween;
using UnityEngine;

public class BadMoveEffectController : MonoBehaviour
{
    [SerializeField] private UIBlock2D vignette;

    readonly Color flashColor = new Color(1f, 0f, 0f, 0.35f);

    Sequence flashTweenSequence;

    public void Flash()
    {
        Debug.Log("Flashing");
        vignette.gameObject.SetActive(true);
        // Stopping the running sequence first lets a quick second call restart the flash from zero
        // alpha.
        flashTweenSequence.Stop();

        vignette.Color = new Color(1, 0, 0, 0);
        // The fade-in lasts 0.06 s and the fade-out 0.18 s, so one flash takes 0.24 s.
        flashTweenSequence = Sequence.Create()
            .Chain(Tween.Custom(0, flashColor.a, 0.06f,
                onValueChange: alpha =>
                {
                    vignette.Shadow.Color = new Color(flashColor.r, flashColor.g, flashColor.b, alpha);
                }))
            .Chain(Tween.Custom(flashColor.a, 0, 0.18f,
                onValueChange: alpha =>
                {
                    vignette.Shadow.Color = new Color(flashColor.r, flashColor.g, flashColor.b, alpha);
                }));
    }
}
