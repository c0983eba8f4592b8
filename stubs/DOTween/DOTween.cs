// Stand-in for DOTween (DG.Tweening): tweens move their value over time on the frame loop (DOTween can't be had here).
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
    /// <summary>
    /// Only these eases exist in this stub; DOTween's Ease also has Expo, Circ, Elastic, Bounce and
    /// others.
    /// </summary>
    public enum Ease
    {
        Unset, Linear, InSine, OutSine, InOutSine, InQuad, OutQuad, InOutQuad,
        InCubic, OutCubic, InOutCubic, InBack, OutBack, InOutBack
    }

    public abstract partial class Tween
    {
        internal object target;
        internal float duration;
        internal float elapsed;
        internal bool unscaled;
        internal bool active = true;
        internal Ease ease = Ease.OutQuad;
        internal float overshoot = 1.70158f;

        internal abstract void Apply(float t);

        internal bool Step(float dt)
        {
            if (target is UnityEngine.Object o && o == null)
            {
                return false;
            }
            elapsed += dt;
            float t = duration <= 0f ? 1f : Mathf.Clamp01(elapsed / duration);
            Apply(t);
            return t < 1f;
        }

        internal float Eased(float t)
        {
            const float hp = Mathf.PI / 2f;
            float s = overshoot;
            switch (ease)
            {
                case Ease.Linear: return t;
                case Ease.InSine: return 1f - Mathf.Cos(t * hp);
                case Ease.OutSine: return Mathf.Sin(t * hp);
                case Ease.InOutSine: return 0.5f * (1f - Mathf.Cos(t * Mathf.PI));
                case Ease.InQuad: return t * t;
                case Ease.InOutQuad: return t < 0.5f ? 2f * t * t : 1f - 2f * (1f - t) * (1f - t);
                case Ease.InCubic: return t * t * t;
                case Ease.OutCubic: return 1f - (1f - t) * (1f - t) * (1f - t);
                case Ease.InOutCubic: return t < 0.5f ? 4f * t * t * t : 1f - 4f * (1f - t) * (1f - t) * (1f - t);
                case Ease.InBack: return t * t * ((s + 1f) * t - s);
                case Ease.OutBack: t -= 1f; return t * t * ((s + 1f) * t + s) + 1f;
                case Ease.InOutBack: return t < 0.5f ? 0.5f * Back(2f * t, s * 1.525f) : 1f - 0.5f * Back(2f - 2f * t, s * 1.525f);
                default: return 1f - (1f - t) * (1f - t);
            }
        }

        static float Back(float t, float s) => t * t * ((s + 1f) * t - s);
    }

    // A tween whose start values are read when it first updates, like DOTween's startup.
    public partial class Tweener : Tween
    {
        readonly Func<Action<float>> setup;
        readonly bool eased;
        Action<float> set;

        internal Tweener(object target, float duration, bool eased, Func<Action<float>> setup)
        {
            this.target = target;
            this.duration = duration;
            this.eased = eased;
            this.setup = setup;
            DOTween.Add(this);
        }

        internal override void Apply(float t)
        {
            set ??= setup();
            set(eased ? Eased(t) : t);
        }
    }

    public static partial class DOTween
    {
        static readonly List<Tween> tweens = new List<Tween>();

        static DOTween()
        {
            StubHost.Resetting += tweens.Clear;
        }

        internal static void Add(Tween t)
        {
            tweens.Add(t);
            StubHost.AfterUpdate -= Tick;
            StubHost.AfterUpdate += Tick;
        }

        static void Tick()
        {
            foreach (Tween t in tweens.ToArray())
            {
                if (t.active && !t.Step(t.unscaled ? Time.unscaledDeltaTime : Time.deltaTime))
                {
                    Kill(t);
                }
            }
        }

        static void Kill(Tween t)
        {
            t.active = false;
            tweens.Remove(t);
        }

        // Sends every tween of the target to its end value and ends it.
        public static int Complete(object targetOrId)
        {
            int n = 0;
            foreach (Tween t in tweens.ToArray())
            {
                // Matches the target only; DOTween also matches tweens by the id set with SetId.
                if (t.active && Equals(t.target, targetOrId))
                {
                    Kill(t);
                    if (!(t.target is UnityEngine.Object o) || o != null)
                    {
                        t.Apply(1f);
                    }
                    n++;
                }
            }
            return n;
        }
    }

    public static partial class TweenSettingsExtensions
    {
        public static T SetUpdate<T>(this T t, bool isIndependentUpdate) where T : Tween
        {
            t.unscaled = isIndependentUpdate;
            return t;
        }

        public static T SetEase<T>(this T t, Ease ease) where T : Tween
        {
            t.ease = ease;
            return t;
        }

        public static T SetEase<T>(this T t, Ease ease, float amplitude, float period) where T : Tween
        {
            t.ease = ease;
            t.overshoot = amplitude;
            return t;
        }
    }

    public static partial class TweenExtensions
    {
        // Yielded from a coroutine: waits until the tween has ended.
        public static IEnumerator WaitForCompletion(this Tween t)
        {
            while (t.active)
            {
                yield return null;
            }
        }
    }

    public static partial class ShortcutExtensions
    {
        static Vector3 Lerp(Vector3 a, Vector3 b, float t) => a + (b - a) * t;

        public static Tweener DOScale(this Transform tr, float endValue, float duration) =>
            tr.DOScale(Vector3.one * endValue, duration);

        public static Tweener DOScale(this Transform tr, Vector3 endValue, float duration) =>
            new Tweener(tr, duration, true, () =>
            {
                Vector3 a = tr.localScale;
                return t => tr.localScale = Lerp(a, endValue, t);
            });

        /// <summary>
        /// snapping is ignored here; in DOTween it rounds the values to whole numbers.
        /// </summary>
        public static Tweener DOLocalMove(this Transform tr, Vector3 endValue, float duration, bool snapping = false) =>
            new Tweener(tr, duration, true, () =>
            {
                Vector3 a = tr.localPosition;
                return t => tr.localPosition = Lerp(a, endValue, t);
            });

        // Shakes around the start value and comes back to it; negative swings are scaled by elasticity.
        static Func<float, Vector3> Punch(Vector3 punch, int vibrato, float elasticity) => t =>
        {
            float s = Mathf.Sin(t * Mathf.PI * (vibrato + 1));
            return punch * (s < 0f ? s * elasticity : s) * (1f - t);
        };

        public static Tweener DOPunchPosition(this Transform tr, Vector3 punch, float duration, int vibrato = 10, float elasticity = 1f, bool snapping = false)
        {
            var p = Punch(punch, vibrato, elasticity);
            return new Tweener(tr, duration, false, () =>
            {
                Vector3 a = tr.localPosition;
                return t => tr.localPosition = a + p(t);
            });
        }

        public static Tweener DOPunchScale(this Transform tr, Vector3 punch, float duration, int vibrato = 10, float elasticity = 1f)
        {
            var p = Punch(punch, vibrato, elasticity);
            return new Tweener(tr, duration, false, () =>
            {
                Vector3 a = tr.localScale;
                return t => tr.localScale = a + p(t);
            });
        }

        public static Tweener DOPunchRotation(this Transform tr, Vector3 punch, float duration, int vibrato = 10, float elasticity = 1f)
        {
            var p = Punch(punch, vibrato, elasticity);
            return new Tweener(tr, duration, false, () =>
            {
                Vector3 a = tr.localEulerAngles;
                return t => tr.localEulerAngles = a + p(t);
            });
        }

        /// <summary>
        /// withCallbacks is ignored here, since these tweens carry no callbacks; in DOTween it
        /// decides whether the completed tweens' callbacks fire.
        /// </summary>
        public static int DOComplete(this Component c, bool withCallbacks = false) => DOTween.Complete(c);
    }

    public static partial class DOTweenModuleUI
    {
        /// <summary>
        /// snapping is ignored here; in DOTween it rounds the values to whole numbers.
        /// </summary>
        public static Tweener DOAnchorPos(this RectTransform tr, Vector2 endValue, float duration, bool snapping = false) =>
            new Tweener(tr, duration, true, () =>
            {
                Vector2 a = tr.anchoredPosition;
                return t => tr.anchoredPosition = a + (endValue - a) * t;
            });

        public static Tweener DOColor(this Graphic g, Color endValue, float duration) =>
            new Tweener(g, duration, true, () =>
            {
                Color a = g.color;
                return t => g.color = a + (endValue - a) * t;
            });
    }
}
