// Stand-in for DOTween: tweens advance with the host's frames, linearly, finish at their end value
// and then call OnComplete once. A tween whose target is destroyed is dropped.
using System;
using System.Collections.Generic;
using StandIn;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
    /// <summary>
    /// Nothing here reads it; DOTween filters its own logging by it.
    /// </summary>
    public enum LogBehaviour
    {
        Default,
        ErrorsOnly,
    }

    public enum LoopType
    {
        Restart,
        Yoyo,
    }

    public delegate void TweenCallback();

    public class Tween
    {
        internal UnityEngine.Object target;
        internal float duration;
        internal float elapsed;
        internal Action<float> apply;
        internal TweenCallback onComplete;
        internal int loops;
        internal bool yoyo;
        internal bool backwards;

        public Tween OnComplete(TweenCallback action)
        {
            onComplete = action;
            return this;
        }

        /// <summary>
        /// -1 loops for ever.
        /// </summary>
        public Tween SetLoops(int loops, LoopType loopType)
        {
            // Here loops counts the passes after the first: SetLoops(2, ...) plays three times, as
            // the count drops 2, 1, 0 at each end. In DOTween the count includes the first pass,
            // so the same call plays twice.
            this.loops = loops;
            yoyo = loopType == LoopType.Yoyo;
            return this;
        }

        public void Kill() => DOTween.tweens.Remove(this);
    }

    public class Tweener : Tween
    {
    }

    public static class DOTween
    {
        internal static readonly List<Tween> tweens = new List<Tween>();

        public static LogBehaviour logBehaviour;

        /// <summary>
        /// The stand-in keeps no pools, so there is nothing to size.
        /// </summary>
        public static void SetTweensCapacity(int tweenersCapacity, int sequencesCapacity)
        {
        }

        public static Tweener To(Func<float> getter, Action<float> setter, float endValue, float duration)
        {
            float start = getter();
            return Add(null, duration, t => setter(start + (endValue - start) * t));
        }

        internal static Tweener Add(UnityEngine.Object target, float duration, Action<float> apply)
        {
            var tween = new Tweener { target = target, duration = duration, apply = apply };
            tweens.Add(tween);
            return tween;
        }

        internal static void Update(float deltaTime)
        {
            foreach (Tween tween in tweens.ToArray())
            {
                if (!tweens.Contains(tween))
                {
                    continue;
                }
                if (!ReferenceEquals(tween.target, null) && tween.target == null)
                {
                    tweens.Remove(tween);
                    continue;
                }
                tween.elapsed = Math.Min(tween.elapsed + deltaTime, tween.duration);
                float t = tween.duration <= 0 ? 1 : tween.elapsed / tween.duration;
                tween.apply(tween.backwards ? 1 - t : t);
                if (tween.elapsed < tween.duration - 1e-5f)
                {
                    continue;
                }
                if (tween.loops != 0)
                {
                    tween.loops = tween.loops > 0 ? tween.loops - 1 : -1;
                    tween.elapsed = 0;
                    tween.backwards = tween.yoyo && !tween.backwards;
                    continue;
                }
                tweens.Remove(tween);
                Host.Run(() => tween.onComplete?.Invoke());
            }
        }

        /// <summary>
        /// DOTween's rewind leaves the tweens alive and paused at their start, ready to play again;
        /// here they are removed for good.
        /// </summary>
        internal static int Rewind(UnityEngine.Object target)
        {
            List<Tween> found = tweens.FindAll(t => ReferenceEquals(t.target, target));
            foreach (Tween tween in found)
            {
                tween.apply(0);
                tweens.Remove(tween);
            }
            return found.Count;
        }
    }

    public static class ShortcutExtensions
    {
        public static Tweener DOMoveX(this Transform target, float endValue, float duration)
        {
            Vector3 start = target.position;
            return DOTween.Add(target, duration, t => target.position = new Vector3(start.x + (endValue - start.x) * t, start.y, start.z));
        }

        public static Tweener DOScale(this Transform target, Vector3 endValue, float duration)
        {
            Vector3 start = target.localScale;
            return DOTween.Add(target, duration, t => target.localScale = start + (endValue - start) * t);
        }

        /// <summary>
        /// Swings the scale by punch and back, ending at the starting scale.
        /// </summary>
        public static Tweener DOPunchScale(this Transform target, Vector3 punch, float duration, int vibrato = 10, float elasticity = 1)
        {
            Vector3 start = target.localScale;
            // elasticity is never read here, whereas DOTween uses it for the swing back.
            return DOTween.Add(target, duration, t => target.localScale = start + punch * (float)(Math.Sin(Math.PI * t * vibrato) * (1 - t)));
        }

        /// <summary>
        /// Puts the target's tweens back to their start and stops them.
        /// </summary>
        public static int DORewind(this Component target) => DOTween.Rewind(target);

        public static Tweener DOFade(this Image target, float endValue, float duration)
        {
            Color start = target.color;
            return DOTween.Add(target, duration, t => target.color = new Color(start.r, start.g, start.b, start.a + (endValue - start.a) * t));
        }
    }
}
