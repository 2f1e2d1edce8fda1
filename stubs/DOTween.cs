// Small working replacement for DOTween (DG.Tweening): tweens that interpolate over game time,
// advanced by the frame loop, and sequences of tweens and callbacks. A tween made outside a
// sequence plays at once; one whose target is destroyed stops.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace DG.Tweening
{
    public class Tween
    {
        internal Object _target;
        internal float _duration, _elapsed;
        internal Action _begin;
        internal Action<float> _apply;
        private bool _begun;

        /// <summary>Advances the tween; true once it has finished.</summary>
        internal virtual bool Step(float deltaTime)
        {
            if (!_target) return true;
            if (!_begun)
            {
                _begun = true;
                _begin();
            }
            _elapsed += deltaTime;
            var k = _duration <= 0 ? 1 : Math.Min(1, _elapsed / _duration);
            _apply(k);
            return k >= 1;
        }
    }

    public class Sequence : Tween
    {
        private readonly List<object> _steps = new List<object>();
        private int _current;

        public Sequence Append(Tween tween)
        {
            DOTween.Playing.Remove(tween);
            _steps.Add(tween);
            return this;
        }

        public Sequence AppendCallback(Action callback)
        {
            _steps.Add(callback);
            return this;
        }

        public Sequence Play() => this;

        internal override bool Step(float deltaTime)
        {
            for (; _current < _steps.Count; _current++, deltaTime = 0)
            {
                if (_steps[_current] is Action callback) callback();
                else if (!((Tween)_steps[_current]).Step(deltaTime)) return false;
            }
            return true;
        }
    }

    public static class DOTween
    {
        internal static readonly List<Tween> Playing = new List<Tween>();

        public static Sequence Sequence() => Play(new Sequence { _target = new Object() });

        internal static T Play<T>(T tween) where T : Tween
        {
            Playing.Add(tween);
            return tween;
        }

        internal static void Update(float deltaTime)
        {
            foreach (var tween in Playing.ToArray())
                if (tween.Step(deltaTime)) Playing.Remove(tween);
        }

        internal static Tween To(Object target, float duration, Action begin, Action<float> apply) =>
            Play(new Tween { _target = target, _duration = duration, _begin = begin, _apply = apply });
    }

    public static class ShortcutExtensions
    {
        public static Tween DOScale(this Transform target, float endValue, float duration)
        {
            var start = Vector3.zero;
            return DOTween.To(target, duration, () => start = target.localScale,
                k => target.localScale = Vector3.Lerp(start, Vector3.one * endValue, k));
        }

        public static Tween DOLocalMove(this Transform target, Vector3 endValue, float duration)
        {
            var start = Vector3.zero;
            return DOTween.To(target, duration, () => start = target.localPosition,
                k => target.localPosition = Vector3.Lerp(start, endValue, k));
        }

        public static Tween DOFade(this Image target, float endValue, float duration)
        {
            var start = 0f;
            return DOTween.To(target, duration, () => start = target.color.a,
                k => target.color = new Color(target.color.r, target.color.g, target.color.b, start + (endValue - start) * k));
        }
    }
}
