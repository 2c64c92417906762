// Stand-in for PrimeTween (animation): every tween and sequence finishes at once. End values are applied,
// value callbacks get the end value, completion callbacks run, and awaiting one completes.
using System;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using UnityEngine;

namespace PrimeTween
{
    public enum Ease { Default, Linear, InOutSine, OutCubic, OutBounce, OutQuad, OutBack }

    public enum CycleMode { Restart, Yoyo, Incremental, Rewind }

    [Serializable]
    public struct TweenSettings
    {
        public float duration;
        public Ease ease;
        public int cycles;
        public CycleMode cycleMode;
    }

    public struct Tween
    {
        /// <summary>
        /// Always false here, even just after a tween was started; in PrimeTween a tween stays
        /// alive until it completes or is stopped.
        /// </summary>
        public bool isAlive => false;

        public TaskAwaiter GetAwaiter() => Task.CompletedTask.GetAwaiter();

        public void Stop() { }

        public Tween OnComplete(Action onComplete)
        {
            onComplete?.Invoke();
            return this;
        }

        /// <summary>
        /// Both return 0 here; PrimeTween returns how many tweens were completed or stopped.
        /// </summary>
        public static int CompleteAll(object onTarget = null) => 0;
        public static int StopAll(object onTarget = null) => 0;

        // A tween that ran yoyo an even number of times ends where it started.
        private static T End<T>(T start, T end, int cycles, CycleMode mode) =>
            (mode == CycleMode.Yoyo || mode == CycleMode.Rewind) && cycles > 0 && cycles % 2 == 0 ? start : end;

        public static Tween Custom(float startValue, float endValue, float duration, Action<float> onValueChange, Ease ease = Ease.Default, int cycles = 1, CycleMode cycleMode = CycleMode.Restart)
        {
            // Every mode other than an even-cycled yoyo or rewind gives the end value here. In
            // PrimeTween, Incremental mode keeps adding the change each cycle (0 to 1 over 3
            // cycles ends at 3), and cycles of -1 never end.
            onValueChange(End(startValue, endValue, cycles, cycleMode));
            return default;
        }

        public static Tween Custom(Color startValue, Color endValue, float duration, Action<Color> onValueChange, Ease ease = Ease.Default, int cycles = 1, CycleMode cycleMode = CycleMode.Restart)
        {
            onValueChange(End(startValue, endValue, cycles, cycleMode));
            return default;
        }

        public static Tween Custom(Color startValue, Color endValue, TweenSettings settings, Action<Color> onValueChange) =>
            Custom(startValue, endValue, settings.duration, onValueChange, settings.ease, settings.cycles, settings.cycleMode);

        public static Tween LocalPosition(Transform target, Vector3 endValue, float duration, Ease ease = Ease.Default)
        {
            target.localPosition = endValue;
            return default;
        }

        public static Tween LocalRotation(Transform target, Quaternion endValue, float duration, Ease ease = Ease.Default)
        {
            target.localRotation = endValue;
            return default;
        }

        public static Tween Rotation(Transform target, Quaternion endValue, float duration, Ease ease = Ease.Default)
        {
            target.rotation = endValue;
            return default;
        }

        public static Tween LocalEulerAngles(Transform target, Vector3 startValue, Vector3 endValue, float duration, Ease ease = Ease.Default, int cycles = 1, CycleMode cycleMode = CycleMode.Restart)
        {
            target.localEulerAngles = End(startValue, endValue, cycles, cycleMode);
            return default;
        }

        public static Tween Scale(Transform target, Vector3 endValue, float duration, Ease ease = Ease.Default, bool useUnscaledTime = false)
        {
            target.localScale = endValue;
            return default;
        }

        public static Tween ScaleZ(Transform target, float endValue, float duration, Ease ease = Ease.Default)
        {
            var s = target.localScale;
            target.localScale = new Vector3(s.x, s.y, endValue);
            return default;
        }

        // Punches and shakes end where they started.
        public static Tween PunchLocalPosition(Transform target, Vector3 strength, float duration) => default;
        public static Tween ShakeLocalPosition(Transform target, Vector3 strength, float duration, float frequency = 10, bool useUnscaledTime = false) => default;
        public static Tween ShakeLocalRotation(Transform target, Vector3 strength, float duration, float frequency = 10, bool useUnscaledTime = false) => default;
    }

    public struct Sequence
    {
        public bool isAlive => false;

        public TaskAwaiter GetAwaiter() => Task.CompletedTask.GetAwaiter();

        public static Sequence Create() => default;

        public Sequence Group(Tween tween) => this;
        public Sequence Group(Sequence sequence) => this;
        public Sequence Chain(Tween tween) => this;
        public Sequence Chain(Sequence sequence) => this;

        public Sequence ChainCallback<T>(T target, Action<T> callback) where T : class
        {
            callback(target);
            return this;
        }

        public void Complete() { }
        public void Stop() { }
    }
}
