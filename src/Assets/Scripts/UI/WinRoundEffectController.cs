/*
 * Plays a one-shot win effect. PunchAsync shows the glow block, starts an endless spin around Z,
 * scales the object up and back down, then hides the block. It finishes when the sequence ends.
 * Awake records the resting scale and block color, and each run ends on these values.
 */
using System.Threading.Tasks;
using Nova;
using PrimeTween;
using UnityEngine;

namespace NovaUI
{
    public class WinRoundEffectController : MonoBehaviour
    {
        [Header("Rotation")]
        [SerializeField] private float rotationDuration = 1f;

        [Header("Punch")]
        [SerializeField] private float punchScale = 0.35f;
        [SerializeField] private float punchDuration = 1f;
        [Header("Glow")]
        [SerializeField] private UIBlock2D uiBlock;
        [SerializeField] private float glowAlphaBoost = 0.4f;

        private Tween rotationTween;
        private Sequence punchSequence;
        private Color baseColor;
        private Vector3 baseScale;

        private void Awake()
        {
            baseScale = transform.localScale;
            if (uiBlock == null)
            {
                uiBlock = GetComponent<UIBlock2D>();
            }

            if (uiBlock != null)
            {
                baseColor = uiBlock.Color;
            }
        }

        private void StartRotation()
        {
            Vector3 from = transform.localEulerAngles;
            Vector3 to = from + new Vector3(0f, 0f, 360f);
            // With -1 cycles and Incremental mode, each cycle adds another 360 degrees, so the
            // spin never snaps back. It runs until the sequence's last callback stops it.
            rotationTween = Tween.LocalEulerAngles(transform, from, to, rotationDuration, Ease.Linear, -1, CycleMode.Incremental);
        }

        public async Task PunchAsync()
        {
            // Stopping any earlier run first lets a repeated call restart cleanly instead of
            // stacking tweens.
            punchSequence.Stop();
            rotationTween.Stop();
            uiBlock.gameObject.SetActive(true);
            StartRotation();

            // With punchScale 0.35 and base scale 1, the object grows to 1.35 over punchDuration,
            // then shrinks back over 0.8 of that time.
            punchSequence = Sequence.Create()
                .Chain(Tween.Scale(transform, baseScale * (1f + punchScale), punchDuration, Ease.OutBack))
                .ChainCallback(this, self =>
                {
                    if (self.uiBlock != null)
                    {
                        Color glow = self.baseColor;
                        // Clamp01 caps alpha at 1; a base alpha of 0.8 plus 0.4 gives 1.
                        glow.a = Mathf.Clamp01(self.baseColor.a + self.glowAlphaBoost);
                        self.uiBlock.Color = glow;
                    }
                })
                .Chain(Tween.Scale(transform, baseScale, punchDuration * 0.8f, Ease.InOutSine))
                .ChainCallback(this, self =>
                {
                    self.rotationTween.Stop();
                    if (self.uiBlock != null)
                    {
                        self.uiBlock.Color = self.baseColor;
                        self.uiBlock.gameObject.SetActive(false);
                    }
                });
            // Callers can await this to act only after the block has been hidden again.
            await punchSequence;
        }
    }
}
